using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Control hosting the heat map.
    /// </summary>
    public sealed partial class ViewerControl : UserControl
    {
        public ViewerControl()
        {
            // Loads the XAML, creating the hosted heat map named panel.
            InitializeComponent();
        }
    }
}
