using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Telerik.Windows.Data;
using Telerik.Windows.Persistence.Services;

/// <summary>
/// Saves and restores a RadGridView layout as custom properties. Each property name picks one list
/// of setting objects, and ProvideValue and RestoreValue must agree on every name and list type.
/// </summary>
public sealed class GridViewPersistenceProvider : ICustomPropertyProvider, IPersistenceProvider
{
	public CustomPropertyInfo[] GetCustomProperties()
	{
		// The CLR type paired with each name is the list type that ProvideValue returns for it and
		// RestoreValue casts back to.
		return new CustomPropertyInfo[]
		{
			new CustomPropertyInfo(StringTable.ale(-1919775680), typeof(List<r>)),
			new CustomPropertyInfo(StringTable.ale(-1919775658), typeof(List<cn>)),
			new CustomPropertyInfo(StringTable.ale(-1919775636), typeof(List<iy>)),
			new CustomPropertyInfo(StringTable.ale(-1919775621), typeof(List<ga>))
		};
	}

	/// <summary>
	/// Runs before saved values are applied. Sorts and groups are cleared first, so restoring
	/// replaces them and does not add to them.
	/// </summary>
	public void InitializeObject(object context)
	{
		if (context is RadGridView)
		{
			RadGridView radGridView = context as RadGridView;
			radGridView.SortDescriptors.Clear();
			radGridView.GroupDescriptors.Clear();
			(from column in radGridView.Columns.OfType<GridViewColumn>()
			where column.UniqueName.StartsWith("RecordInSession") || column.UniqueName.StartsWith("PresetIndex") || column.UniqueName.StartsWith("LogPresetId") || column.UniqueName.StartsWith("Id") || column.UniqueName.StartsWith("sessionid") || column.UniqueName.StartsWith("RowState")
			select column).ToList<GridViewColumn>().ForEach(delegate(GridViewColumn column)
			{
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
		// The context must be a RadGridView. The as-cast gives null for anything else.
		RadGridView radGridView = context as RadGridView;
		string name = customPropertyInfo.Name;
		if (name == StringTable.ale(-1919775680))
		{
			List<r> list = new List<r>();
			// Every column is stored, including hidden ones, so restoring can set order and width
			// by unique name.
			foreach (GridViewColumn gridViewColumn in radGridView.Columns)
			{
				r columnSetting = new r();
				columnSetting.nu(gridViewColumn.UniqueName);
				columnSetting.nu(gridViewColumn.DisplayIndex);
				columnSetting.nu(gridViewColumn.Width);
				list.Add(columnSetting);
			}
			return list;
		}
		if (name == StringTable.ale(-1919775658))
		{
			List<cn> list2 = new List<cn>();
			// The foreach casts each descriptor, so every sort descriptor must be a
			// ColumnSortDescriptor.
			foreach (ColumnSortDescriptor columnSortDescriptor in radGridView.SortDescriptors)
			{
				cn sortSetting = new cn();
				sortSetting.abb(columnSortDescriptor.Column.UniqueName);
				sortSetting.abb(columnSortDescriptor.SortDirection);
				list2.Add(sortSetting);
			}
			return list2;
		}
		if (name == StringTable.ale(-1919775636))
		{
			List<iy> list3 = new List<iy>();
			foreach (ColumnGroupDescriptor columnGroupDescriptor in radGridView.GroupDescriptors)
			{
				iy groupSetting = new iy();
				groupSetting.bcx(columnGroupDescriptor.Column.UniqueName);
				groupSetting.bcx(columnGroupDescriptor.SortDirection);
				list3.Add(groupSetting);
			}
			return list3;
		}
		// Any name other than the four handled here yields null.
		if (!(name == StringTable.ale(-1919775621)))
		{
			return null;
		}
		List<ga> list4 = new List<ga>();
		foreach (IColumnFilterDescriptor columnFilterDescriptor in radGridView.FilterDescriptors)
		{
			ga filterSetting = new ga();
			filterSetting.atw(columnFilterDescriptor.Column.UniqueName);
			filterSetting.cnf().AddRange(columnFilterDescriptor.DistinctFilter.DistinctValues);
			// Only active field filters are stored. An inactive one stays null, and RestoreValue
			// skips a null filter.
			if (columnFilterDescriptor.FieldFilter.Filter1.IsActive)
			{
				filterSetting.atw(new dm());
				filterSetting.cng().amg(columnFilterDescriptor.FieldFilter.Filter1.Operator);
				filterSetting.cng().Value = columnFilterDescriptor.FieldFilter.Filter1.Value;
				filterSetting.cng().amg(columnFilterDescriptor.FieldFilter.Filter1.IsCaseSensitive);
			}
			// The logical operator is saved even when neither field filter is active.
			filterSetting.atw(columnFilterDescriptor.FieldFilter.LogicalOperator);
			if (columnFilterDescriptor.FieldFilter.Filter2.IsActive)
			{
				filterSetting.atx(new dm());
				filterSetting.atx().amg(columnFilterDescriptor.FieldFilter.Filter2.Operator);
				filterSetting.atx().Value = columnFilterDescriptor.FieldFilter.Filter2.Value;
				filterSetting.atx().amg(columnFilterDescriptor.FieldFilter.Filter2.IsCaseSensitive);
			}
			list4.Add(filterSetting);
		}
		return list4;
	}

	public void RestoreValue(CustomPropertyInfo customPropertyInfo, object context, object value)
	{
		RadGridView radGridView = context as RadGridView;
		string name = customPropertyInfo.Name;
		if (name == StringTable.ale(-1919775680))
		{
			foreach (r columnSetting in value as List<r>)
			{
				GridViewColumn gridViewColumn = radGridView.Columns[columnSetting.nu()];
				gridViewColumn.DisplayIndex = columnSetting.cjq();
				gridViewColumn.Width = columnSetting.cjr();
			}
			return;
		}
		if (name == StringTable.ale(-1919775658))
		{
			// Notifications are suspended so the collection reports the whole batch once, not once
			// per Add.
			radGridView.SortDescriptors.SuspendNotifications();
			radGridView.SortDescriptors.Clear();
			foreach (cn sortSetting in value as List<cn>)
			{
				GridViewColumn column = radGridView.Columns[sortSetting.abb()];
				radGridView.SortDescriptors.Add(new ColumnSortDescriptor
				{
					Column = column,
					SortDirection = sortSetting.clq()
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
			// Filters are cleared column by column, and only where a filter is active.
			// FilterDescriptors itself is never cleared as a whole.
			radGridView.FilterDescriptors.SuspendNotifications();
			foreach (GridViewColumn gridViewColumn2 in radGridView.Columns)
			{
				if (gridViewColumn2.ColumnFilterDescriptor.IsActive)
				{
					gridViewColumn2.ClearFilters();
				}
			}
			foreach (ga filterSetting in value as List<ga>)
			{
				IColumnFilterDescriptor columnFilterDescriptor = radGridView.Columns[filterSetting.atw()].ColumnFilterDescriptor;
				foreach (object distinctValue in filterSetting.cnf())
				{
					columnFilterDescriptor.DistinctFilter.AddDistinctValue(distinctValue);
				}
				// A null entry means Filter1 was inactive when saved. The column keeps whatever
				// ClearFilters left.
				if (filterSetting.cng() != null)
				{
					columnFilterDescriptor.FieldFilter.Filter1.Operator = filterSetting.cng().amg();
					columnFilterDescriptor.FieldFilter.Filter1.Value = filterSetting.cng().Value;
					columnFilterDescriptor.FieldFilter.Filter1.IsCaseSensitive = filterSetting.cng().clx();
				}
				columnFilterDescriptor.FieldFilter.LogicalOperator = filterSetting.cnh();
				if (filterSetting.atx() != null)
				{
					columnFilterDescriptor.FieldFilter.Filter2.Operator = filterSetting.atx().amg();
					columnFilterDescriptor.FieldFilter.Filter2.Value = filterSetting.atx().Value;
					columnFilterDescriptor.FieldFilter.Filter2.IsCaseSensitive = filterSetting.atx().clx();
				}
			}
			radGridView.FilterDescriptors.ResumeNotifications();
			return;
		}
		// This point is reached only for the grouping name.
		radGridView.GroupDescriptors.SuspendNotifications();
		radGridView.GroupDescriptors.Clear();
		foreach (iy groupSetting in value as List<iy>)
		{
			GridViewColumn column2 = radGridView.Columns[groupSetting.bcx()];
			radGridView.GroupDescriptors.Add(new ColumnGroupDescriptor
			{
				Column = column2,
				SortDirection = groupSetting.cov()
			});
		}
		radGridView.GroupDescriptors.ResumeNotifications();
	}
}
