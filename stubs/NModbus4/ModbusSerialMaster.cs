// Stand-in for the NModbus4 package (not served here): a Modbus RTU master over a SerialPort
// with only the members CtrlBoard calls (CreateRtu, Transport.Retries, Transport.ReadTimeout,
// WriteMultipleCoils).
using System;
using System.IO;
using System.IO.Ports;

namespace Modbus.Device
{
    public interface IModbusMaster
    {
        ModbusTransport Transport { get; }

        void WriteMultipleCoils(byte slaveAddress, ushort startAddress, bool[] data);
    }

    /// <summary>
    /// The serial line under a master; the port is opened and closed by the caller.
    /// </summary>
    public class ModbusTransport
    {
        private SerialPort mSerialPort;

        /// <summary>
        /// How many more times a request is sent after one that got no good reply.
        /// </summary>
        public int Retries;

        public ModbusTransport(SerialPort serialPort)
        {
            mSerialPort = serialPort;
        }

        /// <summary>
        /// Milliseconds to wait for a reply; sets the port's ReadTimeout.
        /// </summary>
        public int ReadTimeout
        {
            get { return mSerialPort.ReadTimeout; }
            set { mSerialPort.ReadTimeout = value; }
        }

        /// <summary>
        /// Sends the request with its CRC and returns the first reply of replyLen bytes whose
        /// CRC is right and whose first checkLen bytes equal the request's; throws when none came.
        /// </summary>
        public byte[] Request(byte[] frame, int replyLen, int checkLen)
        {
            byte[] request = AddCrc(frame);
            byte[] reply = new byte[replyLen];

            for (int attempt = 0; attempt <= Retries; attempt++)
            {
                mSerialPort.DiscardInBuffer();
                mSerialPort.Write(request, 0, request.Length);
                try
                {
                    for (int n = 0; n < replyLen; )
                    {
                        n += mSerialPort.Read(reply, n, replyLen - n);
                    }
                }
                catch (TimeoutException)
                {
                    continue;
                }

                bool good = Crc(reply, replyLen - 2) == (reply[replyLen - 2] | reply[replyLen - 1] << 8);
                for (int i = 0; i < checkLen; i++)
                {
                    good &= reply[i] == request[i];
                }
                if (good)
                {
                    return reply;
                }
            }

            throw new IOException("No valid Modbus reply after " + (Retries + 1) + " tries.");
        }

        /// <summary>
        /// The frame followed by its CRC-16/MODBUS, low byte first.
        /// </summary>
        public static byte[] AddCrc(byte[] frame)
        {
            byte[] result = new byte[frame.Length + 2];
            ushort crc = Crc(frame, frame.Length);

            frame.CopyTo(result, 0);
            result[frame.Length] = (byte)crc;
            result[frame.Length + 1] = (byte)(crc >> 8);
            return result;
        }

        public static ushort Crc(byte[] data, int len)
        {
            ushort crc = 0xFFFF;

            for (int i = 0; i < len; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
                }
            }
            return crc;
        }
    }

    public class ModbusSerialMaster : IModbusMaster
    {
        private ModbusTransport mTransport;

        private ModbusSerialMaster(SerialPort serialPort)
        {
            mTransport = new ModbusTransport(serialPort);
        }

        public static ModbusSerialMaster CreateRtu(SerialPort serialPort)
        {
            return new ModbusSerialMaster(serialPort);
        }

        public ModbusTransport Transport
        {
            get { return mTransport; }
        }

        /// <summary>
        /// Function 15: the coils are packed lowest bit first; the reply echoes address,
        /// function, start and quantity.
        /// </summary>
        public void WriteMultipleCoils(byte slaveAddress, ushort startAddress, bool[] data)
        {
            int byteCount = (data.Length + 7) / 8;
            byte[] frame = new byte[7 + byteCount];

            frame[0] = slaveAddress;
            frame[1] = 15;
            frame[2] = (byte)(startAddress >> 8);
            frame[3] = (byte)startAddress;
            frame[4] = (byte)(data.Length >> 8);
            frame[5] = (byte)data.Length;
            frame[6] = (byte)byteCount;
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i])
                {
                    frame[7 + i / 8] |= (byte)(1 << (i % 8));
                }
            }

            mTransport.Request(frame, 8, 6);
        }
    }
}
