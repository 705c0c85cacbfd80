// Stand-in for Xamarin.Android's Android.Runtime and Android.Util: the [Register] attribute,
// handle ownership, the unhandled-exception hook, and the log that "logcat -d" dumps.
using System;
using System.Collections.Generic;
using System.Text;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property)]
    public class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(System.Exception exception)
        {
            Exception = exception;
        }

        public System.Exception Exception { get; private set; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        /// <summary>A new process starts with no handlers.</summary>
        internal static void Reset() => UnhandledExceptionRaiser = null;

        /// <summary>What the runtime does with an exception that reaches the main loop.</summary>
        public static void RaiseThrowable(RaiseThrowableEventArgs args) => UnhandledExceptionRaiser?.Invoke(null, args);
    }
}

namespace Android.Util
{
    public enum ComplexUnitType
    {
        Px,
        Dip,
        Sp
    }

    /// <summary>A 1080x1920 screen at 480 dpi.</summary>
    public class DisplayMetrics
    {
        public float Density => 3f;
    }

    /// <summary>The log: every line goes to a buffer in logcat's brief format.</summary>
    public static class Log
    {
        private static readonly List<string> Lines = new List<string>();

        public static void Verbose(string tag, string message) => Write('V', tag, message);
        public static void Debug(string tag, string message) => Write('D', tag, message);
        public static void Info(string tag, string message) => Write('I', tag, message);
        public static void Warn(string tag, string message) => Write('W', tag, message);
        public static void Error(string tag, string message) => Write('E', tag, message);
        public static void Error(string tag, string message, Java.Lang.Throwable e) => Write('E', tag, message + "\n" + e);

        private static void Write(char level, string tag, string message)
        {
            lock (Lines)
                Lines.Add(level + "/" + tag + ": " + message);
        }

        public static string Dump()
        {
            var text = new StringBuilder();
            lock (Lines)
                foreach (var line in Lines)
                    text.Append(line).Append('\n');
            return text.ToString();
        }
    }
}
