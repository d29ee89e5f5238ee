/*
 * Saves and restores a RadGridView's layout through Telerik's persistence framework.
 * GetCustomProperties declares four named properties, each typed as a list of setting objects.
 * ProvideValue turns the grid's columns, sort, group and filter descriptors into those lists, and
 * RestoreValue applies them back to columns looked up by unique name. InitializeObject clears
 * sorting and grouping and hides columns whose names start with certain prefixes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using Telerik.Windows.Persistence.Services;

public sealed class GridViewPersistenceProvider : ICustomPropertyProvider, IPersistenceProvider
{
	/// <summary>
	/// The four names here must match the keys tested in ProvideValue and RestoreValue, and each
	/// type must be the list that those methods return or cast to.
	/// </summary>
	public CustomPropertyInfo[] GetCustomProperties()
	{
		return new CustomPropertyInfo[]
		{
			new CustomPropertyInfo(StringTable.ale(-1919775680), typeof(List<r>)),
			new CustomPropertyInfo(StringTable.ale(-1919775658), typeof(List<cn>)),
			new CustomPropertyInfo(StringTable.ale(-1919775636), typeof(List<iy>)),
			new CustomPropertyInfo(StringTable.ale(-1919775621), typeof(List<ga>))
		};
	}

	public void InitializeObject(object context)
	{
		if (context is RadGridView)
		{
			RadGridView radGridView = context as RadGridView;
			// Sorting and grouping are cleared here, but filters, widths and display order are
			// left as they are.
			radGridView.SortDescriptors.Clear();
			radGridView.GroupDescriptors.Clear();
			(from column in radGridView.Columns.OfType<GridViewColumn>()
			where column.UniqueName.StartsWith("RecordInSession") || column.UniqueName.StartsWith("PresetIndex") || column.UniqueName.StartsWith("LogPresetId") || column.UniqueName.StartsWith("Id") || column.UniqueName.StartsWith("sessionid") || column.UniqueName.StartsWith("RowState")
			select column).ToList<GridViewColumn>().ForEach(delegate(GridViewColumn column)
			{
				// Matching uses StartsWith, so the "Id" prefix also hides any column whose name
				// merely begins with those letters. Columns are hidden, not removed from the
				// Columns collection.
				column.Visibility = Visibility.Hidden;
			});
		}
	}

	public object InitializeValue(CustomPropertyInfo customPropertyInfo, object context)
	{
		return null;
	}

	public object ProvideValue(CustomPropertyInfo customPropertyInfo, object context)
	{
		// Every branch below reads from this cast, so the context must be a RadGridView.
		RadGridView radGridView = context as RadGridView;
		string name = customPropertyInfo.Name;
		if (name == StringTable.ale(-1919775680))
		{
			// One entry per column, in the order of the Columns collection, holding its unique
			// name, display index and width.
			List<r> columnSettings = new List<r>();
			foreach (GridViewColumn gridViewColumn in radGridView.Columns)
			{
				r columnSetting = new r();
				columnSetting.SetUniqueName(gridViewColumn.UniqueName);
				columnSetting.SetDisplayIndex(gridViewColumn.DisplayIndex);
				columnSetting.SetWidth(gridViewColumn.Width);
				columnSettings.Add(columnSetting);
			}
			return columnSettings;
		}
		if (name == StringTable.ale(-1919775658))
		{
			// Sort descriptors are captured in collection order, and RestoreValue adds them back
			// in that same order, so the primary sort stays first.
			List<cn> sortSettings = new List<cn>();
			foreach (ColumnSortDescriptor columnSortDescriptor in radGridView.SortDescriptors)
			{
				cn sortSetting = new cn();
				sortSetting.SetColumnName(columnSortDescriptor.Column.UniqueName);
				sortSetting.SetSortDirection(columnSortDescriptor.SortDirection);
				sortSettings.Add(sortSetting);
			}
			return sortSettings;
		}
		if (name == StringTable.ale(-1919775636))
		{
			List<iy> groupSettings = new List<iy>();
			foreach (ColumnGroupDescriptor columnGroupDescriptor in radGridView.GroupDescriptors)
			{
				iy groupSetting = new iy();
				groupSetting.SetColumnName(columnGroupDescriptor.Column.UniqueName);
				groupSetting.SetSortDirection(columnGroupDescriptor.SortDirection);
				groupSettings.Add(groupSetting);
			}
			return groupSettings;
		}
		// A name other than the four declared ones yields null.
		if (!(name == StringTable.ale(-1919775621)))
		{
			return null;
		}
		List<ga> filterSettings = new List<ga>();
		foreach (IColumnFilterDescriptor columnFilterDescriptor in radGridView.FilterDescriptors)
		{
			ga filterSetting = new ga();
			filterSetting.SetColumnName(columnFilterDescriptor.Column.UniqueName);
			// Distinct values are always copied, but each field filter is stored only when it is
			// active. An inactive one stays null in the setting.
			filterSetting.GetDistinctValues().AddRange(columnFilterDescriptor.DistinctFilter.DistinctValues);
			if (columnFilterDescriptor.FieldFilter.Filter1.IsActive)
			{
				filterSetting.SetFilter1(new dm());
				filterSetting.GetFilter1().SetOperator(columnFilterDescriptor.FieldFilter.Filter1.Operator);
				filterSetting.GetFilter1().Value = columnFilterDescriptor.FieldFilter.Filter1.Value;
				filterSetting.GetFilter1().SetIsCaseSensitive(columnFilterDescriptor.FieldFilter.Filter1.IsCaseSensitive);
			}
			// The logical operator is saved even when neither field filter is active.
			filterSetting.SetLogicalOperator(columnFilterDescriptor.FieldFilter.LogicalOperator);
			if (columnFilterDescriptor.FieldFilter.Filter2.IsActive)
			{
				filterSetting.SetFilter2(new dm());
				filterSetting.GetFilter2().SetOperator(columnFilterDescriptor.FieldFilter.Filter2.Operator);
				filterSetting.GetFilter2().Value = columnFilterDescriptor.FieldFilter.Filter2.Value;
				filterSetting.GetFilter2().SetIsCaseSensitive(columnFilterDescriptor.FieldFilter.Filter2.IsCaseSensitive);
			}
			filterSettings.Add(filterSetting);
		}
		return filterSettings;
	}

	public void RestoreValue(CustomPropertyInfo customPropertyInfo, object context, object value)
	{
		RadGridView radGridView = context as RadGridView;
		string name = customPropertyInfo.Name;
		if (name == StringTable.ale(-1919775680))
		{
			// The value must be the List<r> that ProvideValue produced, and each saved column is
			// found again by its unique name.
			foreach (r columnSetting in value as List<r>)
			{
				GridViewColumn gridViewColumn = radGridView.Columns[columnSetting.GetUniqueName()];
				gridViewColumn.DisplayIndex = columnSetting.GetDisplayIndex();
				gridViewColumn.Width = columnSetting.GetWidth();
			}
			return;
		}
		if (name == StringTable.ale(-1919775658))
		{
			// Notifications are suspended while the collection is cleared and refilled, then
			// resumed once at the end.
			radGridView.SortDescriptors.SuspendNotifications();
			radGridView.SortDescriptors.Clear();
			foreach (cn sortSetting in value as List<cn>)
			{
				GridViewColumn column = radGridView.Columns[sortSetting.GetColumnName()];
				radGridView.SortDescriptors.Add(new ColumnSortDescriptor
				{
					Column = column,
					SortDirection = sortSetting.GetSortDirection()
				});
			}
			radGridView.SortDescriptors.ResumeNotifications();
			return;
		}
		if (!(name == StringTable.ale(-1919775636)))
		{
			if (!(name == StringTable.ale(-1919775621)))
			{
				return;
			}
			// Only columns whose filter descriptor is active get ClearFilters. FilterDescriptors
			// itself is not cleared before the saved filters are applied.
			radGridView.FilterDescriptors.SuspendNotifications();
			foreach (GridViewColumn gridViewColumn in radGridView.Columns)
			{
				if (gridViewColumn.ColumnFilterDescriptor.IsActive)
				{
					gridViewColumn.ClearFilters();
				}
			}
			foreach (ga filterSetting in value as List<ga>)
			{
				IColumnFilterDescriptor columnFilterDescriptor = radGridView.Columns[filterSetting.GetColumnName()].ColumnFilterDescriptor;
				foreach (object distinctValue in filterSetting.GetDistinctValues())
				{
					columnFilterDescriptor.DistinctFilter.AddDistinctValue(distinctValue);
				}
				// A null Filter1 or Filter2 means that filter was inactive when saved, so the
				// column keeps whatever ClearFilters left.
				if (filterSetting.GetFilter1() != null)
				{
					columnFilterDescriptor.FieldFilter.Filter1.Operator = filterSetting.GetFilter1().GetOperator();
					columnFilterDescriptor.FieldFilter.Filter1.Value = filterSetting.GetFilter1().Value;
					columnFilterDescriptor.FieldFilter.Filter1.IsCaseSensitive = filterSetting.GetFilter1().GetIsCaseSensitive();
				}
				columnFilterDescriptor.FieldFilter.LogicalOperator = filterSetting.GetLogicalOperator();
				if (filterSetting.GetFilter2() != null)
				{
					columnFilterDescriptor.FieldFilter.Filter2.Operator = filterSetting.GetFilter2().GetOperator();
					columnFilterDescriptor.FieldFilter.Filter2.Value = filterSetting.GetFilter2().Value;
					columnFilterDescriptor.FieldFilter.Filter2.IsCaseSensitive = filterSetting.GetFilter2().GetIsCaseSensitive();
				}
			}
			radGridView.FilterDescriptors.ResumeNotifications();
			return;
		}
		// Group restore mirrors sort restore: suspend, clear, add descriptors in saved order, then
		// resume.
		radGridView.GroupDescriptors.SuspendNotifications();
		radGridView.GroupDescriptors.Clear();
		foreach (iy groupSetting in value as List<iy>)
		{
			GridViewColumn column = radGridView.Columns[groupSetting.GetColumnName()];
			radGridView.GroupDescriptors.Add(new ColumnGroupDescriptor
			{
				Column = column,
				SortDirection = groupSetting.GetSortDirection()
			});
		}
		radGridView.GroupDescriptors.ResumeNotifications();
	}
}
