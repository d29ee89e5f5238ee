using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Window listing the sections in a panel bar.
    /// </summary>
    public sealed partial class SectionsWindow : Window
    {
        public SectionsWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Prevents top level items of the panel bar from being selected.
        /// </summary>
        private void SectionPanelBar_PreviewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                object addedItem = e.AddedItems[0];
                // Recursive lookup also finds nested containers. Only the first added item is
                // checked, and when no container is found the selection is allowed.
                var container = sectionPanelBar.ContainerFromItemRecursive(addedItem) as RadPanelBarItem;
                if (container != null && container.ParentItem == null)
                {
                    // An item without a parent is top level, and handling the preview cancels its
                    // selection.
                    e.Handled = true;
                }
            }
        }
    }
}
