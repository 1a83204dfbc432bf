/*
 * Drives the DM3058 ammeter over a Uart. Init selects DC current and then queries the active
 * function, reading a single reply after both commands and accepting it only if it contains "DCI".
 * ReadCurrent sends a measure query up to twice and stops at the first reply that holds a newline.
 * DeInit does nothing and returns true. Each serial method opens and closes the port itself and
 * uses a private 50-byte buffer.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;


namespace FenvoVel
{
    public class Ammeter_DM3058
    {
        private static byte[] mRespBuf = new byte[50];
        public static bool Init(Uart uart)
        {

            bool bRet = false;
            int respLen = 0;


            if (!uart.Open())
            {
                return bRet;
            }

            try
            {
                string[] cmdBuf = new string[] { ":FUNCtion:CURRent:DC\r\n", ":FUNCtion?\r\n" };

                bRet = true;
                uart.mSerialPort.ReadTimeout = 1000;
                for (int i = 0; i < cmdBuf.Count(); i++)
                {
                    uart.Send(cmdBuf[i]);
                    // Nothing is read between the two commands; the single Receive below takes
                    // whatever has arrived after both pauses, and the answer to :FUNCtion? must
                    // contain "DCI".
                    Common.COM_Sleep(1000);
                }
                respLen = uart.Receive(mRespBuf, mRespBuf.Length);
                if (respLen < 3 || !Encoding.Default.GetString(mRespBuf, 0, respLen).Trim('\0').Contains("DCI"))
                {
                    bRet = false;
                }

            }
            catch
            {
            }

            uart.Close();
            return bRet;
        }

        public static bool DeInit(Uart uart)
        {
            return true;
        }

        public static bool ReadCurrent(Uart uart, out float current, Log logObj = null)
        {
            bool bRet = false;
            int respLen = 0;

            current = 0f;
            if (!uart.Open())
            {
                return bRet;
            }
            try
            {
                uart.mSerialPort.ReadTimeout = 500;
                // A second attempt is made only when the first reply is 6 bytes or shorter or has
                // no newline; a reply with a newline ends the loop whether or not it parses.
                for (int i = 0; i < 2; i++)
                {
                    uart.Send(":MEASure:CURRent:DC?\r\n");
                    respLen = uart.Receive(mRespBuf, mRespBuf.Length);
                    if (respLen > 6)
                    {
                        string strResp = Encoding.Default.GetString(mRespBuf, 0, respLen).Trim('\0');
                        
                        if (logObj != null)
                        {
                            string detailInfo = "[" + DateTime.Now.ToString("MM/dd HH:mm:ss.fff", DateTimeFormatInfo.InvariantInfo) + "]: " + strResp + "\r\n";
                            logObj.Write(detailInfo, MsgType.Information);
                        }
                        if (strResp.Contains("\n"))
                        {
                            string[] val = strResp.Split('\n');
                            if (val.Count() < 1)
                            {
                                continue;
                            }

                            // The first line is parsed and multiplied by 1000, as for the other
                            // ammeters; a failed parse returns false with 0.
                            bRet = float.TryParse(val[0], NumberStyles.Float, CultureInfo.InvariantCulture, out current);
                            current = current * 1000;
                            break;
                        }

                    }
                }
            }
            catch
            {
            }

            uart.Close();
            return bRet;
        }
    }
}
