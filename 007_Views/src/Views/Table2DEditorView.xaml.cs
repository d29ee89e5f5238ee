using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// The tune editor's main view of a 2D table: the table grid.
    /// </summary>
    public sealed partial class Table2DEditorView : UserControl
    {
        public Table2DEditorView()
        {
            InitializeComponent();
        }
    }
}
