using System;
using System.Collections.Generic;
using System.ComponentModel;
using Telerik.Windows.Controls;
using Telerik.Windows.Data;

// The grid layout settings that GridViewPersistenceProvider saves and restores, one list per
// custom property: columns (r), sorts (cn), groups (iy) and filters (ga, with field filters dm).

/// <summary>A column: unique name, display index and width.</summary>
[Serializable]
internal sealed class r
{
    private string uniqueName;
    private int displayIndex;
    private GridViewLength width;

    public void SetUniqueName(string value) { uniqueName = value; }

    public void SetDisplayIndex(int value) { displayIndex = value; }

    public void SetWidth(GridViewLength value) { width = value; }

    public string GetUniqueName() { return uniqueName; }

    public int GetDisplayIndex() { return displayIndex; }

    public GridViewLength GetWidth() { return width; }
}

/// <summary>A sort: column unique name and direction.</summary>
[Serializable]
internal sealed class cn
{
    private string columnName;
    private ListSortDirection sortDirection;

    public void SetColumnName(string value) { columnName = value; }

    public void SetSortDirection(ListSortDirection value) { sortDirection = value; }

    public string GetColumnName() { return columnName; }

    public ListSortDirection GetSortDirection() { return sortDirection; }
}

/// <summary>A group: column unique name and direction.</summary>
[Serializable]
internal sealed class iy
{
    private string columnName;
    private ListSortDirection? sortDirection;

    public void SetColumnName(string value) { columnName = value; }

    public void SetSortDirection(ListSortDirection? value) { sortDirection = value; }

    public string GetColumnName() { return columnName; }

    public ListSortDirection? GetSortDirection() { return sortDirection; }
}

/// <summary>A column filter: unique name, distinct values, two field filters and their operator.</summary>
[Serializable]
internal sealed class ga
{
    private string columnName;
    private readonly List<object> distinctValues = new List<object>();
    private dm filter1;
    private dm filter2;
    private FilterCompositionLogicalOperator logicalOperator;

    public void SetColumnName(string value) { columnName = value; }

    public void SetFilter1(dm value) { filter1 = value; }

    public void SetLogicalOperator(FilterCompositionLogicalOperator value) { logicalOperator = value; }

    public void SetFilter2(dm value) { filter2 = value; }

    public string GetColumnName() { return columnName; }

    public List<object> GetDistinctValues() { return distinctValues; }

    public dm GetFilter1() { return filter1; }

    public dm GetFilter2() { return filter2; }

    public FilterCompositionLogicalOperator GetLogicalOperator() { return logicalOperator; }
}

/// <summary>A field filter: operator, value and case sensitivity.</summary>
[Serializable]
internal sealed class dm
{
    private FilterOperator filterOperator;
    private bool isCaseSensitive;

    public object Value { get; set; }

    public void SetOperator(FilterOperator value) { filterOperator = value; }

    public void SetIsCaseSensitive(bool value) { isCaseSensitive = value; }

    public FilterOperator GetOperator() { return filterOperator; }

    public bool GetIsCaseSensitive() { return isCaseSensitive; }
}
