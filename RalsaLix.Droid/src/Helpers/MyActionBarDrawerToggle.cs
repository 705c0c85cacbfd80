/*
 * Extends the drawer toggle so other code can subscribe to drawer callbacks as events. Each
 * override raises its matching event with an ActionBarDrawerEventArgs and then calls the base
 * method, so the toggle's own behaviour still runs. Handlers therefore run before the base
 * processing.
 */
using System;
using Android.App;
using Android.Content.Res;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;

namespace RalsaLix.Droid.Helpers
{
    public class MyActionBarDrawerToggle : ActionBarDrawerToggle
    {
        private readonly ActionBarActivity _activity;
        
        /// <summary>
        /// The activity is cast to ActionBarActivity, so passing any other Activity throws
        /// InvalidCastException. The two string resources go to the base toggle as the content
        /// descriptions for opening and closing.
        /// </summary>
        public MyActionBarDrawerToggle(Activity activity, DrawerLayout drawerLayout)
            : base(activity, drawerLayout, Resource.String.openDrawer, Resource.String.closeDrawer)
        {
            _activity = (ActionBarActivity)activity;
        }

        public string AppTitle { get; set; }
        public string FragmentTitle { get; set; }
        

        public override void OnDrawerClosed(View drawerView)
        {
            if (DrawerClosed != null)
            {
                DrawerClosed(this, new ActionBarDrawerEventArgs
                {
                    DrawerView = drawerView
                });
            }
            base.OnDrawerClosed(drawerView);
        }

        public override void OnDrawerOpened(View drawerView)
        {
            if (DrawerOpened != null)
            {
                DrawerOpened(this, new ActionBarDrawerEventArgs
                {
                    DrawerView = drawerView
                });
            }
            base.OnDrawerOpened(drawerView);
        }

        /// <summary>
        /// Raised repeatedly while the drawer moves; SlideOffset runs from 0 (closed) to 1 (fully
        /// open).
        /// </summary>
        public override void OnDrawerSlide(View drawerView, float slideOffset)
        {
            if (DrawerSlide != null)
            {
                DrawerSlide(this, new ActionBarDrawerEventArgs
                {
                    DrawerView = drawerView,
                    SlideOffset = slideOffset
                });
            }
            base.OnDrawerSlide(drawerView, slideOffset);
        }

        /// <summary>
        /// Only NewState is set here; the raw int is the DrawerLayout state (idle, dragging or
        /// settling), passed through unchanged.
        /// </summary>
        public override void OnDrawerStateChanged(int newState)
        {
            if (DrawerStateChanged != null)
            {
                DrawerStateChanged(this, new ActionBarDrawerEventArgs
                {
                    NewState = newState
                });
            }
            base.OnDrawerStateChanged(newState);
        }

        public event ActionBarDrawerChangedEventHandler DrawerClosed;
        public event ActionBarDrawerChangedEventHandler DrawerOpened;
        public event ActionBarDrawerChangedEventHandler DrawerSlide;
        public event ActionBarDrawerChangedEventHandler DrawerStateChanged;

    }
}
