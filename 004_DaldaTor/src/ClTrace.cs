/*
 * Passes trace text to CLogger.Info, formatting it first when arguments are given; ClTrace is in
 * CLogger's stack-walk ignore list, so the logged prefix names WriteLine's caller.
 */
namespace DaldaTor
{
    public class ClTrace
    {
        public static void StartSysLog(string Ip, string Name) { }
        public static void StopSysLog() { }
        public static void WriteSyslog(string text) { }

        public static void WriteLine(string text)
        {
            CLogger.Info(text);
        }
        public static void WriteLine(string strFormat, params object[] args)
        {
            var logstr = (args.Length > 0) ? string.Format(strFormat, args) : strFormat;
            CLogger.Info(logstr);
        }
        public static void SendMail(string strFormat, params object[] args) { }
    }
}
