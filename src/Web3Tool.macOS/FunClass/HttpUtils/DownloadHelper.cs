using System;
using System.IO;
using System.Net;

namespace Web3Tool.FunClass.HttpUtils
{
    /// <summary>
    /// 文件下载, 通过 ShowDownloadPercent 报告下载进度(0-100)
    /// </summary>
    public class DownloadHelper
    {
        /// <summary>
        /// 下载进度(百分比)
        /// </summary>
        public event Action<int> ShowDownloadPercent;

        public DownloadHelper()
        {
        }

        /// <summary>
        /// 下载 url 到 destFile
        /// </summary>
        /// <returns>下载成功返回 true</returns>
        public bool DownloadFile(string url, string destFile)
        {
            string tempFile = destFile + ".download";
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                request.Timeout = 30000;
                request.ReadWriteTimeout = 30000;
                request.UserAgent = "Web3Tool";

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                {
                    long totalBytes = response.ContentLength;
                    long readBytes = 0;
                    int lastPercent = -1;
                    byte[] buffer = new byte[64 * 1024];

                    string dir = Path.GetDirectoryName(Path.GetFullPath(destFile));
                    if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }

                    using (FileStream fileStream = new FileStream(tempFile, FileMode.Create, FileAccess.Write))
                    {
                        int count;
                        while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            fileStream.Write(buffer, 0, count);
                            readBytes += count;
                            if (totalBytes > 0)
                            {
                                int percent = (int)(readBytes * 100 / totalBytes);
                                if (percent != lastPercent)
                                {
                                    lastPercent = percent;
                                    ShowDownloadPercent?.Invoke(percent);
                                }
                            }
                        }
                    }

                    if (totalBytes > 0 && readBytes < totalBytes)
                    {
                        throw new IOException("download incomplete: " + readBytes + "/" + totalBytes);
                    }
                    if (lastPercent != 100)
                    {
                        ShowDownloadPercent?.Invoke(100);
                    }
                }

                if (File.Exists(destFile))
                {
                    File.Delete(destFile);
                }
                File.Move(tempFile, destFile);
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("DownloadFile " + url + ": " + ex.Message);
                try
                {
                    if (File.Exists(tempFile))
                    {
                        File.Delete(tempFile);
                    }
                }
                catch (Exception)
                {
                }
                return false;
            }
        }
    }
}
