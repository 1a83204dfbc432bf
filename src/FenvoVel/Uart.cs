/*
 * Wraps a SerialPort with line settings, port selection and request/reply transfers. The
 * constructor sets the line parameters and derives a per-byte wait from them. Receive uses that
 * wait to decide when a reply has ended, and Send discards pending input before writing, so the
 * next Receive sees only the new reply. Open, Close and Send swallow exceptions and report the
 * port state through IsOpen or their return values.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;
using System.Threading;

namespace FenvoVel
{
    public class Uart
    {
        public int mByteUsedTime;
        public int mByteDelay;
        public SerialPort mSerialPort;
        
        public Uart(SerialPort serialPort, int baudRate = 9600, int dataBits = 8, Parity parity = Parity.None, StopBits stopBits = StopBits.One)
        {
            int bitCnt = 1;
            mSerialPort = serialPort;
            mSerialPort.BaudRate = baudRate;
            mSerialPort.DataBits = dataBits;
            mSerialPort.Parity = parity;
            mSerialPort.StopBits = stopBits;

            // A frame is one start bit plus the data bits, stop bits and an optional parity bit.
            // For 9600 8N1 that is 10 bits: 10 × 1000 / 9600 = 1 ms in integer math, plus 2 gives
            // 3, which is raised to the 20 ms floor. The floor governs at 600 baud and faster.
            bitCnt += mSerialPort.DataBits + (int)mSerialPort.StopBits;
            if (mSerialPort.Parity != Parity.None)
            {
                bitCnt++;
            }

            mByteUsedTime = bitCnt * 1000 / mSerialPort.BaudRate;
            mByteDelay = mByteUsedTime + 2;
            if (mByteDelay < 20)
            {
                mByteDelay = 20;
            }
        }

        public void Refresh(ComboBox comNo)
        {
            string[] ports = SerialPort.GetPortNames();
 
            comNo.Items.Clear();
            foreach (string port in ports)
            {
                comNo.Items.Add(port);
            }

            if (comNo.Items.Count > 0)
            {
                comNo.SelectedIndex = 0;
            }
        }

        public bool Open()
        {
            if (!mSerialPort.IsOpen)
            {
                try
                {
                    mSerialPort.Open();
                }
                catch { }
            }
            return mSerialPort.IsOpen;
        }

        public bool Open(string portName)
        {
            // A null name throws here, and an empty one returns false. If the port is already open
            // under this name, it is not reopened.
            if (portName.Length == 0)
            {
                return false;
            }
            if (mSerialPort.IsOpen && mSerialPort.PortName.Equals(portName))
            {
                return true;
            }

            //关闭原来的端口
            if (mSerialPort.IsOpen)
            {
                try
                {
                    mSerialPort.Close();
                }
                catch { }
            }

            mSerialPort.PortName = portName;
            try
            {
                mSerialPort.Open();
            }
            catch { }

            return mSerialPort.IsOpen;
        }

        public void Close()
        {
            if (mSerialPort.IsOpen)
            {
                try
                {
                    mSerialPort.Close();
                }
                catch { }
            }
        }

        public bool IsOpen()
        {
            return mSerialPort.IsOpen;
        }

        public void SetPortName(string portName)
        {
            // Ignored while the port is open or the name is empty, so a rename never affects an
            // open connection.
            if (!mSerialPort.IsOpen && portName != "")
            {
                mSerialPort.PortName = portName;
            }
        }

        public string GetPortName()
        {
            return mSerialPort.PortName;
        }

        public int Receive(byte[] recvBuf, int bufLen)
        {
            int startIdx = 0;
            int rxBytes = 0;
            int bytesToRead = bufLen;
  
            do
            {
                try
                {
                    // The first Read blocks until data arrives or the port's read timeout throws.
                    // Any exception counts as nothing received, so a timeout returns 0.
                    rxBytes = mSerialPort.Read(recvBuf, startIdx, bytesToRead);
                }
                catch
                {
                    rxBytes = 0;
                }
  
                if (rxBytes > 0)
                {
                    startIdx += rxBytes;
                    // After each chunk the loop waits one byte delay, doubled after a lone first
                    // byte, then stops if nothing more is pending. A gap of that length therefore
                    // marks the end of a reply.
                    if (startIdx == 1)
                    {
                        /* 添加延时，用于实现第一次接收超时处理 */
                        Thread.Sleep(mByteDelay * 2);
                    }
                    else
                    {
                        Thread.Sleep(mByteDelay);
                    }

                    try
                    {
                        bytesToRead = mSerialPort.BytesToRead;
                    }
                    catch
                    {
                        bytesToRead = 0;
                    }
                    if (bytesToRead == 0)
                    {
                        break;
                    }
                    // Caps the next read so the total never exceeds bufLen.
                    if (startIdx + bytesToRead > bufLen)
                    {
                        bytesToRead = bufLen - startIdx;
                    }

                }
            } while ((rxBytes > 0) && mSerialPort.IsOpen);

            return startIdx;
        }

        public void Send(byte[] data, int dataLen)
        {
            try
            {
                if (mSerialPort.IsOpen)
                {
                    // Drops unread input so stale bytes are not taken as the reply. Nothing is
                    // sent while the port is closed.
                    mSerialPort.DiscardInBuffer();
                    mSerialPort.Write(data, 0, dataLen);
                }
            }
            catch {}
        }

        public void Send(string data)
        {
            try
            {
                if (mSerialPort.IsOpen)
                {
                    mSerialPort.DiscardInBuffer();
                    // The string is written with the port's Encoding.
                    mSerialPort.Write(data);
                }
            }
            catch {}
        }
    }
}
