using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// The main window's diagnostics tab: the live dashboard of the current vehicle.
    /// </summary>
    public sealed partial class DiagnosticsView : UserControl
    {
        public DiagnosticsView()
        {
            InitializeComponent();
        }
    }
}
