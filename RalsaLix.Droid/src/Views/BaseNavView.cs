/*
 * Base activity for screens that have a toolbar, a navigation drawer and an account header, typed
 * on its view model. OnPostCreate sets up the toolbar, builds the drawer from the sign-in state in
 * AppSettings, fills the account box, and then registers for push messages. Subclasses name their
 * own drawer entry through GetSelfNavDrawerItem, and returning Invalid removes the drawer. The
 * drawer entry list and its view array share indices. A click closes the drawer, launches a screen
 * at once, or launches after a short delay while the content fades out. Push registration caches
 * an id keyed by app version in shared preferences and posts it to the server from a background
 * task.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using RalsaLix.Common.ViewModels;
using RalsaLix.Core.Helpers;
using RalsaLix.Droid.Helpers;
using Java.Util.Concurrent.Atomic;
using Android.Gms.Gcm;
using Android.Gms.Common;
using Java.IO;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cirrious.CrossCore;
using MvvmCross.Droid.Support;
using System.Net;
using System.Collections.Specialized;

namespace RalsaLix.Droid.Views
{
    /// <summary>
    /// T lets ViewModel be read as the subclass's own view model type, so the menu handlers can
    /// reach SyncCommand and the other commands on BaseViewModel.
    /// </summary>
    public class BaseNavView<T> : MvxActionBarActivity where T : BaseViewModel
    {
        /// <summary>
        /// Entries shown in the drawer, where negative values mark rows that do not navigate.
        /// Values without an explicit number follow the previous one: HotelList to Messages are 0
        /// to 4, MySchedule is 0 again, Explore is 1, Map 2 and Social 3, then SignIn is 5,
        /// Settings 6, ExpertsDirectory 7 and PeopleIveMet 8. Comparisons by value therefore cannot
        /// tell HotelList from MySchedule, RoomList from Explore, TechList from Map, or DailyNotes
        /// from Social.
        /// </summary>
        public enum NavDrawerItem
        {
            HotelList,
            RoomList,
            TechList,
            DailyNotes,
            Messages,

            MySchedule = 0,
            Explore,
            Map,
            Social,
            SignIn = 5,
            Settings,
            ExpertsDirectory,
            PeopleIveMet,

            Invalid = -1,
            Separator = -2,
            SeparatorSpecial = -3
        }

        /// <summary>
        /// Hides the base property with a typed one. The getter casts, so it throws
        /// InvalidCastException if the bound view model is not a T.
        /// </summary>
        public new T ViewModel
        {
            get { return ((T)base.ViewModel); }
            set { base.ViewModel = value; }
        }

        private Android.Support.V7.Widget.Toolbar _toolbar;
        private DrawerLayout _drawer;
        private MyActionBarDrawerToggle _drawerToggle;
        /// <summary>
        /// The content fades out over 150 ms while the next screen launches after 250 ms, so the
        /// fade ends before the launch. On resume the content fades back in over 250 ms.
        /// </summary>
        private const int NAVDRAWER_LAUNCH_DELAY = 250;
        private const int MAIN_CONTENT_FADEOUT_DURATION = 150;
        private const int MAIN_CONTENT_FADEIN_DURATION = 250;

        /// <summary>
        /// gcm is set on the UI thread when Play Services is present, or inside the background
        /// registration task. regid holds the id read from preferences or the one returned by
        /// registration.
        /// </summary>
        GoogleCloudMessaging gcm;
        AtomicInteger msgId = new AtomicInteger();
        string regid;
        public const String TAG = "RalsaLix";
        public const String EXTRA_MESSAGE = "message";
        public const String PROPERTY_REG_ID = "registration_id";
        private const String PROPERTY_APP_VERSION = "appVersion";
        /// <summary>
        /// Request code passed to the Play Services error dialog.
        /// </summary>
        private const int PLAY_SERVICES_RESOLUTION_REQUEST = 9000;

        /// <summary>
        /// Drawer entries in display order. _navDrawerItemViews is filled so that index i holds the
        /// view for entry i.
        /// </summary>
        private IList<NavDrawerItem> _navDrawerItems = new List<NavDrawerItem>();
        private View[] _navDrawerItemViews = null;
        private ViewGroup _drawerItemsListContainer;
        /// <summary>
        /// Created in OnCreate on the UI thread, so the delayed launch posted after a drawer click
        /// runs on that thread.
        /// </summary>
        private Handler _handler;
        private LinearLayout _accountListContainer;
        private ImageView _expandAccountBoxIndicator;
        private bool _accountBoxExpanded = false;

        protected BaseNavView()
        {
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            _handler = new Handler();
        }

        /// <summary>
        /// Runs after OnCreate, so the layout a subclass sets there is in place when the toolbar,
        /// drawer and account views are looked up. The drawer is built before the account box, and
        /// push registration comes last.
        /// </summary>
        protected override void OnPostCreate(Bundle savedInstanceState)
        {
            base.OnPostCreate(savedInstanceState);
            SetupToolbar();
            SetupNavDrawer();
            SetupAccountBox();

            RegisterNotification();
        }
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            base.OnCreateOptionsMenu(menu);
            MenuInflater.Inflate(Resource.Menu.main, menu);

            return true;
        }

        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            // Menu items are shown only while the drawer is closed. The drawer toggle's open and
            // close events invalidate the menu so this runs again.
            HideMenuItems(menu, !IsNavDrawerOpen());
            return base.OnPrepareOptionsMenu(menu);
        }

        /// <summary>
        /// Sets every item in the menu to the given visibility: true shows them all and false hides
        /// them all.
        /// </summary>
        private void HideMenuItems(IMenu menu, bool visible)
        {
            for (int i = 0; i < menu.Size(); i++)
            {
                menu.GetItem(i).SetVisible(visible);
            }
        }

        protected void ConfigureStandardMenuItems(Android.Views.Menu menu)
        {

        }


        protected override void OnResume()
        {
            base.OnResume();
            // Reapplies the selection colours each time the screen comes back. This matters after
            // returning from Settings, which this activity does not finish, because the click
            // marked Settings as selected.
            SetSelectedNavDrawerItem(GetSelfNavDrawerItem());
            FadeInMainContent();

        }

        /// <summary>
        /// Starts fully transparent and animates to opaque over 250 ms. Screens without a
        /// main_content view skip the fade.
        /// </summary>
        private void FadeInMainContent()
        {
            var mainContent = FindViewById(Resource.Id.main_content);
            if (mainContent != null)
            {
                mainContent.Alpha = 0;
                mainContent.Animate().Alpha(1).SetDuration(MAIN_CONTENT_FADEIN_DURATION);
            }
        }

        private void FadeOutMainContent()
        {
            var mainContent = FindViewById(Resource.Id.main_content);
            if (mainContent != null)
            {
                mainContent.Animate().Alpha(0).SetDuration(MAIN_CONTENT_FADEOUT_DURATION);
            }
        }

        private void SetupToolbar()
        {
            _toolbar = this.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(_toolbar);
            // Turns on the home button. The drawer toggle receives its clicks through
            // OnOptionsItemSelected.
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
        }

        /// <summary>
        /// Runs only when signed in. Registration is skipped when preferences already hold an id
        /// stored under the current app version code; otherwise it runs on a background task.
        /// </summary>
        private void RegisterNotification()
        {
            if (string.IsNullOrEmpty(AppSettings.Instance.AuthKey))
                return;

            if (checkPlayServices())
            {
                // Check device for Play Services APK. If check succeeds, proceed with GCM registration.
                gcm = GoogleCloudMessaging.GetInstance(this);
                regid = getRegistrationId(this);

                if (string.IsNullOrEmpty(regid))
                {
                    registerInBackground();
                }
            }
            else
            {
                Android.Util.Log.Info(TAG, "No valid Google Play Services APK found.");
            }
        }

        /// <summary>
        /// Shows the signed-in user's name and user name in the drawer header, or hides the whole
        /// box when no one is signed in. The name row is hidden when the name is null, but the
        /// email row is set even when its value is null.
        /// </summary>
        private void SetupAccountBox()
        {
            _accountListContainer = FindViewById<LinearLayout>(Resource.Id.account_list);
            if (_accountListContainer == null)
            {
                // This activity does not have an account box
                return;
            }

            View chosenAccountView = FindViewById(Resource.Id.current_account_view);
            SelvarixAccount activeAccount = AccountUtils.GetActiveAccount();
            if (activeAccount == null)
            {
                // account box should not show
                chosenAccountView.Visibility = ViewStates.Gone;
                _accountListContainer.Visibility = ViewStates.Gone;
                return;
            }

            chosenAccountView.Visibility = ViewStates.Visible;
            _accountListContainer.Visibility = ViewStates.Visible;

            var accountImageView = chosenAccountView.FindViewById<ImageView>(Resource.Id.profile_image);
            var accountCoverView = chosenAccountView.FindViewById<ImageView>(Resource.Id.cover_image);
            var accountNameTextView = chosenAccountView.FindViewById<TextView>(Resource.Id.profile_name);
            var accountEmailTextView = chosenAccountView.FindViewById<TextView>(Resource.Id.profile_email);
            _expandAccountBoxIndicator = FindViewById<ImageView>(Resource.Id.expand_account_box_indicator);

            string name = activeAccount.Name;
            if (name == null)
            {
                accountNameTextView.Visibility = ViewStates.Gone;
            }
            else
            {
                accountNameTextView.Visibility = ViewStates.Visible;
                accountNameTextView.Text = name;
            }
            accountEmailTextView.Text = activeAccount.Email;
        }

        /// <summary>
        /// Subclasses override this to name their own entry. The default Invalid removes the drawer
        /// in SetupNavDrawer and leaves the colours unchanged in SetSelectedNavDrawerItem.
        /// </summary>
        protected virtual NavDrawerItem GetSelfNavDrawerItem()
        {
            return NavDrawerItem.Invalid;
        }

        /// <summary>
        /// Passes the new configuration to the drawer toggle so its indicator stays in step.
        /// Screens without a drawer have no toggle.
        /// </summary>
        public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            if (_drawerToggle != null)
            {
                _drawerToggle.OnConfigurationChanged(newConfig);
            }
        }

        /// <summary>
        /// Four menu ids run the matching view model command with a null parameter and stop there.
        /// Any other item, such as the home button, goes to the drawer toggle first and reaches the
        /// base class only if the toggle does not handle it.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.menu_sync:
                    ViewModel.SyncCommand.Execute(null);
                    return true;
                case Resource.Id.menu_settings:
                    ViewModel.SettingsCommand.Execute(null);
                    return true;
                case Resource.Id.menu_signout:
                    ViewModel.SignoutCommand.Execute(null);
                    return true;
                case Resource.Id.menu_status:
                    ViewModel.ShowDebugCommand.Execute(null);
                    return true;
            }

            var ret = false;
            if (_drawerToggle != null)
                ret = _drawerToggle.OnOptionsItemSelected(item);
            return ret || base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Back closes an open drawer first; the next back press leaves the screen.
        /// </summary>
        public override void OnBackPressed()
        {
            if (IsNavDrawerOpen())
            {
                CloseNavDrawer();
                return;
            }

            base.OnBackPressed();
        }

        /// <summary>
        /// Finds the drawer, sets the shadow on the start edge, adds the toggle and then fills the
        /// entries. SyncState runs last, after the toggle is registered as the drawer listener, so
        /// the indicator matches the drawer's current state.
        /// </summary>
        private void SetupNavDrawer()
        {
            _drawer = this.FindViewById<DrawerLayout>(Resource.Id.drawer_layout);

            // This value is read here and again for each row and each click, so an override should
            // return the same value every time.
            var navDrawerItem = GetSelfNavDrawerItem();

            // With no drawer, or no entry for this screen, the drawer panel is removed and the
            // content the drawer layout wraps stays. The close and open helpers then do nothing,
            // because _drawer is null.
            if (_drawer == null || navDrawerItem == NavDrawerItem.Invalid)
            {
                if (_drawer != null)
                    _drawer.RemoveView(_drawer.FindViewById(Resource.Id.navdrawer));
                _drawer = null;
                return;
            }

            View chosenAccountContentView = FindViewById(Resource.Id.profile_box);
            View chosenAccountView = FindViewById(Resource.Id.current_account_view);

            int actionBarSize = Resources.GetDimensionPixelSize(Resource.Dimension.action_bar_default_height);
            var dropShadow = Resource.Drawable.drawer_shadow;
            var actionBarIcon = Resource.Mipmap.ic_launcher;

            _drawer.SetDrawerShadow(dropShadow, (int)GravityFlags.Start);

            _drawerToggle = new MyActionBarDrawerToggle(
                this,
                _drawer);

            _drawerToggle.AppTitle = TAG;
            // Each open or close rebuilds the menu, which calls OnPrepareOptionsMenu to hide or
            // show the items.
            _drawerToggle.DrawerClosed += (_,e) => InvalidateOptionsMenu();
            _drawerToggle.DrawerOpened += (_,e) => InvalidateOptionsMenu();

            _drawer.SetDrawerListener(_drawerToggle);

            PopulateNavDrawer();

            _drawerToggle.SyncState();
        }

        /// <summary>
        /// Signed out, the list is SignIn, SeparatorSpecial and Settings, which is three rows.
        /// Signed in, it is HotelList, RoomList, TechList, Separator, DailyNotes, Messages,
        /// SeparatorSpecial and Settings, which is eight rows.
        /// </summary>
        private void PopulateNavDrawer()
        {

            _navDrawerItems.Clear();

            if (string.IsNullOrEmpty(AppSettings.Instance.AuthKey))
                _navDrawerItems.Add(NavDrawerItem.SignIn);
            else
            {
                _navDrawerItems.Add(NavDrawerItem.HotelList);
                _navDrawerItems.Add(NavDrawerItem.RoomList);
                _navDrawerItems.Add(NavDrawerItem.TechList);
                _navDrawerItems.Add(NavDrawerItem.Separator);
                _navDrawerItems.Add(NavDrawerItem.DailyNotes);
                _navDrawerItems.Add(NavDrawerItem.Messages);
            }

            _navDrawerItems.Add(NavDrawerItem.SeparatorSpecial);

            _navDrawerItems.Add(NavDrawerItem.Settings);

            CreateNavDrawerItems();
        }

        /// <summary>
        /// Rebuilds every row from scratch. If the list container is missing, nothing is inflated
        /// and _navDrawerItemViews keeps its earlier value, which is null on the first run, so
        /// selection updates do nothing.
        /// </summary>
        private void CreateNavDrawerItems()
        {
            _drawerItemsListContainer = FindViewById<ViewGroup>(Resource.Id.navdrawer_items_list);
            if (_drawerItemsListContainer == null)
            {
                return;
            }

            // Sized from the entry count at this moment. SetSelectedNavDrawerItem relies on the
            // array and the list having matching indices.
            _navDrawerItemViews = new View[_navDrawerItems.Count];
            _drawerItemsListContainer.RemoveAllViews();
            int i = 0;
            foreach (NavDrawerItem item in _navDrawerItems)
            {
                View view = MakeNavDrawerItem(item, _drawerItemsListContainer);
                _navDrawerItemViews[i++] = view;
                _drawerItemsListContainer.AddView(view);
            }
        }

        /// <summary>
        /// Both kinds of separator inflate the separator layout, are hidden from accessibility and
        /// get no click handler. Other rows get a title, plus an icon when the icon id is positive.
        /// SignIn has no icon, so its icon view is set to Gone.
        /// </summary>
        private View MakeNavDrawerItem(NavDrawerItem item, ViewGroup container)
        {
            bool selected = GetSelfNavDrawerItem() == item;
            int layoutToInflate = 0;
            if (item == NavDrawerItem.SeparatorSpecial)
            {
                layoutToInflate = Resource.Layout.navdrawer_separator;
            }
            else if (IsSeparator(item))
            {
                layoutToInflate = Resource.Layout.navdrawer_separator;
            }
            else
            {
                layoutToInflate = Resource.Layout.navdrawer_item;
            }

            View view = LayoutInflater.Inflate(layoutToInflate, container, false);

            if (IsSeparator(item))
            {
                // we are done
                UiUtils.SetAccessibilityIgnore(view);
                return view;
            }

            var iconView = view.FindViewById<ImageView>(Resource.Id.icon);
            var titleView = view.FindViewById<TextView>(Resource.Id.title);
            int iconId = GetIconForItem(item);
            String title = GetTitleForItem(item);
            // set icon and text
            iconView.Visibility = (iconId > 0) ? ViewStates.Visible : ViewStates.Gone;
            if (iconId > 0)
            {
                iconView.SetImageResource(iconId);
            }
            titleView.Text = title;

            FormatNavDrawerItem(view, item, selected);

            // The lambda captures this row's entry, so each row reports its own item.
            view.Click += (object sender, EventArgs args) =>
            {
                OnNavDrawerItemClicked(item);
            };


            return view;
        }

        /// <summary>
        /// Tapping the current screen's entry only closes the drawer. SignIn launches at once. Any
        /// other entry is marked selected and the content fades out, while the launch is posted 250
        /// ms later so the drawer's close animation can play. The drawer is closed in both of these
        /// last two cases.
        /// </summary>
        private void OnNavDrawerItemClicked(NavDrawerItem item)
        {
            if (item == GetSelfNavDrawerItem())
            {
                //nothing change, only close the navigation drawer
                CloseNavDrawer();
                return;
            }

            if (IsSpecialItem(item))
            {
                GoToNavDrawerItem(item);
            }
            else
            {
                // launch the target Activity after a short delay, to allow the close animation to play
                _handler.PostDelayed(() =>
                {
                    GoToNavDrawerItem(item);
                }, NAVDRAWER_LAUNCH_DELAY);

                // change the active item on the list so the user can see the item changed
                SetSelectedNavDrawerItem(item);
                // fade out the main content
                FadeOutMainContent();
            }

            CloseNavDrawer();
        }

        /// <summary>
        /// Starts the activity for the entry. Every target except Settings also finishes this
        /// activity, so pressing back from Settings returns here. Separators and Invalid start
        /// nothing.
        /// </summary>
        private void GoToNavDrawerItem(NavDrawerItem item)
        {
            Mvx.Trace("OnNavDrawerItemClicked {0}", item);
            Intent intent;

            switch (item)
            {
                case NavDrawerItem.HotelList:
                    intent = new Intent(this, typeof(HomeView));
                    StartActivity(intent);
                    Finish();
                    break;

                case NavDrawerItem.RoomList:
                    intent = new Intent(this, typeof(HotelView));
                    StartActivity(intent);
                    Finish();
                    break;

                case NavDrawerItem.TechList:
                    intent = new Intent(this, typeof(TechsView));
                    StartActivity(intent);
                    Finish();
                    break;

                case NavDrawerItem.DailyNotes:
                    intent = new Intent(this, typeof(DailyReportView));
                    StartActivity(intent);
                    Finish();
                    break;

                case NavDrawerItem.Messages:
                    intent = new Intent(this, typeof(MessagesView));
                    StartActivity(intent);
                    Finish();
                    break;

                case NavDrawerItem.SignIn:
                    intent = new Intent(this, typeof(SigninView));
                    StartActivity(intent);
                    Finish();
                    break;

                case NavDrawerItem.Settings:
                    intent = new Intent(this, typeof(SettingsView));
                    StartActivity(intent);
                    break;
            }
        }

        /// <summary>
        /// Recolours every row so only the matching entry looks selected. Invalid, or having no row
        /// views yet, leaves the colours as they are. The i &lt; Count check keeps the list index
        /// in range if the array is longer than the list.
        /// </summary>
        private void SetSelectedNavDrawerItem(NavDrawerItem item)
        {
            if (_navDrawerItemViews == null || item == NavDrawerItem.Invalid)
            {
                return;
            }

            for (int i = 0; i < _navDrawerItemViews.Length; i++)
            {
                if (i < _navDrawerItems.Count)
                {
                    NavDrawerItem thisItem = _navDrawerItems[i];
                    FormatNavDrawerItem(_navDrawerItemViews[i], thisItem, item == thisItem);
                }
            }
        }

        /// <summary>
        /// A selected row uses my_green text and a my_green_selected icon tint; other rows use
        /// my_green_light text and a my_green_dark tint. Separators have no icon or title view, so
        /// they are skipped.
        /// </summary>
        private void FormatNavDrawerItem(View view, NavDrawerItem item, bool selected)
        {
            if (IsSeparator(item))
            {
                // not applicable
                return;
            }

            var iconView = view.FindViewById<ImageView>(Resource.Id.icon);
            var titleView = view.FindViewById<TextView>(Resource.Id.title);

            // configure its appearance according to whether or not it's selected
            titleView.SetTextColor(selected ? Resources.GetColor(Resource.Color.my_green) : Resources.GetColor(Resource.Color.my_green_light));
            iconView.SetColorFilter(selected ? Resources.GetColor(Resource.Color.my_green_selected) : Resources.GetColor(Resource.Color.my_green_dark));
        }

        /// <summary>
        /// Separators and entries not listed get an empty title.
        /// </summary>
        private String GetTitleForItem(NavDrawerItem item)
        {
            switch (item)
            {
                case NavDrawerItem.HotelList:
                    return "Hotels";
                case NavDrawerItem.RoomList:
                    return "Rooms";
                case NavDrawerItem.TechList:
                    return "Techs";
                case NavDrawerItem.DailyNotes:
                    return "Daily Report";
                case NavDrawerItem.Messages:
                    return "Messages";
                case NavDrawerItem.SignIn:
                    return "Sign in";
                case NavDrawerItem.Settings:
                    return "Settings";
                default:
                    return "";
            }
        }

        /// <summary>
        /// A return of 0 means no icon, and MakeNavDrawerItem hides the icon view for it.
        /// </summary>
        private int GetIconForItem(NavDrawerItem item)
        {
            switch (item)
            {
                case NavDrawerItem.HotelList:
                    return Resource.Drawable.ic_hotel_list;
                case NavDrawerItem.RoomList:
                    return Resource.Drawable.ic_room_list;
                case NavDrawerItem.TechList:
                    return Resource.Drawable.ic_tech_list;
                case NavDrawerItem.DailyNotes:
                    return Resource.Drawable.ic_notes;
                case NavDrawerItem.Messages:
                    return Resource.Drawable.ic_notes;
                case NavDrawerItem.SignIn:
                    return 0;
                case NavDrawerItem.Settings:
                    return Resource.Drawable.ic_settings;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// A special entry launches without the delay and without the fade in
        /// OnNavDrawerItemClicked.
        /// </summary>
        private bool IsSpecialItem(NavDrawerItem item)
        {
            return item == NavDrawerItem.SignIn;
        }

        private bool IsSeparator(NavDrawerItem item)
        {
            return item == NavDrawerItem.Separator || item == NavDrawerItem.SeparatorSpecial;
        }

        /// <summary>
        /// Returns false when this screen has no drawer, because SetupNavDrawer leaves _drawer
        /// null.
        /// </summary>
        protected bool IsNavDrawerOpen()
        {
            return _drawer != null && _drawer.IsDrawerOpen((int)GravityFlags.Start);
        }

        protected void CloseNavDrawer()
        {
            if (_drawer != null)
            {
                _drawer.CloseDrawer((int)GravityFlags.Start);
            }
        }

        /// <summary>
        /// Returns true only when Play Services reports Success. A recoverable error shows the Play
        /// Services dialog for request code 9000; any other error is logged and the activity
        /// finishes. Both failures return false, so RegisterNotification skips registration.
        /// </summary>
        private bool checkPlayServices()
        {
            int resultCode = GooglePlayServicesUtil.IsGooglePlayServicesAvailable(this);
            if (resultCode != ConnectionResult.Success)
            {
                if (GooglePlayServicesUtil.IsUserRecoverableError(resultCode))
                {
                    GooglePlayServicesUtil.GetErrorDialog(resultCode, this,
                            PLAY_SERVICES_RESOLUTION_REQUEST).Show();
                }
                else
                {
                    Log.Info(TAG, "This device is not supported.");
                    Finish();
                }
                return false;
            }
            return true;
        }


        /// <summary>
        /// Saves the id together with the current version code, which getRegistrationId compares on
        /// later starts. Commit writes synchronously.
        /// </summary>
        private void storeRegistrationId(Context context, string regId)
        {
            var prefs = getGcmPreferences(context);
            int appVersion = getAppVersion(context);
            Log.Info(TAG, "Saving regId on app version " + appVersion);
            var editor = prefs.Edit();
            editor.PutString(PROPERTY_REG_ID, regId);
            editor.PutInt(PROPERTY_APP_VERSION, appVersion);
            editor.Commit();
        }

        private string getRegistrationId(Context context)
        {
            Android.Content.ISharedPreferences prefs = getGcmPreferences(context);
            string registrationId = prefs.GetString(PROPERTY_REG_ID, "");
            if (string.IsNullOrEmpty(registrationId))
            {
                Log.Info(TAG, "Registration not found.");
                return "";
            }
            // Check if app was updated; if so, it must clear the registration ID
            // since the existing regID is not guaranteed to work with the new
            // app version.
            Log.Info(TAG, "Registration found.");
            // With no stored version this reads int.MinValue. Any value other than the current
            // version code makes the method return an empty string, so RegisterNotification
            // registers again.
            int registeredVersion = prefs.GetInt(PROPERTY_APP_VERSION, int.MinValue);
            int currentVersion = getAppVersion(context);
            if (registeredVersion != currentVersion)
            {
                Log.Info(TAG, "App version changed.");
                return "";
            }
            return registrationId;
        }

        /// <summary>
        /// Runs on a thread pool thread, off the UI thread. The id is sent to the server before it
        /// is stored. If the upload throws, the catch logs the message and nothing is saved, so the
        /// next RegisterNotification finds no id and registers again.
        /// </summary>
        private void registerInBackground()
        {
            Task.Run(() =>
            {
                string msg = "";

                try
                {
                    if (gcm == null)
                    {
                        gcm = GoogleCloudMessaging.GetInstance(this);
                    }
                    // The parameter is the Sender ID / Project number
                    // received when the application was created.
                    regid = gcm.Register("YOUR_GCM_SENDER_ID");
                    msg = "Device registered";
                    Log.Info(TAG, msg);

                    // Tell the Backend Built using GCM Endpoints to start sending notifications to this device
                    sendRegistrationIdToBackend(regid);
                    // Save the regid to the preferences so that we don't need to call the services each time
                    storeRegistrationId(this, regid);

                }
                catch (Exception ex)
                {
                    // If there is an error, don't just keep trying to register.
                    // Require the user to click a button again, or perform
                    // exponential back-off.
                    msg = "Error :" + ex.Message;
                    Log.Error(TAG, msg);
                }
                return msg;
            });
        }

        /// <summary>
        /// Reads the package's version code. A missing package is rethrown as a Java
        /// RuntimeException.
        /// </summary>
        private static int getAppVersion(Context context)
        {
            try
            {
                Android.Content.PM.PackageInfo packageInfo = context
                    .PackageManager
                    .GetPackageInfo(context.PackageName, 0);
                return packageInfo.VersionCode;
            }
            catch (Android.Content.PM.PackageManager.NameNotFoundException e)
            {
                // should never happen
                throw new Java.Lang.RuntimeException("Could not get package name: " + e);
            }
        }

        /// <summary>
        /// The file is named after the HomeView type, so every screen built on this class reads and
        /// writes the same registration store.
        /// </summary>
        private Android.Content.ISharedPreferences getGcmPreferences(Context context)
        {
            // This sample app persists the registration ID in shared preferences, but
            // how you store the regID in your app is up to you.
            return GetSharedPreferences(typeof(HomeView).Name, FileCreationMode.Private);
        }

        /// <summary>
        /// Posts a form to the server's /Api/Register with the platform, installation id,
        /// registration id and user name. The call blocks until the request completes and throws on
        /// failure, which registerInBackground catches.
        /// </summary>
        private void sendRegistrationIdToBackend(string registrationId)
        {
            using WebClient w = new WebClient();
            var data = new NameValueCollection();
            data["platform"] = "android";
            data["installationId"] = GetInstallationId();
            data["registrationId"] = registrationId;
            data["userName"] = AppSettings.Instance.UserName;

            var url = AppSettings.Instance.Server + "/Api/Register";

            w.UploadValues(new Uri(url), data);
        }

        /// <summary>
        /// Posts a form to /Api/SendNotification. The id and index are both 1, the user name is
        /// both sender and tag, and the text names the sender and the current local time.
        /// </summary>
        private void sendNotification()
        {
            using WebClient w = new WebClient();
            var data = new NameValueCollection();
            var userName = AppSettings.Instance.UserName;

            data["id"] = "1";
            data["index"] = "1";
            data["from"] = userName;
            data["text"] = "Message from " + userName + " sent at " + DateTime.Now;
            data["tag"] = userName;

            var url = AppSettings.Instance.Server + "/Api/SendNotification";

            w.UploadValues(new Uri(url), data);
        }

        string GetInstallationId()
        {
            // The installation ID is the package name plus the Wi-Fi MAC with colons turned into
            // dashes. It throws if the MAC is null. Android 6 and later answer one constant MAC
            // for every device; there the device's Android id stands in for it.
            var macAddress = GetMacAddress();
            if (macAddress == "02:00:00:00:00:00")
                macAddress = Android.Provider.Settings.Secure.GetString(ContentResolver, Android.Provider.Settings.Secure.AndroidId);
            // For a MAC of 0a:1b the result is the package name, a dash, then 0a-1b.
            return PackageName + "-" + macAddress.Replace(":", "-");
        }

        /// <summary>
        /// Reads the MAC from the Wi-Fi service's current connection info.
        /// </summary>
        String GetMacAddress()
        {
            var wm = (Android.Net.Wifi.WifiManager)GetSystemService(Context.WifiService);
            return wm.ConnectionInfo.MacAddress;
        }

    }
}
