/*
 * Drives a CPC pressure controller with text commands ending in CRLF at 57600 baud. Each method
 * sets the baud rate, opens the port, sends its commands with pauses between them, and closes the
 * port on both the normal and the exception path, so the methods can be called in any order.
 * Replies share one 50-byte static buffer. SetPressure and GetPressure decode replies from the
 * second byte and parse the text before the first carriage return. PresGen_CPC4000,
 * PresGen_CPC6000 and PresGen_CPC6050 derive from this class.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;

using System.Windows.Forms;

namespace FenvoVel
{
    public class PresGen_CPC
    {
        /// <summary>
        /// Public and static so that derived classes such as PresGen_CPC6050 set the same rate;
        /// every method writes it to the port before opening.
        /// </summary>
        public static int BAUD_RATE = 57600;
        private static byte[] mRespBuf = new byte[50];

        public static bool StartZero(Uart uart)
        {
            bool bRet = false;
            // No reply is read for either command; the result is true whenever the port opens and
            // both sends finish without an exception.
            string[] cmdBuf = new string[] { "Caldisable=NO\r\n", "Autozero\r\n" };
            uart.mSerialPort.BaudRate = BAUD_RATE;
            if (!uart.Open())
            {
                return bRet;
            }
            try
            {
                for (int i = 0; i < cmdBuf.Count(); i++)
                {
                    uart.Send(cmdBuf[i]);
                    Common.COM_Sleep(50);
                }
                

                uart.Close();
                bRet = true;

            }
            catch
            {
                uart.Close();
            }

            return bRet;
        }

        public static bool StartLeakTest(Uart uart)
        {
            bool bRet = false;
            // The leak-test parameters are fixed here and sent before Leak_Start, each followed by
            // a pause.
            string[] cmdBuf = new string[] { "Leak_Pre_Dwell 5\r\n","Leak_Dwell 10\r\n","Leak_Delta_Limit 0.1\r\n","Leak_Setpt 10\r\n","Leak_Start\r\n" };
            
            uart.mSerialPort.BaudRate = BAUD_RATE;
            if (!uart.Open())
            {
                return bRet;
            }
            try
            {
                for (int i = 0; i < cmdBuf.Count(); i++)
                {
                    uart.Send(cmdBuf[i]);
                    Common.COM_Sleep(500);
                }
                uart.Close();
                bRet = true;

            }
            catch
            {
                uart.Close();
            }

            return bRet;
        }

        public static bool GetLeakTestResult(Uart uart, out bool result)
        {
            bool bRet = false;
            int respLen = 0;
             
            result = false;
            uart.mSerialPort.BaudRate = BAUD_RATE;
            if (!uart.Open())
            {
                return bRet;
            }

            try
            {
                uart.mSerialPort.ReadTimeout = 500;
                uart.Send("Leak_Pass?\r\n");
                respLen = uart.Receive(mRespBuf, mRespBuf.Length);
                // bRet reports that an answer of more than 2 bytes came back, while result reports
                // whether it contained YES; no answer gives false for both.
                if (respLen > 2)
                {
                    if (Encoding.Default.GetString(mRespBuf, 0, respLen).Trim('\0').Contains("YES"))
                    {
                        result = true;
                    }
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

        public static bool SetVentMode(Uart uart)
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
                uart.Send("Mode VENT\r\n");
                // The reply is read but not checked, so the result is true unless a send or the
                // receive throws.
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

        public static bool SetControlMode(Uart uart)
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
                uart.Send("Autorange ON\r\n");
                Common.COM_Sleep(300);
                uart.Send("Mode CONTROL\r\n");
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

        public static bool SetPressure(Uart uart, float pressure)         // pressure in bar
        {
            bool bRet = false;
            int respLen;
            float fPressure = 0;

            // With the valve block enabled, only the magnitude is sent; PressureGen.SetPressure
            // applies the same step before calling here.
            if (PubData.bValveEn)
            {
                pressure = Math.Abs(pressure);
            }
            uart.mSerialPort.BaudRate = BAUD_RATE;
            if (!uart.Open())
            {
                return bRet;
            }

            
            try
            {
                string strVal;
                // Formatted with three decimals and a decimal point, e.g. 2.5f becomes "2.500".
                string pressureStr = pressure.ToString("F3", CultureInfo.InvariantCulture);
                uart.mSerialPort.ReadTimeout = 500;
                // Only an exact zero setpoint vents instead of controlling, and it succeeds
                // without reading any reply.
                if (pressure == 0)
                {
                    uart.Send("Mode VENT\r\n");
                    Common.COM_Sleep(200);
                    bRet = true;
                }
                else
                {
                    uart.Send("Autorange ON\r\n");
                    Common.COM_Sleep(300);
                    uart.Send("Mode CONTROL\r\n");
                    Common.COM_Sleep(300);

                    uart.Send("Setpt " + pressureStr + "\r\n");
                    Common.COM_Sleep(300);
                    
                    // The setpoint is read back and compared with the request, so success means
                    // the controller holds the requested value.
                    uart.Send("Setpt?\r\n");
                    respLen = uart.Receive(mRespBuf, mRespBuf.Length);
                    if (respLen > 6)
                    {
                        // Decoding starts at byte 1, so the first reply byte is dropped: a 9-byte
                        // reply yields 8 characters, which are split on '\r' so that val[0] is the
                        // number alone.
                        strVal = Encoding.Default.GetString(mRespBuf, 1, respLen - 1).Trim('\0');

                        if (strVal.Contains("\r\n"))
                        {
                            string[] val = strVal.Split('\r');
                            if (val.Count() > 1)
                            {
                                // The parse result is ignored; a reply that does not parse leaves
                                // fPressure at 0, and that 0 goes into the comparison.
                                float.TryParse(val[0], NumberStyles.Float, CultureInfo.InvariantCulture, out fPressure);
                                // The 0.02 default is written into the shared PubData.Check, so it
                                // stays for every later call.
                                if (PubData.Check.CPCDeviation == 0) //maintenance
                                {
                                    PubData.Check.CPCDeviation = 0.02f;
                                }
                                // Common.CompareValue decides the match from the read-back value,
                                // the request, the allowed deviation and PubData.CALIB_P_COEFF.
                                if (Common.CompareValue(fPressure, pressure, PubData.Check.CPCDeviation, PubData.CALIB_P_COEFF))
                                {
                                    bRet = true;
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
            
            return bRet;
        }

        public static bool GetPressure(Uart uart, out float pressure, Log logObj = null)          //bar
        {
            pressure = 0.0f;
            bool bRet = false;
            int respLen = 0;

            uart.mSerialPort.BaudRate = BAUD_RATE;
            if (!uart.Open())
            {
                return bRet;
            }

            try
            {
                uart.mSerialPort.ReadTimeout = 500;
                // Reads the current pressure. The first reply byte is dropped, as in SetPressure,
                // and a failed parse returns false with 0.
                uart.Send("?\r\n");
                
                respLen = uart.Receive(mRespBuf, mRespBuf.Length);
                if (respLen > 6)
                {
                    string strResp = Encoding.Default.GetString(mRespBuf, 1,  respLen - 1).Trim('\0');
                    if (logObj != null)
                    {
                        string detailInfo = "[" + DateTime.Now.ToString("MM/dd HH:mm:ss.fff", DateTimeFormatInfo.InvariantInfo) + "]: " + strResp + "\r\n";
                        logObj.Write(detailInfo, MsgType.Information);
                    }
                    if (strResp.Contains("\r\n"))
                    {
                        // Example: a decoded reply "2.500\r\n" splits into "2.500" and "\n",
                        // giving two parts, and "2.500" parses to 2.5.
                        string[] val = strResp.Split('\r');
                        if (val.Count() > 1)
                        {
                            bRet = float.TryParse(val[0], NumberStyles.Float, CultureInfo.InvariantCulture, out pressure);
                        }
                    }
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
