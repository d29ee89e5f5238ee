/*
 * Holds the 16-bit device IDs that the serial port setup switches on, with Min/Max pairs bounding
 * the families 0x1100–0x11FF, 0x1200–0x13FF and 0x2000–0x2FFF.
 */
namespace ZenraTo
{
	public static class DeviceID
	{
		/// <summary>
		/// At 0x1000 this ID falls below the first family's minimum, so a check against that
		/// family's range leaves it out.
		/// </summary>
		public const ushort OBDLink_CI = 0x1000;
		/// <summary>
		/// This shares the value 0x1100 with the next constant, so a switch cannot list both as
		/// separate cases.
		/// </summary>
		public const ushort OBDLinkFamilyMin = 0x1100;
		public const ushort OBDLink = 0x1100;
		public const ushort OBDLink_S = 0x1101;
		public const ushort microOBD = 0x1102;
		public const ushort CYREZA1110 = 0x1110;
		public const ushort CYREZA1111 = 0x1111;
		public const ushort microOBD_200 = 0x1120;
		public const ushort OBDLink_SX = 0x1130;
		public const ushort OBDLink_MX_BT = 0x1150;
		public const ushort OBDLink_MX_BT1 = 0x1151;
		public const ushort OBDLink_MX_WiFi = 0x1152;
        public const ushort OBDLink_LX_BT = 0x1155;

		public const ushort CYREZA1170 = 0x1170;
		public const ushort OBDLinkFamilyMax = 0x11FF;
		public const ushort EcuSimFamilyMin = 0x1200;
		public const ushort STSP200 = 0x1200;
		public const ushort STSP200_MA_DEP = 0x1201;
		public const ushort STSP300 = 0x1300;
		public const ushort STSP300_MA_DEP = 0x1301;
		public const ushort STS2000 = 0x1310;
		public const ushort EcuSimFamilyMax = 0x13FF;
		public const ushort OBDLink2FamilyMin = 0x2000;
		public const ushort CYREZA2120 = 0x2120;
		public const ushort CYREZA2130 = 0x2130;
		public const ushort OBDLink2FamilyMax = 0x2FFF;

		public const ushort STM_GPIO_1 = 0x9001;
	}
}
