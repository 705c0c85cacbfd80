// Stand-in for MvvmCross's Cirrious.CrossCore: the static Mvx entry point over the IoC
// container, and the trace that hands each line to the registered IMvxTrace.
using System;
using Cirrious.CrossCore.IoC;
using Cirrious.CrossCore.Platform;

namespace Cirrious.CrossCore
{
    public static class Mvx
    {
        private static MvxSimpleIoCContainer IoC => MvxSimpleIoCContainer.Instance;

        public static T Resolve<T>() where T : class => (T)IoC.Resolve(typeof(T));
        public static bool CanResolve<T>() where T : class => IoC.CanResolve(typeof(T));

        public static bool TryResolve<T>(out T service) where T : class
        {
            service = CanResolve<T>() ? Resolve<T>() : null;
            return service != null;
        }

        public static void RegisterSingleton<T>(T instance) where T : class => IoC.Register(typeof(T), () => instance);
        public static void RegisterSingleton<T>(Func<T> factory) where T : class => IoC.RegisterLazy(typeof(T), () => factory());

        public static void Trace(string format, params object[] args) => Write(MvxTraceLevel.Diagnostic, format, args);
        public static void Warning(string format, params object[] args) => Write(MvxTraceLevel.Warning, format, args);
        public static void Error(string format, params object[] args) => Write(MvxTraceLevel.Error, format, args);

        private static void Write(MvxTraceLevel level, string format, object[] args)
        {
            IMvxTrace trace;
            if (TryResolve(out trace))
                trace.Trace(level, "mvx", args.Length == 0 ? format : string.Format(format, args));
        }
    }
}

namespace Cirrious.CrossCore.Platform
{
    public enum MvxTraceLevel
    {
        Diagnostic,
        Warning,
        Error
    }

    public interface IMvxTrace
    {
        void Trace(MvxTraceLevel level, string tag, string message);
    }
}
