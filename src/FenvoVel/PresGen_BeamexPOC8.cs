/*
 * Drives a pressure generator over a serial line with text commands, one exchange per call. Every
 * public method sets the baud rate, opens the port, writes CRLF-terminated commands with fixed
 * sleeps between them, and closes the port again on both the success and the exception path.
 * Callers need no call order because each method opens and closes the port itself. Replies go into
 * one static buffer shared by all methods of the class. Setting a non-zero pressure switches to
 * control mode and reads the setpoint back to confirm it; a target of zero vents instead.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace FenvoVel
{
    public class PresGen_BeamexPOC8
    {
        /// <summary>
        /// Written to the port before every Open, so a change takes effect on the next call.
        /// </summary>
        public static int BAUD_RATE = 57600;
        /// <summary>
        /// Holds at most 50 bytes of reply; every method overwrites it and nothing is cleared
        /// between calls.
        /// </summary>
        static byte[] mRespBuf = new byte[50];

        /// <summary>
        /// Sends each command with a 50 ms gap and reads no reply, so true only means nothing threw
        /// while sending.
        /// </summary>
        public static bool StartZero(Uart uart)
        {
            bool result = false;
            string[] cmds;

            uart.mSerialPort.BaudRate = BAUD_RATE;
            if (!uart.Open())
            {
                return result;
            }
            try
            {
                 cmds = new string[] { 
                     "Caldisable=NO\r\n",
                     "Autozero\r\n"
                     };
                for (int i = 0; i < cmds.Count(); i++)
                {
                    uart.Send(cmds[i]);
                    Common.COM_Sleep(50);
                }
                uart.Close();

                result = true;
            }
            catch
            {
                uart.Close();
            }

            return result;
        }

        /// <summary>
        /// Reads one reply but ignores its contents; true means the send and receive finished
        /// without an exception.
        /// </summary>
        public static bool SetVentMode(Uart uart)
        {
            bool result = false;
            int recLen = 0;

            uart.mSerialPort.BaudRate = BAUD_RATE;
            if (!uart.Open())
            {
                return result;
            }
            try
            {
                uart.mSerialPort.ReadTimeout = 500; //ms  
                uart.Send("Mode VENT\r\n");
                recLen = uart.Receive(mRespBuf, mRespBuf.Length);
                result = true;

                uart.Close();
            }
            catch
            {
                uart.Close();
            }

            return result;
        }

        /// <summary>
        /// The 300 ms pause lets the autorange command settle before the mode change.
        /// </summary>
        public static bool SetControlMode(Uart uart)
        {
            bool result = false;
            int recLen = 0;

            uart.mSerialPort.BaudRate = BAUD_RATE;
            if (!uart.Open())
            {
                return result;
            }
            try
            {
                uart.mSerialPort.ReadTimeout = 500; //ms  
                uart.Send("Autorange ON\r\n");
                Common.COM_Sleep(300);
                uart.Send("Mode CONTROL\r\n");
                recLen = uart.Receive(mRespBuf, mRespBuf.Length);
                result = true;

                uart.Close();
            }
            catch
            {
                uart.Close();
            }

            return result;
        }

        public static bool SetPressure(Uart uart, float pressure)
        {
            // 先按下面操作
            // Autorange On
            // Mode Control
            // SetPt x
            // 然后可以通过读取Setpt? 读取回来判断是否完成

             bool result = false;
            int recLen = 0;
            float rdValue = 0;
            // With the valve flag set, a negative target such as -5 becomes 5 before it is
            // formatted.
            if (PubData.bValveEn)  // 有真空阀
            {
                pressure = Math.Abs(pressure);
            }

       

            uart.mSerialPort.BaudRate = BAUD_RATE;
            if (!uart.Open())
            {
                return false;
            }
            try
            {
                string cmds;
                // Three decimals are sent with a decimal point, so 12.34567 goes out as 12.346 and
                // the read-back is compared to the unrounded value.
                string strdata = pressure.ToString("F3", CultureInfo.InvariantCulture);

                uart.mSerialPort.ReadTimeout = 500; //ms  
                // Zero takes the vent path and returns true without any read-back.
                if (pressure == 0)
                {
                    uart.Send("Mode VENT\r\n");
                    Common.COM_Sleep(200);
                    result = true;
                }
                else
                {
                    uart.Send("Autorange ON\r\n");
                    Common.COM_Sleep(300);
                    uart.Send("Mode CONTROL\r\n");
                    Common.COM_Sleep(300);

                    cmds = "Setpt " + strdata + "\r\n";
                    uart.Send(cmds);

                    
                    // Waits after the setpoint command before querying it back.
                    Common.COM_Sleep(300);
                    //接受回发的值，只是确认
                    uart.Send("Setpt?\r\n");

                    recLen = uart.Receive(mRespBuf, mRespBuf.Length);
                    // Needs more than 6 bytes; shorter replies leave the result false.
                    if (recLen > 6)
                    {
                        // Byte 0 of the reply is dropped, so decoding starts at index 1 and covers
                        // recLen - 1 bytes.
                        string respData = Encoding.Default.GetString(mRespBuf, 1, recLen - 1).Trim('\0');

                        if (respData.Contains("\r\n"))
                        {
                            // Splitting on CR leaves the number in the first part; a reply like
                            // "5.000\r\n" gives "5.000" and "\n", so the count is 2.
                            string[] resps = respData.Split('\r');
                            if (resps.Count() > 1)
                            {
                                float.TryParse(resps[0], NumberStyles.Float, CultureInfo.InvariantCulture, out rdValue);
                                // 精度未设置时先设置为0.02
                                if (PubData.Check.CPCDeviation == 0)
                                    PubData.Check.CPCDeviation = 0.02F;
                                // The 0.02 default is written back into shared settings and is
                                // kept for later calls; if parsing failed, rdValue is 0 and is
                                // compared as such.
                                if (Common.CompareValue(rdValue, pressure, PubData.Check.CPCDeviation, PubData.CALIB_P_COEFF))
                                {
                                    result = true;
                                }
                            }
                        }
                    }
                }

                uart.Close();
            }
            catch
            {
                uart.Close();
            }

            return result;
        }

        /// <summary>
        /// Pressure stays 0 on any failure; true means a line ending in CRLF came back with a
        /// number.
        /// </summary>
        public static bool GetPressure(Uart uart, out float pressure, Log logObj = null)
        {
            bool result = false;
            int recLen = 0;

            // Set before the port is opened so the out value is 0 on every early return.
            pressure = 0;
            uart.mSerialPort.BaudRate = BAUD_RATE;
            if (!uart.Open())
            {
                return false;
            }
            try
            {
                uart.mSerialPort.ReadTimeout = 500; //ms  
                uart.Send("?\r\n");

                recLen = uart.Receive(mRespBuf, mRespBuf.Length);
                // Same length rule and first-byte skip as the setpoint read-back.
                if (recLen > 6)
                {
                    string respData = Encoding.Default.GetString(mRespBuf, 1, recLen - 1).Trim('\0');
                    if (logObj != null)
                    {
                        // Logs the raw decoded reply with an invariant-culture timestamp before it
                        // is parsed.
                        string str = "[" + System.DateTime.Now.ToString("MM/dd HH:mm:ss.fff", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "]: " + respData + "\r\n";
                        logObj.Write(str, MsgType.Information);
                    }

                    if (respData.Contains("\r\n"))
                    {
                        // Text before the first CR is parsed; a failed parse sets pressure to 0
                        // and returns false.
                        string[] resps = respData.Split('\r');
                        if (resps.Count() > 1)
                        {
                            result = float.TryParse(resps[0], NumberStyles.Float, CultureInfo.InvariantCulture, out pressure);
                        }
                    }
                }

                uart.Close();
            }
            catch
            {
                uart.Close();
            }

            return result;
        }

    }
}
