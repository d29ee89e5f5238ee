using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// The tune editor's view of a block-toggle table: the table's name.
    /// </summary>
    public sealed partial class EmptyUserControl : UserControl
    {
        public EmptyUserControl()
        {
            // Loads XAML that holds the table's name.
            InitializeComponent();
        }
    }
}
