/*
 * Stateless helpers used across the program: a chunked sleep that keeps the UI responsive, an
 * additive checksum and a CRC-16 over byte ranges, MD5 hex digests, hex dump and hex-text
 * decoding, marshalling between structs and bytes, Unix timestamps, a tolerance comparison and two
 * routines that round half to even. None of them call one another or share state.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading;
using System.IO.Ports; 

namespace FenvoVel
{
	public class Common
    {
		//发送比较多的串口消息，需要微毫秒级时使用
		public static void COM_Sleep(int sleepMs)
		{
            int iLoop;
            // Waits in whole 100 ms slices, rounded up: 250 gives 3 slices (300 ms), and zero or
            // negative gives none. DoEvents keeps the form responsive between slices.
            iLoop = (sleepMs + 99) / 100;
            while (iLoop > 0)
            {
                Thread.Sleep(100);
                iLoop--;
                Application.DoEvents();
            }
		}

        public static byte COM_CheckSum(byte[] data, int start, int len)
		{
			byte val=0;

            // The result is the sum modulo 256. len is an exclusive end index, not a count, and
            // the array length also bounds the loop.
            for (int i = start; (i < len) && (i < data.Length); i++)
            {
                val += data[i];
            }
			return val;
		}
		
		//CRC16-CCITT-FALSE-0xFFFF
        public static UInt16 COM_Crc16(byte[] pBuf, int startPos, int len)
		{
            UInt16 crc = 0xFFFF;
			int i;

			// Uses the same range rule as the checksum. Each byte is folded in with shifts and
			// XORs instead of a table, starting from 0xFFFF, with no final XOR.
			for (i = startPos; (i < len) && (i < pBuf.Length); i++)
			{
                crc = (UInt16)((crc >> 8) | (crc << 8));
				crc ^= pBuf[i];
				crc ^= (UInt16)((byte)(crc & 0xff) >> 4);
				crc ^= (UInt16)((crc & 0xff) << 12);
				crc ^= (UInt16)((crc & 0xff) << 5);
			}

			return crc;
		}
		
		public static string COM_ReverseStr(string str)
		{
			char[] arrChar = str.ToCharArray();
			Array.Reverse(arrChar);
			string revStr = new string(arrChar);
			
			return revStr;
		}
		
		
		public static string COM_Md5(string strText)
		{		
			MD5 md5 = new MD5CryptoServiceProvider();
			// Encoding.Default varies with platform and settings, so non-ASCII text can hash
			// differently. The output is 32 lowercase hex digits with the dashes removed.
			byte[] md5Data = md5.ComputeHash(System.Text.Encoding.Default.GetBytes(strText));
			return BitConverter.ToString(md5Data).ToLower().Replace("-", "");
		}
		
		
		public static string COM_Bytes2String(byte[] data, int length)
		{
			StringBuilder strByte = new StringBuilder(length * 2);			
			string str;
			
			for(int i=0; i<length; i++)
			{
				// Each byte becomes two uppercase hex digits and a space, so {0x01, 0xAB} gives
				// "01 AB " with the trailing space included.
				strByte.AppendFormat("{0:X2} ", data[i]);
			}
			
			str = string.Format("{0}", strByte);
			return str;
		}


        public static string COM_ByteStr2String(string data)
        {
            string str = "";
            int i, j;
            byte byteVal = 0;
            byte[] dataBuff = new byte[data.Length/2 + 1];
            int idx = 0;

            // Characters other than digits and letters are skipped, so separators are ignored.
            // Every two accepted characters complete one byte, and the byte-width shift drops the
            // older nibbles, so byteVal needs no reset. A lone final digit is discarded.
            for (i=0, j = 0; i < data.Length; i++)
            {
                if ((data[i] >= '0') && (data[i] <= '9'))
                {
                    byteVal <<= 4;
                    byteVal += (byte)(data[i] - '0');
                    j++;
                }
                else if ((data[i] >= 'a') && (data[i] <= 'z'))
                {
                    byteVal <<= 4;
                    byteVal += (byte)(data[i] - 'a' + 10);
                    j++;
                }
                else if ((data[i] >= 'A') && (data[i] <= 'Z'))
                {
                    byteVal <<= 4;
                    byteVal += (byte)(data[i] - 'A' + 10);
                    j++;
                }

                if (j >= 2)
                {
                    dataBuff[idx++] = byteVal;
                    j = 0;
                }
            }

            // NULs at both ends are trimmed, so "41 42 00" yields "AB".
            str = System.Text.Encoding.Default.GetString(dataBuff, 0, idx).Trim('\0');

            return str;
        }
		
		//结构转字节
		public static int COM_StructToBytes(object stObj, byte[] bytes)
		{
			// bytes must hold at least the marshalled size, and that size is returned.
			int size = Marshal.SizeOf(stObj);
			IntPtr buffer = Marshal.AllocHGlobal(size);
			Marshal.StructureToPtr(stObj, buffer, false);
			Marshal.Copy(buffer, bytes, 0, size);
			Marshal.FreeHGlobal(buffer);   
			
			return size;
		}

        //结构转字节
        public static byte[] COM_StructToBytes(object stObj)
		{
			byte [] rawData;			
			int size = Marshal.SizeOf(stObj);
			rawData = new byte[size];
			
			IntPtr buffer = Marshal.AllocHGlobal(size);
			Marshal.StructureToPtr(stObj, buffer, false);
			Marshal.Copy(buffer, rawData, 0, size);
			Marshal.FreeHGlobal(buffer);   
			
			return rawData;
		}
		
		public static object COM_BytesToStruct(byte[] bytes, int start, int byteCnt, System.Type type)
        {   
			int minBufSize;
			object obj;
			
			// byteCnt acts as an end index. Only min(struct size, byteCnt - start) bytes are
			// copied, so short input fills just the leading fields of the structure.
			minBufSize = Math.Min(Marshal.SizeOf(type), byteCnt - start);			
			IntPtr buffer = Marshal.AllocHGlobal(Marshal.SizeOf(type));
			Marshal.Copy(bytes, start, buffer, minBufSize);
			obj = Marshal.PtrToStructure(buffer, type);
			Marshal.FreeHGlobal(buffer);
			return obj;
		}

		/*
         * 特殊说明：
         *      计算时间戳的结果与php一样
         */
		public static DateTime UnixTimeStampToDateTime(double unixTimeStamp)
		{
			DateTime dtStart = new DateTime(1970, 1, 1, 0, 0, 0, 0);
			// The epoch has unspecified kind, which ToLocalTime treats as UTC, so the result is
			// the local time of that Unix instant.
			dtStart = dtStart.AddSeconds(unixTimeStamp).ToLocalTime();

			return dtStart;
		}
		
		public static string GetTimeStampString()
		{
			// Convert.ToInt64 rounds to nearest while GetTimeStampSeconds truncates, so the two
			// can differ by one second.
			string templongs=Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
			return templongs;
		}

        public static uint GetTimeStampSeconds()
        {
            uint seconds;
            System.TimeSpan span;
            span = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            seconds = (uint)span.TotalSeconds;

            return seconds;
        }

        public static ulong GetTimeStampMilliSeconds()
        {
            ulong milliseconds;
            System.TimeSpan span;
            span = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0);
            milliseconds = (ulong)span.TotalMilliseconds;

            return milliseconds;
        }
		
		public static bool CompareValue(float dest, float cur, float deviation, int coeff)
		{
			bool bRet = false;			
			float deviation2 = Math.Abs(dest - cur);		
			// Both sides are scaled by coeff and truncated before comparing. For example, dest
			// 10.0, cur 10.06 and deviation 0.05 give 0 <= 0 (true) with coeff 10, but 6 <= 5
			// (false) with coeff 100.
			if ((int)(deviation2 * coeff) <= (int)(deviation * coeff))
            {
                bRet = true;
            }

			return bRet;
		}

		public static int COM_ftoi(float fVal) 
		{
			int sign = 1;	
			int ret,  ivalue, dec, dec2;

			if (fVal < 0) 
			{
				sign = -1;
				fVal *= -1;
			}

			ivalue = (int)fVal;
			dec = (int)((fVal - ivalue) * 100);		//小数点后两位
			// dec holds the first two decimals and dec2 the first. Above 5 rounds up, 5 with a
			// nonzero second decimal rounds up, and .50 rounds to the even integer. Later decimals
			// are ignored, and the sign is restored afterward. So 2.7 gives 3, 2.56 gives 3, 2.5
			// gives 2, 3.5 gives 4 and -2.5 gives -2.
			dec2 = dec / 10;		
			//第三位以包括及之后被直接丢掉的情况
			if (dec2 > 5) 
			{
				ivalue += 1;
			}
			else if (dec2 == 5) 
			{
				if (dec % 10 != 0) 
				{
					ivalue += 1;
				}
				//第三位为5且没有第四位，1.25变成1.3，1.35变成1.4
				//1.350变成1.4，1.550变成1.6
				else if (ivalue % 10 % 2 != 0) 
				{
					ivalue += 1;
				}
			}

			ret = ivalue * sign;
			return ret;
		}

        public static float COM_ftof(float fVal, int iPrecision)
        {
            int sign = 1;
            int ivalue, dec, dec2;
            float dval;

            if (fVal < 0)
            {
                sign = -1;
                fVal *= -1;
            }

            if (iPrecision > 4)
            {
                iPrecision = 4;
            }
            // Precision is capped at 4, but only from above. The value is scaled so the kept
            // digits form the integer, rounded as in COM_ftoi, then scaled back. For example, 1.25
            // at precision 1 becomes 12.5, rounds to the even 12 and returns 1.2.
            fVal *= (float)Math.Pow(10, iPrecision);

            ivalue = (int)fVal;
            dec = (int)((fVal - ivalue) * 100);		//小数点后两位
            dec2 = dec / 10;
            //第三位以包括及之后被直接丢掉的情况
            if (dec2 > 5)
            {
                ivalue += 1;
            }
            else if (dec2 == 5)
            {
                if (dec % 10 != 0)
                {
                    ivalue += 1;
                }
                //第三位为5且没有第四位，1.25变成1.3，1.35变成1.4
                //1.350变成1.4，1.550变成1.6
                else if (ivalue % 10 % 2 != 0)
                {
                    ivalue += 1;
                }
            }

            ivalue *= sign;
            dval = (float)(ivalue / Math.Pow(10, iPrecision));
            return dval;
        }
	}
}
