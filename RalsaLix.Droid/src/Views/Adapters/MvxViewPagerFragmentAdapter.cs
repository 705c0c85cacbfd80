/*
 * Feeds a ViewPager from a fixed list of FragmentInfo entries, copied at construction. The page
 * count is the list's length, and titles come from the entries. Each page's fragment is created by
 * reflection from its type and handed the entry's view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Support.V4.App;
using Cirrious.MvvmCross.Droid.Fragging.Fragments;
using Cirrious.MvvmCross.ViewModels;

namespace RalsaLix.Droid.Views.Adapters
{
    /// <summary>
    /// One page a fragment: each is made from its type and given its view model.
    /// </summary>
    public class MvxViewPagerFragmentAdapter : FragmentPagerAdapter
    {
        public MvxViewPagerFragmentAdapter(Context context, FragmentManager fragmentManager, IEnumerable<FragmentInfo> fragments)
            : base(fragmentManager)
        {
            Fragments = fragments.ToList();
        }

        public IList<FragmentInfo> Fragments { get; private set; }

        public override int Count
        {
            get { return Fragments.Count; }
        }

        /// <summary>
        /// FragmentPagerAdapter asks for an item only when it holds no fragment for that position
        /// yet, so a new instance per call is expected.
        /// </summary>
        public override Fragment GetItem(int position)
        {
            var info = Fragments[position];
            // FragmentType must be an MvxFragment with a public parameterless constructor, or the
            // creation or the cast throws.
            var fragment = (MvxFragment)Activator.CreateInstance(info.FragmentType);
            fragment.ViewModel = info.ViewModel;
            return fragment;
        }

        public override Java.Lang.ICharSequence GetPageTitleFormatted(int position)
        {
            return new Java.Lang.String(Fragments[position].Title);
        }

        public class FragmentInfo
        {
            public string Title { get; set; }
            public Type FragmentType { get; set; }
            public MvxViewModel ViewModel { get; set; }
        }
    }
}
