// Stand-in for MvvmCross's Android binding context and views
// (Cirrious.MvvmCross.Binding.Droid.BindingContext, .Droid.Views): a binding inflate builds a
// layout and binds each view's MvxBind to the data context; MvxListView and MvxSpinner build a
// row per item from their item template, bound to that item.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Android.Content;
using Android.Views;
using Android.Widget;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;

namespace Cirrious.MvvmCross.Binding.Droid.BindingContext
{
    public interface IMvxLayoutInflater
    {
        LayoutInflater LayoutInflater { get; }
    }

    public interface IMvxAndroidBindingContext : IMvxBindingContext
    {
        IMvxLayoutInflater LayoutInflaterHolder { get; set; }
        View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToRoot = true);
    }

    public class MvxAndroidBindingContext : MvxBindingContext, IMvxAndroidBindingContext
    {
        private readonly Context _context;

        public MvxAndroidBindingContext(Context context, IMvxLayoutInflater layoutInflater, object source = null) : base(source)
        {
            _context = context;
            LayoutInflaterHolder = layoutInflater;
        }

        public IMvxLayoutInflater LayoutInflaterHolder { get; set; }

        public View BindingInflate(int resourceId, ViewGroup viewGroup, bool attachToRoot = true)
        {
            // Without a holder this constructs an inflater on the stored context, which is null
            // for a fragment's default binding context. Android's LayoutInflater is abstract and
            // is obtained from a context, not constructed.
            var inflater = LayoutInflaterHolder?.LayoutInflater ?? new LayoutInflater(_context);
            var view = inflater.Inflate(resourceId, viewGroup, attachToRoot);
            foreach (var bound in view.Descendants().Where(v => v.LayoutAttributes.ContainsKey("MvxBind")).ToList())
                foreach (var binding in MvxBinding.Parse(bound, bound.LayoutAttributes["MvxBind"]))
                    RegisterBinding(binding);
            return view;
        }
    }

    public class MvxLayoutInflaterHolder : IMvxLayoutInflater
    {
        public MvxLayoutInflaterHolder(LayoutInflater layoutInflater)
        {
            LayoutInflater = layoutInflater;
        }

        public LayoutInflater LayoutInflater { get; private set; }
    }

    public static class MvxBindingInflateExtensions
    {
        public static View BindingInflate(this IMvxBindingContextOwner owner, int resourceId, ViewGroup viewGroup, bool attachToRoot = true)
            => ((IMvxAndroidBindingContext)owner.BindingContext).BindingInflate(resourceId, viewGroup, attachToRoot);
    }
}

namespace Cirrious.MvvmCross.Binding.Droid.Views
{
    /// <summary>A row per item of ItemsSource from MvxItemTemplate, bound to its item; a tap runs ItemClick with the item.</summary>
    public class MvxListView : LinearLayout
    {
        private IEnumerable _itemsSource;

        public MvxListView(Context context) : base(context)
        {
        }

        public ICommand ItemClick { get; set; }

        /// <summary>
        /// Every row is built and added as a child on each assignment. MvvmCross's MvxListView is a
        /// ListView whose adapter creates and recycles rows as they come into view.
        /// </summary>
        public IEnumerable ItemsSource
        {
            get { return _itemsSource; }
            set
            {
                _itemsSource = value;
                RemoveAllViews();
                foreach (var item in (value ?? new object[0]).Cast<object>().ToList())
                {
                    var row = MvxItems.Row(this, item);
                    row.Click += (s, e) =>
                    {
                        if (ItemClick != null && ItemClick.CanExecute(item))
                            ItemClick.Execute(item);
                    };
                    AddView(row);
                }
            }
        }
    }

    /// <summary>A spinner over ItemsSource, each item shown through MvxItemTemplate; choosing one sets SelectedItem.</summary>
    public class MvxSpinner : Spinner
    {
        private IEnumerable _itemsSource;
        private object _selectedItem;

        public MvxSpinner(Context context) : base(context)
        {
            ItemSelected += (s, e) => SelectedItem = Items[e.Position];
        }

        public event EventHandler SelectedItemChanged;

        public IList<object> Items { get; private set; } = new List<object>();

        /// <summary>Each item's text as its template shows it.</summary>
        public IList<string> ItemTexts => Items.Select(i => MvxItems.Text(MvxItems.Row(this, i))).ToList();

        public IEnumerable ItemsSource
        {
            get { return _itemsSource; }
            set
            {
                _itemsSource = value;
                Items = (value ?? new object[0]).Cast<object>().ToList();
                Adapter = new ArrayAdapter(Context, 0, (IList)Items);
            }
        }

        public object SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (Equals(_selectedItem, value))
                    return;
                _selectedItem = value;
                SetSelection(Items.IndexOf(value));
                SelectedItemChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    internal static class MvxItems
    {
        public static View Row(View list, object item)
        {
            if (!list.LayoutAttributes.TryGetValue("MvxItemTemplate", out var template))
                return new TextView(list.Context) { Text = item?.ToString() };
            var context = new MvxAndroidBindingContext(list.Context, null, item);
            return context.BindingInflate(ResourceMap.IdOf(template), null, false);
        }

        public static string Text(View row) => string.Join(" ", row.Descendants().OfType<TextView>().Select(t => t.Text).Where(t => t != ""));
    }
}
