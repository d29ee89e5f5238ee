using System.Windows.Media;
using MidaRo.Business.Visual;

namespace MidaRo.Business.Data.Logging
{
    /// <summary>
    /// The WPF member of BasePID, apart so that BasePID runs where WPF does not.
    /// </summary>
    public static class BasePIDColors
    {
        /// <summary>
        /// The default palette's brush at the PID's ID.
        /// </summary>
        public static Brush GetDefaultColor(this BasePID pid)
        {
            return ColorPalette.DefaultPalette.Brushes[pid.ID];
        }
    }
}
