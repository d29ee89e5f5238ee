using System.Windows.Media;

namespace MidaRo.Business.Data.Logging
{
    /// <summary>
    /// The WPF member of PIDCustomization, apart so that its other members run where WPF does not.
    /// </summary>
    public partial class PIDCustomization
    {
        // The brush made from lineColorText, kept so that each read gives the same one.
        private object lineColor;

        /// <summary>
        /// Null for the PID's default colour. Only a solid colour is kept.
        /// </summary>
        public Brush LineColor
        {
            get
            {
                if (this.lineColor == null && this.lineColorText != null)
                    this.lineColor = new SolidColorBrush((Color)ColorConverter.ConvertFromString(this.lineColorText));
                return (Brush)this.lineColor;
            }
            set
            {
                this.LineColorText = (value as SolidColorBrush)?.Color.ToString();
                this.lineColor = this.lineColorText == null ? null : value;
            }
        }
    }
}
