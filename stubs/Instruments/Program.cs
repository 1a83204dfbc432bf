// Stand-in for the bench's instruments (no device is on these machines): four ammeters, the
// pressure controllers and the CC08C control box, each answering on the far end
// (PORTS/<name>.instrument) of a virtual serial port made by stubs/run, only to the commands
// the FenvoVel drivers send. The ammeters report the mA value in PORTS/current; the
// controllers keep their mode and setpoint; the control box keeps 40 coils and writes them to
// PORTS/coils after each write. Usage: Instruments.exe PORTS
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using Modbus.Device;

namespace Instruments
{
    class Program
    {
        static string mPortsDir;

        static void Main(string[] args)
        {
            mPortsDir = args[0];
            Serve("8808A", cmd => cmd == "VAL1?" ? Amps() + "\r\n=>\r\n" : cmd == "ADC" || cmd == "AUTO" || cmd == "RATE S" ? "=>\r\n" : null);
            Serve("DM3058", cmd => cmd == ":FUNCtion?" ? "DCI\n" : cmd == ":MEASure:CURRent:DC?" ? Amps() + "\n" : null);
            Serve("34401A", cmd => cmd == "READ?" ? Amps() + "\r\n" : null);
            Serve("8246B", cmd => cmd == "#*#*INS220" ? cmd + "\r\n" : cmd == "#*RD?" ? "#*RD " + MilliAmps().ToString("F4", CultureInfo.InvariantCulture).Substring(0, 6) + "\r\n" : null);
            Serve("CPC", new PressureController("Setpt ", "Mode VENT", "Mode CONTROL").Answer);
            Serve("ConST82X", new PressureController("PRESsure ", "OUTPut:MODE VENT", "OUTPut:MODE CONTrol").Answer);
            ServeControlBox("CC08C");
            File.WriteAllText(Path.Combine(mPortsDir, "ready"), "");
            Thread.Sleep(Timeout.Infinite);
        }

        static float MilliAmps()
        {
            string path = Path.Combine(mPortsDir, "current");
            return File.Exists(path) ? float.Parse(File.ReadAllText(path).Trim(), CultureInfo.InvariantCulture) : 0;
        }

        static string Amps()
        {
            return (MilliAmps() / 1000).ToString("F9", CultureInfo.InvariantCulture);
        }

        static SerialPort OpenPort(string name)
        {
            SerialPort port = new SerialPort(Path.Combine(mPortsDir, name + ".instrument"));
            port.Open();
            return port;
        }

        /// <summary>
        /// Answers each line (ended by "\r\n" or "\n") with answer(line), or not at all for null.
        /// </summary>
        static void Serve(string name, Func<string, string> answer)
        {
            SerialPort port = OpenPort(name);
            Thread thread = new Thread(() =>
            {
                StringBuilder line = new StringBuilder();
                while (true)
                {
                    char ch = (char)port.ReadByte();
                    if (ch != '\n')
                    {
                        line.Append(ch);
                        continue;
                    }
                    string reply = answer(line.ToString().TrimEnd('\r'));
                    line.Clear();
                    if (reply != null)
                    {
                        port.Write(reply);
                    }
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Modbus RTU slave 1 with 40 coils, serving function 15 (write multiple coils). A byte
        /// that does not start a whole frame with a good CRC is dropped.
        /// </summary>
        static void ServeControlBox(string name)
        {
            SerialPort port = OpenPort(name);
            bool[] coils = new bool[40];
            Thread thread = new Thread(() =>
            {
                List<byte> buf = new List<byte>();
                while (true)
                {
                    buf.Add((byte)port.ReadByte());
                    if (buf[0] != 1 || (buf.Count > 1 && buf[1] != 15))
                    {
                        buf.RemoveAt(0);
                        continue;
                    }
                    if (buf.Count < 7 || buf.Count < 9 + buf[6])
                    {
                        continue;
                    }
                    byte[] frame = buf.ToArray();
                    int len = frame.Length - 2;
                    if (ModbusTransport.Crc(frame, len) != (frame[len] | frame[len + 1] << 8))
                    {
                        buf.RemoveAt(0);
                        continue;
                    }
                    int start = frame[2] << 8 | frame[3];
                    int quantity = frame[4] << 8 | frame[5];
                    for (int i = 0; i < quantity && start + i < coils.Length; i++)
                    {
                        coils[start + i] = (frame[7 + i / 8] >> (i % 8) & 1) != 0;
                    }
                    File.WriteAllText(Path.Combine(mPortsDir, "coils"), string.Concat(coils.Select(c => c ? "1" : "0")));
                    byte[] reply = ModbusTransport.AddCrc(frame.Take(6).ToArray());
                    port.Write(reply, 0, reply.Length);
                    buf.Clear();
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }
    }

    /// <summary>
    /// A pressure controller: a setpoint command, a vent and a control command. The setpoint
    /// query answers the setpoint; the pressure query answers it in control mode and 0 after a
    /// vent. Replies are in the CPC form (" value\r\n") or, for the ConST82X, "value,bar\r\n".
    /// </summary>
    class PressureController
    {
        private string mSetCmd;
        private string mVentCmd;
        private string mControlCmd;
        private bool mVent = true;
        private bool mLeakStarted;
        private float mSetpoint;

        public PressureController(string setCmd, string ventCmd, string controlCmd)
        {
            mSetCmd = setCmd;
            mVentCmd = ventCmd;
            mControlCmd = controlCmd;
        }

        public string Answer(string cmd)
        {
            bool cpc = mSetCmd == "Setpt ";

            if (cmd.StartsWith(mSetCmd))
            {
                mSetpoint = float.Parse(cmd.Substring(mSetCmd.Length), CultureInfo.InvariantCulture);
            }
            else if (cmd == mVentCmd || cmd == mControlCmd)
            {
                mVent = cmd == mVentCmd;
            }
            else if (cmd == "Leak_Start")
            {
                mLeakStarted = true;
            }
            else if (cmd == "Leak_Pass?")
            {
                return mLeakStarted ? "YES\r\n" : "NO\r\n";
            }
            else if (cmd == "Setpt?" || cmd == "PRESsure?" || cmd == "?" || cmd == "MEASure:PRESsure1?")
            {
                float value = (cmd == "?" || cmd == "MEASure:PRESsure1?") && mVent ? 0 : mSetpoint;
                string text = value.ToString("F3", CultureInfo.InvariantCulture);
                return cpc ? " " + text + "\r\n" : text + ",bar\r\n";
            }
            return null;
        }
    }
}
