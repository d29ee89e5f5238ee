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

    public void nu(string value) { uniqueName = value; }

    public void nu(int value) { displayIndex = value; }

    public void nu(GridViewLength value) { width = value; }

    public string nu() { return uniqueName; }

    public int cjq() { return displayIndex; }

    public GridViewLength cjr() { return width; }
}

/// <summary>A sort: column unique name and direction.</summary>
[Serializable]
internal sealed class cn
{
    private string columnName;
    private ListSortDirection sortDirection;

    public void abb(string value) { columnName = value; }

    public void abb(ListSortDirection value) { sortDirection = value; }

    public string abb() { return columnName; }

    public ListSortDirection clq() { return sortDirection; }
}

/// <summary>A group: column unique name and direction.</summary>
[Serializable]
internal sealed class iy
{
    private string columnName;
    private ListSortDirection? sortDirection;

    public void bcx(string value) { columnName = value; }

    public void bcx(ListSortDirection? value) { sortDirection = value; }

    public string bcx() { return columnName; }

    public ListSortDirection? cov() { return sortDirection; }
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

    public void atw(string value) { columnName = value; }

    public void atw(dm value) { filter1 = value; }

    public void atw(FilterCompositionLogicalOperator value) { logicalOperator = value; }

    public void atx(dm value) { filter2 = value; }

    public string atw() { return columnName; }

    public List<object> cnf() { return distinctValues; }

    public dm cng() { return filter1; }

    public dm atx() { return filter2; }

    public FilterCompositionLogicalOperator cnh() { return logicalOperator; }
}

/// <summary>A field filter: operator, value and case sensitivity.</summary>
[Serializable]
internal sealed class dm
{
    private FilterOperator filterOperator;
    private bool isCaseSensitive;

    public object Value { get; set; }

    public void amg(FilterOperator value) { filterOperator = value; }

    public void amg(bool value) { isCaseSensitive = value; }

    public FilterOperator amg() { return filterOperator; }

    public bool clx() { return isCaseSensitive; }
}
