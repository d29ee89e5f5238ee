using System;
using System.IO;

namespace MidaRo.VehicleInterfaceWrappers
{
    /// <summary>
    /// The line to an ELM327-family adapter (USB serial, Bluetooth) that a VehicleInterface talks
    /// over. GetStream throws IOException when the line cannot be had.
    /// </summary>
    internal interface Transport : IDisposable
    {
        void Open();

        Stream GetStream();

        bool IsReliable();
    }
}
