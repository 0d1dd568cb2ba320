/*
 * Signs request parameters and posts them to the service under BaseUrl. Callers put a JSON object
 * in HttpURL.Parameters. HttpArrangement adds client fields and a fresh guid, and AddSecret turns
 * the result into a sorted form string with a signature before HttpUtils.httpPost sends it. Visit
 * hands back only the reply's data and turns failures into null, and BugFeedback and InstallLog
 * post through it without using a result.
 */
using EvriVio.Setup.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows.Markup;
using System.Windows.Forms;
using System.Management;

namespace EvriVio.Setup.Service
{
    class Proxy
    {
        internal static string BaseUrl = "https://nzk.fonts.example";
        internal static readonly string mac = "";
        internal static readonly string sysVersion = "";
        private static readonly string secret = "<SIGNING_SECRET>";
        private static readonly string sourceType = "zentelin";


        /// <summary>
        /// Runs before first use, so mac and sysVersion are set for every signed request; mac is a
        /// hash of the disk drive's PNP device ID.
        /// </summary>
        static Proxy()
        {
            string deviceId = HardwareVersion.GetDiskDrivePNPDeviceID();
            mac = Encrypt.CreateMD5UniqueID(deviceId);

            sysVersion = HardwareVersion.GetSystemVersion();
        }



        /// <summary>
        /// Keys are sorted ordinally, so SystemVersion comes before lowercase keys. For fields
        /// reduced to {"b":"x y","a":"1"}, the signed text is "a=1&amp;b=x y" and the result is
        /// "a=1&amp;b=x+y&amp;secret=…", where secret is the hash of that text's hash joined with
        /// the secret field. Numbers such as tag 120 are read as their text.
        /// </summary>
        private static string AddSecret(string jsonString, string guid)
        {
            jsonString = AddOtherSystemInfo(jsonString, guid);
            Dictionary<string, string> dic = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonString);

            string str = "";
            //升序排列
            dic = dic.OrderBy(o => o.Key, StringComparer.Ordinal).ToDictionary(p => p.Key, q => q.Value);

            string urlStr = "";
            foreach (KeyValuePair<string, string> item in dic)
            {
                urlStr += "&" + item.Key + "=" + HttpUtility.UrlEncode(item.Value, Encoding.UTF8);
                str += "&" + item.Key + "=" + item.Value;
            }
            //拼接 & 与 对密钥进行MD5加密
            string md5Str = Encrypt.CreateMD5UniqueID(Encrypt.CreateMD5UniqueID(str.Trim('&')) + secret);
            urlStr += "&secret=" + md5Str;
            return urlStr.Trim('&');
        }

        private static string AddOtherSystemInfo(string input, string guid)
        {
            JObject jo = JsonConvert.DeserializeObject<JObject>(input);
            string[] versionParts = Application.ProductVersion.Split(new char[] { '.', '_' });
            string alias_version = versionParts[1] + versionParts[2] + versionParts[3];
            Add(jo, "version", Application.ProductVersion + "_beta");
            Add(jo, "alias_version", alias_version);
            Add(jo, "system", "Windows");
            Add(jo, "SystemVersion", sysVersion);
            Add(jo, "mac", mac);
            Add(jo, "platform", "zj_windows");
            Add(jo, "source_type", sourceType); 
            Add(jo, "guid", guid);
            return jo.ToString();
        }

        private static void Add(JObject jObject, string key, string value)
        {
            if (jObject.ContainsKey(key)) return;
            jObject.Add(key, value);
        }

        /// <summary>
        /// Parameters must still be JSON here and leave as form text, so an HttpURL can pass
        /// through only once. SystemVersion and version are always added and sort before and after
        /// tag, so a tag field always sits between two '&amp;'; the "&amp;tag=120&amp;" checks rely
        /// on this. The same guid goes into the signed fields and the URL query.
        /// </summary>
        private static void HttpArrangement(HttpURL http)
        {
            string guid = Guid.NewGuid().ToString();
            http.Parameters = AddSecret(http.Parameters, guid);
            http.Url = http.Url + "?guid=" + guid;
        }

        /// <summary>
        /// Returns the whole reply and lets the exception from the last failed attempt reach the
        /// caller.
        /// </summary>
        private static JsonRoot VisitAndReturnAll(HttpURL http)
        {
            HttpArrangement(http);
            return HttpUtils.httpPost(http, 3);
        }

        /// <summary>
        /// Yields Data only when errcode is 0 and null otherwise. A non-zero errcode queues a
        /// warning report first. An exception, such as the WebException HttpUtils throws after its
        /// attempts, is logged first unless the URL is the clientError one.
        /// </summary>
        private static object Visit(HttpURL http)
        {
            try
            {
                HttpArrangement(http);
                var result = HttpUtils.httpPost(http, 3);
                if (result.errcode == 0) { return result.Data; }
                else
                {
                    // Tag 120 in the signed parameters marks an error report. Not reporting its own
                    // failures keeps reports from triggering more reports.
                    if (!http.Parameters.Contains("&tag=120&"))
                    {
                        BugToWeb bugToWeb = new BugToWeb("", result.message, 
                            "接口返回错误", "http接口", ErrorLevel.Warn, http.Parameters.Replace("&", "@@@"), JsonConvert.SerializeObject(new { result })
                          );

                        ThreadPool.QueueUserWorkItem(w => BugFeedback(bugToWeb));
                    }
                }
            }
            catch (Exception ex)
            {
                if (!http.Url.Contains("clientError"))
                    LoggerHelper.WriteError(ex.ToString(), "接口连接错误", "安装包程序", ErrorLevel.Error);

            }
            return null;
        }

        /// <summary>
        /// Swallows every exception. Visit neither reports tag 120 requests nor logs clientError
        /// failures, so a failed report goes no further.
        /// </summary>
        public static void BugFeedback(BugToWeb bugToWeb)
        {
            try
            {
                HttpURL httpURL = new HttpURL();
                // Url starts as BaseUrl, so this appends only the endpoint path.
                httpURL.Url += "/clientError";
                httpURL.Parameters = JsonConvert.SerializeObject(new
                {
                    tag = 120,
                    token = bugToWeb.Token,
                    version = Application.ProductVersion + "_beta",
                    system = HardwareVersion.GetSystemVersion(),
                    soft_name = bugToWeb.ReplaceSoftName,
                    soft_version = bugToWeb.ReplaceSoftVersion,
                    error_message = bugToWeb.ExceptionMessage,
                    severity_level = bugToWeb.ErrorLevel.ToString().ToLower(),
                    error_tag = bugToWeb.ErrorTag,
                    request_content = bugToWeb.RequestContent,
                    response_content = bugToWeb.ResponseContent,
                    module = bugToWeb.Module,
                    other_info = bugToWeb.OtherInfo//允许传输任何对象
                });

                Visit(httpURL);

            }
            catch (Exception) { }

        }

        //安装包状态
        public static void InstallLog(int type, string reason = "", string proposal = "")
        {
            // Network failures are caught and logged inside Visit, so they do not reach the caller
            // of this method.
            HttpURL httpURL = new HttpURL();
            httpURL.Url += "/InstallLog";

            httpURL.Parameters = JsonConvert.SerializeObject(new
            {
                tag = 170,//安装包接口
                install_type = type, //1成功2安装失败
                install_failed_reason = reason,
                install_failed_Proposal = proposal
            });
            Visit(httpURL);

        }
    }

    public class HttpURL
    {
        public string Url { get; set; } = Proxy.BaseUrl;
        public string Parameters { get; set; } = "";
    }


    public class JsonRoot
    {
        public string tag { get; set; }
        public int errcode { get; set; }
        public string message { get; set; }

        /// <summary>
        /// The payload arrives under founder_data and stays dynamic, so callers read its fields
        /// without a declared type.
        /// </summary>
        [JsonProperty(PropertyName = "founder_data")]
        public dynamic Data { get; set; }


    }
}
