/*
 * Reads and writes keys in Windows INI files through the kernel32 private-profile functions; each
 * call names the section, key and file path.
 */
using System.Text;
using System.Runtime.InteropServices;


namespace FenvoVel
{
    public class Profile                        //window api profile ( ini file)
    {

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath); 
        [DllImport("kernel32")]

        private static extern int GetPrivateProfileString(string section, string key, string defVal, StringBuilder retVal, int size, string filePath);   
        [DllImport("kernel32")]

        private static extern int GetPrivateProfileString(string section, string key, string defVal, byte[] retVal, int size, string filePath);

        public static int ReadIntValue(string section, string key, string filePath)
        {
            StringBuilder sb = new StringBuilder(200);
            GetPrivateProfileString(section, key, "", sb, 200, filePath);
            // A missing key yields the empty default, which int.Parse rejects with a
            // FormatException, as it does any non-numeric text.
            return int.Parse(sb.ToString());
        }

        public static void WriteIntValue(string section, string key, int value, string filePath)
        {
            WritePrivateProfileString(section, key, value.ToString(), filePath);
        }

        public static string ReadStringValue(string section, string key, string filePath)
        {
            // Values longer than 199 characters come back cut short, since the 200-character
            // buffer includes the terminating null.
            StringBuilder sb = new StringBuilder(200);

            GetPrivateProfileString(section, key, "", sb, 200, filePath);

            return sb.ToString();

        }

        public static void WriteStringValue(string section, string key, string value, string filePath)
        {
            WritePrivateProfileString(section, key, value, filePath);

        }
    }
}
