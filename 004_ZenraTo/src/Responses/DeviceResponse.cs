/*
 * Parses a raw packet from the device into its command, its ACK or NACK state and its data, and
 * serves as the base of the command-specific responses. A packet holds one byte with the command
 * plus ACK/NACK flag bits, then one length byte, then exactly that many data bytes. The
 * constructor returns early at each failed check, which leaves the response invalid with empty
 * data, so IsAck and IsNack both report false. Subclasses copy a parsed instance and may only
 * clear its validity.
 */
using System;
using System.Globalization;
using ZenraTo.Commands;
using Cyreza.CyrezaLib.NativeTypeExtensions.GenericArray;

namespace ZenraTo.Responses
{
    public class DeviceResponse
    {
        protected byte _command;
        protected bool _isAck;
        protected bool _isValid;
        
        public byte Command { get { return _command; } }
        public byte[] Data { get { return _data; } }
        public bool IsAck { get { return _isValid && _isAck; } }
        public bool IsNack { get { return _isValid && !_isAck; } }
        public bool IsValid { get { return _isValid; } }
        public bool IsInvalid { get { return !_isValid; } }

        /// <summary>
        /// Starts empty, so an invalid response exposes a zero-length array rather than null.
        /// </summary>
        protected byte[] _data = new byte[0];
		
        public DeviceResponse(byte[] packet)
        {
            if (packet == null)
            {
                return;
            }

            if (packet.Length < 2)
            {
                return;
            }

            byte length = packet[1];
            // The flag bits and the command bits are split with the same mask, so the command
            // stays readable even when the packet later proves invalid.
            AckNack ackNack = (AckNack)(packet[0] & ((byte)AckNack.AckValue | (byte)AckNack.NackValue));
            _command = (byte)(packet[0] & ~((byte)AckNack.AckValue | (byte)AckNack.NackValue));

            // Firmware chunk packets are not parsed further and stay invalid.
            if (_command == BaseCommandIDs.BASE_ZENRATO_FIRMWARE_CHUNK)
            {
                return;
            }

            // The length byte must match the number of bytes after the header; for example, a
            // 4-byte packet needs length 2.
            if (length != (packet.Length - 2))
            {
                return;
            }

            switch (ackNack)
            {
                case AckNack.AckValue:
                    _isAck = true;
                    break;
                case AckNack.NackValue:
                    _isAck = false;
                    break;
                // A flag value that is neither exactly AckValue nor exactly NackValue leaves the
                // response invalid.
                default:
                    return;
            }

            // A NACK must carry exactly one byte, its error code, which GetErrorCode and ToString
            // read from index 0.
            if (!_isAck && length != 1)
            {
                return;
            }

            if (length > 0)
            {
				_data = new byte[length];
                packet.CopySubsetTo(_data, 2, 0, length);
            }

            // For a write-flash NACK, only the Crc and PacketTooLong codes are accepted as valid.
            if(!_isAck && _command == BaseCommandIDs.BASE_CYREZA_BL_WRITE_FLASH)
            {
                ErrorCode error = (ErrorCode)_data[0];
                if (error != ErrorCode.Crc && error != ErrorCode.PacketTooLong)
                {
                    return;
                }
            }

            _isValid = true;
        }

        /// <summary>
        /// The data array is shared with the source instance, not copied.
        /// </summary>
        public DeviceResponse(DeviceResponse response)
        {
            _command = response._command;
            _isAck = response._isAck;
            _isValid = response._isValid;
            _data = response._data;
        }

        public ErrorCode GetErrorCode()
        {
            if (!IsNack)
            {
                throw new InvalidOperationException("Response in not a NACK.");
            }

            return (ErrorCode)_data[0];
        }

        /// <summary>
        /// Adds the two header bytes; for example, 16 + 2 = 18 for the features command, while an
        /// unlisted command yields -1 + 2 = 1.
        /// </summary>
        public static int GetAckPacketLength(byte command)
        {
            return GetAckDataLength(command) + 2;
        }

        /// <summary>
        /// Gives the expected ACK data length for each command, or -1 when the command is not
        /// listed. The 255 for version history is the most that one length byte can hold.
        /// </summary>
        public static int GetAckDataLength(byte command)
        {
            switch (command)
            {
                case BaseCommandIDs.BASE_CYREZA_BL_ERASE_FIRMWARE:
                case BaseCommandIDs.BASE_CYREZA_CONNECT:
                case BaseCommandIDs.BASE_ZENRATO_RESET:
                case BaseCommandIDs.BASE_CYREZA_BL_USER_START:
                    return 0;
                case BaseCommandIDs.BASE_CYREZA_BL_ENABLE_FEATURE:
                case BaseCommandIDs.BASE_CYREZA_BL_IS_USER_FW_VALID:
                case BaseCommandIDs.BASE_CYREZA_BL_ID_INITIALIZED:
                    return 1;
                case BaseCommandIDs.BASE_CYREZA_GET_BL_VERSION:
                case BaseCommandIDs.BASE_CYREZA_BL_DEVICE_ID:
                case BaseCommandIDs.BASE_CYREZA_BL_HW_REV:
                case BaseCommandIDs.BASE_CYREZA_BL_GET_IC_ID:
                case BaseCommandIDs.BASE_CYREZA_BL_START_UPLOAD:
                case BaseCommandIDs.BASE_CYREZA_BL_SEND_CHUNK:
                    return 2;
                case BaseCommandIDs.BASE_CYREZA_BL_MIN_FW_VER:
                    return 4;
                case BaseCommandIDs.BASE_CYREZA_BL_INIT_DATE:
                    return 6;
                case BaseCommandIDs.BASE_CYREZA_BL_SERIAL_NUMBER:
                    return 8;
                case BaseCommandIDs.BASE_CYREZA_BL_FEATURES:
                    return 16;
                case BaseCommandIDs.BASE_CYREZA_BL_OSC_INFO:
                    return 20;
                case BaseCommandIDs.BASE_CYREZA_BL_DEVICE_NAME:
                    return 32;				
                case BaseCommandIDs.BASE_CYREZA_BL_DEVICE_NAME_EX:
                    return 64;
                case BaseCommandIDs.BASE_CYREZA_BL_FW_INFO:
                    return 89;
                case BaseCommandIDs.BASE_CYREZA_BL_VERSION_HISTORY:
                    return 255;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Formats the decimal command number, then ACK, or NACK with its error code, then any data
        /// in hex. For example, command 5 with data 0A FF gives "5 ACK (0AFF)", and a write-flash
        /// Crc NACK prints only "CRC NACK".
        /// </summary>
        public override string ToString()
        {
            string result;

            if (_isValid)
            {
                if (!_isAck && Command == BaseCommandIDs.BASE_CYREZA_BL_WRITE_FLASH && (ErrorCode)_data[0] == ErrorCode.Crc)
                {
                    result = "CRC NACK";
                }
                else
                {
                    result = Command.ToString();
                    if (_isAck)
                    {
                        result += " ACK";
                    }
                    else
                    {
                        result += " NACK: " + GetErrorCode();
                    }

                    if (_data.Length > 0)
                    {
                        result += " (";
                        foreach (byte data in _data)
                        {
                            result += string.Format(CultureInfo.InvariantCulture, "{0:X2}", data);
                        }
                        result += ")";
                    }
                }
            }
            else
            {
                result = "invalid";
            }

            return result;
        }
    }
}
