using System;
using Android.Util;
using Cirrious.CrossCore.Platform;
using RalsaLix.Core.Services;

namespace RalsaLix.Droid.Services
{
    /// <summary>
    /// MvvmCross's trace: each line goes to the Android log under its tag, and to TraceAction
    /// when one is set.
    /// </summary>
    public class DebugTrace : IDebugTrace
    {
        public Action<MvxTraceLevel, string, string> TraceAction { get; set; }

        public void Trace(MvxTraceLevel level, string tag, string message)
        {
            switch (level)
            {
                case MvxTraceLevel.Error:
                    Log.Error(tag, message);
                    break;
                case MvxTraceLevel.Warning:
                    Log.Warn(tag, message);
                    break;
                default:
                    Log.Debug(tag, message);
                    break;
            }
            var action = TraceAction;
            if (action != null)
                action(level, tag, message);
        }
    }
}
