/*
 * Reply bytes the bootloader returns: ACK accepts a step, NACK rejects it.
 */
namespace Bootloader.CalviLor
{
	public partial class cBootloaderSTM
	{
		private enum eSTMAnswer : byte
		{
			ACK = 0x79,
			NACK = 0x1F,
		}
	}
}
