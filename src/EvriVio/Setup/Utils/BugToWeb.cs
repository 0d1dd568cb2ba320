/*
 * Holds one error report as a plain settable bag. The constructor fills the seven core fields, and
 * ReplaceSoftName, ReplaceSoftVersion and OtherInfo stay null unless they are set afterwards.
 */
namespace EvriVio.Setup.Utils
{
    /// <summary>
    /// 发送给服务器的错误报告
    /// </summary>
    public class BugToWeb
    {
        /// <summary>
        /// ResponseContent defaults to the empty string, so a report built without a response
        /// carries "" rather than null.
        /// </summary>
        public BugToWeb(string token, string exceptionMessage, string errorTag, string module, ErrorLevel errorLevel, string requestContent, string responseContent = "")
        {
            Token = token;
            ExceptionMessage = exceptionMessage;
            ErrorTag = errorTag;
            Module = module;
            ErrorLevel = errorLevel;
            RequestContent = requestContent;
            ResponseContent = responseContent;
        }

        public string Token { get; set; }
        public string ExceptionMessage { get; set; }
        public string ErrorTag { get; set; }
        public string Module { get; set; }
        public ErrorLevel ErrorLevel { get; set; }
        public string RequestContent { get; set; }
        public string ResponseContent { get; set; }
        public string ReplaceSoftName { get; set; }
        public string ReplaceSoftVersion { get; set; }
        /// <summary>
        /// 允许传输任何对象
        /// </summary>
        public object OtherInfo { get; set; }
    }
}
