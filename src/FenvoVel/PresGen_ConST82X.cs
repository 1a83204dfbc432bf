/*
 * Controls a pressure generator with SCPI-style text commands over a serial port, one exchange per
 * call. It follows the same pattern as the other generator: set the baud rate, open, send
 * CRLF-terminated commands with fixed sleeps, close on success and on exception. All methods share
 * one static 50-byte reply buffer. Unlike the other device there is no autorange step, a reply is
 * decoded from its first byte, and the number is the field before the first comma.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace FenvoVel
{
    public class PresGen_ConST82X
    {
        public static int BAUD_RATE = 57600;
        static byte[] mRespBuf = new byte[50];

        /// <summary>
        /// Issues the zero command alone and reads no reply; true only reflects that sending did
        /// not throw.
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
                     "SENSe:ZERO\r\n"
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
        /// The reply is received but not examined; true means no exception was raised.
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
                uart.Send("OUTPut:MODE VENT\r\n");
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
        /// Switches to control mode directly; the reply is read and discarded.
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
                uart.Send("OUTPut:MODE CONTrol\r\n");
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
            // OUTPut:MODE CONTrol
            // PRESsure x
            // 然后可以通过读取PRESsure? 读取回来判断是否完成

            bool result = false;
            int recLen = 0;
            float rdValue = 0;
            // With the valve flag set, a negative target is sent as its absolute value, so -3
            // becomes "3.000".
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
                string strdata = pressure.ToString("F3", CultureInfo.InvariantCulture);

                uart.mSerialPort.ReadTimeout = 500; //ms  
                // Zero vents the output and returns true without confirming anything.
                if (pressure == 0)
                {
                    uart.Send("OUTPut:MODE VENT\r\n");
                    Common.COM_Sleep(200);
                    result = true;
                }
                else
                {
                    // Control mode is set before the setpoint, with 300 ms pauses between steps.
                    uart.Send("OUTPut:MODE CONTrol\r\n");
                    Common.COM_Sleep(300);

                    cmds = "PRESsure " + strdata + "\r\n";
                    uart.Send(cmds);


                    Common.COM_Sleep(300);
                    //接受回发的值，只是确认
                    uart.Send("PRESsure?\r\n");

                    recLen = uart.Receive(mRespBuf, mRespBuf.Length);
                    // Only more than 2 bytes are accepted, and decoding starts at index 0 with no
                    // byte skipped.
                    if (recLen > 2)
                    {
                        string respData = Encoding.Default.GetString(mRespBuf, 0, recLen).Trim('\0');

                        // The CRLF check covers the whole reply, and the split is on commas.
                        if (respData.Contains("\r\n"))
                        {
                            // A reply such as "3.000,X\r\n" splits into "3.000" and "X\r\n"; a
                            // reply with no comma yields one part and stays false.
                            string[] resps = respData.Split(',');
                            if (resps.Count() > 1)
                            {
                                float.TryParse(resps[0], NumberStyles.Float, CultureInfo.InvariantCulture, out rdValue);
                                // 精度未设置时先设置为0.02
                                if (PubData.Check.CPCDeviation == 0)
                                    PubData.Check.CPCDeviation = 0.02F;
                                // A zero deviation setting is replaced by 0.02 and kept in shared
                                // settings; a failed parse leaves rdValue at 0 for the comparison.
                                if (Common.CompareValue(rdValue, pressure, PubData.Check.CPCDeviation, PubData.CALIB_P_COEFF))
                                {
                                    result = true;
                                }
                            }
                        }
                    }
                }

                // Closed in both paths so the next call can open the port again.
                uart.Close();
            }
            catch
            {
                uart.Close();
            }

            return result;
        }

        /// <summary>
        /// Pressure is 0 on failure; a reply with a comma and CRLF returns true when the number
        /// parses.
        /// </summary>
        public static bool GetPressure(Uart uart, out float pressure, Log logObj = null)
        {
            bool result = false;
            int recLen = 0;

            // Pressure is zeroed first so every early return leaves it at 0.
            pressure = 0;
            uart.mSerialPort.BaudRate = BAUD_RATE;
            if (!uart.Open())
            {
                return false;
            }
            try
            {
                uart.mSerialPort.ReadTimeout = 500; //ms  
                uart.Send("MEASure:PRESsure1?\r\n");

                recLen = uart.Receive(mRespBuf, mRespBuf.Length);
                // Requires more than 2 bytes before the reply is decoded or logged.
                if (recLen > 2)
                {
                    // Trailing NUL characters are trimmed before the text is logged or parsed.
                    string respData = Encoding.Default.GetString(mRespBuf, 0, recLen).Trim('\0');
                    if (logObj != null)
                    {
                        string str = "[" + System.DateTime.Now.ToString("MM/dd HH:mm:ss.fff", System.Globalization.DateTimeFormatInfo.InvariantInfo) + "]: " + respData + "\r\n";
                        logObj.Write(str, MsgType.Information);
                    }

                    if (respData.Contains("\r\n"))
                    {
                        // Only the field before the first comma is parsed; a failed parse sets
                        // pressure to 0 and returns false.
                        string[] resps = respData.Split(',');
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
