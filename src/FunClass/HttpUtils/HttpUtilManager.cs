/*
 * Process-wide helper for plain HTTP GET requests that returns the body as UTF-8 text. A single
 * instance is created lazily under a lock. Its public Timeout applies to both connecting and
 * reading on every later request, so changing it affects all callers. Failures are not thrown: the
 * error goes to the console and the caller gets an empty string, the same as an empty body.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace Web3Tool.FunClass.HttpUtils
{
    /// <summary>
    /// Http 请求(单例)
    /// </summary>
    public class HttpUtilManager
    {
        private static readonly object instanceLock = new object();
        private static HttpUtilManager instance;

        /// <summary>
        /// 请求超时(毫秒)
        /// </summary>
        public int Timeout = 15000;

        private HttpUtilManager()
        {
        }

        public static HttpUtilManager getInstance()
        {
            lock (instanceLock)
            {
                if (instance == null)
                {
                    instance = new HttpUtilManager();
                }
                return instance;
            }
        }

        /// <summary>
        /// GET 请求
        /// </summary>
        /// <param name="url">地址</param>
        /// <param name="param">查询参数(a=1&amp;b=2), 为空时不追加</param>
        /// <param name="headers">附加的请求头, 可为 null</param>
        /// <returns>响应内容; 请求失败(网络错误或非 2xx 状态)时返回 ""</returns>
        public string requestHttpGet(string url, string param, Dictionary<string, string> headers)
        {
            if (!string.IsNullOrEmpty(param))
            {
                // Uses ? or & depending on whether the URL already has a query: "x/y" plus "a=1"
                // gives "x/y?a=1", while "x/y?k=2" gives "x/y?k=2&a=1". The param text is not
                // escaped here.
                url += (url.Contains("?") ? "&" : "?") + param;
            }

            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                request.Timeout = Timeout;
                request.ReadWriteTimeout = Timeout;
                request.UserAgent = "Web3Tool";
                request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                if (headers != null)
                {
                    foreach (KeyValuePair<string, string> header in headers)
                    {
                        // The indexer replaces any header of the same name. Restricted headers
                        // such as User-Agent or Accept must be set through their properties;
                        // setting them here throws, which lands in the catch and returns "".
                        request.Headers[header.Key] = header.Value;
                    }
                }

                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("requestHttpGet " + url + ": " + ex.Message);
                return "";
            }
        }
    }
}
