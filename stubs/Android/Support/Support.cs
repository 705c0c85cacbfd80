// Stand-in for the Android support libraries (v4: fragments, view pager, drawer, notification
// builder; v7: AppCompat activity, action bar, toolbar, drawer toggle).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.Support.V4.App
{
    /// <summary>A fragment with the lifecycle calls its manager makes, as Android orders them.</summary>
    public class Fragment : Java.Lang.Object
    {
        public FragmentActivity Activity { get; internal set; }
        public Android.Views.View View { get; internal set; }

        public virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnActivityCreated(Bundle savedInstanceState)
        {
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnStop()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnSaveInstanceState(Bundle outState)
        {
        }
    }

    public class DialogFragment : Fragment
    {
        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => null;

        public void Show(FragmentManager manager, string tag)
        {
            // Unlike the support library, which adds the fragment to the manager under the tag
            // through a transaction and builds the dialog later in its lifecycle, the tag and the
            // manager's fragment list are ignored here and the dialog is created and shown at
            // once.
            Activity = manager.Activity;
            OnCreate(null);
            OnCreateDialog(null).Show();
        }
    }

    /// <summary>Adds fragments to its activity and carries them through its lifecycle.</summary>
    public class FragmentManager : Java.Lang.Object
    {
        internal FragmentManager(FragmentActivity activity)
        {
            Activity = activity;
        }

        internal FragmentActivity Activity { get; private set; }
        internal List<Fragment> Fragments { get; } = new List<Fragment>();

        /// <summary>Creates the fragment's view inside the container, then starts it (and resumes it when the activity is).</summary>
        public Android.Views.View Add(Fragment fragment, ViewGroup container)
        {
            // The support library's FragmentManager has no such method; fragments are added
            // through a transaction whose commit runs later, while here every lifecycle call up to
            // the activity's state runs at once.
            fragment.Activity = Activity;
            Fragments.Add(fragment);
            fragment.OnCreate(null);
            fragment.View = fragment.OnCreateView(Activity.LayoutInflater, container, null);
            fragment.OnActivityCreated(null);
            if (Activity.IsStarted)
                fragment.OnStart();
            if (Activity.IsResumed)
                fragment.OnResume();
            return fragment.View;
        }
    }

    public class FragmentActivity : Activity
    {
        public FragmentActivity()
        {
            SupportFragmentManager = new FragmentManager(this);
        }

        public FragmentManager SupportFragmentManager { get; private set; }
        internal bool IsStarted { get; private set; }
        internal bool IsResumed { get; private set; }

        protected override void OnStart()
        {
            base.OnStart();
            IsStarted = true;
            SupportFragmentManager.Fragments.ToList().ForEach(f => f.OnStart());
        }

        protected override void OnResume()
        {
            base.OnResume();
            IsResumed = true;
            SupportFragmentManager.Fragments.ToList().ForEach(f => f.OnResume());
        }

        protected override void OnPause()
        {
            SupportFragmentManager.Fragments.ToList().ForEach(f => f.OnPause());
            IsResumed = false;
            base.OnPause();
        }

        protected override void OnStop()
        {
            SupportFragmentManager.Fragments.ToList().ForEach(f => f.OnStop());
            IsStarted = false;
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            SupportFragmentManager.Fragments.ToList().ForEach(f => f.OnDestroy());
            base.OnDestroy();
        }
    }

    public abstract class FragmentPagerAdapter : Android.Support.V4.View.PagerAdapter
    {
        /// <summary>
        /// The manager is ignored here; the support adapter uses it to add and find its page
        /// fragments.
        /// </summary>
        protected FragmentPagerAdapter(FragmentManager fragmentManager)
        {
        }

        public abstract Fragment GetItem(int position);
    }

    public static class NotificationCompat
    {
        public class Builder : Notification.Builder
        {
            public Builder(Context context) : base(context)
            {
            }
        }
    }

    public class TaskStackBuilder : Java.Lang.Object
    {
    }
}

namespace Android.Support.V4.View
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }

        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;
    }

    /// <summary>Builds every page's fragment when its adapter is set and shows the current one.</summary>
    public class ViewPager : Android.Views.ViewGroup
    {
        private PagerAdapter _adapter;

        public ViewPager(Context context) : base(context)
        {
        }

        public List<Android.Views.View> Pages { get; } = new List<Android.Views.View>();
        public List<string> Titles { get; } = new List<string>();
        public int CurrentItem { get; set; }

        public PagerAdapter Adapter
        {
            get { return _adapter; }
            set
            {
                // Every page's fragment is built as soon as the adapter is set, unlike Android's
                // ViewPager, which creates pages lazily around the current item.
                _adapter = value;
                RemoveAllViews();
                Pages.Clear();
                Titles.Clear();
                var manager = ((Android.Support.V4.App.FragmentActivity)Context).SupportFragmentManager;
                for (var i = 0; i < value.Count; i++)
                {
                    var page = new Android.Widget.FrameLayout(Context);
                    AddView(page);
                    page.AddView(manager.Add(((Android.Support.V4.App.FragmentPagerAdapter)value).GetItem(i), page));
                    Pages.Add(page);
                    Titles.Add(value.GetPageTitleFormatted(i)?.ToString());
                }
            }
        }
    }
}

namespace Java.Lang
{
    public interface ICharSequence
    {
    }

    public class String : Object, ICharSequence
    {
        private readonly string _value;

        public String(string value)
        {
            _value = value;
        }

        public override string ToString() => _value;
    }
}

namespace Android.Support.V4.Widget
{
    public class DrawerLayout : Android.Views.ViewGroup
    {
        private IDrawerListener _listener;

        public DrawerLayout(Context context) : base(context)
        {
        }

        public bool IsOpen { get; private set; }

        public void SetDrawerShadow(int resId, int gravity)
        {
        }

        public void SetDrawerListener(IDrawerListener listener) => _listener = listener;

        /// <summary>
        /// Gravity is ignored here; the support layout answers for the drawer at that edge.
        /// </summary>
        public bool IsDrawerOpen(int gravity) => IsOpen;

        public void OpenDrawer(int gravity)
        {
            // The listener hears at once here; the support layout calls it when the open animation
            // ends.
            IsOpen = true;
            _listener?.OnDrawerOpened(this);
        }

        public void CloseDrawer(int gravity)
        {
            if (!IsOpen)
                return;
            IsOpen = false;
            _listener?.OnDrawerClosed(this);
        }

        public interface IDrawerListener
        {
            void OnDrawerOpened(Android.Views.View drawerView);
            void OnDrawerClosed(Android.Views.View drawerView);
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : Android.Views.ViewGroup
    {
        public Toolbar(Context context) : base(context)
        {
        }
    }
}

namespace Android.Support.V7.App
{
    public class ActionBar : Java.Lang.Object
    {
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp)
        {
        }
    }

    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
        public ActionBar SupportActionBar { get; private set; } = new ActionBar();

        /// <summary>
        /// Does nothing here; AppCompat makes the toolbar the activity's action bar.
        /// </summary>
        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar)
        {
        }
    }

    public class ActionBarActivity : AppCompatActivity
    {
    }

    /// <summary>Home opens or closes the drawer.</summary>
    public class ActionBarDrawerToggle : Java.Lang.Object, Android.Support.V4.Widget.DrawerLayout.IDrawerListener
    {
        private readonly Android.Support.V4.Widget.DrawerLayout _drawer;

        public ActionBarDrawerToggle(Activity activity, Android.Support.V4.Widget.DrawerLayout drawerLayout, int openDrawerContentDescRes, int closeDrawerContentDescRes)
        {
            _drawer = drawerLayout;
        }

        public const int HomeId = 0x0102002c;

        public virtual void OnDrawerClosed(Android.Views.View drawerView)
        {
        }

        public virtual void OnDrawerOpened(Android.Views.View drawerView)
        {
        }

        public virtual void OnDrawerSlide(Android.Views.View drawerView, float slideOffset)
        {
        }

        public virtual void OnDrawerStateChanged(int newState)
        {
        }

        public void SyncState()
        {
        }

        public void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
        }

        public bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId != HomeId)
                return false;
            if (_drawer.IsOpen)
                _drawer.CloseDrawer((int)GravityFlags.Start);
            else
                _drawer.OpenDrawer((int)GravityFlags.Start);
            return true;
        }
    }
}
