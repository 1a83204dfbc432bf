/*
 * Drives the 8808A ammeter over a Uart, whose replies end with a "=>" prompt. Init sends three
 * setup commands and requires the prompt after each one. ReadCurrent sends VAL1? and parses the
 * text before the first carriage return. DeInit does nothing and returns true. Each serial method
 * opens and closes the port itself.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Text;


namespace FenvoVel
{
    public class Ammeter_8808A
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
                string[] cmdBuf = new string[] { "ADC\r\n", "AUTO\r\n", "RATE S\r\n" };

                bRet = true;
                uart.mSerialPort.ReadTimeout = 1000;
                for (int i = 0; i < cmdBuf.Count(); i++)
                {
                    uart.Send(cmdBuf[i]);
                    respLen = uart.Receive(mRespBuf, mRespBuf.Length);
                    // Each command must be answered with at least 4 bytes containing "=>\r\n"; the
                    // first command that is not stops the sequence and makes Init return false.
                    if (respLen < 4 || !Encoding.Default.GetString(mRespBuf, 0, respLen).Trim('\0').Contains("=>\r\n"))
                    {
                        bRet = false;
                        break;
                    }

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

                uart.Send("VAL1?\r\n");
                respLen = uart.Receive(mRespBuf, mRespBuf.Length);
                // A reply of 6 bytes or fewer, or one without a CRLF before the prompt, returns
                // false with 0.
                if (respLen > 6)
                {

                    string strResp = Encoding.Default.GetString(mRespBuf, 0, respLen).Trim('\0');
                    if (logObj != null)
                    {
                        string detailInfo = "[" + DateTime.Now.ToString("MM/dd HH:mm:ss.fff", DateTimeFormatInfo.InvariantInfo) + "]: " + strResp + "\r\n";
                        logObj.Write(detailInfo, MsgType.Information);
                    }
                    // Example: a reply "0.0125\r\n=>" splits on '\r' into "0.0125" and "\n=>", so
                    // the count is 2 and only the first part is parsed.
                    if (strResp.Contains("\r\n=>"))
                    {
                        string[] val = strResp.Split('\r');
                        if (val.Count() > 1)
                        {
                            // A value that does not parse leaves current at 0 and returns false.
                            // Scaling by 1000 turns the reading into milli-units, e.g. 0.0125
                            // becomes 12.5.
                            bRet = float.TryParse(val[0], NumberStyles.Float, CultureInfo.InvariantCulture, out current);
                            current = current * 1000;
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
