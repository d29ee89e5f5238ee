using System;
using System.Collections.Generic;

namespace MidaRo.VehicleInterfaceWrappers
{
    /// <summary>
    /// An opened adapter that carries requests to the car and its replies back.
    /// </summary>
    public interface IVehicleInterface : IDisposable
    {
        IVehicleInterfaceDescription Description { get; }

        /// <summary>
        /// Opens the adapter and sets it up for requests sent on requestId and replies read on
        /// responseId.
        /// </summary>
        void Initialize(uint requestId, uint responseId);

        /// <summary>
        /// Sends a request and returns the first reply. The ELM327 adapters read the two numbers
        /// as (id, timeout), J2534 as (read timeout, write timeout), both in milliseconds.
        /// </summary>
        VehicleResponse PerformRequest(byte[] data, int arg1, int arg2, int? expectedResponses = null, bool busyResponses = false);

        /// <summary>
        /// Returns the next reply; throws a ReadTimeout VehicleInterfaceException when none comes.
        /// </summary>
        VehicleResponse ReadData(int timeout);

        float GetBatteryVoltage();

        VehicleInterfaceCapabilities GetCapabilities();
    }

    /// <summary>
    /// Identifies an adapter the program can open; descriptions compare equal when they stand for
    /// the same adapter.
    /// </summary>
    public interface IVehicleInterfaceDescription
    {
        string Name { get; }

        string Vendor { get; }

        VehicleInterfaceType InterfaceType { get; }
    }

    public interface IVehicleInterfaceEnumerator
    {
        IEnumerable<IVehicleInterfaceDescription> EnumerateInterfaces();
    }

    /// <summary>
    /// Decides which of the listed adapters a screen offers.
    /// </summary>
    public interface IVehicleInterfaceEnumeratorFilter
    {
        bool IsSuitableForFriendlyVehicleInterface(IVehicleInterfaceDescription description);
    }

    public enum VehicleInterfaceType
    {
        USB,
        Bluetooth,
        WiFi,
    }

    [Flags]
    public enum VehicleInterfaceCapabilities
    {
        None = 0,
        CanHandleBusyResponses = 1,
        CanSendMultiFrameMessages = 2,
        CanSendMessagesLongerThan2K = 4,
        ReliableConnection = 8,
        All = CanHandleBusyResponses | CanSendMultiFrameMessages | CanSendMessagesLongerThan2K | ReliableConnection,
    }
}
