// Stand-in for Telerik UI for WPF (not served): tab, button, ribbon and input controls as thin
// subclasses of the WPF controls they stand for. Only the members the program uses are here.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;

namespace Telerik.Windows.Controls
{
    public delegate void RadSelectionChangedEventHandler(object sender, RadSelectionChangedEventArgs e);

    public class RadSelectionChangedEventArgs : SelectionChangedEventArgs
    {
        public RadSelectionChangedEventArgs(SelectionChangedEventArgs e)
            : base(e.RoutedEvent, e.RemovedItems, e.AddedItems)
        {
        }
    }

    public class RadTabControl : TabControl
    {
        /// <summary>Raised after the selected tab changed (the tab control's own event, in Telerik's form).</summary>
        public new event RadSelectionChangedEventHandler SelectionChanged;

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            // Only the tab control's own selection: selectors inside the tabs bubble theirs too.
            if (e.OriginalSource == this)
                SelectionChanged?.Invoke(this, new RadSelectionChangedEventArgs(e));
        }
    }

    public class RadTabItem : TabItem
    {
    }

    public class RadButton : Button
    {
    }

    /// <summary>A button that opens its DropDownContent below itself.</summary>
    public class RadDropDownButton : Button
    {
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            "IsOpen", typeof(bool), typeof(RadDropDownButton),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOpenChanged));

        public static readonly DependencyProperty DropDownContentProperty = DependencyProperty.Register(
            "DropDownContent", typeof(object), typeof(RadDropDownButton), new PropertyMetadata(null, OnDropDownContentChanged));

        private readonly Popup popup;

        public RadDropDownButton()
        {
            popup = new Popup { PlacementTarget = this, Placement = PlacementMode.Bottom, StaysOpen = false };
            popup.Closed += (s, e) => IsOpen = false;
            // The drop-down lies in the button's logical tree, as in the real control's template: its
            // content takes the button's data context and finds the window above it.
            AddLogicalChild(popup);
        }

        protected override IEnumerator LogicalChildren
        {
            get
            {
                var children = new ArrayList { popup };
                for (IEnumerator content = base.LogicalChildren; content != null && content.MoveNext();)
                    children.Add(content.Current);
                return children.GetEnumerator();
            }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public object DropDownContent
        {
            get { return GetValue(DropDownContentProperty); }
            set { SetValue(DropDownContentProperty, value); }
        }

        protected override void OnClick()
        {
            base.OnClick();
            IsOpen = !IsOpen;
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RadDropDownButton)d).popup.IsOpen = (bool)e.NewValue;
        }

        private static void OnDropDownContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (RadDropDownButton)d;
            button.popup.Child = e.NewValue as UIElement ?? new ContentControl { Content = e.NewValue };
        }
    }

    public class RadRibbonWindow : Window
    {
    }

    public class RadRibbonView : TabControl
    {
    }

    public class RadRibbonTab : TabItem
    {
    }

    public class RadRibbonGroup : HeaderedItemsControl
    {
        public RadRibbonGroup()
        {
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel)));
        }
    }

    public class RadRibbonButton : Button
    {
    }

    /// <summary>A number box: the value in a text box, with buttons that step it up and down by SmallChange (1 unless set).</summary>
    public class RadNumericUpDown : RangeBase
    {
        static RadNumericUpDown()
        {
            SmallChangeProperty.OverrideMetadata(typeof(RadNumericUpDown), new FrameworkPropertyMetadata(1.0));
        }

        private static readonly ControlTemplate BoxTemplate = (ControlTemplate)XamlReader.Parse(
            "<ControlTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'><DockPanel>" +
            "<UniformGrid DockPanel.Dock='Right' Rows='2'><RepeatButton Tag='1' Content='+' /><RepeatButton Tag='-1' Content='-' /></UniformGrid>" +
            "<TextBox MinWidth='60' Text='{Binding Value, RelativeSource={RelativeSource TemplatedParent}}' /></DockPanel></ControlTemplate>");

        public RadNumericUpDown()
        {
            Template = BoxTemplate;
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((s, e) =>
                Value += SmallChange * int.Parse((string)((FrameworkElement)e.OriginalSource).Tag)));
        }
    }

    public static class ParentOfTypeExtensions
    {
        /// <summary>The nearest ancestor of type T in the visual tree (the logical tree past content elements), or null.</summary>
        public static T ParentOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            DependencyObject parent = GetParent(element);
            while (parent != null && !(parent is T))
                parent = GetParent(parent);
            return (T)parent;
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            if (element is Visual || element is System.Windows.Media.Media3D.Visual3D)
                return VisualTreeHelper.GetParent(element) ?? LogicalTreeHelper.GetParent(element);
            return LogicalTreeHelper.GetParent(element);
        }
    }
}
