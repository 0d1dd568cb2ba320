/*
 * Exercises Proxy and HttpUtils end to end against a StandInService on loopback, which checks each
 * form signature and records every request. Tests share the static Proxy.BaseUrl, so each one sets
 * it before use. Direct InstallLog calls are read back at once. Reports queued on the thread pool
 * arrive later, so Settle polls for them. Failures are also counted in the day's log file.
 */
using EvriVio.Setup.Service;
using EvriVio.Setup.Utils;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using WebService;
using Xunit;

namespace EvriVio.Setup.Tests
{
    /// <summary>
    /// Each test points Proxy.BaseUrl at 127.0.0.1: the web service stand-in, or a closed port.
    /// </summary>
    public class ProxyTests
    {
        /// <summary>
        /// A loopback address whose port nothing listens on.
        /// </summary>
        private static string ClosedUrl()
        {
            // Port 0 lets the OS pick a free port, and stopping the listener frees it again, so
            // the URL points at a port nothing listens on.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "http://127.0.0.1:" + port;
        }

        private static StandInService Start(string secret = StandInService.DefaultSecret)
        {
            string url = ClosedUrl();
            // BaseUrl is set before the service starts so that later Proxy calls reach this
            // listener; HttpListener needs the trailing slash on the prefix.
            Proxy.BaseUrl = url;
            return new StandInService(url + "/", secret);
        }

        /// <summary>
        /// Waits for the reports queued on the pool, then a little longer for any that should not come.
        /// </summary>
        private static ReceivedRequest[] Settle(StandInService service, int count)
        {
            // Polls up to 100 times at 100 ms, about ten seconds, until count requests are
            // recorded. With count 2 it stops once two arrive, then sleeps one more second.
            for (int i = 0; i < 100 && service.Received().Length < count; i++)
                Thread.Sleep(100);
            Thread.Sleep(1000);
            return service.Received();
        }

        private static string Log()
        {
            // Mirrors LoggerHelper.WriteError's path: the Log folder under the base directory,
            // named by today's yyyy-MM-dd. A missing file reads as empty.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log", DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        [Fact]
        public void InstallLog_ArrivesSignedWithItsFieldsAndTheSharedOnes()
        {
            using (StandInService service = Start())
            {
                Proxy.InstallLog(1);
                // The reason holds spaces and an ampersand, so it only arrives intact if the form
                // value is encoded. The held signature shows that the same raw values were signed.
                Proxy.InstallLog(2, "字体 a&b", "重启 后重试");

                ReceivedRequest[] got = service.Received();
                Assert.Equal(2, got.Length);
                foreach (ReceivedRequest request in got)
                {
                    Assert.Equal("/InstallLog", request.Path);
                    Assert.True(request.SignatureHeld);
                    Assert.Equal("170", request.Fields["tag"]);
                    Assert.Equal("1.0.0.0_beta", request.Fields["version"]);
                    Assert.Equal("000", request.Fields["alias_version"]);
                    Assert.Equal("Windows", request.Fields["system"]);
                    Assert.Equal(Environment.OSVersion.VersionString, request.Fields["SystemVersion"]);
                    Assert.Matches("^[0-9a-f]{32}$", request.Fields["mac"]);
                    Assert.Equal("zj_windows", request.Fields["platform"]);
                    Assert.Equal("zentelin", request.Fields["source_type"]);
                    Assert.Equal(request.Guid, request.Fields["guid"]);
                }
                Assert.NotEqual(got[0].Guid, got[1].Guid);
                Assert.Equal("1", got[0].Fields["install_type"]);
                Assert.Equal("", got[0].Fields["install_failed_reason"]);
                Assert.Equal("2", got[1].Fields["install_type"]);
                Assert.Equal("字体 a&b", got[1].Fields["install_failed_reason"]);
                Assert.Equal("重启 后重试", got[1].Fields["install_failed_Proposal"]);
            }
        }

        [Fact]
        public void BugFeedback_ArrivesAtClientErrorWithTag120()
        {
            using (StandInService service = Start())
            {
                Proxy.BugFeedback(new BugToWeb("", "出错了", "测试标签", "安装包程序", ErrorLevel.Warn, "request body"));

                ReceivedRequest request = Assert.Single(service.Received());
                Assert.Equal("/clientError", request.Path);
                Assert.True(request.SignatureHeld);
                Assert.Equal("120", request.Fields["tag"]);
                Assert.Equal("出错了", request.Fields["error_message"]);
                Assert.Equal("测试标签", request.Fields["error_tag"]);
                Assert.Equal("安装包程序", request.Fields["module"]);
                Assert.Equal("warn", request.Fields["severity_level"]);
                Assert.Equal("request body", request.Fields["request_content"]);
            }
        }

        [Fact]
        public void ARefusedRequestIsReportedOnce_AndTheRefusedReportIsNotReportedAgain()
        {
            using (StandInService service = Start("another secret"))
            {
                // The service checks with a different secret, so it answers this request with
                // errcode 1. Proxy then reports the refusal to /clientError, and that refused
                // report must not be reported again.
                Proxy.InstallLog(1);

                ReceivedRequest[] got = Settle(service, 2);
                Assert.Equal(2, got.Length);
                Assert.Equal("/InstallLog", got[0].Path);
                Assert.False(got[0].SignatureHeld);
                Assert.Equal("/clientError", got[1].Path);
                Assert.Equal("接口返回错误", got[1].Fields["error_tag"]);
                Assert.Equal("warn", got[1].Fields["severity_level"]);
                Assert.Contains("tag=170", got[1].Fields["request_content"]);
            }
        }

        [Fact]
        public void AServiceThatCannotBeReached_IsLoggedByInstallLog_AndThrownAndReportedByHttpPost()
        {
            string closed = ClosedUrl();
            string entry = "[Error] 接口连接错误 安装包程序";
            // Counts earlier matches because every run that day shares the log file; the check is
            // that this one call adds exactly one.
            int before = Regex.Matches(Log(), Regex.Escape(entry)).Count;
            Proxy.BaseUrl = closed;
            // With nothing listening, InstallLog does not throw; the test expects one Error entry
            // with that tag and module in the log.
            Proxy.InstallLog(1);
            Assert.Equal(before + 1, Regex.Matches(Log(), Regex.Escape(entry)).Count);
            // Lets the report that InstallLog queued read the closed BaseUrl before it changes.
            Thread.Sleep(1000);

            using (StandInService service = Start())
            {
                // Called directly, httpPost throws a WebException whose message starts with the
                // tag and the URL's guid. The tag=120 call is expected to send no report; only the
                // tag=170 call does.
                WebException refused = Assert.Throws<WebException>(() => HttpUtils.httpPost(new HttpURL { Url = closed + "/InstallLog?guid=g", Parameters = "a=1&tag=120&b=2" }, 3));
                Assert.StartsWith("接口连接错误 guid=g ", refused.Message);
                Assert.Throws<WebException>(() => HttpUtils.httpPost(new HttpURL { Url = closed + "/InstallLog", Parameters = "a=1&tag=170&b=2" }, 3));

                ReceivedRequest report = Assert.Single(Settle(service, 1));
                Assert.Equal("接口连接错误", report.Fields["error_tag"]);
                // The reported request_content has its & separators replaced by @@@, e.g.
                // a=1&tag=170&b=2 becomes a=1@@@tag=170@@@b=2.
                Assert.Equal("a=1@@@tag=170@@@b=2", report.Fields["request_content"]);
            }
        }

        [Fact]
        public void Retry_MakesATimedOutAttemptAgain_AndNoOtherFailedOne()
        {
            // Retry is private and static, so it is reached by reflection, and its exceptions come
            // wrapped in TargetInvocationException.
            MethodInfo retry = typeof(HttpUtils).GetMethod("Retry", BindingFlags.NonPublic | BindingFlags.Static);
            HttpURL url = new HttpURL { Url = ClosedUrl(), Parameters = "a=1&tag=120&b=2" };
            int calls = 0;
            Func<HttpURL, JsonRoot> timesOutOnce = u =>
            {
                // The first attempt times out and the second succeeds, so "ok" after two calls
                // shows that a timeout is retried.
                if (++calls == 1)
                    throw new WebException("The operation has timed out");
                return new JsonRoot { message = "ok" };
            };
            Assert.Equal("ok", ((JsonRoot)retry.Invoke(null, new object[] { timesOutOnce, url, 3 })).message);
            Assert.Equal(2, calls);

            calls = 0;
            Func<HttpURL, JsonRoot> refused = u =>
            {
                calls++;
                // A refusal rather than a timeout must end after this one call, with its
                // WebException passed through.
                throw new WebException("Connection refused");
            };
            TargetInvocationException thrown = Assert.Throws<TargetInvocationException>(() => retry.Invoke(null, new object[] { refused, url, 3 }));
            Assert.IsType<WebException>(thrown.InnerException);
            Assert.Equal(1, calls);
        }
    }
}
