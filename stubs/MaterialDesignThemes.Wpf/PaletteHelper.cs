// Stand-in for MaterialDesignThemes.Wpf (not served here): PaletteHelper (2.x shape), writing the theme's
// light/dark, primary and accent colour brushes into the application's resources.
using System.Linq;
using System.Windows;
using System.Windows.Media;
using MaterialDesignColors;

namespace MaterialDesignThemes.Wpf
{
    public class PaletteHelper
    {
        /// <summary>Sets the paper/body/background brushes (and MahApps' theme brushes) to dark or light.</summary>
        public void SetLightDark(bool isDark)
        {
            SetBrush("MaterialDesignPaper", isDark ? 0xFF303030 : 0xFFFAFAFA);
            SetBrush("MaterialDesignBody", isDark ? 0xDDFFFFFF : 0xDD000000);
            SetBrush("MaterialDesignBackground", isDark ? 0xFF000000 : 0xFFFFFFFF);
            SetBrush("MahApps.Brushes.ThemeBackground", isDark ? 0xFF252525 : 0xFFFFFFFF);
            SetBrush("MahApps.Brushes.ThemeForeground", isDark ? 0xFFFFFFFF : 0xFF000000);
        }

        /// <summary>
        /// Puts the swatch's light (300), mid (500) and dark (700) hues and their text colours under the
        /// PrimaryHue*Brush keys. A null swatch changes nothing.
        /// </summary>
        public void ReplacePrimaryColor(Swatch swatch)
        {
            var hues = swatch?.PrimaryHues.ToList();
            if (hues == null || hues.Count == 0)
            {
                return;
            }
            SetHue("PrimaryHueLight", hues.FirstOrDefault(h => h.Name.EndsWith("300")) ?? hues.First());
            SetHue("PrimaryHueMid", swatch.ExemplarHue);
            SetHue("PrimaryHueDark", hues.FirstOrDefault(h => h.Name.EndsWith("700")) ?? hues.Last());
        }

        /// <summary>
        /// Puts the swatch's accent hue (A200) and its text colour under the SecondaryAccent*Brush keys. A null
        /// swatch, or one without accent hues, changes nothing.
        /// </summary>
        public void ReplaceAccentColor(Swatch swatch)
        {
            var hue = swatch?.AccentExemplarHue;
            if (hue != null)
            {
                SetHue("SecondaryAccent", hue);
            }
        }

        private static void SetHue(string key, Hue hue)
        {
            SetBrush(key + "Brush", hue.Color);
            SetBrush(key + "ForegroundBrush", hue.Foreground);
        }

        private static void SetBrush(string key, uint argb)
        {
            SetBrush(key, Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb));
        }

        private static void SetBrush(string key, Color color)
        {
            var resources = Application.Current?.Resources;
            if (resources == null)
            {
                return;
            }
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            resources[key] = brush;
        }
    }
}
