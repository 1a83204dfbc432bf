/*
 * Tests the shared helpers: checksums, CRC, MD5, hex formatting, struct marshalling, time stamps
 * and rounding in Common, unit conversion and label lookup in PubData, period-named log files in
 * Log, HTTP downloads in Upgrade and INI access in Profile. Tests that touch the file system work
 * in their own new temporary directory. The assembly attribute turns off parallel runs for both
 * test classes, since PubData and the drivers keep static state.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Xunit;

// PubData and the drivers are static: tests that set them must not run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FenvoVel.Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// Pack = 1 keeps the fields back to back: 1 + 2 + 4 = 7 bytes with no padding; the
        /// expected bytes below assume little-endian order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        struct Frame
        {
            public byte cmd;
            public ushort addr;
            public int value;
        }

        /// <summary>
        /// A new, unique directory, created before it is returned.
        /// </summary>
        static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void CommonFrameHelpers()
        {
            byte[] data = Encoding.ASCII.GetBytes("123456789");
            // 0xDD is the low byte of 477, the sum of the ASCII bytes of "123456789".
            Assert.Equal(0xDD, Common.COM_CheckSum(data, 0, data.Length));
            // "123456789" is the usual CRC check input; 0x29B1 pins the exact CRC-16 variant the
            // helper computes.
            Assert.Equal(0x29B1, Common.COM_Crc16(data, 0, data.Length));
            // The expected value is the lowercase hex MD5 digest of "abc".
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Common.COM_Md5("abc"));

            // Only the first 2 bytes are formatted, each as two uppercase hex digits plus a space,
            // with the trailing space kept.
            Assert.Equal("01 AB ", Common.COM_Bytes2String(new byte[] { 0x01, 0xAB, 0xFF }, 2));
            // Space-separated hex pairs are accepted in either letter case.
            Assert.Equal("Hello", Common.COM_ByteStr2String("48 65 6c 6C 6F"));

            Frame frame = new Frame { cmd = 0x21, addr = 0x1234, value = -2 };
            byte[] bytes = Common.COM_StructToBytes(frame);
            // 0x1234 becomes 34 12, and -2 in two's complement becomes FE FF FF FF.
            Assert.Equal(new byte[] { 0x21, 0x34, 0x12, 0xFE, 0xFF, 0xFF, 0xFF }, bytes);
            byte[] buffer = new byte[10];
            // This overload fills the caller's longer buffer and returns the 7 bytes written.
            Assert.Equal(7, Common.COM_StructToBytes(frame, buffer));
            // Reading 7 bytes from offset 0 gives back an equal struct.
            Assert.Equal(frame, (Frame)Common.COM_BytesToStruct(buffer, 0, 7, typeof(Frame)));

            // The result is converted with ToUniversalTime before comparing, so the helper returns
            // local time: 10 s after the Unix epoch.
            Assert.Equal(new DateTime(1970, 1, 1, 0, 0, 10), Common.UnixTimeStampToDateTime(10).ToUniversalTime());
            // Allows a second of drift from the current UTC milliseconds.
            Assert.InRange((long)Common.GetTimeStampMilliSeconds() - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), -1000, 1000);
        }

        [Fact]
        public void CommonRoundsHalfToEven()
        {
            // Halves go to the even neighbour: 1.5 and 2.5 both give 2, and -1.5 gives -2.
            Assert.Equal(1, Common.COM_ftoi(1.4f));
            Assert.Equal(2, Common.COM_ftoi(1.6f));
            Assert.Equal(2, Common.COM_ftoi(1.5f));
            Assert.Equal(2, Common.COM_ftoi(2.5f));
            Assert.Equal(3, Common.COM_ftoi(2.57f));
            Assert.Equal(-2, Common.COM_ftoi(-1.5f));

            // Same rule at one decimal: 1.25 gives 1.2 and 1.35 gives 1.4.
            Assert.Equal(1.2f, Common.COM_ftof(1.25f, 1));
            Assert.Equal(1.4f, Common.COM_ftof(1.35f, 1));
            Assert.Equal(1.3f, Common.COM_ftof(1.26f, 1));
            Assert.Equal(-2.38f, Common.COM_ftof(-2.375f, 2), 5);
            // Six digits are requested, but the check is only to 5 decimals.
            Assert.Equal(0.1235f, Common.COM_ftof(0.123456f, 6), 5);
        }

        [Fact]
        public void CommonComparesWithinDeviation()
        {
            // A difference of 0.02 passes and 0.03 fails.
            Assert.True(Common.CompareValue(1.52f, 1.5f, 0.02f, 1000));
            Assert.False(Common.CompareValue(1.53f, 1.5f, 0.02f, 1000));
        }

        [Fact]
        public void PubDataConvertsPressureUnits()
        {
            int pa = PubData.HartUnit.UNIT_Pa, kpa = PubData.HartUnit.UNIT_kPa, bar = PubData.HartUnit.UNIT_bar, m = PubData.HartUnit.UNIT_m;

            // With equal units the value comes back unchanged.
            Assert.Equal(1.5f, PubData.PresUnitConvert(1.5f, bar, bar));
            Assert.Equal(150f, PubData.PresUnitConvert(1.5f, bar, kpa), 3);
            Assert.Equal(1500f, PubData.PresUnitConvert(1.5f, kpa, pa), 3);
            Assert.Equal(0.015f, PubData.PresUnitConvert(1500f, pa, bar), 6);
            // 101325 Pa is one standard atmosphere.
            Assert.Equal(1f, PubData.PresUnitConvert(101325f, pa, PubData.HartUnit.UNIT_ATM), 4);

            // The metre unit depends on the density: at 0.5, 1 m equals 4903.19 Pa and converts
            // back to 1 m.
            PubData.Param.density = 0.5f;
            Assert.Equal(4903.19f, PubData.PresUnitConvert(1f, m, pa), 2);
            Assert.Equal(1f, PubData.PresUnitConvert(4903.19f, pa, m), 4);
            // A zero density acts like a density of 1, so the same 4903.19 Pa reads as 0.5 m; this
            // also restores the shared value.
            PubData.Param.density = 0;
            Assert.Equal(0.5f, PubData.PresUnitConvert(4903.19f, pa, m), 4);
        }

        [Fact]
        public void PubDataUnitsAndLabels()
        {
            // Unknown unit codes give an empty string.
            Assert.Equal("bar", PubData.GetUintString(7));
            Assert.Equal("", PubData.GetUintString(99));
            // GetUnitValue and GetUnitSelectIdx are inverse for index 4 and code 7, and both
            // return 0 when the input is out of range.
            Assert.Equal(7, PubData.GetUnitValue(4));
            Assert.Equal(0, PubData.GetUnitValue(-1));
            Assert.Equal(4, PubData.GetUnitSelectIdx(7));
            Assert.Equal(0, PubData.GetUnitSelectIdx(99));

            // Lookups return fixed labels; the out-of-range codes below return "".
            Assert.Equal("VL3051", PubData.GetDeviceTypeStr(0x21));
            Assert.Equal("VL2051", PubData.GetDeviceTypeStr(0x20));
            Assert.Equal("扩散硅", PubData.GetSensorTypeStr(1));
            Assert.Equal("", PubData.GetSensorTypeStr(2));
            Assert.Equal("工程量", PubData.GetDisplayModeStr(2));
            Assert.Equal("", PubData.GetDisplayModeStr(3));
            Assert.Equal("3位小数", PubData.GetDisplayDotStr(3));
            Assert.Equal("", PubData.GetDisplayDotStr(4));
            Assert.Equal("3.8mA", PubData.GetAlarmModeStr(1));
            Assert.Equal("", PubData.GetAlarmModeStr(2));
            Assert.Equal("开方", PubData.GetTranCodeStr(1));
            Assert.Equal("", PubData.GetTranCodeStr(3));

            // Only command 43 changes the value, and only for some inputs: 120 becomes 140 while
            // 122 passes through.
            Assert.Equal(140, PubData.ModifyCmd(43, 120));
            Assert.Equal(122, PubData.ModifyCmd(43, 122));
            Assert.Equal(120, PubData.ModifyCmd(42, 120));
        }

        [Theory]
        [InlineData(LogType.Daily, "yyyy-MM-dd")]
        [InlineData(LogType.Weekly, "yyyy-MM-dd")]
        [InlineData(LogType.Monthly, "yyyy-MM")]
        [InlineData(LogType.Annually, "yyyy")]
        public void LogAppendsToTheFileOfItsPeriod(LogType type, string format)
        {
            string dir = Path.Combine(TempDir(), "log");
            DateTime day = DateTime.Now;
            // Weekly files are named after that week's Monday: (DayOfWeek + 6) % 7 is the number
            // of days since Monday, e.g. Wednesday (3) goes back 2 and Sunday (0) goes back 6.
            if (type == LogType.Weekly)
            {
                day = day.AddDays(-(((int)day.DayOfWeek + 6) % 7));
            }

            // The "log" subdirectory does not exist yet, so Log must create it.
            Log log = new Log(dir, type);
            log.Write("first", MsgType.Information);
            log.Write("second", MsgType.Error);

            // Monthly and annual files drop the day, e.g. "yyyy-MM.log".
            string[] lines = File.ReadAllLines(Path.Combine(dir, day.ToString(format, CultureInfo.InvariantCulture) + ".log"));
            Assert.Equal(2, lines.Length);
            // Each line ends with a tab and the message.
            Assert.EndsWith("\tfirst", lines[0]);
            Assert.EndsWith("\tsecond", lines[1]);
        }

        [Fact]
        public void UpgradeDownloadsOverHttp()
        {
            // Binding port 0 gets a free port from the OS; the probe is stopped so HttpListener
            // can bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            byte[] content = new byte[5000];
            new Random(1).NextBytes(content);
            HttpListener server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            // Serves exactly one request: 200 for /fw/app.bin and 404 for other paths, with the
            // same body either way.
            Thread thread = new Thread(() =>
            {
                HttpListenerContext context = server.GetContext();
                context.Response.StatusCode = context.Request.Url.AbsolutePath == "/fw/app.bin" ? 200 : 404;
                context.Response.OutputStream.Write(content, 0, content.Length);
                context.Response.Close();
            });
            thread.Start();

            // The trailing separator lets the test join the directory and file name by
            // concatenation.
            string dir = TempDir() + Path.DirectorySeparatorChar;
            Assert.True(Upgrade.Download("http://127.0.0.1:" + port + "/fw/", "app.bin", dir, "new.bin"));
            // The downloaded file matches the served content byte for byte.
            Assert.Equal(content, File.ReadAllBytes(dir + "new.bin"));
            thread.Join();
            server.Stop();

            // With the server stopped the request fails, and no file is left behind.
            Assert.False(Upgrade.Download("http://127.0.0.1:" + port + "/fw/", "app.bin", dir, "none.bin"));
            Assert.False(File.Exists(dir + "none.bin"));
        }

        [Fact]
        public void ProfileReadsAndWritesIniValues()
        {
            string file = Path.Combine(TempDir(), "settings.ini");

            // The file does not exist yet; the later write to the same key replaces 9600 with
            // 57600.
            Profile.WriteIntValue("Port", "baud", 9600, file);
            Profile.WriteStringValue("Device", "name", "CPC6000", file);
            Profile.WriteStringValue("Port", "name", "COM3", file);
            Profile.WriteIntValue("Port", "baud", 57600, file);

            Assert.Equal(57600, Profile.ReadIntValue("Port", "baud", file));
            Assert.Equal("COM3", Profile.ReadStringValue("Port", "name", file));
            Assert.Equal("CPC6000", Profile.ReadStringValue("Device", "name", file));
            // A missing key reads as "", so reading it as an int throws FormatException.
            Assert.Equal("", Profile.ReadStringValue("Device", "baud", file));
            Assert.Throws<FormatException>(() => Profile.ReadIntValue("Device", "baud", file));
        }
    }
}
