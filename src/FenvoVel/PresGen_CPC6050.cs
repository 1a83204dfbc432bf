/*
 * Adds channel selection to the CPC driver: SetChannel sends "Chan" with the given name, pauses,
 * turns autorange on, and reads one reply without checking it.
 */
namespace FenvoVel
{
    public class PresGen_CPC6050 : PresGen_CPC
    {
        /// <summary>
        /// Separate from the base class's private buffer of the same name.
        /// </summary>
        private static byte[] mRespBuf = new byte[50];

        public static bool SetChannel(Uart uart, string chName)
        {
            bool bRet = false;
            int respLen;

            uart.mSerialPort.BaudRate = BAUD_RATE;
            if (!uart.Open())
            {
                return bRet;
            }
            try
            {
                uart.mSerialPort.ReadTimeout = 500;
                uart.Send("Chan " + chName + "\r\n");
                Common.COM_Sleep(300);

                uart.Send("Autorange ON\r\n");
                respLen = uart.Receive(mRespBuf, mRespBuf.Length);
                {
                    bRet = true;
                }
                uart.Close();

            }
            catch
            {

                uart.Close();
            }


            return bRet;
        }
    }
}
