// Stand-in for MahApps.Metro.SimpleChildWindow (not served here): ChildWindow, a content control that
// ChildWindowManager shows in a small window of its own over the owner window.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/simplechildwindow", "MahApps.Metro.SimpleChildWindow")]

namespace MahApps.Metro.SimpleChildWindow
{
    public class ChildWindow : ContentControl
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            nameof(Title), typeof(string), typeof(ChildWindow), new PropertyMetadata(string.Empty));

        /// <summary>Set by ChildWindowManager while the window is shown; closes its host.</summary>
        internal Action CloseHost;

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>Closes the window; does nothing when it is not shown.</summary>
        public void Close()
        {
            CloseHost?.Invoke();
        }
    }
}
