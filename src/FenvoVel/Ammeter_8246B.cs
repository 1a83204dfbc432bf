/*
 * Drives the 8246B ammeter over a Uart with commands prefixed "#*". Init sends two setup commands
 * and checks that a CRLF-terminated reply comes back. ReadCurrent sends one read query and cuts
 * the number out of the reply at fixed positions. DeInit does nothing and returns true. Each
 * serial method opens and closes the port itself.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;


namespace FenvoVel
{
    public class Ammeter_8246B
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
                bRet = true;
                uart.mSerialPort.ReadTimeout = 500;
                uart.Send("#*ONL\r\n");
                Common.COM_Sleep(500);
                uart.Send("#*#*INS220\r\n");
                respLen = uart.Receive(mRespBuf, mRespBuf.Length);
                // Only the reply to the second command is read; Init fails unless it has at least
                // 4 bytes and contains a CRLF.
                if (respLen < 4 || !Encoding.Default.GetString(mRespBuf, 0, respLen).Trim('\0').Contains("\r\n"))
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
                uart.Send("#*RD?\r\n");
                respLen = uart.Receive(mRespBuf, mRespBuf.Length);
                // More than 11 bytes are needed so the fixed slice below has room; NUL trimming
                // can still shorten the text, and a Substring past the end throws and is caught,
                // returning false.
                if (respLen > 11)
                {
                    string strResp = Encoding.Default.GetString(mRespBuf, 0, respLen).Trim('\0');
                    if (logObj != null)
                    {
                        string detailInfo = "[" + DateTime.Now.ToString("MM/dd HH:mm:ss.fff", DateTimeFormatInfo.InvariantInfo) + "]: " + strResp + "\r\n";
                        logObj.Write(detailInfo, MsgType.Information);
                    }
                    if (strResp.Contains("#*RD"))
                    {
                        // Takes the six characters from index 5, after "#*RD" and one more
                        // character; unlike the other ammeters the value is not scaled by 1000.
                        string valStr = strResp.Substring(5, 6);
                        bRet = float.TryParse(valStr, NumberStyles.Float, CultureInfo.InvariantCulture, out current);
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
