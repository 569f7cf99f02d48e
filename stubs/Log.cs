// Stand-in for the host program's log: one line a message on standard error.
using System;

namespace Common.Log
{
    public enum ErrLevel
    {
        Info
    }

    public class MsgInfo
    {
        public string Caption { get; set; }
        public string Content { get; set; }
        public ErrLevel ErrLevel { get; set; }
    }

    public static class LogHelper
    {
        public static void WriteLog(MsgInfo msg)
        {
            Console.Error.WriteLine("[{0}] {1}: {2}", msg.ErrLevel, msg.Caption, msg.Content);
        }
    }
}
