// Stand-in for Telerik UI for WPF (not served): docking as a DockPanel of split containers around
// a document host; panes are tab items in pane groups. The layout that SaveLayout writes and
// LoadLayout reads is this stand-in's own XML: each pane's Tag and whether it is hidden. Only the
// members the program uses are here.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Telerik's DockState also has top, bottom and floating states; only these two are defined
    /// here.
    /// </summary>
    public enum DockState
    {
        DockedLeft,
        DockedRight,
    }

    /// <summary>
    /// Unlike Telerik's RadDocking, this only lays out the split containers and the document host:
    /// panes can't be dragged, floated or resized, and there are no splitters.
    /// </summary>
    public class RadDocking : DockPanel
    {
        public static readonly DependencyProperty DocumentHostProperty = DependencyProperty.Register(
            "DocumentHost", typeof(UIElement), typeof(RadDocking), new PropertyMetadata(null, OnDocumentHostChanged));

        public RadDocking()
        {
            LastChildFill = true;
        }

        public UIElement DocumentHost
        {
            get { return (UIElement)GetValue(DocumentHostProperty); }
            set { SetValue(DocumentHostProperty, value); }
        }

        public IEnumerable<RadPane> Panes => Children.OfType<RadSplitContainer>()
            .SelectMany(container => container.Children.OfType<RadPaneGroup>())
            .SelectMany(group => group.Items.OfType<RadPane>());

        /// <summary>
        /// Unlike Telerik's layout, no pane positions, sizes or groups are saved, and panes are
        /// matched by Tag rather than by RadDocking.SerializationTag.
        /// </summary>
        public void SaveLayout(Stream destination)
        {
            var layout = new XElement("RadDocking", Panes.Select(pane => new XElement("RadPane",
                new XElement("Tag", pane.Tag as string ?? ""),
                new XElement("IsHidden", pane.IsHidden))));
            layout.Save(destination);
        }

        public void LoadLayout(Stream source)
        {
            XElement layout = XElement.Load(source);
            foreach (XElement saved in layout.Elements("RadPane"))
            {
                string tag = (string)saved.Element("Tag");
                RadPane pane = Panes.FirstOrDefault(p => (p.Tag as string ?? "") == tag);
                if (pane != null)
                    pane.IsHidden = (bool)saved.Element("IsHidden");
            }
        }

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            // The document host fills what the split containers leave, so it stays the last child.
            UIElement host = DocumentHost;
            if (visualAdded != null && visualAdded != host && host != null && Children.Contains(host))
            {
                Children.Remove(host);
                Children.Add(host);
            }
        }

        private static void OnDocumentHostChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var docking = (RadDocking)d;
            if (e.OldValue is UIElement old)
                docking.Children.Remove(old);
            if (e.NewValue is UIElement added)
                docking.Children.Add(added);
        }
    }

    public class RadSplitContainer : StackPanel
    {
        public static readonly DependencyProperty InitialPositionProperty = DependencyProperty.Register(
            "InitialPosition", typeof(DockState), typeof(RadSplitContainer), new PropertyMetadata(DockState.DockedLeft, OnInitialPositionChanged));

        public RadSplitContainer()
        {
            DockPanel.SetDock(this, Dock.Left);
        }

        public DockState InitialPosition
        {
            get { return (DockState)GetValue(InitialPositionProperty); }
            set { SetValue(InitialPositionProperty, value); }
        }

        private static void OnInitialPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var container = (RadSplitContainer)d;
            switch ((DockState)e.NewValue)
            {
                case DockState.DockedRight: DockPanel.SetDock(container, Dock.Right); break;
                default: DockPanel.SetDock(container, Dock.Left); break;
            }
        }
    }

    public class RadPaneGroup : TabControl
    {
        /// <summary>A hidden pane is not shown: the group shows its next pane instead.</summary>
        internal void ShowVisiblePane()
        {
            if (SelectedItem is RadPane pane && pane.IsHidden)
                SelectedItem = Items.OfType<RadPane>().Skip(SelectedIndex + 1).Concat(Items.OfType<RadPane>()).FirstOrDefault(p => !p.IsHidden);
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            ShowVisiblePane();
        }
    }

    public class RadPane : TabItem
    {
        public static readonly DependencyProperty IsHiddenProperty = DependencyProperty.Register(
            "IsHidden", typeof(bool), typeof(RadPane), new PropertyMetadata(false, OnIsHiddenChanged));

        public bool IsHidden
        {
            get { return (bool)GetValue(IsHiddenProperty); }
            set { SetValue(IsHiddenProperty, value); }
        }

        private static void OnIsHiddenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RadPane)d).Visibility = (bool)e.NewValue ? Visibility.Collapsed : Visibility.Visible;
            (ItemsControl.ItemsControlFromItemContainer(d) as RadPaneGroup)?.ShowVisiblePane();
        }
    }
}
