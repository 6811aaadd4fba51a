// Stand-in for the USB RS232 adapter whose serial side is wired to the Probit device's IO-extension port, both ways:
// what the program sends comes out at the IO-extension port, what the IO-extension port sends reaches the program.
namespace ProbitBench
{
    public class cRS232AdapterDevice : aSerialDevice
    {
        /// <summary>The Probit device the adapter is wired to, null while unwired.</summary>
        public cProbitDevice m_probit;

        public void Wire(cProbitDevice probit)
        {
            m_probit = probit;
            probit.m_io_extension_port = Send;
        }

        protected override string[] GetPnpLines()
        {
            return new[] { "USB Serial Port", "FTDIBUS\\VID_0403+PID_6001+RS232ADP\\0000" };
        }

        protected override void Receive(byte[] data)
        {
            if (m_probit != null)
                m_probit.ReceiveIOExtension(data);
        }
    }
}
