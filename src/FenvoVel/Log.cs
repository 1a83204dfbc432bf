using System;
using System.Globalization;
using System.IO;

namespace FenvoVel
{
    /// <summary>
    /// Appends messages to a log file in one folder. A new file is started every day, week, month
    /// or year, as the LogType says, and is named by the first date of its period.
    /// </summary>
    public class Log
    {
        private string mLogPath;
        private LogType mLogType;

        public Log(string logPath, LogType logType)
        {
            mLogPath = logPath;
            mLogType = logType;
            Directory.CreateDirectory(logPath);
        }

        /// <summary>
        /// The drivers write from several threads, so one write is done at a time.
        /// </summary>
        public void Write(string text, MsgType type)
        {
            Msg msg = new Msg(text, type);

            lock (this)
            {
                File.AppendAllText(GetFileName(msg.Datetime), msg.ToString());
            }
        }

        /// <summary>
        /// E.g. for 2026-12-17: 2026-12-17.log daily, 2026-12-14.log (its Monday) weekly,
        /// 2026-12.log monthly and 2026.log annually.
        /// </summary>
        private string GetFileName(DateTime dt)
        {
            string format = "yyyy-MM-dd";

            switch (mLogType)
            {
                case LogType.Weekly: dt = dt.AddDays(-(((int)dt.DayOfWeek + 6) % 7)); break;
                case LogType.Monthly: format = "yyyy-MM"; break;
                case LogType.Annually: format = "yyyy"; break;
            }

            return Path.Combine(mLogPath, dt.ToString(format, CultureInfo.InvariantCulture) + ".log");
        }
    }
}
