// Stand-in for MaterialDesignColors (not served here): the Material palette's named swatches with their
// primary hues (300/500/700) and accent hues (A100/A200/A400/A700, where the colour has them).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Media;

namespace MaterialDesignColors
{
    /// <summary>One shade of a swatch and the text colour readable on it.</summary>
    public class Hue
    {
        // Kept as numbers so the type loads without PresentationCore until a colour is read.
        private readonly uint argb;
        private readonly uint foregroundArgb;

        public Hue(string name, uint argb, uint foregroundArgb)
        {
            Name = name;
            this.argb = argb;
            this.foregroundArgb = foregroundArgb;
        }

        public string Name { get; }

        public Color Color => ToColor(argb);

        public Color Foreground => ToColor(foregroundArgb);

        public override string ToString() => Name;

        private static Color ToColor(uint value) =>
            Color.FromArgb((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
    }

    public class Swatch
    {
        public Swatch(string name, IEnumerable<Hue> primaryHues, IEnumerable<Hue> accentHues)
        {
            Name = name;
            PrimaryHues = primaryHues.ToList();
            AccentHues = accentHues.ToList();
        }

        public string Name { get; }

        public IEnumerable<Hue> PrimaryHues { get; }

        public IEnumerable<Hue> AccentHues { get; }

        /// <summary>The 500 hue, the colour the swatch is known by.</summary>
        public Hue ExemplarHue => PrimaryHues.FirstOrDefault(h => h.Name == "Primary500") ?? PrimaryHues.First();

        /// <summary>The A200 hue, the swatch's accent colour; null for a colour without accent hues.</summary>
        public Hue AccentExemplarHue => AccentHues.FirstOrDefault(h => h.Name == "AccentA200");

        public override string ToString() => Name;
    }

    public class SwatchesProvider
    {
        private static readonly string[] PrimaryNames = { "Primary300", "Primary500", "Primary700" };
        private static readonly string[] AccentNames = { "AccentA100", "AccentA200", "AccentA400", "AccentA700" };

        // name, primary 300 500 700, accent A100 A200 A400 A700
        private static readonly string[] Table =
        {
            "red        E57373 F44336 D32F2F  FF8A80 FF5252 FF1744 D50000",
            "pink       F06292 E91E63 C2185B  FF80AB FF4081 F50057 C51162",
            "purple     BA68C8 9C27B0 7B1FA2  EA80FC E040FB D500F9 AA00FF",
            "deeppurple 9575CD 673AB7 512DA8  B388FF 7C4DFF 651FFF 6200EA",
            "indigo     7986CB 3F51B5 303F9F  8C9EFF 536DFE 3D5AFE 304FFE",
            "blue       64B5F6 2196F3 1976D2  82B1FF 448AFF 2979FF 2962FF",
            "lightblue  4FC3F7 03A9F4 0288D1  80D8FF 40C4FF 00B0FF 0091EA",
            "cyan       4DD0E1 00BCD4 0097A7  84FFFF 18FFFF 00E5FF 00B8D4",
            "teal       4DB6AC 009688 00796B  A7FFEB 64FFDA 1DE9B6 00BFA5",
            "green      81C784 4CAF50 388E3C  B9F6CA 69F0AE 00E676 00C853",
            "lightgreen AED581 8BC34A 689F38  CCFF90 B2FF59 76FF03 64DD17",
            "lime       DCE775 CDDC39 AFB42B  F4FF81 EEFF41 C6FF00 AEEA00",
            "yellow     FFF176 FFEB3B FBC02D  FFFF8D FFFF00 FFEA00 FFD600",
            "amber      FFD54F FFC107 FFA000  FFE57F FFD740 FFC400 FFAB00",
            "orange     FFB74D FF9800 F57C00  FFD180 FFAB40 FF9100 FF6D00",
            "deeporange FF8A65 FF5722 E64A19  FF9E80 FF6E40 FF3D00 DD2C00",
            "brown      A1887F 795548 5D4037",
            "grey       E0E0E0 9E9E9E 616161",
            "bluegrey   90A4AE 607D8B 455A64"
        };

        public SwatchesProvider()
        {
            Swatches = Table.Select(ParseRow).ToList();
        }

        public IEnumerable<Swatch> Swatches { get; }

        private static Swatch ParseRow(string row)
        {
            var cells = row.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var colours = cells.Skip(1).Select(c => 0xFF000000u | uint.Parse(c, NumberStyles.HexNumber)).ToList();
            return new Swatch(cells[0],
                colours.Take(3).Select((c, i) => MakeHue(PrimaryNames[i], c)),
                colours.Skip(3).Select((c, i) => MakeHue(AccentNames[i], c)));
        }

        /// <summary>Dark text (87% black) on light hues, white text on dark ones.</summary>
        private static Hue MakeHue(string name, uint argb)
        {
            var brightness = (299 * ((argb >> 16) & 0xFF) + 587 * ((argb >> 8) & 0xFF) + 114 * (argb & 0xFF)) / 1000;
            return new Hue(name, argb, brightness > 150 ? 0xDD000000u : 0xFFFFFFFFu);
        }
    }
}
