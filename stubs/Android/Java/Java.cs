// Stand-in for Xamarin.Android's Java.Lang, Java.IO, Java.Util, Java.Interop and
// Java.Util.Concurrent.Atomic: the few Java types the app uses, on plain .NET.
using System;
using System.IO;
using System.Text;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Object()
        {
        }

        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public class Throwable : System.Exception
    {
        public Throwable(string message = null) : base(message)
        {
        }
    }

    public class Exception : Throwable
    {
        public Exception(string message = null) : base(message)
        {
        }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message)
        {
        }
    }

    /// <summary>Java's Integer: boxes an int, as the time picker's hour and minute.</summary>
    public class Integer : Object
    {
        private readonly int _value;

        public Integer(int value)
        {
            _value = value;
        }

        public static explicit operator Integer(int value) => new Integer(value);
        public static explicit operator int(Integer value) => value._value;
    }

    /// <summary>A Java thread: Start runs Run on a background thread.</summary>
    public class Thread : Object
    {
        public string Name { get; set; }

        public virtual void Run()
        {
        }

        public void Start()
        {
            // Threads are background here, so they never keep the process alive. They are named
            // after the class rather than Name. A Java thread started from the main thread is
            // non-daemon.
            new System.Threading.Thread(Run) { IsBackground = true, Name = GetType().Name }.Start();
        }
    }

    public class Runtime
    {
        private static readonly Runtime Instance = new Runtime();

        public static Runtime GetRuntime() => Instance;

        /// <summary>Only "logcat -d" is known: it gives the log buffer.</summary>
        public Process Exec(string command)
        {
            if (command != "logcat -d")
                throw new Java.IO.IOException("Cannot run program \"" + command + "\"");
            return new Process(new MemoryStream(Encoding.UTF8.GetBytes(Android.Util.Log.Dump())));
        }
    }

    public class Process
    {
        public Process(Stream inputStream)
        {
            InputStream = inputStream;
        }

        public Stream InputStream { get; private set; }

        /// <summary>Ends the process and closes its streams.</summary>
        public void Destroy() => InputStream.Dispose();
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message = null) : base(message)
        {
        }
    }
}

namespace Java.Util
{
    /// <summary>
    /// There is no ToString override here, so it gives the type name rather than Java's canonical
    /// UUID text.
    /// </summary>
    public class UUID
    {
        private readonly Guid _value;

        private UUID(Guid value)
        {
            _value = value;
        }

        public static UUID FromString(string text) => new UUID(Guid.Parse(text));
    }
}

namespace Java.Util.Concurrent.Atomic
{
    public class AtomicInteger
    {
    }
}

namespace Java.Interop
{
    public static class JavaObjectExtensions
    {
        public static T JavaCast<T>(this object instance) where T : class => (T)instance;
    }
}
