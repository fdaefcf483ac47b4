using System;
using NLog;
using NLog.Targets;

namespace Dalmemex.Common.Log
{
    /// <summary>
    /// NLog target that keeps nothing itself: it hands every log event to EventReceived.
    /// </summary>
    public class MemoryEventTarget : Target
    {
        public event Action<LogEventInfo> EventReceived;

        protected override void Write(LogEventInfo logEvent)
        {
            EventReceived?.Invoke(logEvent);
        }
    }
}
