/*
 * A Telerik RadGridView subclass that shows an editable two-dimensional table from an
 * ITableEditSurface and applies bulk edit commands to the selected cells. Assigning TableData
 * rebuilds the columns: column 0 holds each row's axis label, and value column k is bound to
 * Values[k-1] of every row. The mouse and keyboard handlers add whole rows, whole columns or every
 * value cell to the selection, and they steer the current cell away from disabled or read-only
 * cells. The class-wide commands turn a cell's display index back into a Values index, display
 * index minus one, and run each edit between TableData.BeginUpdate and EndUpdate.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using MidaRo.FrontEnd.TuneEditor;
using MidaRo.FrontEnd.TuneEditor.Controls;

namespace Views
{
	/// <summary>
	/// A special DataGrid for the TuneEditor.
	/// </summary>
	internal sealed class TuneGridView : RadGridView
	{
		public static readonly DependencyProperty VerticalAxisTitleProperty = DependencyProperty.Register("VerticalAxisTitle", typeof(string), typeof(TuneGridView));

		/// <summary>
		/// The change callback rebuilds the grid each time a new surface is assigned; the default
		/// is null.
		/// </summary>
		public static readonly DependencyProperty TableDataProperty = DependencyProperty.Register("TableData", typeof(ITableEditSurface), typeof(TuneGridView), new UIPropertyMetadata(null, TableDataChanged));

		/// <summary>
		/// The step added by IncreaseValue and subtracted by DecreaseValue; with the default of 1,
		/// a value of 10.5 becomes 11.5 or 9.5.
		/// </summary>
		public static readonly DependencyProperty SummationDeltaProperty = DependencyProperty.Register("SummationDelta", typeof(float), typeof(TuneGridView), new FrameworkPropertyMetadata(1f, FrameworkPropertyMetadataOptions.None));

		/// <summary>
		/// The factor used by MultiplyValue; with the default of 1.1, a value of 20 becomes 22.
		/// </summary>
		public static readonly DependencyProperty MultiplierProperty = DependencyProperty.Register("Multiplier", typeof(float), typeof(TuneGridView), new FrameworkPropertyMetadata(1.1f, FrameworkPropertyMetadataOptions.None));

		/// <summary>
		/// The value that WriteValue stores in every selected cell, unchanged; the default is 1.
		/// </summary>
		public static readonly DependencyProperty DirectValueProperty = DependencyProperty.Register("DirectValue", typeof(float), typeof(TuneGridView), new UIPropertyMetadata(1f));

		public string VerticalAxisTitle
		{
			get
			{
				return (string)GetValue(VerticalAxisTitleProperty);
			}
			set
			{
				SetValue(VerticalAxisTitleProperty, value);
			}
		}

		public ITableEditSurface TableData
		{
			get
			{
				return (ITableEditSurface)GetValue(TableDataProperty);
			}
			set
			{
				SetValue(TableDataProperty, value);
			}
		}

		/// <summary>
		/// Only a non-null new surface triggers a rebuild, so setting TableData to null leaves the
		/// previous columns and rows on screen.
		/// </summary>
		private static void TableDataChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
			ITableEditSurface td;
			TuneGridView grid = (TuneGridView)obj;
			if ((td = e.NewValue as ITableEditSurface) != null)
			{
				grid.UpdateTable(td);
			}
		}

		public float SummationDelta
		{
			get
			{
				return (float)GetValue(SummationDeltaProperty);
			}
			set
			{
				SetValue(SummationDeltaProperty, value);
			}
		}

		public float Multiplier
		{
			get
			{
				return (float)GetValue(MultiplierProperty);
			}
			set
			{
				SetValue(MultiplierProperty, value);
			}
		}

		public float DirectValue
		{
			get
			{
				return (float)GetValue(DirectValueProperty);
			}
			set
			{
				SetValue(DirectValueProperty, value);
			}
		}

		/// <summary>
		/// Select All is rebound so that Ctrl+A goes through SelectAllValueCells, which leaves out
		/// the axis-label column.
		/// </summary>
		public TuneGridView()
		{
			base.CellLoaded += CellLoaded;
			base.SelectedCellsChanging += SelectedCellsChanging;
			base.PreviewKeyDown += new KeyEventHandler(TuneGridView_PreviewKeyDown);
			base.CommandBindings.Add(new CommandBinding(ApplicationCommands.SelectAll, ApplicationCommandsSelectAll));
		}

		/// <summary>
		/// Class command bindings are registered once for the type, so every instance answers these
		/// commands. WriteValue and the increase, decrease and multiply commands need any
		/// selection. ResetValue needs a selected value that differs from its reference. The three
		/// interpolations need at least three selected cells.
		/// </summary>
		static TuneGridView()
		{
			CommandManager.RegisterClassCommandBinding(typeof(TuneGridView), new CommandBinding(TuneEditorDataGridCommands.IncreaseValue, new ExecutedRoutedEventHandler(IncreaseValueExecuted), new CanExecuteRoutedEventHandler(ValueOperationCanExecute)));
			CommandManager.RegisterClassCommandBinding(typeof(TuneGridView), new CommandBinding(TuneEditorDataGridCommands.DecreaseValue, new ExecutedRoutedEventHandler(DecreaseValueExecuted), new CanExecuteRoutedEventHandler(ValueOperationCanExecute)));
			CommandManager.RegisterClassCommandBinding(typeof(TuneGridView), new CommandBinding(TuneEditorDataGridCommands.MultiplyValue, new ExecutedRoutedEventHandler(ModifyValueExecuted), new CanExecuteRoutedEventHandler(ValueOperationCanExecute)));
			CommandManager.RegisterClassCommandBinding(typeof(TuneGridView), new CommandBinding(TuneEditorDataGridCommands.WriteValue, new ExecutedRoutedEventHandler(WriteValueExecuted), new CanExecuteRoutedEventHandler(ValueOperationCanExecute)));
			CommandManager.RegisterClassCommandBinding(typeof(TuneGridView), new CommandBinding(TuneEditorDataGridCommands.ResetValue, new ExecutedRoutedEventHandler(ResetValueExecuted), new CanExecuteRoutedEventHandler(ModifyReferenceValueCanExecute)));
			CommandManager.RegisterClassCommandBinding(typeof(TuneGridView), new CommandBinding(TuneEditorDataGridCommands.InterpolateHorizontally, new ExecutedRoutedEventHandler(InterpolateHorizontallyExecuted), new CanExecuteRoutedEventHandler(InterpolateCanExecute)));
			CommandManager.RegisterClassCommandBinding(typeof(TuneGridView), new CommandBinding(TuneEditorDataGridCommands.InterpolateVertically, new ExecutedRoutedEventHandler(InterpolateVerticallyExecuted), new CanExecuteRoutedEventHandler(InterpolateCanExecute)));
			CommandManager.RegisterClassCommandBinding(typeof(TuneGridView), new CommandBinding(TuneEditorDataGridCommands.Interpolate2D, new ExecutedRoutedEventHandler(InterpolateBilinearExecuted), new CanExecuteRoutedEventHandler(InterpolateCanExecute)));
		}

		/// <summary>
		/// PreviewKeyDown runs before the grid's own key handling, and setting Handled stops that
		/// handling for the keys caught here. Enter moves down like Down, Tab moves right and
		/// Shift+Tab moves left. Other keys and modifier combinations reach the grid unchanged.
		/// </summary>
		private void TuneGridView_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if ((e.Key == Key.Down && e.KeyboardDevice.Modifiers == ModifierKeys.None) || (e.Key == Key.Return && e.KeyboardDevice.Modifiers == ModifierKeys.None))
			{
				ExecuteCommand(RadGridViewCommands.MoveDown);
				e.Handled = true;
			}
			else if (e.Key == Key.Up && e.KeyboardDevice.Modifiers == ModifierKeys.None)
			{
				ExecuteCommand(RadGridViewCommands.MoveUp);
				e.Handled = true;
			}
			else if ((e.Key == Key.Left && e.KeyboardDevice.Modifiers == ModifierKeys.None) || (e.Key == Key.Tab && e.KeyboardDevice.Modifiers == ModifierKeys.Shift))
			{
				ExecuteCommand(RadGridViewCommands.MoveLeft);
				e.Handled = true;
			}
			else if ((e.Key == Key.Right && e.KeyboardDevice.Modifiers == ModifierKeys.None) || (e.Key == Key.Tab && e.KeyboardDevice.Modifiers == ModifierKeys.None))
			{
				ExecuteCommand(RadGridViewCommands.MoveRight);
				e.Handled = true;
			}
		}

		/// <summary>
		/// The current cell is read before and after the move. If the move lands on a disabled cell
		/// or a read-only column, focus returns to the previous cell. If there was no previous
		/// cell, nothing is refocused.
		/// </summary>
		private void ExecuteCommand(ICommand command)
		{
			GridViewCell oldCell = base.CurrentCell;
			command.Execute(null);
			GridViewCell newCell = base.CurrentCell;
			if (newCell != null)
			{
				// The check is skipped when the move leaves no current cell.
				if (!newCell.IsEnabled || newCell.Column.IsReadOnly)
				{
					oldCell?.Focus();
				}
			}
			// Deferred through the dispatcher so it runs after the grid has finished handling the
			// move. It adds every visible value cell to the selection.
			base.Dispatcher.BeginInvoke((Action)delegate
			{
				SelectAllValueCells();
			}, Array.Empty<object>());
		}

		private void ApplicationCommandsSelectAll(object sender, ExecutedRoutedEventArgs e)
		{
			SelectAllValueCells();
		}

		/// <summary>
		/// The column loop starts at 1 to skip the axis-label column. Hidden columns are left out
		/// so that cells from an earlier, wider table are never selected. The Contains check
		/// prevents duplicates, and the existing selection is not cleared, so the call only adds
		/// cells. Focus is taken so that keyboard commands reach this grid.
		/// </summary>
		private void SelectAllValueCells()
		{
			int j;
			foreach (object item in base.Items)
			{
				for (j = 1; j < base.Columns.Count; j++)
				{
					if (base.Columns[j].IsVisible)
					{
						GridViewCellInfo cellInfo = new GridViewCellInfo(item, base.Columns[j], this);
						if (!base.SelectedCells.Contains(cellInfo))
						{
							base.SelectedCells.Add(cellInfo);
						}
					}
				}
			}
			Focus();
		}

		/// <summary>
		/// Any selection change that adds the current cell is cancelled as a whole, including the
		/// other cells it would have added.
		/// </summary>
		private void SelectedCellsChanging(object sender, GridViewSelectedCellsChangingEventArgs e)
		{
			if (e.AddedCells.Any((GridViewCellInfo c) => c.IsCurrent))
			{
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Header cells of any column get a mouse-up handler, and data cells in display column 0
		/// (the row labels) get a preview mouse-down handler. handledEventsToo makes the handlers
		/// run even after the grid has marked the event handled.
		/// </summary>
		private void CellLoaded(object sender, CellEventArgs e)
		{
			// A loaded or recycled cell keeps no handler from an earlier load.
			e.Cell.RemoveHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(HeaderCellMouseLeftButtonUp));
			e.Cell.RemoveHandler(UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(TheCellMouseLeftButtonDown));
			if (e.Cell is GridViewHeaderCell && e.Cell.Column != null)
			{
				e.Cell.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(HeaderCellMouseLeftButtonUp), handledEventsToo: true);
			}
			else if (e.Cell is GridViewCell && e.Cell.Column.DisplayIndex == 0)
			{
				e.Cell.AddHandler(UIElement.PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(TheCellMouseLeftButtonDown), handledEventsToo: true);
			}
		}

		/// <summary>
		/// Clicking a row's label cell adds every visible value cell of that row to the selection.
		/// Marking the preview event handled keeps the grid from treating the click as a normal
		/// click on the label cell.
		/// </summary>
		private void TheCellMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			GridViewCell cell = (GridViewCell)sender;
			for (int j = 1; j < base.Columns.Count; j++)
			{
				// Hidden columns left over from a wider table are skipped.
				if (!base.Columns[j].IsVisible)
				{
					continue;
				}
				GridViewCellInfo cellInfo = new GridViewCellInfo(((RadRowItem)cell.ParentRow).Item, base.Columns[j], this);
				if (!base.SelectedCells.Contains(cellInfo))
				{
					base.SelectedCells.Add(cellInfo);
				}
			}
			Focus();
			e.Handled = true;
		}

		/// <summary>
		/// The label column's header selects all value cells. Any other header adds that column's
		/// cell in every row, without clearing the existing selection.
		/// </summary>
		private void HeaderCellMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			GridViewHeaderCell cell = (GridViewHeaderCell)sender;
			if (cell.Column.DisplayIndex == 0)
			{
				SelectAllValueCells();
				return;
			}
			foreach (object item in base.Items)
			{
				GridViewCellInfo cellInfo = new GridViewCellInfo(item, cell.Column, this);
				if (!base.SelectedCells.Contains(cellInfo))
				{
					base.SelectedCells.Add(cellInfo);
				}
			}
			Focus();
		}

		/// <summary>
		/// The rows are detached first so that columns can be shown, hidden or added while no rows
		/// are bound. Surplus columns are reused by hiding them rather than removing them. Every
		/// visible value column then gets its header binding and number format from the new table,
		/// and the rows are attached again only at the end.
		/// </summary>
		private void UpdateTable(ITableEditSurface table)
		{
			base.ItemsSource = null;
			// One label column plus one column per header value: 16 header values need 17 columns,
			// indices 0 to 16.
			int headerColumnCount = table.HeaderValues.Length + 1;
			// Example: the grid has 20 columns and the new table needs 17, so columns 0 to 16 are
			// shown and columns 17 to 19 are hidden.
			if (base.Columns.Count >= headerColumnCount)
			{
				for (int j = 0; j < base.Columns.Count; j++)
				{
					bool isVisible = j < headerColumnCount;
					if (base.Columns[j].IsVisible != isVisible)
					{
						base.Columns[j].IsVisible = isVisible;
					}
				}
			}
			else
			{
				// TryFindResource returns null for a missing key, and a Style based on null has no
				// base style, so a missing resource only loses styling.
				Style valueCellStyle = (Style)TryFindResource("ValueCellStyle");
				object tooltipBinding = TryFindResource("ValueTooltipBinding");
				IValueConverter deltaToFontWeightConverter = (IValueConverter)TryFindResource("ValueCompareWithRefConverter");
				// Columns hidden for a narrower table shown before are all needed now.
				for (int j = 0; j < base.Columns.Count; j++)
				{
					base.Columns[j].IsVisible = true;
				}
				// Example: the grid has 10 columns and 17 are needed, so columns 10 to 16 are
				// created and bound to Values[9] through Values[15].
				for (int k = base.Columns.Count; k < headerColumnCount; k++)
				{
					GridViewDataColumn column = new GridViewDataColumn();
					column.ColumnGroupName = "tv";
					Binding valueBinding = new Binding($"Values[{k - 1}].ConvertedValue");
					// An exception thrown by the ConvertedValue setter becomes a validation error
					// on the cell instead of propagating.
					valueBinding.ValidatesOnExceptions = true;
					column.DataMemberBinding = valueBinding;
					// Each column gets its own cell style because the style's bindings carry that
					// column's Values index. The style sets font weight from
					// IsDifferentFromReference through the converter, plus the tooltip, the
					// context menu and the background colour.
					Style cellStyle = new Style(typeof(GridViewCell), valueCellStyle);
					Binding fontweightBind = new Binding($"Values[{k - 1}].IsDifferentFromReference");
					fontweightBind.Converter = deltaToFontWeightConverter;
					cellStyle.Setters.Add(new Setter(Control.FontWeightProperty, fontweightBind));
					Binding tooltipBind = new Binding($"Values[{k - 1}].ToolTipText");
					cellStyle.Setters.Add(new Setter(FrameworkElement.ToolTipProperty, tooltipBind));
					cellStyle.Setters.Add(new Setter(FrameworkElement.ContextMenuProperty, tooltipBinding));
					Binding colorBind = new Binding($"Values[{k - 1}].HeatMapColor");
					cellStyle.Setters.Add(new Setter(Control.BackgroundProperty, colorBind));
					column.CellStyle = cellStyle;
					base.Columns.Add(column);
				}
			}
			Style axisLabelStyle = (Style)TryFindResource("AxisLabelStyle");
			IValueConverter valueAxisLabelStyleConverter = (IValueConverter)TryFindResource("ValueAxisLabelStyleConverter");
			// The loop runs over reused columns as well, since their header text and format string
			// must come from the new table.
			for (int i = 1; i < headerColumnCount; i++)
			{
				GridViewDataColumn column = (GridViewDataColumn)base.Columns[i];
				Binding headerBinding = new Binding($"HeaderValues[{i - 1}]")
				{
					Source = table
				};
				BindingOperations.SetBinding(column, Telerik.Windows.Controls.GridViewColumn.HeaderProperty, headerBinding);
				// The format string is applied to every value column.
				column.DataFormatString = table.Table.ValueStringFormat;
				Style style = new Style(typeof(GridViewHeaderCell), axisLabelStyle);
				// The axis headers are in italics while the axis differs from the reference.
				Binding valueInHeaderBinding = new Binding(nameof(ITableEditSurface.AxisXDifferentFromReference))
				{
					Source = table,
					Converter = valueAxisLabelStyleConverter
				};
				style.Setters.Add(new Setter(Control.FontStyleProperty, valueInHeaderBinding));
				column.HeaderCellStyle = style;
			}
			// When column groups exist, the axis label goes into the first group's header;
			// otherwise it goes into the label column's own header.
			if (base.ColumnGroups.Count > 0)
			{
				base.ColumnGroups[0].Header = table.AxisLabel;
			}
			else
			{
				base.Columns[0].Header = table.AxisLabel;
				// Setting the width to 0 and then back to Auto registers a change even when the
				// width is already Auto, so the label column is sized again for the new labels.
				base.Columns[0].Width = new GridViewLength(0.0);
				base.Columns[0].Width = GridViewLength.Auto;
			}
			// Attaching the rows last means they render against the finished column set.
			base.ItemsSource = table.Rows;
		}

		private static void IncreaseValueExecuted(object target, ExecutedRoutedEventArgs e)
		{
			((TuneGridView)target).IncreaseSelectedValues(e);
		}

		/// <summary>
		/// EndUpdate sits in finally so that it still runs if a value setter throws partway
		/// through. A cell whose item is not a RowDataViewModel is skipped. Display index 3 maps to
		/// Values[2].
		/// </summary>
		protected void IncreaseSelectedValues(ExecutedRoutedEventArgs e)
		{
			TableData.BeginUpdate();
			try
			{
				foreach (GridViewCellInfo cell in base.SelectedCells)
				{
					if (!(cell.Item is RowDataViewModel rowDataViewModel))
					{
						continue;
					}
					rowDataViewModel.Values[cell.Column.DisplayIndex - 1].ConvertedValue += SummationDelta;
				}
			}
			finally
			{
				TableData.EndUpdate();
			}
		}

		private static void DecreaseValueExecuted(object target, ExecutedRoutedEventArgs e)
		{
			((TuneGridView)target).DecreaseSelectedValues(e);
		}

		/// <summary>
		/// Mirrors IncreaseSelectedValues, subtracting SummationDelta from each selected value.
		/// </summary>
		protected void DecreaseSelectedValues(ExecutedRoutedEventArgs e)
		{
			TableData.BeginUpdate();
			try
			{
				foreach (GridViewCellInfo cell in base.SelectedCells)
				{
					if (!(cell.Item is RowDataViewModel rowDataViewModel))
					{
						continue;
					}
					rowDataViewModel.Values[cell.Column.DisplayIndex - 1].ConvertedValue -= SummationDelta;
				}
			}
			finally
			{
				TableData.EndUpdate();
			}
		}

		private static void ModifyValueExecuted(object target, ExecutedRoutedEventArgs e)
		{
			((TuneGridView)target).ModifyValueExecuted(e);
		}

		/// <summary>
		/// Each selected value is scaled by Multiplier; with 0.5, a value of 8 becomes 4.
		/// </summary>
		protected void ModifyValueExecuted(ExecutedRoutedEventArgs e)
		{
			TableData.BeginUpdate();
			try
			{
				foreach (GridViewCellInfo cell in base.SelectedCells)
				{
					if (!(cell.Item is RowDataViewModel rowDataViewModel))
					{
						continue;
					}
					rowDataViewModel.Values[cell.Column.DisplayIndex - 1].ConvertedValue *= Multiplier;
				}
			}
			finally
			{
				TableData.EndUpdate();
			}
		}

		private static void WriteValueExecuted(object target, ExecutedRoutedEventArgs e)
		{
			((TuneGridView)target).WriteSelectedValues(e);
		}

		/// <summary>
		/// Every selected value is overwritten with the same DirectValue.
		/// </summary>
		protected void WriteSelectedValues(ExecutedRoutedEventArgs e)
		{
			TableData.BeginUpdate();
			try
			{
				foreach (GridViewCellInfo cell in base.SelectedCells)
				{
					if (!(cell.Item is RowDataViewModel rowDataViewModel))
					{
						continue;
					}
					rowDataViewModel.Values[cell.Column.DisplayIndex - 1].ConvertedValue = DirectValue;
				}
			}
			finally
			{
				TableData.EndUpdate();
			}
		}

		private static void ResetValueExecuted(object target, ExecutedRoutedEventArgs e)
		{
			((TuneGridView)target).ResetSelectedValues(e);
		}

		/// <summary>
		/// Reset() is called on each selected value object. The command is only enabled when at
		/// least one selected value differs from its reference.
		/// </summary>
		protected void ResetSelectedValues(ExecutedRoutedEventArgs e)
		{
			TableData.BeginUpdate();
			try
			{
				foreach (GridViewCellInfo cell in base.SelectedCells)
				{
					if (!(cell.Item is RowDataViewModel rowDataViewModel))
					{
						continue;
					}
					rowDataViewModel.Values[cell.Column.DisplayIndex - 1].Reset();
				}
			}
			finally
			{
				TableData.EndUpdate();
			}
		}

		private static void InterpolateHorizontallyExecuted(object target, ExecutedRoutedEventArgs e)
		{
			((TuneGridView)target).InterpolateSelectedHorizontally(e);
		}

		/// <summary>
		/// The interpolation covers the whole rectangle that encloses the selection, even if the
		/// selection is sparse. Row bounds are passed before column bounds.
		/// </summary>
		protected void InterpolateSelectedHorizontally(ExecutedRoutedEventArgs e)
		{
			TableData.BeginUpdate();
			try
			{
				CalculateSelectedCellsBoundingBox(out var horzMin, out var horzMax, out var vertMin, out var vertMax);
				TableData.InterpolateHorizontally(vertMin, vertMax, horzMin, horzMax);
			}
			finally
			{
				TableData.EndUpdate();
			}
		}

		private static void InterpolateVerticallyExecuted(object target, ExecutedRoutedEventArgs e)
		{
			((TuneGridView)target).InterpolateVerticallyExecuted(e);
		}

		/// <summary>
		/// Same bounding-box flow as the horizontal case, but it calls InterpolateVertically.
		/// </summary>
		protected void InterpolateVerticallyExecuted(ExecutedRoutedEventArgs e)
		{
			TableData.BeginUpdate();
			try
			{
				CalculateSelectedCellsBoundingBox(out var horzMin, out var horzMax, out var vertMin, out var vertMax);
				TableData.InterpolateVertically(vertMin, vertMax, horzMin, horzMax);
			}
			finally
			{
				TableData.EndUpdate();
			}
		}

		private static void InterpolateBilinearExecuted(object target, ExecutedRoutedEventArgs e)
		{
			((TuneGridView)target).InterpolateBilinearExecuted(e);
		}

		/// <summary>
		/// Same bounding-box flow, but it calls InterpolateBilinear across both axes.
		/// </summary>
		protected void InterpolateBilinearExecuted(ExecutedRoutedEventArgs e)
		{
			TableData.BeginUpdate();
			try
			{
				CalculateSelectedCellsBoundingBox(out var horzMin, out var horzMax, out var vertMin, out var vertMax);
				TableData.InterpolateBilinear(vertMin, vertMax, horzMin, horzMax);
			}
			finally
			{
				TableData.EndUpdate();
			}
		}

		private static void ValueOperationCanExecute(object target, CanExecuteRoutedEventArgs e)
		{
			((TuneGridView)target).CanExecuteHasSelection(e);
		}

		/// <summary>
		/// Enabled when any cell is selected. Handled stops the query from routing further.
		/// </summary>
		protected void CanExecuteHasSelection(CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = base.SelectedCells != null && base.SelectedCells.Any();
			e.Handled = true;
		}

		private static void ModifyReferenceValueCanExecute(object target, CanExecuteRoutedEventArgs e)
		{
			((TuneGridView)target).CanExecuteHasChanges(e);
		}

		/// <summary>
		/// Disabled by default and enabled at the first selected value found to differ from its
		/// reference, where the loop stops. The Count check ignores cells in columns beyond the
		/// row's value list.
		/// </summary>
		protected void CanExecuteHasChanges(CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = false;
			foreach (GridViewCellInfo cell in base.SelectedCells)
			{
				RowDataViewModel rowDataViewModel = cell.Item as RowDataViewModel;
				int columnIndex = cell.Column.DisplayIndex - 1;
				if (rowDataViewModel != null && columnIndex < rowDataViewModel.Values.Count && rowDataViewModel.Values[columnIndex].IsDifferentFromReference)
				{
					e.CanExecute = true;
					break;
				}
			}
			e.Handled = true;
		}

		private static void InterpolateCanExecute(object target, CanExecuteRoutedEventArgs e)
		{
			((TuneGridView)target).CanExecuteAtLeastThreeCells(e);
		}

		/// <summary>
		/// Only counts cells: three cells in one row, or scattered anywhere, are enough.
		/// </summary>
		protected void CanExecuteAtLeastThreeCells(CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = base.SelectedCells != null && base.SelectedCells.Count >= 3;
			e.Handled = true;
		}

		/// <summary>
		/// The bounds start at opposite extremes so that the first cell sets both the minimum and
		/// the maximum. Row positions come from Array.IndexOf on TableData.Rows, and column
		/// positions are display index minus one. Example: cells in rows 2 and 5 at display indices
		/// 4 and 2 give vertical 2 to 5 and horizontal 1 to 3. With no selected cells the outputs
		/// stay at int.MaxValue and int.MinValue; the interpolation commands are only enabled with
		/// three or more cells selected.
		/// </summary>
		private void CalculateSelectedCellsBoundingBox(out int horzMin, out int horzMax, out int vertMin, out int vertMax)
		{
			horzMin = int.MaxValue;
			horzMax = int.MinValue;
			vertMin = int.MaxValue;
			vertMax = int.MinValue;
			RowDataViewModel row = null;
			int yIndex = 0;
			foreach (GridViewCellInfo cell in base.SelectedCells)
			{
				row = cell.Item as RowDataViewModel;
				yIndex = Array.IndexOf(TableData.Rows, row);
				vertMin = Math.Min(vertMin, yIndex);
				vertMax = Math.Max(vertMax, yIndex);
				int xIndex = cell.Column.DisplayIndex - 1;
				horzMin = Math.Min(horzMin, xIndex);
				horzMax = Math.Max(horzMax, xIndex);
			}
		}
	}
}
