// Stand-in for the vendor's web service behind Proxy.BaseUrl, which can't be reached here.
// Loopback only: it answers the signed form POSTs to /InstallLog and /clientError, checks their
// signature, records and prints each request. Start: WebService.exe http://127.0.0.1:5080/ [secret]
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;

namespace WebService
{
    /// <summary>
    /// One request as the stand-in received it.
    /// </summary>
    public class ReceivedRequest
    {
        public string Path;
        /// <summary>
        /// The guid of the query string.
        /// </summary>
        public string Guid;
        public Dictionary<string, string> Fields;
        public bool SignatureHeld;
    }

    public class StandInService : IDisposable
    {
        /// <summary>
        /// The same placeholder as the one Proxy signs with.
        /// </summary>
        public const string DefaultSecret = "<SIGNING_SECRET>";

        private readonly HttpListener listener = new HttpListener();
        private readonly string secret;
        private readonly List<ReceivedRequest> requests = new List<ReceivedRequest>();

        public StandInService(string prefix, string secret = DefaultSecret)
        {
            this.secret = secret;
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            using (new StandInService(args[0], args.Length > 1 ? args[1] : DefaultSecret))
            {
                Console.WriteLine("listening on " + args[0] + "; Enter stops");
                Console.ReadLine();
            }
        }

        /// <summary>
        /// The requests received so far, in order.
        /// </summary>
        public ReceivedRequest[] Received()
        {
            lock (requests)
            {
                return requests.ToArray();
            }
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            if (context.Request.HttpMethod != "POST" || (path != "/InstallLog" && path != "/clientError"))
            {
                context.Response.StatusCode = 404;
                context.Response.Close();
                return;
            }
            string body;
            using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            NameValueCollection form = HttpUtility.ParseQueryString(body, Encoding.UTF8);
            Dictionary<string, string> fields = form.AllKeys.Where(k => k != null).ToDictionary(k => k, k => form[k]);
            string refusal = CheckSignature(fields);
            ReceivedRequest request = new ReceivedRequest { Path = path, Guid = context.Request.QueryString["guid"], Fields = fields, SignatureHeld = refusal == null };
            lock (requests)
            {
                requests.Add(request);
            }
            Console.WriteLine(path + (refusal == null ? " (signature held)" : " (" + refusal + ")"));
            foreach (KeyValuePair<string, string> field in fields)
            {
                Console.WriteLine("  " + field.Key + " = " + field.Value);
            }

            byte[] answer = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { errcode = refusal == null ? 0 : 1, message = refusal ?? "ok" }));
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }

        /// <summary>
        /// secret = MD5(MD5(the other pairs, raw values, sorted by key ordinally, joined as k=v with '&amp;') + secret).
        /// Returns null when it holds, else why not.
        /// </summary>
        private string CheckSignature(Dictionary<string, string> fields)
        {
            string sent;
            if (!fields.TryGetValue("secret", out sent))
                return "no secret field";
            string signed = string.Join("&", fields.Where(p => p.Key != "secret").OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value));
            return Md5(Md5(signed) + secret) == sent ? null : "signature does not hold";
        }

        private static string Md5(string input)
        {
            using (MD5 md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
