/*
 * Drives the 34401A ammeter over a Uart with text commands ending in CRLF. Init puts it in remote
 * and configures DC current measurement, DeInit turns the display back on and returns it to local
 * control, and ReadCurrent triggers one reading and parses it. Each method opens the port, sets
 * its own ReadTimeout and DTR, and closes the port before returning, so the calls do not depend on
 * each other's port state. All three share one 50-byte static reply buffer.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace FenvoVel
{
    public class Ammeter_34401A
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
                // Sent in order: remote mode, DC current function, a 0.1 range and an integration
                // time of 100 power-line cycles, with a reply read after each.
                string[] cmdBuf = new string[] { "SYST:REM\r\n","CONF:CURR:DC\r\n", "CURR:RANG 0.100000\r\n", "CURR:NPLC 100\r\n" };

                // Set before the loop, so the result depends only on the port opening; the replies
                // land in mRespBuf but are never checked.
                bRet = true;
                uart.mSerialPort.ReadTimeout = 200;
                uart.mSerialPort.DtrEnable = true;
                for (int i = 0; i < cmdBuf.Count(); i++)
                {
                    uart.Send(cmdBuf[i]);
                    respLen = uart.Receive(mRespBuf, mRespBuf.Length);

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

            bool bRet = false;
            int respLen = 0;


            if (!uart.Open())
            {
                return bRet;
            }

            try
            {
                string[] cmdBuf = new string[] { "DISP ON\r\n", "DISP:TEXT:CLE;:SYST:LOC\r\n" };

                bRet = true;
                uart.mSerialPort.ReadTimeout = 200;
                uart.mSerialPort.DtrEnable = true;
                for (int i = 0; i < cmdBuf.Count(); i++)
                {
                    uart.Send(cmdBuf[i]);
                    respLen = uart.Receive(mRespBuf, mRespBuf.Length);

                }


            }
            catch
            {
            }

            uart.Close();
            return bRet;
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
                // ReadTimeout is 6000 here against 200 in Init and DeInit, since READ? answers
                // only once a measurement is complete.
                uart.mSerialPort.ReadTimeout = 6000;
                uart.mSerialPort.DtrEnable = true;
                // The loop runs once, so its continue and break both just end the read.
                for (int i = 0; i < 1; i++)
                {
                    uart.Send("READ?\r\n");
                    respLen = uart.Receive(mRespBuf, mRespBuf.Length);
                    if (respLen > 6)
                    {
                        string strResp = Encoding.Default.GetString(mRespBuf, 0, respLen).Trim('\0');
                        if (logObj != null)
                        {
                            string detailInfo = "[" + DateTime.Now.ToString("MM/dd HH:mm:ss.fff", DateTimeFormatInfo.InvariantInfo) + "]: " + strResp + "\r\n";
                            logObj.Write(detailInfo, MsgType.Information);
                        }
                        // Example: a reply "+1.23450000E-02\r\n" splits on the newline into
                        // "+1.23450000E-02\r" and an empty string; NumberStyles.Float accepts the
                        // trailing carriage return as white space, and the result becomes 12.345.
                        if (strResp.Contains("\n"))
                        {
                            string[] val = strResp.Split('\n');
                            if (val.Count() < 1)
                            {
                                continue;
                            }

                            // The first line is parsed and scaled by 1000; a failed parse gives 0
                            // with false.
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
