// Stand-in for Telerik UI for WPF (not served): RadGridView as a DataGrid whose columns are
// Telerik-style column objects (each shown through a DataGrid text column whose cells and header are
// GridViewCell and GridViewHeaderCell elements with the column's styles; a grid that declares none
// gets one per property of its items, as Telerik's does), with sort and group
// descriptors applied to the items view, filter descriptors kept per column, and cell info for the
// selection. Only the types and members the program uses are here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Only fixed widths and Auto exist here, and there is no type converter, so a width written as
    /// text in markup isn't parsed; Telerik's GridViewLength also has Star, SizeToCells and
    /// SizeToHeader.
    /// </summary>
    [Serializable]
    public struct GridViewLength
    {
        private readonly double value;
        private readonly bool isAuto;

        public GridViewLength(double value)
        {
            this.value = value;
            isAuto = false;
        }

        private GridViewLength(bool isAuto)
        {
            value = 1.0;
            this.isAuto = isAuto;
        }

        public static GridViewLength Auto => new GridViewLength(true);

        internal DataGridLength ToDataGridLength() => isAuto ? DataGridLength.Auto : new DataGridLength(value);
    }

    public class GridViewColumn : DependencyObject
    {
        public static readonly DependencyProperty HeaderProperty = Register("Header", typeof(object), null, (c, v) => c.HeaderCell.Content = v);
        public static readonly DependencyProperty WidthProperty = Register("Width", typeof(GridViewLength), GridViewLength.Auto, (c, v) => c.Inner.Width = ((GridViewLength)v).ToDataGridLength());
        public static readonly DependencyProperty IsVisibleProperty = Register("IsVisible", typeof(bool), true, (c, v) => c.Inner.Visibility = (bool)v ? Visibility.Visible : Visibility.Collapsed);
        public static readonly DependencyProperty VisibilityProperty = Register("Visibility", typeof(Visibility), Visibility.Visible, (c, v) => c.Inner.Visibility = (Visibility)v);
        public static readonly DependencyProperty IsReadOnlyProperty = Register("IsReadOnly", typeof(bool), false, (c, v) => c.Inner.IsReadOnly = (bool)v);
        public static readonly DependencyProperty CellStyleProperty = Register("CellStyle", typeof(Style), null, null);
        public static readonly DependencyProperty HeaderCellStyleProperty = Register("HeaderCellStyle", typeof(Style), null, (c, v) => c.HeaderCell.Style = (Style)v);

        private string uniqueName;
        private ColumnFilterDescriptor filterDescriptor;

        public GridViewColumn()
        {
            Inner = new CellColumn(this);
            HeaderCell = new GridViewHeaderCell { Column = this };
            HeaderCell.Loaded += (s, e) => Owner?.RaiseCellLoaded(HeaderCell);
            Inner.Header = HeaderCell;
        }

        /// <summary>The DataGrid column that shows this column.</summary>
        internal DataGridColumn Inner { get; }

        /// <summary>The header's content: the cell that shows the header with the header cell style.</summary>
        internal GridViewHeaderCell HeaderCell { get; }

        internal RadGridView Owner { get; set; }

        public object Header { get { return GetValue(HeaderProperty); } set { SetValue(HeaderProperty, value); } }

        public GridViewLength Width { get { return (GridViewLength)GetValue(WidthProperty); } set { SetValue(WidthProperty, value); } }

        public bool IsVisible { get { return (bool)GetValue(IsVisibleProperty); } set { SetValue(IsVisibleProperty, value); } }

        public Visibility Visibility { get { return (Visibility)GetValue(VisibilityProperty); } set { SetValue(VisibilityProperty, value); } }

        public bool IsReadOnly { get { return (bool)GetValue(IsReadOnlyProperty); } set { SetValue(IsReadOnlyProperty, value); } }

        public Style CellStyle { get { return (Style)GetValue(CellStyleProperty); } set { SetValue(CellStyleProperty, value); } }

        public Style HeaderCellStyle { get { return (Style)GetValue(HeaderCellStyleProperty); } set { SetValue(HeaderCellStyleProperty, value); } }

        /// <summary>The name given, else the bound property path.</summary>
        public string UniqueName
        {
            get { return uniqueName ?? ((this as GridViewDataColumn)?.DataMemberBinding as Binding)?.Path?.Path ?? ""; }
            set { uniqueName = value; }
        }

        /// <summary>The column's position on screen; -1 until the column is in a grid.</summary>
        public int DisplayIndex
        {
            get { return Owner != null ? Inner.DisplayIndex : -1; }
            set { Inner.DisplayIndex = value; }
        }

        public IColumnFilterDescriptor ColumnFilterDescriptor => filterDescriptor ?? (filterDescriptor = new ColumnFilterDescriptor(this));

        public void ClearFilters()
        {
            filterDescriptor?.Clear();
        }

        private static DependencyProperty Register(string name, Type type, object defaultValue, Action<GridViewColumn, object> apply)
        {
            return DependencyProperty.Register(name, type, typeof(GridViewColumn), new PropertyMetadata(defaultValue,
                (d, e) => apply?.Invoke((GridViewColumn)d, e.NewValue)));
        }
    }

    public class GridViewDataColumn : GridViewColumn
    {
        private BindingBase dataMemberBinding;
        private string dataFormatString;

        public string ColumnGroupName { get; set; }

        public BindingBase DataMemberBinding
        {
            get { return dataMemberBinding; }
            set
            {
                dataMemberBinding = value;
                ApplyBinding();
            }
        }

        public string DataFormatString
        {
            get { return dataFormatString; }
            set
            {
                dataFormatString = value;
                ApplyBinding();
            }
        }

        /// <summary>
        /// The cells show the member through a copy of its binding with the format: a binding in use
        /// can't be changed, and the format may change while the binding stays.
        /// </summary>
        private void ApplyBinding()
        {
            var binding = dataMemberBinding as Binding;
            ((DataGridTextColumn)Inner).Binding = binding == null || string.IsNullOrEmpty(dataFormatString) ? dataMemberBinding
                : new Binding { Path = binding.Path, ValidatesOnExceptions = binding.ValidatesOnExceptions, StringFormat = dataFormatString };
        }
    }

    public class GridViewColumnCollection : ObservableCollection<GridViewColumn>
    {
        /// <summary>The column with this unique name, or null.</summary>
        public GridViewColumn this[string uniqueName] => this.FirstOrDefault(column => column.UniqueName == uniqueName);
    }

    public class GridViewColumnGroup
    {
        public object Header { get; set; }
    }

    /// <summary>One cell: the row's item and the column.</summary>
    public class GridViewCellInfo
    {
        private readonly RadGridView grid;

        public GridViewCellInfo(object item, GridViewColumn column, RadGridView grid)
        {
            Item = item;
            Column = column;
            this.grid = grid;
        }

        public object Item { get; }

        public GridViewColumn Column { get; }

        /// <summary>Whether this is the current cell; during a press, the cell that was current before it.</summary>
        public bool IsCurrent => grid != null && grid.IsCurrent(Item, Column);

        public override bool Equals(object obj)
        {
            return obj is GridViewCellInfo other && Equals(other.Item, Item) && other.Column == Column;
        }

        public override int GetHashCode()
        {
            return (Item?.GetHashCode() ?? 0) ^ (Column?.GetHashCode() ?? 0);
        }
    }

    /// <summary>A DataGrid text column whose cells show their content in a GridViewCell with the column's cell style.</summary>
    internal sealed class CellColumn : DataGridTextColumn
    {
        private readonly GridViewColumn column;

        public CellColumn(GridViewColumn column)
        {
            this.column = column;
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            var shown = new GridViewCell { Column = column, Content = base.GenerateElement(cell, dataItem), Style = column.CellStyle };
            shown.Loaded += (s, e) =>
            {
                shown.ParentRow = DataGridRow.GetRowContainingElement(cell);
                column.Owner?.RaiseCellLoaded(shown);
            };
            // A press that the program's own handler took (marked handled) keeps the selection that
            // handler made, as in Telerik's grid: the DataGrid cell around would select itself on it.
            shown.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler((s, e) =>
            {
                if (e.Handled && column.Owner != null)
                    column.Owner.KeepSelection = true;
            }), true);
            return shown;
        }
    }

    public static class RadGridViewCommands
    {
        public static readonly RoutedUICommand MoveDown = new RoutedUICommand("Move down", "MoveDown", typeof(RadGridViewCommands));
        public static readonly RoutedUICommand MoveUp = new RoutedUICommand("Move up", "MoveUp", typeof(RadGridViewCommands));
        public static readonly RoutedUICommand MoveLeft = new RoutedUICommand("Move left", "MoveLeft", typeof(RadGridViewCommands));
        public static readonly RoutedUICommand MoveRight = new RoutedUICommand("Move right", "MoveRight", typeof(RadGridViewCommands));
    }

    /// <summary>
    /// Built on WPF's DataGrid rather than Telerik's own grid, so there is no group panel or
    /// filtering UI.
    /// </summary>
    public class RadGridView : DataGrid
    {
        private readonly ObservableCollection<GridViewCellInfo> selectedCells = new ObservableCollection<GridViewCellInfo>();
        private bool syncingSelection;
        private bool generatedColumns;
        private DataGridCellInfo? currentBeforePress;

        public RadGridView()
        {
            Columns.CollectionChanged += OnColumnsChanged;
            SortDescriptors.CollectionChanged += (s, e) => ApplySortAndGroup();
            SortDescriptors.NotificationsResumed += ApplySortAndGroup;
            GroupDescriptors.CollectionChanged += (s, e) => ApplySortAndGroup();
            GroupDescriptors.NotificationsResumed += ApplySortAndGroup;
            selectedCells.CollectionChanged += OnSelectedCellsChanged;
            CommandBindings.Add(new CommandBinding(RadGridViewCommands.MoveDown, (s, e) => Move(1, 0)));
            CommandBindings.Add(new CommandBinding(RadGridViewCommands.MoveUp, (s, e) => Move(-1, 0)));
            CommandBindings.Add(new CommandBinding(RadGridViewCommands.MoveLeft, (s, e) => Move(0, -1)));
            CommandBindings.Add(new CommandBinding(RadGridViewCommands.MoveRight, (s, e) => Move(0, 1)));
            AddHandler(MouseLeftButtonDownEvent, new MouseButtonEventHandler((s, e) => KeepSelection = false), true);
            AddHandler(PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler((s, e) => currentBeforePress = base.CurrentCell), true);
            AddHandler(PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler((s, e) => currentBeforePress = null), true);
            AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler(OnHeaderReleased), true);
        }

        public event EventHandler<CellEventArgs> CellLoaded;

        public event EventHandler<GridViewSelectedCellsChangingEventArgs> SelectedCellsChanging;

        public new GridViewColumnCollection Columns { get; } = new GridViewColumnCollection();

        /// <summary>
        /// These groups and each column's ColumnGroupName are kept but draw no shared headers over
        /// their columns, unlike Telerik's column groups.
        /// </summary>
        public ObservableCollection<GridViewColumnGroup> ColumnGroups { get; } = new ObservableCollection<GridViewColumnGroup>();

        public DescriptorCollection<ISortDescriptor> SortDescriptors { get; } = new DescriptorCollection<ISortDescriptor>();

        public DescriptorCollection<IGroupDescriptor> GroupDescriptors { get; } = new DescriptorCollection<IGroupDescriptor>();

        /// <summary>
        /// Nothing reads these descriptors, so rows are never filtered; Telerik's grid filters its
        /// items by them.
        /// </summary>
        public DescriptorCollection<IFilterDescriptor> FilterDescriptors { get; } = new DescriptorCollection<IFilterDescriptor>();

        public new ObservableCollection<GridViewCellInfo> SelectedCells => selectedCells;

        /// <summary>Set while a press on a cell that the program handled goes by: the grid's own selection on it is undone.</summary>
        internal bool KeepSelection { get; set; }

        /// <summary>The container of the current cell, or null.</summary>
        public new GridViewCell CurrentCell
        {
            get
            {
                DataGridCellInfo current = base.CurrentCell;
                if (!current.IsValid)
                    return null;
                var row = ItemContainerGenerator.ContainerFromItem(current.Item) as GridViewRow;
                return current.Column?.GetCellContent(row) as GridViewCell
                    ?? new GridViewCell { Column = Columns.FirstOrDefault(c => c.Inner == current.Column), ParentRow = row, DataContext = current.Item };
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new GridViewRow();
        }

        /// <summary>
        /// Here SelectedCellsChanging comes after DataGrid has already changed its selection, and a
        /// cancel puts the cells back. Its arguments carry only the added cells. Telerik raises it
        /// before the change and passes the removed cells as well.
        /// </summary>
        protected override void OnSelectedCellsChanged(SelectedCellsChangedEventArgs e)
        {
            base.OnSelectedCellsChanged(e);
            if (syncingSelection)
                return;
            List<GridViewCellInfo> added = e.AddedCells.Select(ToCellInfo).ToList();
            List<GridViewCellInfo> removed = e.RemovedCells.Select(ToCellInfo).ToList();
            var args = new GridViewSelectedCellsChangingEventArgs(added) { Cancel = KeepSelection };
            if (!KeepSelection)
                SelectedCellsChanging?.Invoke(this, args);
            syncingSelection = true;
            try
            {
                if (args.Cancel)
                {
                    foreach (DataGridCellInfo cell in e.AddedCells)
                        base.SelectedCells.Remove(cell);
                    foreach (DataGridCellInfo cell in e.RemovedCells)
                        base.SelectedCells.Add(cell);
                    return;
                }
                foreach (GridViewCellInfo cell in removed)
                    selectedCells.Remove(cell);
                foreach (GridViewCellInfo cell in added)
                    selectedCells.Add(cell);
            }
            finally
            {
                syncingSelection = false;
            }
        }

        /// <summary>
        /// Whether the cell is current. A pressed cell takes the focus, and with it becomes current,
        /// before it selects itself: until the release, the cell current before the press is meant.
        /// </summary>
        internal bool IsCurrent(object item, GridViewColumn column)
        {
            DataGridCellInfo current = currentBeforePress ?? base.CurrentCell;
            return Equals(current.Item, item) && current.Column == column?.Inner;
        }

        internal void RaiseCellLoaded(GridViewCellBase cell)
        {
            CellLoaded?.Invoke(this, new CellEventArgs(cell));
        }

        /// <summary>
        /// A header's button takes the mouse on a press, so the release reaches the header alone: it
        /// is raised again on the header cell inside, which Telerik's grid shows as the header.
        /// </summary>
        private static void OnHeaderReleased(object sender, MouseButtonEventArgs e)
        {
            if ((e.OriginalSource as DataGridColumnHeader)?.Content is GridViewHeaderCell cell)
                cell.RaiseEvent(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, e.ChangedButton) { RoutedEvent = MouseLeftButtonUpEvent });
        }

        /// <summary>
        /// DataGrid's own columns are never generated: the grid shows its Telerik-style columns,
        /// generated by GenerateColumns unless AutoGenerateColumns is off.
        /// </summary>
        protected override void OnAutoGeneratingColumn(DataGridAutoGeneratingColumnEventArgs e)
        {
            e.Cancel = true;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            GenerateColumns();
        }

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            // DataGrid drops its selected cells with its items; so does the grid's own list.
            selectedCells.Clear();
            if (IsInitialized)
                GenerateColumns();
        }

        /// <summary>
        /// Once the markup's columns are read: with none declared (or only generated ones), one column
        /// per property of the items, named and bound by the property (read-only if it is), unless
        /// AutoGenerateColumns is off.
        /// </summary>
        private void GenerateColumns()
        {
            if (!AutoGenerateColumns)
                return;
            if (generatedColumns)
                Columns.Clear();
            else if (Columns.Count > 0)
                return;
            foreach (ItemPropertyInfo property in ((IItemProperties)Items).ItemProperties ?? Enumerable.Empty<ItemPropertyInfo>())
                Columns.Add(new GridViewDataColumn { Header = property.Name, DataMemberBinding = new Binding(property.Name),
                    IsReadOnly = (property.Descriptor as PropertyDescriptor)?.IsReadOnly ?? false });
            generatedColumns = Columns.Count > 0;
        }

        private GridViewCellInfo ToCellInfo(DataGridCellInfo cell)
        {
            return new GridViewCellInfo(cell.Item, Columns.FirstOrDefault(c => c.Inner == cell.Column), this);
        }

        private void OnSelectedCellsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (syncingSelection)
                return;
            syncingSelection = true;
            try
            {
                if (e.Action == NotifyCollectionChangedAction.Reset)
                    base.SelectedCells.Clear();
                foreach (GridViewCellInfo cell in e.OldItems ?? new GridViewCellInfo[0])
                    base.SelectedCells.Remove(new DataGridCellInfo(cell.Item, cell.Column.Inner));
                foreach (GridViewCellInfo cell in e.NewItems ?? new GridViewCellInfo[0])
                    base.SelectedCells.Add(new DataGridCellInfo(cell.Item, cell.Column.Inner));
            }
            finally
            {
                syncingSelection = false;
            }
        }

        private void OnColumnsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (GridViewColumn column in e.OldItems ?? new GridViewColumn[0])
            {
                base.Columns.Remove(column.Inner);
                column.Owner = null;
            }
            foreach (GridViewColumn column in e.NewItems ?? new GridViewColumn[0])
            {
                column.Owner = this;
                base.Columns.Add(column.Inner);
            }
            if (e.Action == NotifyCollectionChangedAction.Reset)
                base.Columns.Clear();
        }

        /// <summary>
        /// Grouping here only orders the view. No GroupStyle is set, so DataGrid shows no group
        /// rows or headers, unlike Telerik's. Clearing SortDescriptions also drops any sort made by
        /// clicking a header: DataGrid applies that sort to the view only, and it never enters
        /// SortDescriptors, whereas a header sort in Telerik's grid updates them.
        /// </summary>
        private void ApplySortAndGroup()
        {
            if (SortDescriptors.IsSuspended || GroupDescriptors.IsSuspended)
                return;
            ICollectionView view = Items;
            view.SortDescriptions.Clear();
            view.GroupDescriptions.Clear();
            foreach (ColumnGroupDescriptor group in GroupDescriptors.OfType<ColumnGroupDescriptor>())
            {
                view.GroupDescriptions.Add(new PropertyGroupDescription(group.Column.UniqueName));
                view.SortDescriptions.Add(new SortDescription(group.Column.UniqueName, group.SortDirection ?? ListSortDirection.Ascending));
            }
            foreach (ColumnSortDescriptor sort in SortDescriptors.OfType<ColumnSortDescriptor>())
                view.SortDescriptions.Add(new SortDescription(sort.Column.UniqueName, sort.SortDirection));
        }

        private void Move(int rows, int columns)
        {
            DataGridCellInfo current = base.CurrentCell;
            if (!current.IsValid || Items.Count == 0)
                return;
            int row = Math.Max(0, Math.Min(Items.Count - 1, Items.IndexOf(current.Item) + rows));
            List<DataGridColumn> visible = base.Columns.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.DisplayIndex).ToList();
            int column = Math.Max(0, Math.Min(visible.Count - 1, visible.IndexOf(current.Column) + columns));
            base.CurrentCell = new DataGridCellInfo(Items[row], visible[column]);
        }
    }
}

namespace Telerik.Windows.Controls.GridView
{
    public class RadRowItem : DataGridRow
    {
    }

    public class GridViewRow : RadRowItem
    {
    }

    public abstract class GridViewCellBase : ContentControl
    {
        public GridViewColumn Column { get; internal set; }

        public DataGridRow ParentRow { get; internal set; }
    }

    /// <summary>A value cell: its content on its background, which gives way to the grid's selection colour while its cell is selected.</summary>
    public class GridViewCell : GridViewCellBase
    {
        private static readonly ControlTemplate CellTemplate = CreateTemplate();

        public GridViewCell()
        {
            Template = CellTemplate;
        }

        private static ControlTemplate CreateTemplate()
        {
            var back = new FrameworkElementFactory(typeof(Border), "Back");
            back.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            back.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            var selected = new DataTrigger { Binding = new Binding("IsSelected") { RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DataGridCell), 1) }, Value = true };
            selected.Setters.Add(new Setter(Border.BackgroundProperty, null, "Back"));
            var template = new ControlTemplate(typeof(GridViewCell)) { VisualTree = back };
            template.Triggers.Add(selected);
            return template;
        }
    }

    public class GridViewHeaderCell : GridViewCellBase
    {
    }

    public class CellEventArgs : EventArgs
    {
        public CellEventArgs(GridViewCellBase cell)
        {
            Cell = cell;
        }

        public GridViewCellBase Cell { get; }
    }

    public class GridViewSelectedCellsChangingEventArgs : CancelEventArgs
    {
        public GridViewSelectedCellsChangingEventArgs(IList<GridViewCellInfo> addedCells)
        {
            AddedCells = addedCells;
        }

        public IList<GridViewCellInfo> AddedCells { get; }
    }

    public class ColumnSortDescriptor : ISortDescriptor
    {
        public GridViewColumn Column { get; set; }

        public ListSortDirection SortDirection { get; set; }
    }

    public class ColumnGroupDescriptor : IGroupDescriptor
    {
        public GridViewColumn Column { get; set; }

        public ListSortDirection? SortDirection { get; set; }
    }

    public interface IColumnFilterDescriptor : IFilterDescriptor
    {
        GridViewColumn Column { get; }

        bool IsActive { get; }

        IDistinctValuesFilterDescriptor DistinctFilter { get; }

        IFieldFilterDescriptor FieldFilter { get; }
    }

    public interface IDistinctValuesFilterDescriptor
    {
        IEnumerable<object> DistinctValues { get; }

        void AddDistinctValue(object value);
    }

    public interface IFieldFilterDescriptor
    {
        OperatorValueFilterDescriptorBase Filter1 { get; }

        OperatorValueFilterDescriptorBase Filter2 { get; }

        FilterCompositionLogicalOperator LogicalOperator { get; set; }
    }

    public class OperatorValueFilterDescriptorBase
    {
        public FilterOperator Operator { get; set; } = FilterOperator.IsEqualTo;

        public object Value { get; set; } = OperatorValueFilterDescriptorBase.UnsetValue;

        public bool IsCaseSensitive { get; set; }

        /// <summary>A field filter takes part once it has a value.</summary>
        public bool IsActive => Value != UnsetValue;

        public static readonly object UnsetValue = new object();
    }

    /// <summary>A column's filter: the distinct values let through and two field conditions.</summary>
    internal sealed class ColumnFilterDescriptor : IColumnFilterDescriptor, IDistinctValuesFilterDescriptor, IFieldFilterDescriptor
    {
        private readonly List<object> distinctValues = new List<object>();

        public ColumnFilterDescriptor(GridViewColumn column)
        {
            Column = column;
        }

        public GridViewColumn Column { get; }

        /// <summary>
        /// This only reports whether the column has a filter. The stub never filters rows by the
        /// distinct values or the two conditions, unlike Telerik's column filters.
        /// </summary>
        public bool IsActive => distinctValues.Count > 0 || Filter1.IsActive || Filter2.IsActive;

        public IDistinctValuesFilterDescriptor DistinctFilter => this;

        public IFieldFilterDescriptor FieldFilter => this;

        public IEnumerable<object> DistinctValues => distinctValues;

        public OperatorValueFilterDescriptorBase Filter1 { get; private set; } = new OperatorValueFilterDescriptorBase();

        public OperatorValueFilterDescriptorBase Filter2 { get; private set; } = new OperatorValueFilterDescriptorBase();

        public FilterCompositionLogicalOperator LogicalOperator { get; set; }

        public void AddDistinctValue(object value)
        {
            if (!distinctValues.Contains(value))
                distinctValues.Add(value);
        }

        internal void Clear()
        {
            distinctValues.Clear();
            Filter1 = new OperatorValueFilterDescriptorBase();
            Filter2 = new OperatorValueFilterDescriptorBase();
            LogicalOperator = FilterCompositionLogicalOperator.And;
        }
    }
}

namespace Telerik.Windows.Data
{
    public interface ISortDescriptor
    {
    }

    public interface IGroupDescriptor
    {
    }

    public interface IFilterDescriptor
    {
    }

    /// <summary>
    /// Telerik's FilterOperator also has comparison and text operators such as IsLessThan, Contains
    /// and StartsWith; only IsEqualTo is defined here.
    /// </summary>
    public enum FilterOperator
    {
        IsEqualTo,
    }

    /// <summary>
    /// Telerik's FilterCompositionLogicalOperator also has Or; only And is defined here.
    /// </summary>
    public enum FilterCompositionLogicalOperator
    {
        And,
    }

    /// <summary>A descriptor collection whose change notifications can be held back for a batch.</summary>
    public class DescriptorCollection<T> : ObservableCollection<T>
    {
        private int suspended;

        internal event Action NotificationsResumed;

        internal bool IsSuspended => suspended > 0;

        /// <summary>
        /// CollectionChanged still fires for each change while suspended, unlike Telerik's
        /// descriptor collections, which hold the notifications back. Only the grid's own sorting
        /// and grouping waits, and it runs once when ResumeNotifications brings the count back to
        /// zero.
        /// </summary>
        public void SuspendNotifications()
        {
            suspended++;
        }

        public void ResumeNotifications()
        {
            if (suspended > 0 && --suspended == 0)
                NotificationsResumed?.Invoke();
        }
    }
}
