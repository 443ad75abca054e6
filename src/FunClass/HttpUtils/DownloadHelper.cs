/*
 * Streams one HTTP response into a file in 64 KB chunks and reports progress through an event as
 * it goes. A percentage is raised per chunk only when the server sends a Content-Length; without
 * one, a single 100 is raised at the end. The download counts as failed when an exception occurs
 * or when fewer bytes arrive than the announced length.
 */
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
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                using (FileStream fileStream = new FileStream(destFile, FileMode.Create, FileAccess.Write))
                {
                    long totalBytes = response.ContentLength;
                    long readBytes = 0;
                    byte[] buffer = new byte[64 * 1024];
                    int count;
                    while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        fileStream.Write(buffer, 0, count);
                        readBytes += count;
                        if (totalBytes > 0)
                        {
                            // The product is computed in long before the cast, so large files do
                            // not overflow int. For example, 32768 of 65536 bytes gives 3276800 /
                            // 65536 = 50. The same percentage can repeat across chunks.
                            ShowDownloadPercent?.Invoke((int)(readBytes * 100 / totalBytes));
                        }
                    }
                    if (totalBytes <= 0)
                    {
                        ShowDownloadPercent?.Invoke(100);
                    }
                    // A body shorter than Content-Length means the stream ended early; the bytes
                    // written so far stay in the file.
                    if (totalBytes > 0 && readBytes < totalBytes)
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // GetResponse throws WebException for error status codes, so a 404 also ends here
                // and returns false.
                Console.WriteLine("DownloadFile " + url + ": " + ex.Message);
                return false;
            }
        }
    }
}
