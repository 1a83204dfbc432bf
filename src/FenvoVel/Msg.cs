/*
 * Holds one log message made of a timestamp, a text and a MsgType. The constructors default the
 * time to the current local time and the type to MsgType.Unknown, and ToString gives a one-line
 * text form.
 */
using System;

namespace FenvoVel
{
    public class Msg
    {
        // 数据域
        private DateTime datetime;    // 消息时间
        private string text;          // 消息文本
        private MsgType type;         // 消息类型

        public Msg()
            : this("", MsgType.Unknown)
        {
        }

        public Msg(string t, MsgType p)
            : this(DateTime.Now, t, p)
        {
        }

        public Msg(DateTime dt, string t, MsgType p)
        {
            this.datetime = dt;
            this.type = p;
            this.text = t;
        }

        //----------------------------------
        //两个属性：Datetime
        //----------------------------------
        public DateTime Datetime
        {
            get { return this.datetime; }
            set { this.datetime = value; }
        }

        //----------------------------------
        //两个属性：Text
        //----------------------------------
        public string Text
        {
            get { return this.text; }
            set { this.text = value; }
        }

        //----------------------------------
        //两个属性：Type
        //----------------------------------
        public MsgType Type
        {
            get { return this.type; }
            set { this.type = value; }
        }

        /// <summary>
        /// Declared without override, so it hides object.ToString and runs only through a Msg-typed
        /// reference. The output is the timestamp in the current culture's format, a tab, the text
        /// and a newline.
        /// </summary>
        public string ToString()
        {
            string str = this.datetime.ToString() + "\t"
                       + this.text + "\n";
            return str;
        }
    }
}
