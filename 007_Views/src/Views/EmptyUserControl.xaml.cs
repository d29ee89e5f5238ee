using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Placeholder control without content.
    /// </summary>
    public sealed partial class EmptyUserControl : UserControl
    {
        public EmptyUserControl()
        {
            // Loads XAML that holds only an empty grid.
            InitializeComponent();
        }
    }
}
