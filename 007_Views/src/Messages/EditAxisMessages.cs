using MidaRo.Business.Data.Tunes;

/// <summary>Asks the tune editor window to open the axis editor of a 2D table.</summary>
internal sealed class EditAxis2DMessage
{
    public EditAxis2DMessage(TableData2D tableData)
    {
        TableData = tableData;
    }

    public TableData2D TableData { get; }
}

/// <summary>Asks the tune editor window to open the axes editor of a 3D table.</summary>
internal sealed class EditAxes3DMessage
{
    public EditAxes3DMessage(TableData3D tableData)
    {
        TableData = tableData;
    }

    public TableData3D TableData { get; }
}
