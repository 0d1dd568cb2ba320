namespace EvriVio.Setup.Utils
{
    /// <summary>
    /// 错误级别，错误报告里以小写名称发送
    /// </summary>
    public enum ErrorLevel
    {
        Warn,
        Error
    }
}
