/*
 * Builds a list of deferred reads, one for each DeviceInfo element whose ToUpdate flag is set,
 * then runs them in order and reports progress after each. Each read sends its command through the
 * base class's transceiver and stores the typed value that its lambda takes from the response.
 * Elements are updated in place on the DeviceInfo passed in.
 */
using System;
using System.Collections.Generic;
using ZenraTo.Commands;
using ZenraTo.Responses;

namespace ZenraTo.Operations
{
    /// <summary>
    /// Reads from the device every element of DeviceInfo whose ToUpdate flag is set. An element
    /// the device answers with a NACK is left invalid; the others get the value read.
    /// </summary>
    public class UpdateDeviceInfo : Operation
    {
        public DeviceInfo DeviceInfo { get; private set; }

        public UpdateDeviceInfo(PacketStream stream, DeviceInfo deviceInfo)
            : base(stream)
        {
            if (deviceInfo == null)
            {
                throw new ArgumentNullException("deviceInfo");
            }
            DeviceInfo = deviceInfo;
        }

        protected override void RunOperation()
        {
            var info = DeviceInfo;
            // The reads are collected before any command is sent, so their count is known and each
            // finished read can become a percentage. They run in the order they were added.
            var reads = new List<Action>();
            Add(reads, info.BootloaderVersion, new GetVersionCommand(), r => ((GetBootloaderVersionResponse)r).GetVersion());
            Add(reads, info.ID, new GetDeviceIDCommand(), r => ((GetDeviceIDResponse)r).GetDeviceID());
            Add(reads, info.HWRevision, new GetHardwareRevisionCommand(), r => ((GetHWRevisionResponse)r).GetHWRevision());
            Add(reads, info.InitDateTime, new GetInitDateTimeCommand(), r => ((GetInitDateTimeResponse)r).GetInitDateTime());
            Add(reads, info.SerialNumber, new GetSerialNumberCommand(), r => ((GetSerialNumberResponse)r).GetSerialNumber());
            Add(reads, info.DeviceName, new GetDeviceNameCommand(), r => ((GetDeviceNameResponse)r).GetDeviceName());
            Add(reads, info.ICID, new GetICIDCommand(), r => ((GetICIDResponse)r).GetICID());
            Add(reads, info.NameEx, new GetDeviceNameExtendedCommand(), r => ((GetDeviceNameExResponse)r).GetDeviceNameEx());
            Add(reads, info.IsInitialized, new IsDeviceInitializedCommand(), r => ((IsDeviceInitializedResponse)r).GetIsDeviceInitialized());
            Add(reads, info.ValidFirmwarePresent, new IsUserFirmwareValidCommand(), r => ((GetIsUserFwValidResponse)r).GetIsUserFwValid());
            Add(reads, info.OscInfo, new GetOscInfoCommand(), r => ((GetOscInfoResponse)r).GetOscInfo());
            Add(reads, info.MinFwVersion, new GetMinFirmwareVersionCommand(), r => ((GetMinFwVersionResponse)r).GetMinFwVer());
            Add(reads, info.FwInfo, new GetFirmwareInfoCommand(), r => ((GetFwInfoResponse)r).GetFwInfo());

            for (int i = 0; i < reads.Count; i++)
            {
                reads[i]();
                // With 13 reads, the first reports 100/13 = 7 percent and the last 1300/13 = 100.
                // When no element is flagged, the list is empty and the loop never divides.
                OnProgressUpdate((i + 1) * 100 / reads.Count);
            }
        }

        private void Add<T>(List<Action> reads, DeviceInfoElement<T> element, DeviceCommand command, Func<DeviceResponse, T> getValue)
        {
            // An element whose ToUpdate is false gets no read, so its Value and IsValid stay as
            // they were.
            if (!element.ToUpdate)
            {
                return;
            }
            reads.Add(() =>
            {
                var response = commandTransceiver.SendCommandAndReceiveResponse(command);
                // A NACK sets IsValid to false but leaves the old Value in place. The cast in
                // getValue throws InvalidCastException if the response is of another type.
                element.IsValid = response.IsAck;
                if (response.IsAck)
                {
                    element.Value = getValue(response);
                }
            });
        }
    }
}
