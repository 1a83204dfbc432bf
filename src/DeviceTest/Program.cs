using System;
using System.Windows.Forms;

namespace DeviceTest
{
    static class Program
    {
        /// <summary>
        /// Opens the report template named by the first argument; without one, Template2 asks
        /// for a file.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(new Template2(Application.StartupPath, args.Length > 0 ? args[0] : ""));
        }
    }
}
