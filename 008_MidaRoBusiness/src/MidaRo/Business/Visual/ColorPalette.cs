using System.Windows.Media;

namespace MidaRo.Business.Visual
{
    /// <summary>
    /// The colours log lines and gauges take by default: a PID's default colour is the palette's
    /// brush at its ID (BasePID.GetDefaultColor). Each index gives the same frozen brush every time,
    /// so brushes of the palette may be compared with ==.
    /// </summary>
    public class ColorPalette
    {
        private static ColorPalette defaultPalette;

        private ColorPalette(params Color[] colors)
        {
            var brushes = new Brush[colors.Length];
            for (int i = 0; i < colors.Length; i++)
            {
                brushes[i] = new SolidColorBrush(colors[i]);
                brushes[i].Freeze();
            }
            this.Brushes = new BrushList(brushes);
        }

        public static ColorPalette DefaultPalette
        {
            get
            {
                return defaultPalette ?? (defaultPalette = new ColorPalette(
                    Color.FromRgb(0x1F, 0x77, 0xB4), Color.FromRgb(0xFF, 0x7F, 0x0E), Color.FromRgb(0x2C, 0xA0, 0x2C),
                    Color.FromRgb(0xD6, 0x27, 0x28), Color.FromRgb(0x94, 0x67, 0xBD), Color.FromRgb(0x8C, 0x56, 0x4B),
                    Color.FromRgb(0xE3, 0x77, 0xC2), Color.FromRgb(0x7F, 0x7F, 0x7F), Color.FromRgb(0xBC, 0xBD, 0x22),
                    Color.FromRgb(0x17, 0xBE, 0xCF)));
            }
        }

        public BrushList Brushes { get; private set; }

        /// <summary>
        /// The palette's brushes; any index is taken round the palette.
        /// </summary>
        public class BrushList
        {
            private readonly Brush[] brushes;

            internal BrushList(Brush[] brushes)
            {
                this.brushes = brushes;
            }

            public Brush this[int index]
            {
                get { return this.brushes[((index % this.brushes.Length) + this.brushes.Length) % this.brushes.Length]; }
            }
        }
    }
}
