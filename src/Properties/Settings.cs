using System.ComponentModel;
using System.Windows;

namespace Kindlian.Properties
{
    /// <summary>
    /// Hand-written part of Settings. BookInfoWidth is the GridLength the callers use, stored in
    /// the double setting BookInfoWidthValue. It is a plain property, not a setting: a
    /// GridLength-typed setting makes ApplicationSettingsBase load PresentationFramework when it
    /// lists the settings, which fails under Mono and breaks every setting there.
    /// </summary>
    public sealed partial class Settings
    {
        public GridLength BookInfoWidth
        {
            get { return new GridLength(BookInfoWidthValue, GridUnitType.Pixel); }
            set { BookInfoWidthValue = value.Value; }
        }

        /// <summary>
        /// A change of BookInfoWidthValue is also reported as a change of BookInfoWidth, so
        /// bindings to either name update.
        /// </summary>
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(sender, e);
            if (e.PropertyName == nameof(BookInfoWidthValue))
            {
                base.OnPropertyChanged(sender, new PropertyChangedEventArgs(nameof(BookInfoWidth)));
            }
        }
    }
}
