/*
 * Shows a time picker dialog over the current top activity and reports the chosen time through a
 * callback. ShowTimePicker builds a private MvxDialogFragment holding the title, starting time and
 * callback. When the fragment creates its dialog, it inflates the bound layout, presets the picker
 * and wires the buttons, and only OK calls back.
 */
using System;
using Android.App;
using Android.Widget;
using Cirrious.CrossCore;
using Android.Support.V4.App;
using Cirrious.MvvmCross.Droid.Fragging.Fragments;
using RalsaLix.Core.Plugins;
using Cirrious.CrossCore.Droid.Platform;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;

namespace RalsaLix.Droid.Plugins
{
    public class DialogPlugin : IDialogPlugin
    {

        public void ShowTimePicker(string title, TimeSpan currentTime, Action<TimeSpan> successAction)
        {
            // The top activity must be a FragmentActivity, since its support fragment manager
            // hosts the dialog.
            var activity = (FragmentActivity)Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
            var fragment = new TimePickerDialogFragment(activity, title, currentTime, successAction);
            fragment.Show(activity.SupportFragmentManager, "TimePickerDialogTagName");
        }

        private class TimePickerDialogFragment : MvxDialogFragment
        {
            private readonly Activity _activity;
            private readonly string _title;
            private readonly TimeSpan _currentTime;
            private readonly Action<TimeSpan> _successAction;


            public TimePickerDialogFragment(Activity activity, string title, TimeSpan currentTime, Action<TimeSpan> successAction)
            {
                _activity = activity;
                _title = title;
                _currentTime = currentTime;
                _successAction = successAction;
            }

            public override Dialog OnCreateDialog(Android.OS.Bundle savedInstanceState)
            {
                this.EnsureBindingContextSet(savedInstanceState);
                var view = this.BindingInflate(Resource.Layout.TimePickerDialog, null);
                var timePicker = view.FindViewById<TimePicker>(Resource.Id.timePicker);
                // Only the Hours and Minutes components are shown, so days and seconds are
                // dropped: 1.02:30:45 appears as 02:30.
                timePicker.CurrentHour = (Java.Lang.Integer)_currentTime.Hours;
                timePicker.CurrentMinute = (Java.Lang.Integer)_currentTime.Minutes;
                var builder = new AlertDialog.Builder(_activity);
                builder.SetTitle(_title);
                builder.SetView(view);
                builder.SetNegativeButton("Cancel", (s, a) => { });
                // OK builds a TimeSpan from the picker's values with seconds set to zero; Cancel
                // closes the dialog without calling successAction.
                builder.SetPositiveButton("OK", (s, a) =>
                {
                    var timeSpan = new TimeSpan((int)timePicker.CurrentHour, (int)timePicker.CurrentMinute, 0);
                    _successAction(timeSpan);
                });
                return builder.Create();
            }
        }

    }
}
