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
                if (_text == (value ?? ""))
                    return;
                _text = value ?? "";
                TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs());
            }
        }

        public string Hint { get; set; }
        public float TextSize { get; set; }
        public Android.Text.InputTypes InputType { get; set; }

        public void SetTextColor(Color color)
        {
        }

        public void SetTypeface(Typeface typeface, TypefaceStyle style)
        {
        }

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

        /// <summary>What the drop-down offers for the text typed so far.</summary>
        public IList<object> Suggestions => Adapter == null || Text.Length < Threshold ? new List<object>() : Adapter.Suggest(Text).ToList();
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

        public Java.Lang.Integer CurrentHour { get; set; } = (Java.Lang.Integer)0;
        public Java.Lang.Integer CurrentMinute { get; set; } = (Java.Lang.Integer)0;
    }

    public class ArrayAdapter : Java.Lang.Object
    {
        public ArrayAdapter(Context context, int textViewResourceId, IList objects)
        {
            Items = objects.Cast<object>().ToList();
        }

        public IList<object> Items { get; private set; }
        public object GetItem(int position) => Items[position];

        /// <summary>The items to offer for a typed text; all of them unless an adapter filters.</summary>
        public virtual IEnumerable<object> Suggest(string text) => Items;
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
