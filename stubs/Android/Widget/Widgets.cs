// Stand-in for Android.Widget and Android.Text: text fields, buttons, switches, images,
// layouts, spinners and adapters as plain objects with their events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Views;

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        ClassNumber = 2,
        NumberFlagSigned = 4096,
        NumberFlagDecimal = 8192
    }

    public class TextChangedEventArgs : EventArgs
    {
    }
}

namespace Android.Widget
{
    public enum Orientation
    {
        Horizontal,
        Vertical
    }

    public enum SpinnerMode
    {
        Dialog,
        Dropdown
    }

    public enum LayoutRules
    {
        AlignParentRight = 11,
        AlignParentTop = 10,
        CenterInParent = 13
    }

    public class TextView : View
    {
        private string _text = "";

        public TextView(Context context) : base(context)
        {
        }

        public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;

        public string Text
        {
            get { return _text; }
            set
            {
                // Setting the same text raises no event here; Android's SetText notifies its text
                // watchers on every call.
                if (_text == (value ?? ""))
                    return;
                _text = value ?? "";
                TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs());
            }
        }

        public string Hint { get; set; }
        public float TextSize { get; set; }
        public Android.Text.InputTypes InputType { get; set; }

        /// <summary>
        /// Ignored here, as are the typeface and single-line calls below.
        /// </summary>
        public void SetTextColor(Color color)
        {
        }

        public void SetTypeface(Typeface typeface, TypefaceStyle style)
        {
        }

        /// <summary>
        /// The unit is dropped and the size kept as given; Android converts it to pixels, which
        /// TextSize then returns.
        /// </summary>
        public void SetTextSize(Android.Util.ComplexUnitType unit, float size) => TextSize = size;

        public void SetSingleLine(bool singleLine)
        {
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class AutoCompleteTextView : EditText
    {
        public AutoCompleteTextView(Context context) : base(context)
        {
        }

        public ArrayAdapter Adapter { get; set; }
        public int Threshold { get; set; }

        /// <summary>What the drop-down offers for the text typed so far: the adapter's items once its filter has run on that text.</summary>
        public IList<object> Suggestions
        {
            get
            {
                if (Adapter == null || Text.Length < Threshold)
                    return new List<object>();
                Adapter.Filter.InvokeFilter(Text);
                return Adapter.Items.ToList();
            }
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class CompoundButton : Button
    {
        private bool _checked;

        public CompoundButton(Context context) : base(context)
        {
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public bool Checked
        {
            get { return _checked; }
            set
            {
                if (_checked == value)
                    return;
                _checked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        /// <summary>
        /// Returns true even when no Click handler ran or the button is disabled; Android's
        /// CompoundButton returns what the base click returned.
        /// </summary>
        public override bool PerformClick()
        {
            Checked = !Checked;
            base.PerformClick();
            return true;
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; private set; }
        }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context)
        {
        }

        public string TextOn { get; set; }
        public string TextOff { get; set; }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public Android.Graphics.Drawables.BitmapDrawable Drawable { get; private set; }

        /// <summary>
        /// The image is not loaded here, so Drawable keeps its last value.
        /// </summary>
        public void SetImageResource(int resId)
        {
        }

        public void SetImageBitmap(Bitmap bitmap) => Drawable = new Android.Graphics.Drawables.BitmapDrawable(bitmap);

        public void SetColorFilter(Color color)
        {
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public Orientation Orientation { get; set; }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            /// <summary>
            /// Rules and margins are not kept here.
            /// </summary>
            public void AddRule(LayoutRules verb)
            {
            }

            public void SetMargins(int left, int top, int right, int bottom)
            {
            }
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context)
        {
        }
    }

    public class TimePicker : FrameLayout
    {
        public TimePicker(Context context) : base(context)
        {
        }

        /// <summary>
        /// Both start at zero here; Android's picker starts at the current time.
        /// </summary>
        public Java.Lang.Integer CurrentHour { get; set; } = (Java.Lang.Integer)0;
        public Java.Lang.Integer CurrentMinute { get; set; } = (Java.Lang.Integer)0;
    }

    public interface IFilterable
    {
        Filter Filter { get; }
    }

    /// <summary>Android runs PerformFiltering on a worker thread, then PublishResults on the main thread; here one after the other.</summary>
    public abstract class Filter : Java.Lang.Object
    {
        protected abstract FilterResults PerformFiltering(Java.Lang.ICharSequence constraint);

        protected abstract void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results);

        public void InvokeFilter(string constraint)
        {
            var text = new Java.Lang.String(constraint);
            PublishResults(text, PerformFiltering(text));
        }

        public class FilterResults : Java.Lang.Object
        {
            public int Count { get; set; }
        }
    }

    /// <summary>Its items are a copy of those it is given; its own filter keeps those whose text, or a word of it, starts with what is typed, whatever the case.</summary>
    public class ArrayAdapter : Java.Lang.Object, IFilterable
    {
        private readonly List<object> _original;

        public ArrayAdapter(Context context, int textViewResourceId, IList objects)
        {
            Items = objects.Cast<object>().ToList();
            _original = Items.ToList();
        }

        /// <summary>The items shown now.</summary>
        public IList<object> Items { get; private set; }
        public object GetItem(int position) => Items[position];
        public void Clear() => Items.Clear();

        public void AddAll(ICollection collection)
        {
            foreach (var item in collection)
                Items.Add(item);
        }

        public virtual Filter Filter => new PrefixFilter(this);

        private class PrefixFilter : Filter
        {
            private readonly ArrayAdapter _adapter;
            private List<object> _matches;

            public PrefixFilter(ArrayAdapter adapter)
            {
                _adapter = adapter;
            }

            protected override FilterResults PerformFiltering(Java.Lang.ICharSequence constraint)
            {
                var prefix = constraint.ToString().ToLowerInvariant();
                _matches = _adapter._original.Where(x => (" " + x.ToString().ToLowerInvariant()).Contains(" " + prefix)).ToList();
                return new FilterResults { Count = _matches.Count };
            }

            protected override void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results)
            {
                _adapter.Clear();
                _adapter.AddAll(_matches);
            }
        }
    }

    public class AdapterView : ViewGroup
    {
        public AdapterView(Context context) : base(context)
        {
        }

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public int SelectedItemPosition { get; private set; } = -1;

        public virtual object GetItemAtPosition(int position) => null;

        public void SetSelection(int position)
        {
            if (position == SelectedItemPosition)
                return;
            SelectedItemPosition = position;
            if (position >= 0)
                ItemSelected?.Invoke(this, new ItemSelectedEventArgs(position));
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; private set; }
        }
    }

    public class Spinner : AdapterView
    {
        public Spinner(Context context) : base(context)
        {
        }

        /// <summary>
        /// The attribute set, styles and mode are ignored here.
        /// </summary>
        public Spinner(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr, int defStyleRes, SpinnerMode mode) : base(context)
        {
        }

        public ArrayAdapter Adapter { get; set; }

        public override object GetItemAtPosition(int position) => Adapter.GetItem(position);
    }
}

namespace Android.Util
{
    public interface IAttributeSet
    {
    }
}
