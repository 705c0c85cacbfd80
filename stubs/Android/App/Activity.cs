// Stand-in for Android.App: Application, Activity and Service with their lifecycles as Android
// calls them, and their attributes as the manifest would list them.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ApplicationAttribute : Attribute
    {
        public bool Debuggable { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute
    {
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    public class Application : Context
    {
        public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer)
        {
        }

        public override Context ApplicationContext => this;

        public virtual void OnCreate()
        {
        }
    }

    public class Activity : Context
    {
        private enum State { Created, Resumed, Paused, Stopped, Destroyed }

        private State _state;
        private View _content;
        private IMenu _menu;

        public Intent Intent { get; set; }
        public bool IsFinishing { get; private set; }
        public string Title => GetType().GetCustomAttributes(typeof(ActivityAttribute), false).Cast<ActivityAttribute>().FirstOrDefault()?.Label;
        public LayoutInflater LayoutInflater => new LayoutInflater(this);
        public MenuInflater MenuInflater => new MenuInflater();

        /// <summary>Starts the activity the intent names on top of the stack, pausing and then stopping the one below.</summary>
        internal static void Launch(Intent intent)
        {
            var previous = AndroidHost.CurrentActivity;
            var activity = (Activity)Activator.CreateInstance(intent.ComponentType);
            activity.Intent = intent;
            AndroidHost.Activities.Add(activity);
            previous?.Pause();
            activity.OnCreate(null);
            activity.OnStart();
            activity.OnPostCreate(null);
            activity.Resume();
            previous?.Stop();
            if (previous?.GetType().GetCustomAttributes(typeof(ActivityAttribute), true).Cast<ActivityAttribute>().Any(a => a.NoHistory) == true)
                previous.Finish();
        }

        private void Resume()
        {
            if (IsFinishing)
                return;
            OnResume();
            _state = State.Resumed;
            InvalidateOptionsMenu();
        }

        private void Pause()
        {
            if (_state != State.Resumed)
                return;
            OnPause();
            _state = State.Paused;
        }

        private void Stop()
        {
            if (_state != State.Paused)
                return;
            OnStop();
            _state = State.Stopped;
        }

        public virtual void Finish()
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            AndroidHost.Post(() =>
            {
                var below = AndroidHost.CurrentActivity;
                Pause();
                if (below != null && below._state == State.Stopped)
                {
                    below.OnRestart();
                    below.OnStart();
                    below.Resume();
                }
                Stop();
                OnDestroy();
                _state = State.Destroyed;
                AndroidHost.Activities.Remove(this);
            });
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnPostCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        public virtual void OnBackPressed() => Finish();

        public virtual bool OnKeyUp(Keycode keyCode, KeyEvent e) => false;

        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
        }

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        /// <summary>The options menu as OnCreateOptionsMenu and OnPrepareOptionsMenu made it.</summary>
        public IMenu OptionsMenu => _menu;

        /// <summary>
        /// This stub rebuilds the menu at once and calls OnPrepareOptionsMenu only when
        /// OnCreateOptionsMenu returns true. Android only marks the menu as changed and recreates
        /// it when it is next needed.
        /// </summary>
        public void InvalidateOptionsMenu()
        {
            var menu = new Menu();
            if (OnCreateOptionsMenu(menu))
                OnPrepareOptionsMenu(menu);
            _menu = menu;
        }

        /// <summary>
        /// This does nothing in the stub. In Android it sets the enter and exit animations for the
        /// transition that was just started or finished.
        /// </summary>
        public void OverridePendingTransition(int enterAnim, int exitAnim)
        {
        }

        public View ContentView => _content;

        public virtual void SetContentView(int layoutResId) => SetContentView(LayoutInflater.Inflate(layoutResId, null));

        public virtual void SetContentView(View view) => _content = view;

        public View FindViewById(int id) => _content?.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
    }

    public abstract class Service : Context
    {
        private int _startId;

        internal static void Deliver(Intent intent)
        {
            if (!AndroidHost.Services.TryGetValue(intent.ComponentType, out var service))
            {
                service = (Service)Activator.CreateInstance(intent.ComponentType);
                AndroidHost.Services[intent.ComponentType] = service;
                service.OnCreate();
            }
            service.OnStartCommand(intent, 0, ++service._startId);
        }

        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
    }

    public enum StartCommandResult
    {
        NotSticky = 2,
        Sticky = 1
    }

    [Flags]
    public enum StartCommandFlags
    {
        None = 0
    }
}
