/*
 * Prefixes each message with the local time as [HH:mm:ss.fff] and passes it to a replaceable
 * callback; until OverrideLogAction supplies one, Log builds the text and drops it.
 */
using System;
using System.Runtime.CompilerServices;

namespace PrireRa
{
    internal static class Logger
    {
        public static Action<string> _logAction;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Log(string content)
        {
            // For example, a message logged at 9:05:03.042 becomes "[09:05:03.042] " followed by
            // the content.
            content = "[" + DateTime.Now.ToString("HH:mm:ss.fff") + "] " + content;
            if (_logAction != null)
            {
                _logAction(content);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void OverrideLogAction(Action<string> logAction)
        {
            _logAction = logAction;
        }
    }
}
