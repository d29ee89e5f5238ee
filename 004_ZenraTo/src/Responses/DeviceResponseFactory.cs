/*
 * Turns a raw packet into a response object. It parses the packet once as a plain DeviceResponse,
 * then wraps that result in the subclass that matches its command, whose constructor applies that
 * command's own data rules. Commands with no case here go to GetExtendedDevice, which by default
 * hands back the plain response. Since the plain parse comes first, even an invalid packet is
 * wrapped by its command, and a packet too short to hold a command is dispatched with command 0.
 */
using ZenraTo.Commands;

namespace ZenraTo.Responses
{
    public class DeviceResponseFactory
    {
        public DeviceResponse PacketToResponse(byte[] packet)
        {
            // The generic parse checks the framing and the flags; the command it extracts picks
            // the case below.
            DeviceResponse genericResponse = new DeviceResponse(packet);
            DeviceResponse response = null;
            // Each case passes the already parsed response to a subclass constructor, which checks
            // the command again and may clear validity without reparsing the bytes.
            switch (genericResponse.Command)
            {
                case Commands.CommandIDs.BASE_CYREZA_CONNECT:
                    response = new ConnectResponse(genericResponse);
                    break;
                case Commands.CommandIDs.BASE_CYREZA_BL_DEVICE_ID:
                    response = new GetDeviceIDResponse(genericResponse);
                    break;
                case Commands.CommandIDs.BASE_CYREZA_BL_DEVICE_NAME:
                    response = new GetDeviceNameResponse(genericResponse);
                    break;
                case Commands.CommandIDs.BASE_CYREZA_BL_DEVICE_NAME_EX:
                    response = new GetDeviceNameExResponse(genericResponse);
                    break;
                case Commands.CommandIDs.BASE_CYREZA_GET_BL_VERSION:
                    response = new GetBootloaderVersionResponse(genericResponse);	
					break;
                case Commands.CommandIDs.BASE_CYREZA_BL_HW_REV:
                    response = new GetHWRevisionResponse(genericResponse);
                    break;
                case Commands.CommandIDs.BASE_ZENRATO_RESET:
                    response = new ResetResponse(genericResponse);
                    break;
                case Commands.CommandIDs.BASE_CYREZA_BL_INIT_DATE:
                    response = new GetInitDateTimeResponse(genericResponse);
                    break;
                case Commands.CommandIDs.BASE_CYREZA_BL_MIN_FW_VER:
                    response = new GetMinFwVersionResponse(genericResponse);
                    break;                
                case Commands.CommandIDs.BASE_CYREZA_BL_SEND_CHUNK:
                    response = new SendChunkResponse(genericResponse);
                    break;
                case Commands.CommandIDs.BASE_CYREZA_BL_FW_INFO:
                    response = new GetFwInfoResponse(genericResponse);
                    break;
                case Commands.CommandIDs.BASE_CYREZA_BL_VERSION_HISTORY:
                    response = new GetVersionHistoryResponse(genericResponse);
                    break;
                case Commands.CommandIDs.BASE_CYREZA_BL_GET_IC_ID:
                    response = new GetICIDResponse(genericResponse);
                    break;
                case Commands.CommandIDs.BASE_CYREZA_BL_SERIAL_NUMBER:
                    response = new GetSerialNumberResponse(genericResponse);
                    break;
                case Commands.CommandIDs.BASE_CYREZA_BL_IS_USER_FW_VALID:
                    response = new GetIsUserFwValidResponse(genericResponse);
                    break;
                case Commands.CommandIDs.BASE_CYREZA_BL_USER_START:
                    response = new StartUserFwResponse(genericResponse);
                    break;
                case Commands.CommandIDs.BASE_CYREZA_BL_OSC_INFO:
                    response = new GetOscInfoResponse(genericResponse);
                    break;
                case Commands.CommandIDs.BASE_CYREZA_BL_START_UPLOAD:
                    response = new StartUploadResponse(genericResponse);
                    break;
                case Commands.CommandIDs.BASE_CYREZA_BL_FEATURES:
                    response = new GetFeaturesResponse(genericResponse);
                    break;
                case Commands.CommandIDs.BASE_CYREZA_BL_ERASE_FIRMWARE:
                    response = new EraseUserFirmwareResponse(genericResponse);
                    break;
                case Commands.CommandIDs.BASE_CYREZA_BL_ID_INITIALIZED:
                    response = new IsDeviceInitializedResponse(genericResponse);
                    break;
                case Commands.CommandIDs.BASE_CYREZA_BL_ENABLE_FEATURE:
                    response = new EnableFeatureResponse(genericResponse);
                    break;
                default:
                    // Unlisted commands reach this hook already parsed, so an override only has to
                    // choose a wrapper type.
                    response = GetExtendedDevice(genericResponse);
                    break;
            }

            return response;
        }

        /// <summary>
        /// A derived factory can override this to map further commands to its own response types;
        /// returning the argument keeps the generic parse.
        /// </summary>
        protected virtual DeviceResponse GetExtendedDevice(DeviceResponse response)
        {
            return response;
        }

        /// <summary>
        /// Clears the ACK/NACK flag bits from the first byte, using the same mask as the
        /// DeviceResponse constructor; it needs a non-empty packet.
        /// </summary>
        private byte ParseCommand(byte[] packet)
        {
            return (byte)(packet[0] & ~((byte)AckNack.AckValue | (byte)AckNack.NackValue));
        }
    }
}
