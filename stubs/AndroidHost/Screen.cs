// The host's part: runs a command against what the app shows and prints the screen: the
// current activity's views (id, type, text, checked, list rows), its menu, then any dialog,
// question, toast or notification.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Content;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Binding.Droid.Views;

namespace RalsaLix.Host
{
    public static class Screen
    {
        /// <summary>Starts the app whose Application class is in the app's assembly, on this thread.</summary>
        public static void Start(string dataFolder)
        {
            // The screen is printed once the requests under way have answered.
            RalsaLix.Core.Services.HttpClientFactory.Get = () => new System.Net.Http.HttpClient(new TrackingHandler());
            var app = Assembly.Load("RalsaLix.Droid").GetTypes().Single(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
            AndroidHost.Start(app, dataFolder);
        }

        private class TrackingHandler : System.Net.Http.DelegatingHandler
        {
            public TrackingHandler() : base(new System.Net.Http.HttpClientHandler())
            {
            }

            protected override async System.Threading.Tasks.Task<System.Net.Http.HttpResponseMessage> SendAsync(System.Net.Http.HttpRequestMessage request, System.Threading.CancellationToken cancellationToken)
            {
                AndroidHost.BeginWork();
                try
                {
                    return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
                }
                finally
                {
                    AndroidHost.EndWork();
                }
            }
        }

        /// <summary>The views a user sees: a closed drawer hides its drawer, a pager shows its current page.</summary>
        public static IEnumerable<View> Visible(View view, bool rows = false)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
                yield break;
            yield return view;
            IEnumerable<View> children = (view as ViewGroup)?.Children ?? new List<View>();
            // Android keeps a closed drawer and a pager's other pages Visible and attached, so it
            // is only this walk that leaves them out, taking the first child of a DrawerLayout as
            // its content.
            if (view is DrawerLayout drawer && !drawer.IsOpen)
                children = children.Take(1);
            if (view is ViewPager pager)
                children = pager.Pages.Skip(pager.CurrentItem).Take(1);
            if (view is MvxListView && !rows)
                children = new View[0];
            foreach (var child in children.ToList())
                foreach (var visible in Visible(child, rows))
                    yield return visible;
        }

        private static string Name(View view) => view.Id == 0 ? null : ResourceMap.Name(view.Id) ?? view.Id.ToString();

        /// <summary>The visible view with that id name (in list rows too, the first row first), or "#N" (the Nth visible view, as printed), else the one showing that text.</summary>
        public static View Find(string id)
        {
            var views = Visible(AndroidHost.CurrentActivity?.ContentView).ToList();
            if (id.StartsWith("#") && int.TryParse(id.Substring(1), out var index) && index < views.Count)
                return views[index];
            views = Visible(AndroidHost.CurrentActivity?.ContentView, rows: true).ToList();
            return views.FirstOrDefault(v => Name(v) == id) ?? views.FirstOrDefault(v => (v as TextView)?.Text == id)
                ?? throw new ArgumentException("No view " + id + " on this screen");
        }

        public static string Execute(string line)
        {
            // An id with spaces is quoted: tap "Sign in".
            var match = System.Text.RegularExpressions.Regex.Match(line.Trim(), "^(\\S+)(?:\\s+(\"[^\"]*\"|\\S+))?(?:\\s+(.*))?$");
            var command = match.Groups[1].Value;
            var id = match.Groups[2].Success ? match.Groups[2].Value.Trim('"') : null;
            var rest = match.Groups[3].Success ? match.Groups[3].Value : null;
            try
            {
                switch (command)
                {
                    case "tap":
                        var view = Find(id);
                        if (rest != null)
                            view = ((ViewGroup)view).Children[int.Parse(rest)];
                        while (view != null && !view.PerformClick())
                            view = view.Parent;
                        break;
                    case "type":
                        var target = Find(id);
                        if (target is SignaturePad.SignaturePadView pad)
                            pad.DrawStroke();
                        else
                            ((TextView)target).Text = rest ?? "";
                        break;
                    case "check":
                        ((CompoundButton)Find(id)).Checked = rest == "on";
                        break;
                    case "select":
                        var spinner = (Spinner)Find(id);
                        var position = int.Parse(rest);
                        if (position < 0 || position >= (spinner.Adapter?.Items.Count ?? 0))
                            return "no item " + position + " in " + id + "\n" + Render();
                        spinner.SetSelection(position);
                        break;
                    case "page":
                        ((ViewPager)Find(id)).CurrentItem = int.Parse(rest);
                        break;
                    case "menu":
                        var activity = AndroidHost.CurrentActivity;
                        var item = id == "home"
                            ? new Menu().Add(Android.Support.V7.App.ActionBarDrawerToggle.HomeId, "home")
                            : Enumerable.Range(0, activity.OptionsMenu.Size()).Select(activity.OptionsMenu.GetItem).First(i => ResourceMap.Name(i.ItemId) == id && i.IsVisible);
                        activity.OnOptionsItemSelected(item);
                        break;
                    case "back":
                        if (AndroidHost.Dialogs.Count > 0)
                            AndroidHost.Dialogs.Last().Dismiss();
                        else
                            AndroidHost.CurrentActivity?.OnBackPressed();
                        break;
                    case "answer":
                        if (!AndroidHost.Answer(line.Trim().Substring(command.Length).Trim()))
                            return "nothing asks for an answer\n" + Render();
                        break;
                    case "push":
                        AndroidHost.SendOrderedBroadcast(new Intent(Gcm.Client.Constants.INTENT_FROM_GCM_MESSAGE).PutExtra("message", line.Trim().Substring(command.Length).Trim()));
                        break;
                    default:
                        return "unknown command: " + command + "\n";
                }
            }
            catch (Exception ex) when (ex is ArgumentException || ex is InvalidCastException || ex is InvalidOperationException || ex is FormatException || ex is NullReferenceException)
            {
                AndroidHost.Settle();
                return "cannot " + line.Trim() + ": " + ex.Message + "\n" + Render();
            }
            AndroidHost.Settle();
            return Render();
        }

        public static string Render()
        {
            var text = new StringBuilder();
            var activity = AndroidHost.CurrentActivity;
            text.AppendLine(activity == null ? "== (no activity)" : "== " + activity.Title + " (" + activity.GetType().Name + ")");
            var views = Visible(activity?.ContentView).ToList();
            foreach (var view in views)
            {
                var line = Describe(view, views.IndexOf(view));
                if (line != null)
                    text.AppendLine("  " + line);
                if (view is MvxListView list)
                    for (var i = 0; i < list.Children.Count; i++)
                        text.AppendLine("    [" + i + "] " + string.Join(" | ", Visible(list.Children[i]).OfType<TextView>().Select(t => t.Text).Where(t => t != "")));
            }
            var menu = activity?.OptionsMenu;
            if (menu != null && Enumerable.Range(0, menu.Size()).Any(i => menu.GetItem(i).IsVisible))
                text.AppendLine("  menu: " + string.Join(", ", Enumerable.Range(0, menu.Size()).Select(menu.GetItem).Where(i => i.IsVisible).Select(i => ResourceMap.Name(i.ItemId) + " \"" + i.Title + "\"")));
            foreach (var dialog in AndroidHost.Dialogs)
                text.AppendLine("dialog: " + dialog.Title + " - " + dialog.Message + " [" + string.Join(" | ", dialog.Buttons.Select(b => b.Key)) + "]");
            lock (AndroidHost.Questions)
                foreach (var question in AndroidHost.Questions)
                    text.AppendLine("asks: " + question.Key);
            lock (AndroidHost.Toasts)
            {
                foreach (var toast in AndroidHost.Toasts)
                    text.AppendLine("toast: " + toast);
                // Each toast is printed once, on the first render after it was shown, and then
                // dropped, whereas Android keeps a toast on screen for its timed duration.
                AndroidHost.Toasts.Clear();
            }
            lock (AndroidHost.Notifications)
                foreach (var notification in AndroidHost.Notifications)
                    text.AppendLine("notification " + notification.Key + ": " + notification.Value.Title + " - " + notification.Value.Text
                        + (notification.Value.ProgressMax > 0 ? " (" + notification.Value.Progress + "/" + notification.Value.ProgressMax + ")" : "")
                        + (notification.Value.ContentIntent != null ? " -> " + notification.Value.ContentIntent.Intent.ComponentType.Name : ""));
            return text.ToString();
        }

        private static string Describe(View view, int index)
        {
            var name = Name(view);
            var detail = "";
            switch (view)
            {
                case MvxSpinner spinner:
                    var texts = spinner.ItemTexts;
                    detail = " \"" + (spinner.SelectedItemPosition >= 0 ? texts[spinner.SelectedItemPosition] : "") + "\" of [" + string.Join(" | ", texts) + "]";
                    break;
                case Spinner spinner:
                    detail = " \"" + (spinner.SelectedItemPosition >= 0 ? spinner.GetItemAtPosition(spinner.SelectedItemPosition) : "") + "\" of [" + string.Join(" | ", spinner.Adapter?.Items ?? new List<object>()) + "]";
                    break;
                case CompoundButton button:
                    detail = " \"" + button.Text + "\" " + (button.Checked ? "on" : "off");
                    break;
                case AutoCompleteTextView auto:
                    detail = " \"" + auto.Text + "\"" + (auto.Hint != null ? " (" + auto.Hint + ")" : "")
                        + (auto.Text.Length > 0 ? " suggests [" + string.Join(" | ", auto.Suggestions) + "]" : "");
                    break;
                case TextView textView:
                    if (textView.Text == "" && name == null && textView.Hint == null)
                        return null;
                    detail = " \"" + textView.Text + "\"" + (textView.Hint != null && textView.Text == "" ? " (" + textView.Hint + ")" : "");
                    break;
                case MvxListView list:
                    detail = " " + list.Children.Count + " row(s)";
                    break;
                case ImageButton _:
                    break;
                case ImageView image:
                    if (image.Drawable?.Bitmap != null)
                        detail = " picture " + image.Drawable.Bitmap.Width + "x" + image.Drawable.Bitmap.Height;
                    else if (name == null)
                        return null;
                    break;
                case ViewPager pager:
                    detail = " page " + pager.CurrentItem + " of [" + string.Join(" | ", pager.Titles) + "]";
                    break;
                case SignaturePad.SignaturePadView pad:
                    detail = pad.IsBlank ? " blank" : " " + pad.Strokes + " stroke(s)";
                    break;
                default:
                    if (view.DrawnText.Count > 0)
                        detail = " drawn [" + string.Join(" | ", view.DrawnText) + "]";
                    else if (name == null || view is ViewGroup)
                        return null;
                    break;
            }
            return (name ?? "#" + index) + " " + view.GetType().Name + detail;
        }
    }
}
