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

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            nameof(IsOpen), typeof(bool), typeof(ChildWindow), new PropertyMetadata(false, OnIsOpenChanged));

        /// <summary>When false, the user cannot close the window from its close box (only Close() does).</summary>
        public static readonly DependencyProperty ShowCloseButtonProperty = DependencyProperty.Register(
            nameof(ShowCloseButton), typeof(bool), typeof(ChildWindow), new PropertyMetadata(true));

        public static readonly DependencyProperty CloseByEscapeProperty = DependencyProperty.Register(
            nameof(CloseByEscape), typeof(bool), typeof(ChildWindow), new PropertyMetadata(true));

        /// <summary>When true, the owner window is disabled while this one is open.</summary>
        public static readonly DependencyProperty IsModalProperty = DependencyProperty.Register(
            nameof(IsModal), typeof(bool), typeof(ChildWindow), new PropertyMetadata(true));

        /// <summary>Set by ChildWindowManager while the window is shown; closes its host.</summary>
        internal Action CloseHost;

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public bool ShowCloseButton
        {
            get { return (bool)GetValue(ShowCloseButtonProperty); }
            set { SetValue(ShowCloseButtonProperty, value); }
        }

        public bool CloseByEscape
        {
            get { return (bool)GetValue(CloseByEscapeProperty); }
            set { SetValue(CloseByEscapeProperty, value); }
        }

        public bool IsModal
        {
            get { return (bool)GetValue(IsModalProperty); }
            set { SetValue(IsModalProperty, value); }
        }

        /// <summary>Raised once the window has been closed.</summary>
        public event EventHandler ClosingFinished;

        /// <summary>Closes the window; ClosingFinished follows once its host has closed.</summary>
        public void Close()
        {
            var closeHost = CloseHost;
            if (closeHost != null)
            {
                closeHost();
            }
            else
            {
                OnClosed();
            }
        }

        /// <summary>Called by the host when it has closed (or by Close when there is no host).</summary>
        internal void OnClosed()
        {
            var wasOpen = IsOpen;
            CloseHost = null;
            SetCurrentValue(IsOpenProperty, false);
            if (wasOpen)
            {
                ClosingFinished?.Invoke(this, EventArgs.Empty);
            }
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = (ChildWindow)d;
            if (!(bool)e.NewValue && window.CloseHost != null)
            {
                window.Close();
            }
        }
    }
}
