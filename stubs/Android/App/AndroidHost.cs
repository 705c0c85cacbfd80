// Stand-in for the Android system around the app: the main loop, the activity stack, started
// services, broadcast receivers, and what the host shows (dialogs, toasts, notifications,
// questions for the camera, gallery and barcode scanner). A host program or a test drives it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;

namespace Android.App
{
    public static class AndroidHost
    {
        private static readonly Queue<Action> Pending = new Queue<Action>();
        private static int _delayed;
        private static int _busy;
        private static Thread _mainThread;

        public static string DataFolder { get; private set; }
        public static Assembly AppAssembly { get; private set; }
        public static Application Application { get; private set; }
        public static List<Activity> Activities { get; } = new List<Activity>();
        public static Dictionary<Type, Service> Services { get; } = new Dictionary<Type, Service>();
        public static List<KeyValuePair<BroadcastReceiver, IntentFilter>> Receivers { get; } = new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();
        public static List<string> Toasts { get; } = new List<string>();
        public static SortedDictionary<int, Notification> Notifications { get; } = new SortedDictionary<int, Notification>();
        public static List<Dialog> Dialogs { get; } = new List<Dialog>();
        public static List<KeyValuePair<string, TaskCompletionSource<string>>> Questions { get; } = new List<KeyValuePair<string, TaskCompletionSource<string>>>();

        public static Activity CurrentActivity => Activities.LastOrDefault(a => !a.IsFinishing);
        public static bool IsMainThread => Thread.CurrentThread == _mainThread;

        /// <summary>Creates the app's Application on this thread, which becomes the main thread, then starts the launcher activity.</summary>
        public static void Start(Type applicationType, string dataFolder)
        {
            _mainThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new LooperContext());
            Crashed = false;
            Android.Runtime.AndroidEnvironment.Reset();
            DataFolder = dataFolder;
            System.IO.Directory.CreateDirectory(dataFolder);
            AppAssembly = applicationType.Assembly;
            Activities.Clear();
            Services.Clear();
            Receivers.Clear();
            Toasts.Clear();
            Notifications.Clear();
            Dialogs.Clear();
            Questions.Clear();
            Application = (Application)Activator.CreateInstance(applicationType, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
            Application.OnCreate();
            var launcher = AppAssembly.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            if (launcher != null)
                Application.StartActivity(new Intent(Application, launcher));
            Settle();
        }

        public static void Post(Action action)
        {
            lock (Pending)
                Pending.Enqueue(action);
        }

        public static void PostDelayed(Action action, long delayMillis)
        {
            Interlocked.Increment(ref _delayed);
            Task.Delay((int)delayMillis).ContinueWith(_ =>
            {
                Post(action);
                Interlocked.Decrement(ref _delayed);
            });
        }

        /// <summary>Marks background work (a request under way) that the main loop waits for when it settles.</summary>
        public static void BeginWork() => Interlocked.Increment(ref _busy);

        public static void EndWork() => Interlocked.Decrement(ref _busy);

        public static void RunOnMainThread(Action action)
        {
            if (IsMainThread)
                action();
            else
                Post(action);
        }

        /// <summary>
        /// Runs the main loop until nothing has been posted, delayed or under way for a short while
        /// (background work such as a sync posts back to it), or until maxMillis have passed.
        /// </summary>
        public static void Settle(int quietMillis = 300, int maxMillis = 10000)
        {
            var until = DateTime.UtcNow.AddMilliseconds(maxMillis);
            var quietSince = DateTime.UtcNow;
            while (DateTime.UtcNow < until)
            {
                Action action = null;
                lock (Pending)
                    if (Pending.Count > 0)
                        action = Pending.Dequeue();
                if (action != null)
                {
                    try
                    {
                        action();
                    }
                    catch (Exception ex)
                    {
                        Crash(ex);
                    }
                    quietSince = DateTime.UtcNow;
                    continue;
                }
                if (_delayed > 0 || _busy > 0)
                    quietSince = DateTime.UtcNow;
                else if ((DateTime.UtcNow - quietSince).TotalMilliseconds >= quietMillis)
                    return;
                Thread.Sleep(10);
            }
        }

        public static bool Crashed { get; private set; }

        /// <summary>
        /// An exception that reaches the main loop goes to the app's handlers, then the app stops:
        /// its screens go and the host shows that it stopped. Work under way in the background
        /// goes on.
        /// </summary>
        private static void Crash(Exception exception)
        {
            Android.Util.Log.Error("AndroidRuntime", "FATAL EXCEPTION: main\n" + exception);
            if (Crashed)
                return;
            var args = new Android.Runtime.RaiseThrowableEventArgs(exception);
            Android.Runtime.AndroidEnvironment.RaiseThrowable(args);
            Crashed = true;
            Activities.Clear();
            Dialogs.Clear();
            var stopped = new AlertDialog.Builder(Application).SetMessage("Unfortunately, the app has stopped.").SetPositiveButton("OK", (s, e) => { }).Create();
            Dialogs.Add(stopped);
        }

        /// <summary>The main thread's context: awaits and async void methods continue on the main loop.</summary>
        private class LooperContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback callback, object state) => AndroidHost.Post(() => callback(state));

            public override void Send(SendOrPostCallback callback, object state) => RunOnMainThread(() => callback(state));
        }

        /// <summary>
        /// Asks the host for a text (a scanned code, a picture's path); the host's answer completes
        /// it, and what waits for it goes on at once, so the main loop has its work before it settles.
        /// </summary>
        public static Task<string> Ask(string prompt)
        {
            var question = new TaskCompletionSource<string>();
            lock (Questions)
                Questions.Add(new KeyValuePair<string, TaskCompletionSource<string>>(prompt, question));
            return question.Task;
        }

        /// <summary>Answers the open dialog (by a button's text, or a picked time) or else the oldest question.</summary>
        public static bool Answer(string text)
        {
            var dialog = Dialogs.LastOrDefault();
            if (dialog != null)
                return dialog.Answer(text);
            KeyValuePair<string, TaskCompletionSource<string>> question;
            lock (Questions)
            {
                if (Questions.Count == 0)
                    return false;
                question = Questions[0];
                Questions.RemoveAt(0);
            }
            question.Value.SetResult(text);
            return true;
        }

        /// <summary>
        /// Sends an ordered broadcast: registered and declared receivers whose filter takes the
        /// action, highest priority first, until one aborts it.
        /// </summary>
        public static void SendOrderedBroadcast(Intent intent)
        {
            var receivers = Receivers.Where(r => r.Value.Actions.Contains(intent.Action))
                .Select(r => new { Receiver = r.Key, r.Value.Priority }).ToList();
            foreach (var type in AppAssembly.GetTypes().Where(t => t.GetCustomAttribute<BroadcastReceiverAttribute>() != null))
            {
                var filter = type.GetCustomAttributes<IntentFilterAttribute>().FirstOrDefault(f => f.Actions.Contains(intent.Action));
                if (filter != null)
                    receivers.Add(new { Receiver = (BroadcastReceiver)Activator.CreateInstance(type), filter.Priority });
            }
            foreach (var entry in receivers.OrderByDescending(r => r.Priority))
            {
                entry.Receiver.OnReceive(Application, intent);
                if (entry.Receiver.IsAbortBroadcast)
                {
                    entry.Receiver.IsAbortBroadcast = false;
                    return;
                }
            }
        }
    }
}
