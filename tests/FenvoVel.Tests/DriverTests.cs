/*
 * Exercises the instrument drivers (Ammeter, PressureGen, CtrlBoard) and the Uart wrapper against
 * simulated instruments reached through the directory named by INSTRUMENT_PORTS. Each test opens a
 * Uart on a named entry in that directory and feeds values to the simulators by writing files such
 * as "current" beside the ports. The "coils" file in that directory shows the coil states after
 * each control board write. Several tests set static switches in PubData (debug modes, valve
 * enable) and clear them at the end, which is why the assembly turns off parallel test runs.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Text;
using Xunit;

namespace FenvoVel.Tests
{
    /// <summary>
    /// Runs the drivers against stubs/Instruments on the virtual ports that stubs/run makes.
    /// </summary>
    public class DriverTests
    {
        /// <summary>
        /// Root of the virtual ports; if the variable is unset this is null and every Path.Combine
        /// below throws ArgumentNullException.
        /// </summary>
        static readonly string Ports = Environment.GetEnvironmentVariable("INSTRUMENT_PORTS");

        /// <summary>
        /// The SerialPort name is the full path of the simulator entry, so a port is chosen by the
        /// simulator's name, e.g. "8808A" or "CPC".
        /// </summary>
        static Uart Port(string name)
        {
            return new Uart(new SerialPort(Path.Combine(Ports, name)));
        }

        /// <summary>
        /// One character per coil, indexed by position: the tests read 0–31 as channel coils, 32–35
        /// as valves and 36–39 as alarm LEDs.
        /// </summary>
        static string Coils()
        {
            return File.ReadAllText(Path.Combine(Ports, "coils"));
        }

        [Theory]
        [InlineData(Ammeter.AMMETER_8808A, "8808A")]
        [InlineData(Ammeter.AMMETER_DM3058, "DM3058")]
        [InlineData(Ammeter.AMMETER_34401A, "34401A")]
        [InlineData(Ammeter.AMMETER_8246B, "8246B")]
        public void AmmeterReadsTheCurrent(int type, string port)
        {
            Uart uart = Port(port);
            // A fresh directory per run, so the single file found in it later is this run's log.
            string logDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Ammeter.SetLogObj(new Log(logDir, LogType.Daily));

            Assert.True(Ammeter.InitConfig(uart, type));
            // Two values are read, so the log holds two entries and splitting it on "]: " gives
            // three pieces.
            foreach (float mA in new float[] { 12.5f, 4.25f })
            {
                // The simulator reports whatever this file holds; InvariantCulture keeps the
                // decimal point, e.g. "4.25".
                File.WriteAllText(Path.Combine(Ports, "current"), mA.ToString(CultureInfo.InvariantCulture));
                float current;
                Assert.True(Ammeter.ReadCurrent(uart, type, out current));
                Assert.Equal(mA, current, 3);
            }
            Assert.True(Ammeter.DeInit(uart, type));
            // DeInit leaves the port closed.
            Assert.False(uart.IsOpen());
            // Each reading's raw reply is logged as "[time]: reply".
            Assert.Equal(3, File.ReadAllText(Directory.GetFiles(logDir)[0]).Split(new string[] { "]: " }, StringSplitOptions.None).Length);
            // Clears the static log so later Ammeter calls do not write into this run's directory.
            Ammeter.SetLogObj(null);
        }

        [Fact]
        public void AmmeterUnknownTypeAndDebugMode()
        {
            Uart uart = Port("8808A");
            float current;

            // 4 is used as a type matching none of the drivers, and init, read and deinit all
            // return false for it.
            Assert.False(Ammeter.InitConfig(uart, 4));
            Assert.False(Ammeter.ReadCurrent(uart, 4, out current));
            Assert.False(Ammeter.DeInit(uart, 4));

            // A reply without the "=>" prompt fails Init: the 34401A meter never answers.
            Assert.False(Ammeter.InitConfig(Port("34401A"), Ammeter.AMMETER_8808A));

            // In ammeter debug mode the calls succeed without the port "none" being reachable, and
            // the reading is 0.
            PubData.DebugEn.bAmmeter = true;
            Assert.True(Ammeter.InitConfig(new Uart(new SerialPort("none")), Ammeter.AMMETER_8808A));
            Assert.True(Ammeter.ReadCurrent(new Uart(new SerialPort("none")), Ammeter.AMMETER_8808A, out current));
            Assert.Equal(0, current);
            PubData.DebugEn.bAmmeter = false;
        }

        [Theory]
        [InlineData(PressureGen.PRE_GEN_CPC4000, "CPC")]
        [InlineData(PressureGen.PRE_GEN_CPC6000, "CPC")]
        [InlineData(PressureGen.PRE_GEN_CPC6050, "CPC")]
        [InlineData(PressureGen.PRE_GEN_BEAMEX_POC8, "CPC")]
        [InlineData(PressureGen.PRE_GEN_CONST82X, "ConST82X")]
        public void PressureGenSetsAndReadsPressure(int type, string port)
        {
            Uart uart = Port(port);
            // True for CPC4000, CPC6000 and CPC6050; this relies on the Beamex and ConST82X
            // constants being numbered above CPC6050.
            bool cpc = type <= PressureGen.PRE_GEN_CPC6050;
            float pressure;
            bool result;

            Assert.True(PressureGen.StartZero(uart, type));
            Assert.True(PressureGen.SetControlMode(uart, type));
            foreach (float bar in new float[] { 1.5f, 2.25f })
            {
                Assert.True(PressureGen.SetPressure(uart, type, bar));
                Assert.True(PressureGen.GetPressure(uart, type, out pressure));
                Assert.Equal(bar, pressure, 3);
            }
            Assert.True(PressureGen.SetVentMode(uart, type));
            Assert.True(PressureGen.GetPressure(uart, type, out pressure));
            // After venting, the simulator reports zero pressure.
            Assert.Equal(0, pressure);

            // Only the CPC types run a leak test; for the others both calls return false and
            // result stays false.
            Assert.Equal(cpc, PressureGen.StartLeakTest(uart, type));
            Assert.Equal(cpc, PressureGen.GetLeakTestResult(uart, type, out result));
            Assert.Equal(cpc, result);
            // Only the CPC6050 accepts a channel selection.
            Assert.Equal(type == PressureGen.PRE_GEN_CPC6050, PressureGen.SetChannel(uart, type, "A"));
        }

        [Fact]
        public void PressureGenValveAndDebugMode()
        {
            Uart uart = Port("CPC");
            float pressure;

            // With valves enabled a negative setpoint is accepted and reads back as its magnitude,
            // 1.75.
            PubData.bValveEn = true;
            Assert.True(PressureGen.SetPressure(uart, PressureGen.PRE_GEN_CPC6000, -1.75f));
            Assert.True(PressureGen.GetPressure(uart, PressureGen.PRE_GEN_CPC6000, out pressure));
            Assert.Equal(1.75f, pressure, 3);
            PubData.bValveEn = false;

            // A setpoint the controller reads back otherwise fails: the ConST82X port answers
            // a CPC query with nothing.
            Assert.False(PressureGen.SetPressure(Port("ConST82X"), PressureGen.PRE_GEN_CPC6000, 1.5f));

            // Only the reply itself is read: an earlier, longer reply left "YES" further on in the
            // shared buffer, and the ConST82X, which ran no leak test, answers NO.
            byte[] respBuf = (byte[])typeof(PresGen_CPC).GetField("mRespBuf", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // The bytes go in at offset 0, where the next, shorter reply overwrites only their
            // front.
            Encoding.ASCII.GetBytes("Leak_Pass YES\r\n").CopyTo(respBuf, 0);
            bool result;
            // The call itself succeeds, so the false result comes from parsing the reply, not from
            // a failed exchange.
            Assert.True(PressureGen.GetLeakTestResult(Port("ConST82X"), PressureGen.PRE_GEN_CPC6000, out result));
            Assert.False(result);

            // In debug mode the setpoint is kept and returned as is (3.5 exactly) without any port
            // traffic.
            PubData.DebugEn.bPresGen = true;
            Assert.True(PressureGen.SetPressure(new Uart(new SerialPort("none")), PressureGen.PRE_GEN_CPC6000, 3.5f));
            Assert.True(PressureGen.GetPressure(new Uart(new SerialPort("none")), PressureGen.PRE_GEN_CPC6000, out pressure));
            Assert.Equal(3.5f, pressure);
            PubData.DebugEn.bPresGen = false;
        }

        [Fact]
        public void DriversUseADecimalPointUnderACommaCulture()
        {
            // CurrentCulture is per thread; it is restored in finally so a failed assertion cannot
            // leave later tests under de-DE.
            CultureInfo culture = CultureInfo.CurrentCulture;
            float value;

            // German: a decimal comma, and a point that groups thousands.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                // Under de-DE a culture-sensitive float.Parse of "12.5" takes the point as a group
                // separator and gives 125, so these asserts catch such parsing.
                File.WriteAllText(Path.Combine(Ports, "current"), "12.5");
                Assert.True(Ammeter.ReadCurrent(Port("8808A"), Ammeter.AMMETER_8808A, out value));
                Assert.Equal(12.5f, value, 3);
                Assert.True(Ammeter.ReadCurrent(Port("DM3058"), Ammeter.AMMETER_DM3058, out value));
                Assert.Equal(12.5f, value, 3);

                foreach (int type in new int[] { PressureGen.PRE_GEN_CPC6000, PressureGen.PRE_GEN_BEAMEX_POC8, PressureGen.PRE_GEN_CONST82X })
                {
                    // The ConST82X has its own simulator; the CPC6000 and Beamex types share the
                    // CPC one.
                    Uart uart = Port(type == PressureGen.PRE_GEN_CONST82X ? "ConST82X" : "CPC");
                    Assert.True(PressureGen.SetPressure(uart, type, 1.5f));
                    Assert.True(PressureGen.GetPressure(uart, type, out value));
                    Assert.Equal(1.5f, value, 3);
                }
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void CtrlBoardWritesCoils()
        {
            Uart uart = Port("CC08C");

            // Channel 3 sets coil index 3 alone among the 32 channel coils.
            Assert.True(CtrlBoard.SwitchDevChannel(uart, CtrlBoard.CTRL_BOX_CC08C, 3));
            Assert.Equal("0001" + new string('0', 28), Coils().Substring(0, 32));

            PubData.bValveEn = true;
            // Valve modes map to coils 32–35: 1 gives "0101", -1 gives "1010", 0 gives "0110".
            Assert.True(CtrlBoard.SwitchValveMode(uart, CtrlBoard.CTRL_BOX_CC08C, 1));
            Assert.Equal("0101", Coils().Substring(32, 4));
            Assert.True(CtrlBoard.SwitchValveMode(uart, CtrlBoard.CTRL_BOX_CC08C, -1));
            Assert.Equal("1010", Coils().Substring(32, 4));
            Assert.True(CtrlBoard.SwitchValveMode(uart, CtrlBoard.CTRL_BOX_CC08C, 0));
            Assert.Equal("0110", Coils().Substring(32, 4));
            PubData.bValveEn = false;

            // The four flags map in order to coils 36–39, so true, false, false, true gives
            // "1001".
            Assert.True(CtrlBoard.SetAlarmLedStatus(uart, CtrlBoard.CTRL_BOX_CC08C, true, false, false, true));
            Assert.Equal("1001", Coils().Substring(36, 4));

            // With the file gone, any coil write would recreate it; neither call below writes,
            // though both report success.
            File.Delete(Path.Combine(Ports, "coils"));
            Assert.True(CtrlBoard.SwitchDevChannel(uart, CtrlBoard.CTRL_BOX_NONE, 5));
            // bValveEn was cleared above, so this valve switch returns true without sending
            // anything.
            Assert.True(CtrlBoard.SwitchValveMode(uart, CtrlBoard.CTRL_BOX_CC08C, 1));
            Assert.False(File.Exists(Path.Combine(Ports, "coils")));

            // No Modbus reply (the 34401A meter is on that port): the write fails after its retry.
            Assert.False(CtrlBoard.SwitchDevChannel(Port("34401A"), CtrlBoard.CTRL_BOX_CC08C, 3));
        }

        [Fact]
        public void UartSendsAndReceivesWholeReplies()
        {
            // No port name yet; Open supplies it.
            Uart uart = new Uart(new SerialPort());
            byte[] buf = new byte[50];

            // An empty name fails to open.
            Assert.False(uart.Open(""));
            Assert.True(uart.Open(Path.Combine(Ports, "8808A")));
            // SerialPort waits forever by default; 500 ms lets Receive return when no reply comes.
            uart.mSerialPort.ReadTimeout = 500;
            // The current is given in mA and the meter replies in A: 20 mA reads as 0.020000000,
            // followed by the "=>" prompt line.
            File.WriteAllText(Path.Combine(Ports, "current"), "20");
            uart.Send("VAL1?\r\n");
            // Receive returns the byte count, which bounds the decoded text.
            Assert.Equal("0.020000000\r\n=>\r\n", Encoding.ASCII.GetString(buf, 0, uart.Receive(buf, buf.Length)));
            uart.Send("NONE\r\n");
            // An unknown command gets no reply, so Receive returns 0 after the timeout.
            Assert.Equal(0, uart.Receive(buf, buf.Length));

            // Opening another port on the same Uart succeeds while the first is still open.
            Assert.True(uart.Open(Path.Combine(Ports, "DM3058")));
            Assert.EndsWith("DM3058", uart.GetPortName());
            uart.Close();
            Assert.False(uart.IsOpen());
        }
    }
}
