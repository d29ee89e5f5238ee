using FTD2XX_NET;
using MidaRo.VehicleInterfaceWrappers.ELM327;

/// <summary>
/// Finds FTDI devices connected via USB and the COM ports assigned to them.
/// </summary>
internal sealed class FtdiDeviceLocator
{
    /// <summary>
    /// Gets an array of info nodes for all FT245s connected via USB, including ones
    /// we cannot connect to
    /// </summary>
    /// <returns>The array describing devices if any devices are found.</returns>
    public static FTDI.FT_DEVICE_INFO_NODE[] GetDevices()
    {
        FTDI tempFT245 = new FTDI();
        uint nodeNum = 0;
        // The count is read first to size the array that GetDeviceList fills.
        ThrowIfFailed(tempFT245.GetNumberOfDevices(ref nodeNum), "Could not get the number of devices.");
        if (nodeNum > 0)
        {
            FTDI.FT_DEVICE_INFO_NODE[] nodes = new FTDI.FT_DEVICE_INFO_NODE[nodeNum];
            ThrowIfFailed(tempFT245.GetDeviceList(nodes), "Could not get the list of devices.");
            return nodes;
        }
        else
        {
            // When no devices are found, an empty array is returned rather than null, so callers
            // can loop over the result without a check.
            return new FTDI.FT_DEVICE_INFO_NODE[0];
        }
    }

    /// <summary>
    /// Gets the COM port of the device with the given serial number and sets its latency timer.
    /// </summary>
    public static string GetComPortName(string serialNumber)
    {
        FTDI device = new FTDI();
        ThrowIfFailed(device.OpenBySerialNumber(serialNumber), "Could not open the device with serial number " + serialNumber);
        try
        {
            string comPort;
            ThrowIfFailed(device.GetCOMPort(out comPort), "Could not get the COM port.");
            if (string.IsNullOrEmpty(comPort))
            {
                throw new FTDIException("No COM port is assigned to the device with serial number " + serialNumber);
            }
            // The latency is set only after a COM port is found, so a device with no port is never
            // changed.
            ThrowIfFailed(device.SetLatency(1), "Could not set the latency timer.");
            return comPort;
        }
        finally
        {
            // The device is closed even when an earlier step throws. A failed close throws here as
            // well and replaces any exception already in flight.
            ThrowIfFailed(device.Close(), "Could not close the device.");
        }
    }

    private static void ThrowIfFailed(FTDI.FT_STATUS status, string message)
    {
        if (status != FTDI.FT_STATUS.FT_OK)
        {
            // A null or empty message is replaced with a default so the exception text is never
            // blank.
            if (string.IsNullOrEmpty(message))
            {
                message = "FTDI call failed.";
            }
            throw new FTDIException(message + " (status: " + status.ToString() + ")", status);
        }
    }
}
