/*
 * Downloads a file over HTTP to a local path, copying the response in 1 KB chunks and reporting
 * success as a boolean.
 */
using System.Net;
using System.IO;
using System.Windows.Forms;

namespace FenvoVel
{
    public class Upgrade
    {
        public static bool Download(string url, string downloadFileName, string prjPath, string saveFileName)
        {
            byte[] btArray = new byte[1024];
            // The parts are joined without separators, so url must end with a slash and prjPath
            // with a path separator.
            string completeUrlPath = url + downloadFileName;
            string completeFilePath = prjPath + saveFileName;
            try
            {
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(completeUrlPath);
                // The 500 ms limit applies to getting the response. Any exception during the
                // request or the copy returns false, and a partly written file may remain.
                request.Timeout = 500;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream sReader = response.GetResponseStream())
                using (Stream sWriter = new FileStream(completeFilePath, FileMode.Create))
                {
                    int contentSize = sReader.Read(btArray, 0, btArray.Length);
                    while (contentSize > 0)
                    {
                        Application.DoEvents();
                        sWriter.Write(btArray, 0, contentSize);
                        contentSize = sReader.Read(btArray, 0, btArray.Length);
                    }
                    sWriter.Close();
                    sReader.Close();
                }
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
