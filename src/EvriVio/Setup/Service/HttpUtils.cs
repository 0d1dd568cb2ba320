/*
 * Sends form-encoded POST requests and turns their JSON replies into JsonRoot, retrying failed
 * calls. httpPost hands Post to Retry. Retry repeats the call while a failure looks like a
 * timeout. On the last attempt, or on any other failure, Retry passes the exception to
 * ErrorReportAndThrow, which queues an error report unless the request is itself one, then throws
 * a WebException. Each Post first resets process-wide ServicePointManager settings through
 * WebEnvirmentInit.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Net;
using System.Threading;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.CompilerServices;
using ICSharpCode.SharpZipLib;
using System.Windows;
using Newtonsoft.Json;
using EvriVio.Setup.Utils;

namespace EvriVio.Setup.Service
{
    public class HttpUtils
    {
        /// <summary>
        /// retryTimes counts total attempts, not extra ones. With 0 or less no call is made and an
        /// empty JsonRoot is returned.
        /// </summary>
        public static JsonRoot httpPost(HttpURL url, int retryTimes = 1)
        {
            return Retry(Post, url, retryTimes);
        }

        /// <summary>
        /// Runs fun up to retryTimes times. With 3 attempts where the first two time out and the
        /// third returns, the third result is returned; if the third also times out, it is reported
        /// and thrown. After a success, doned keeps the remaining iterations from calling again.
        /// </summary>
        private static JsonRoot Retry(Func<HttpURL, JsonRoot> fun, HttpURL url, int retryTimes)
        {
            JsonRoot result = new JsonRoot();
            bool doned = false;
            for (int i = 0; i < retryTimes; i++)
            {
                if (!doned)
                {
                    try
                    {
                        result = fun(url);
                    }
                    catch (Exception ex)
                    {
                        // Only messages containing one of these three substrings are retried, and
                        // never on the final attempt; any other exception is reported and thrown
                        // at once.
                        if (i < retryTimes - 1 && (ex.Message.Contains("超时") || ex.Message.Contains("timed out") || ex.Message.Contains("fonts.example")))
                        { continue; }
                        else
                        {
                            ErrorReportAndThrow(url, ex);
                        }
                    }
                    doned = true;
                }

            }

            return result;
        }

        private  static void ErrorReportAndThrow(HttpURL url, Exception ex)
        {
            //2020_11_19修改：防止程序在断网的情况下，死循环 一直向服务器发送bug
            if (!url.Parameters.Contains("&tag=120&"))
            {
                BugToWeb bugToWeb = new BugToWeb("", ex.ToString(), "接口连接错误", "http接口", ErrorLevel.Error, url.Parameters.Replace("&", "@@@"));
                ThreadPool.QueueUserWorkItem(w => Proxy.BugFeedback(bugToWeb));
            }

            // With no '?', IndexOf gives -1 and the whole URL is kept; URLs signed by Proxy carry
            // "?guid=", so the message shows that query.
            int i = url.Url.IndexOf('?');
            string tmpurl = url.Url.Substring(i + 1);
            throw new WebException("接口连接错误 " + tmpurl + " " + ex.ToString());
        }

        private static JsonRoot Post(HttpURL url)
        {
            WebEnvirmentInit();
            HttpWebRequest request = WebRequest.Create(url.Url) as HttpWebRequest;
            request.ContentType = "application/x-www-form-urlencoded";
            // Timeout covers getting the request stream and the response headers; the body read
            // below gets its own 30 s limit.
            request.Timeout = 10000;
            request.Method = "POST";
            request.Proxy = null;

            //防止出现数据请求不完整
            request.KeepAlive = false;
            byte[] byteData = Encoding.UTF8.GetBytes(url.Parameters);

            // GetResponse throws a WebException on error status codes and timeouts, and Retry
            // inspects its message.
            using (var stream = request.GetRequestStream())
            {
                stream.Write(byteData, 0, byteData.Length);

                using (HttpWebResponse response = request.GetResponse() as HttpWebResponse)
                {
                    using (Stream resStream = response.GetResponseStream())
                    {
                        resStream.ReadTimeout = 30 * 1000;
                        using (StreamReader reader = new StreamReader(resStream, Encoding.UTF8))
                        {
                            var result = reader.ReadToEnd();
                            response.Close();
                            request.Abort();

                            return JsonConvert.DeserializeObject<JsonRoot>(result);


                        }
                    }
                }
            }



        }
        /// <summary>
        /// Accepts a server certificate only when the platform reports no chain, name or
        /// availability errors.
        /// </summary>
        static bool ValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }
        public static void WebEnvirmentInit()
        {
            System.GC.Collect();
            // These settings are global to the process, so they also apply to every later
            // HttpWebRequest made anywhere in it.
            System.Net.ServicePointManager.ServerCertificateValidationCallback = ValidateServerCertificate;
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
        }
    }
}
