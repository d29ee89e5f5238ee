using System;
using System.Globalization;

namespace ZenraTo.Commands
{
	/// <summary>
	/// These are the command bytes that go out as the first byte of each packet, and they must
	/// match the device protocol.
	/// </summary>
	public class CommandCode
	{
		public const byte Unknown = 0x00;
		public const byte ResendLast = 0x01;
		public const byte Reset = 0x02;
		public const byte Connect = 0x03;
		public const byte StartUserFw = 0x04;
		public const byte GetVersion = 0x06;
		public const byte GetDeviceID = 0x07;
		public const byte GetHWRevision = 0x08;
		public const byte GetInitDateTime = 0x09;
		public const byte GetSerialNumber = 0x0A;
		public const byte GetDeviceName = 0x0B;
		public const byte GetICID = 0x0C;
		public const byte GetDeviceNameEx = 0x0D;
		public const byte IsDeviceInitialized = 0x0E;
		public const byte IsUserFWValid = 0x0F;
		public const byte GetOscInfo = 0x1B;
		public const byte EnableFeature = 0x20;
		public const byte EraseUserFirmware = 0x21;
		public const byte GetFeatures = 0x2A;
		public const byte GetVersionHistory = 0x2D;
		public const byte GetMinFwVer = 0x2E;
		public const byte GetFwInfo = 0x2F;
		public const byte StartUpload = 0x30;
		public const byte SendChunk = 0x31;
	}

	/// <summary>
	/// These are times in ms that a command is allowed to take; only SendChunkCommand and
	/// StartUploadCommand use theirs through ProcessingTime.
	/// </summary>
	public static class CommandProcessingTime
	{
		public const int ResendLast = 0;
		public const int Reset = 0;
		public const int Connect = 0;
		public const int StartUserFw = 0;
		public const int GetDeviceInfo = 0;
		public const int EnableFeature = 0;
		public const int GetFeatures = 0;
		public const int StartUpload = 50;
		public const int SendChunk = 1000;
		public const int EraseUserFirmware = 50;
	}

	/// <summary>
	/// DeviceCommand represents a command send to or received from the firmware in the device
	/// </summary>
	public class DeviceCommand
	{
		public byte Command { get; set; }

		public string Name { get; set; }

		public byte[] Data { get; set; }

		/// <summary>
		/// Derived commands override this to allow extra time before a response is expected; the
		/// default is 0.
		/// </summary>
		public virtual int ProcessingTime
		{
			get { return 0; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DeviceCommand"/> class.
		/// </summary>
		/// <param name="command">Command code.</param>
		public DeviceCommand(byte command) : this(command, null, null) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="DeviceCommand"/> class
		/// </summary>
		/// <param name="command">Command code.</param>
		/// <param name="name">The name.</param>
		public DeviceCommand(byte command, string name) : this(command, name, null) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="DeviceCommand"/> class.
		/// </summary>
		/// <param name="command">Command code.</param>
		/// <param name="data">The data.</param>
		public DeviceCommand(byte command, byte[] data) : this(command, null, data) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="DeviceCommand"/> class.
		/// </summary>
		/// <param name="command">Command code.</param>
		/// <param name="name">The name.</param>
		/// <param name="data">The data.</param>
		public DeviceCommand(byte command, string name, byte[] data)
		{
			Name = name;
			Command = command;
			Data = data;
		}

		/// <summary>
		/// Returns an array of bytes that can the be transmitted to the device.
		/// </summary>
		/// <returns>An array of bytes.</returns>
		public byte[] ToByteArray()
		{
			// A null payload and an empty payload both give the same 3 bytes: the command followed
			// by a length of 0.
			if (Data == null)
				return new byte[] { Command, 0, 0 };
			else
			{
				// The packet is built as command, then the length in 2 bytes big-endian, then the
				// data; a 256-byte payload gives a length of 01 00.
				byte[] message = new byte[Data.Length + 3];
				message[0] = Command;
				// A payload over 65535 bytes has its length truncated to 16 bits.
				message[1] = (byte)(Data.Length >> 8);
				message[2] = (byte)(Data.Length);
				Data.CopyTo(message, 3);
				return message;
			}
		}

		/// <summary>
		/// Gives the packet as continuous hex followed by the name, or by the command code when
		/// there is no name.
		/// </summary>
		public override string ToString()
		{
			string desc = "";
			foreach (byte b in this.ToByteArray())
			{
				desc += string.Format(CultureInfo.InvariantCulture, "{0:X2}", b);
			}

			if (Name != null)
				desc += " [" + Name + "]";
			else
				desc += string.Format(CultureInfo.InvariantCulture, " [{0:X2}]", Command);
			return desc;
		}
	}
}
