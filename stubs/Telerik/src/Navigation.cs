// Stand-in for Telerik UI for WPF (not served): the panel bar, an items control of nested
// expandable items whose selection can be cancelled in PreviewSelectionChanged. Only the members
// the program uses are here.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Telerik.Windows.Controls
{
    public class RadPanelBar : ItemsControl
    {
        public static readonly RoutedEvent PreviewSelectionChangedEvent = EventManager.RegisterRoutedEvent(
            "PreviewSelectionChanged", RoutingStrategy.Bubble, typeof(SelectionChangedEventHandler), typeof(RadPanelBar));

        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            "SelectedItem", typeof(object), typeof(RadPanelBar),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public event SelectionChangedEventHandler PreviewSelectionChanged
        {
            add { AddHandler(PreviewSelectionChangedEvent, value); }
            remove { RemoveHandler(PreviewSelectionChangedEvent, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>The container of an item at any depth, or null when none is generated.</summary>
        public object ContainerFromItemRecursive(object item)
        {
            return FindContainer(this, item);
        }

        private static RadPanelBarItem FindContainer(ItemsControl owner, object item)
        {
            if (owner.ItemContainerGenerator.ContainerFromItem(item) is RadPanelBarItem direct)
                return direct;
            foreach (object child in owner.Items)
            {
                if (owner.ItemContainerGenerator.ContainerFromItem(child) is RadPanelBarItem container)
                {
                    RadPanelBarItem found = FindContainer(container, item);
                    if (found != null)
                        return found;
                }
            }
            return null;
        }

        internal void Select(RadPanelBarItem container)
        {
            object item = container.ItemsControlOwner().ItemContainerGenerator.ItemFromContainer(container);
            if (item == DependencyProperty.UnsetValue)
                item = container;
            if (Equals(item, SelectedItem))
                return;
            IList removed = SelectedItem != null ? new[] { SelectedItem } : new object[0];
            IList added = new[] { item };
            var preview = new SelectionChangedEventArgs(PreviewSelectionChangedEvent, removed, added);
            container.RaiseEvent(preview);
            if (preview.Handled)
                return;
            SelectedItem = item;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadPanelBarItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is RadPanelBarItem;
        }
    }

    public class RadPanelBarItem : HeaderedItemsControl
    {
        /// <summary>The item this one is nested in, or null for a top-level item.</summary>
        public RadPanelBarItem ParentItem => ItemsControlFromItemContainer(this) as RadPanelBarItem;

        internal ItemsControl ItemsControlOwner() => ItemsControlFromItemContainer(this);

        /// <summary>
        /// In this stub, a left click only selects the item through the owning RadPanelBar: the
        /// stub has no expanded or collapsed state, so nested items stay shown. In Telerik's
        /// RadPanelBar, clicking an item's header also expands or collapses it.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (e.Handled)
                return;
            ItemsControl owner = this;
            while (owner != null && !(owner is RadPanelBar))
                owner = ItemsControlFromItemContainer(owner);
            ((RadPanelBar)owner)?.Select(this);
            e.Handled = true;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadPanelBarItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is RadPanelBarItem;
        }
    }
}
