namespace MidaRo.OBDServices.Tasks
{
    /// <summary>
    /// Settings of a firmware read (IRomRegionReader); no reader exists yet, so it holds nothing.
    /// </summary>
    public class ReadFirmwareDefinition
    {
    }

    /// <summary>
    /// Settings of a firmware write (IFirmwareWriter); no writer exists yet, so it holds nothing.
    /// </summary>
    public class WriteFirmwareDefinition
    {
    }
}
