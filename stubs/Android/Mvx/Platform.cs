// Stand-in for MvvmCross's Android platform (Cirrious.MvvmCross.Droid.*, MvvmCross.Droid.Support,
// Cirrious.CrossCore.Droid.Platform): the setup and its singleton, the presenter that starts
// the activity made for a view model, the loader that builds it (Init, Start), the activity and
// fragment bases with their binding contexts, and the main-thread dispatcher.
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Droid.Platform;
using Cirrious.CrossCore.IoC;
using Cirrious.CrossCore.Platform;
using Cirrious.MvvmCross.Binding.Binders;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Droid.Platform;
using Cirrious.MvvmCross.Droid.Views;
using Cirrious.MvvmCross.ViewModels;

namespace Cirrious.CrossCore.Droid.Platform
{
    public interface IMvxAndroidCurrentTopActivity
    {
        Activity Activity { get; }
    }
}

namespace Cirrious.MvvmCross.Droid.Platform
{
    public abstract class MvxAndroidSetup
    {
        protected MvxAndroidSetup(Context applicationContext)
        {
            ApplicationContext = applicationContext;
        }

        protected Context ApplicationContext { get; private set; }

        protected abstract MvxApplication CreateApp();

        /// <summary>The trace behind Mvx.Trace; by default the Android log.</summary>
        protected virtual IMvxTrace CreateDebugTrace() => new MvxAndroidTrace();

        protected virtual void FillValueConverters(IMvxValueConverterRegistry registry)
        {
        }

        protected virtual void InitializeLastChance()
        {
        }

        public void Initialize()
        {
            MvxSimpleIoCContainer.Initialize();
            Mvx.RegisterSingleton(CreateDebugTrace());
            var presenter = new MvxAndroidViewPresenter();
            Mvx.RegisterSingleton<IMvxViewDispatcher>(presenter);
            Mvx.RegisterSingleton<IMvxMainThreadDispatcher>(presenter);
            Mvx.RegisterSingleton<IMvxAndroidViewPresenter>(presenter);
            Mvx.RegisterSingleton<IMvxAndroidCurrentTopActivity>(presenter);
            CreateApp().Initialize();
            var registry = new MvxValueConverterRegistry();
            registry.AddOrOverwrite("CommandParameter", new MvxCommandParameterValueConverter());
            FillValueConverters(registry);
            Mvx.RegisterSingleton<IMvxValueConverterRegistry>(registry);
            InitializeLastChance();
        }

        private class MvxAndroidTrace : IMvxTrace
        {
            public void Trace(MvxTraceLevel level, string tag, string message) => Android.Util.Log.Info(tag, message);
        }
    }

    /// <summary>The process's one setup: the app's MvxAndroidSetup class, initialized once.</summary>
    public class MvxAndroidSetupSingleton
    {
        private static MvxAndroidSetupSingleton _instance;
        private readonly Context _application;
        private readonly MvxAndroidSetup _setup;
        private bool _initialized;

        private MvxAndroidSetupSingleton(Context applicationContext)
        {
            _application = applicationContext;
            var setupType = AndroidHost.AppAssembly.GetTypes().Single(t => typeof(MvxAndroidSetup).IsAssignableFrom(t));
            _setup = (MvxAndroidSetup)Activator.CreateInstance(setupType, applicationContext);
        }

        public static MvxAndroidSetupSingleton EnsureSingletonAvailable(Context applicationContext)
        {
            lock (typeof(MvxAndroidSetupSingleton))
            {
                // A different application context builds a fresh singleton with a new setup that
                // has not yet been initialized. MvvmCross keeps its first instance for the
                // process.
                if (_instance == null || _instance._application != applicationContext)
                    _instance = new MvxAndroidSetupSingleton(applicationContext);
                return _instance;
            }
        }

        public void EnsureInitialized()
        {
            lock (this)
            {
                if (_initialized)
                    return;
                _setup.Initialize();
                _initialized = true;
            }
        }
    }
}

namespace Cirrious.MvvmCross.Droid.Views
{
    public interface IMvxAndroidViewPresenter
    {
        void Close(MvxViewModel viewModel);
    }

    public class MvxAndroidViewPresenter : IMvxViewDispatcher, IMvxAndroidViewPresenter, IMvxAndroidCurrentTopActivity
    {
        public Activity Activity => AndroidHost.CurrentActivity;

        /// <summary>The activity made for a view model: the one whose base type names it.</summary>
        public static Type ViewModelTypeOf(Type view)
        {
            for (var type = view; type != null; type = type.BaseType)
            {
                var viewModel = type.GetGenericArguments().FirstOrDefault(a => typeof(MvxViewModel).IsAssignableFrom(a));
                if (viewModel != null)
                    return viewModel;
            }
            return null;
        }

        public bool ShowViewModel(MvxViewModelRequest request)
        {
            var view = AndroidHost.AppAssembly.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && !t.IsAbstract && ViewModelTypeOf(t) == request.ViewModelType)
                ?? throw new InvalidOperationException("No view for " + request.ViewModelType.Name);
            // The request rides on a property of the intent object itself. Android's Intent has no
            // such property, and MvvmCross passes the request to the new activity as a serialized
            // extra.
            var intent = new Intent(AndroidHost.Application, view) { Request = request };
            AndroidHost.Application.StartActivity(intent);
            return true;
        }

        public bool RequestMainThreadAction(Action action)
        {
            AndroidHost.RunOnMainThread(action);
            return true;
        }

        /// <summary>Finishes the activity that shows the view model.</summary>
        public void Close(MvxViewModel viewModel)
        {
            // Every live activity is searched, latest first, for the one whose data context is the
            // view model, and nothing is finished when none matches. MvvmCross's presenter checks
            // only the current top activity and ignores the close if that one shows another view
            // model.
            var activity = AndroidHost.Activities.OfType<IMvxBindingContextOwner>().LastOrDefault(a => a.BindingContext?.DataContext == viewModel) as Activity;
            AndroidHost.RunOnMainThread(() => activity?.Finish());
        }
    }

    public class MvxSplashScreenActivity : Android.Support.V7.App.AppCompatActivity
    {
        private readonly int _resourceId;
        private bool _started;

        protected MvxSplashScreenActivity(int resourceId = 0)
        {
            _resourceId = resourceId;
        }

        protected override void OnCreate(Bundle bundle)
        {
            // The whole setup runs here on the UI thread before the activity's own creation.
            // MvvmCross's splash screen starts initialization in the background and navigates once
            // it reports completion.
            MvxAndroidSetupSingleton.EnsureSingletonAvailable(ApplicationContext).EnsureInitialized();
            base.OnCreate(bundle);
            if (_resourceId != 0)
                SetContentView(_resourceId);
        }

        /// <summary>Once set up, the app's start chooses the first screen.</summary>
        protected override void OnResume()
        {
            base.OnResume();
            if (_started)
                return;
            _started = true;
            Mvx.Resolve<IMvxAppStart>().Start();
        }
    }
}

namespace MvvmCross.Droid.Support
{
    /// <summary>An AppCompat activity bound to the view model that its intent asked for (or a new one of its type).</summary>
    public class MvxActionBarActivity : Android.Support.V7.App.ActionBarActivity, IMvxBindingContextOwner
    {
        public IMvxBindingContext BindingContext { get; set; }

        public MvxViewModel ViewModel
        {
            get { return (MvxViewModel)BindingContext?.DataContext; }
            set { BindingContext.DataContext = value; }
        }

        protected override void OnCreate(Bundle bundle)
        {
            MvxAndroidSetupSingleton.EnsureSingletonAvailable(ApplicationContext).EnsureInitialized();
            base.OnCreate(bundle);
            BindingContext = new MvxAndroidBindingContext(this, new MvxLayoutInflaterHolder(LayoutInflater));
            var request = Intent?.Request ?? new MvxViewModelRequest(MvxAndroidViewPresenter.ViewModelTypeOf(GetType()), null);
            ViewModel = new MvxViewModelLoader().LoadViewModel(request);
        }

        public override void SetContentView(int layoutResId)
            => SetContentView(((IMvxAndroidBindingContext)BindingContext).BindingInflate(layoutResId, null));
    }
}

namespace Cirrious.MvvmCross.Droid.Fragging.Fragments
{
    public class MvxFragment : Android.Support.V4.App.Fragment, IMvxBindingContextOwner
    {
        public IMvxBindingContext BindingContext { get; set; } = new MvxAndroidBindingContext(null, null);

        public MvxViewModel ViewModel
        {
            get { return (MvxViewModel)BindingContext.DataContext; }
            set { BindingContext.DataContext = value; }
        }
    }

    public class MvxDialogFragment : Android.Support.V4.App.DialogFragment, IMvxBindingContextOwner
    {
        public IMvxBindingContext BindingContext { get; set; } = new MvxAndroidBindingContext(null, null);
    }

    public static class MvxFragmentExtensions
    {
        public static void EnsureBindingContextIsSet(this IMvxBindingContextOwner fragment, LayoutInflater inflater)
            => ((IMvxAndroidBindingContext)fragment.BindingContext).LayoutInflaterHolder = new MvxLayoutInflaterHolder(inflater);

        public static void EnsureBindingContextSet(this Android.Support.V4.App.DialogFragment fragment, Bundle savedInstanceState)
            => ((IMvxBindingContextOwner)fragment).EnsureBindingContextIsSet(fragment.Activity.LayoutInflater);
    }
}
