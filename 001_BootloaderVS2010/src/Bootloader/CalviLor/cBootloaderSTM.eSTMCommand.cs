/*
 * Command codes for SendCommand; cases other than TRIGGER_BOOTLOADER and REBOOT send the code
 * followed by its bitwise complement.
 */
namespace Bootloader.CalviLor
{
	public partial class cBootloaderSTM
	{
		private enum eSTMCommand : byte
		{
			TRIGGER_BOOTLOADER = 0x7F,
			GET = 0x00,
			GETVERSION = 0x01,
			GETID = 0x02,
			READMEMORY = 0x11,
			GO = 0x21,
			WRITEMEMORY = 0x31,
			ERASE = 0x43,
			EXTENDEDERASE = 0x44,
			WRITEPROTECT = 0x63,
			WRITEUNPROTECT = 0x73,
			REBOOT = 0x74,
			READPROTECT = 0x82,
			READUNPROTECT = 0x92,
		}
	}
}
