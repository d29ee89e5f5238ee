/*
 * User control whose constructor only loads its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    public sealed partial class Table3DEditorView : UserControl
    {
        public Table3DEditorView()

        {

            this.InitializeComponent();

        }

    }

}
