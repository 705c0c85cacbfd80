/*
 * Builds an Android form at runtime from the JSON tab configuration held by the view model. Each
 * entry in "controls" becomes a widget, usually with a label, added to a vertical layout inside a
 * scroll view. All widgets are bound through one MvvmCross binding set, which is applied once
 * after every control is built. Photo and signature image views and meter graph views are stored
 * in dictionaries, so messenger callbacks for taken pictures and meter updates can find and
 * refresh them later. Messenger subscriptions made in OnCreateView are released in OnDestroy, and
 * the scroll position is saved and restored with instance state.
 */
using System;
using System.Collections.Generic;
using Acr.MvvmCross.Plugins.BarCodeScanner;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Text;
using Android.Views;
using Android.Widget;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.MvvmCross.Plugins.Messenger;
using RalsaLix.Core.Models;
using RalsaLix.Core.Services;
using RalsaLix.Core.ViewModels;
using RalsaLix.Droid.Helpers.Graphics;
using RalsaLix.Droid.Views.Adapters;
using Mvvm.Framework;
using Newtonsoft.Json.Linq;

namespace RalsaLix.Droid.Views
{
    /// <summary>
    /// Gives the managed class this Java type name so the Android runtime can create it.
    /// </summary>
    [Register("selvarix.hotel.droid.views.DynamicFragmentView")]
    public class DynamicFragmentView : MyMvxFragment
    {
        private IMvxMessenger _messenger;
        private IMeterService _meterService;
        private IMvxFileStore _fileStore;
        /// <summary>
        /// Both tokens are kept in fields for the life of the fragment, and OnDestroy passes them
        /// to Unsubscribe.
        /// </summary>
        private MvxSubscriptionToken _tokenPictureTaken;
        private MvxSubscriptionToken _tokenMeterUpdate;
        private ScrollView _scrollView;
        private LinearLayout _layout;
        private LayoutInflater _inflater;
        private ICacheService _cacheService;
        private IBarCodeScanner _scanner;
        private NotificationManager _notifyManager;
        private NotificationCompat.Builder _notificationBuilder;
        /// <summary>
        /// OnCreateView and BindBarcode share this set. Each Bind call only describes a binding,
        /// and none takes effect until Apply runs at the end of OnCreateView.
        /// </summary>
        private MvxFluentBindingDescriptionSet<DynamicFragmentView, DynamicViewModel> _set;
        /// <summary>
        /// Size used for inputs, buttons and the switch. Labels built by BuildTextView use 16
        /// instead.
        /// </summary>
        private const int TEXT_SIZE = 20;
        /// <summary>
        /// Keyed by control id. BuildPhotoLayout fills it, and SetImageView reads it with the
        /// indexer, so the name must already be registered.
        /// </summary>
        private IDictionary<string, ImageView> _imageViews = new Dictionary<string, ImageView>();
        /// <summary>
        /// Keyed by scan item id, in the form RoomId/meter/tabId/controlId. BuildGraphView writes
        /// it, and OnCreateView and OnMeterUpdate read it.
        /// </summary>
        private IDictionary<string, GraphView> _graphViews = new Dictionary<string, GraphView>();
        /// <summary>
        /// Every Notify call passes this same id, so each progress update replaces the earlier
        /// notification instead of adding a new one.
        /// </summary>
        private int MeterProgressNotificationId = 1234;

        /// <summary>
        /// Resolves every service from the MvvmCross container, before any lifecycle method runs.
        /// </summary>
        public DynamicFragmentView()
        {
            _messenger = Mvx.Resolve<IMvxMessenger>();
            _fileStore = Mvx.Resolve<IMvxFileStore>();
            _meterService = Mvx.Resolve<IMeterService>();
            _cacheService = Mvx.Resolve<ICacheService>();
            _scanner = Mvx.Resolve<IBarCodeScanner>();
        }

        /// <summary>
        /// Set at the start of OnCreateView. The lifecycle methods below read it, so they depend on
        /// that call having run first.
        /// </summary>
        public DynamicViewModel VM { get; set; }

        /// <summary>
        /// Assumes the host activity is a RoomView and the view model is a DynamicViewModel; either
        /// cast fails otherwise.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Mvx.Trace("DFG OnCreateView");
            VM = (DynamicViewModel)ViewModel;
            var roomView = (RoomView)Activity;
            ParentVm = roomView.ViewModel;
            Mvx.Trace("Parent.HotelId {0}", ParentVm.HotelId);

            var tabConfig = VM.TabConfig;
            // The tab's id becomes part of each meter scan item id built in the loop below.
            var tabId = tabConfig["id"].ToString();

            // Both handlers are delivered on the main thread, held weakly and tagged with the view
            // model title. OnPictureTaken still compares titles itself.
            _tokenPictureTaken = _messenger.SubscribeOnMainThread<PictureTakenMessage>(OnPictureTaken, MvxReference.Weak, VM.Title);
            _tokenMeterUpdate = _messenger.SubscribeOnMainThread<MeterUpdateMessage>(OnMeterUpdate, MvxReference.Weak, VM.Title);

            base.OnCreateView(inflater, container, savedInstanceState);

            _scrollView = new ScrollView(Activity);
            _layout = new LinearLayout(Activity) { Orientation = Orientation.Vertical };
            _inflater = inflater;

            var layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            _layout.LayoutParameters = layoutParams;
            // The layout is made focusable so that RequestFocus, called from the spinner handler
            // and from SetImageView, can move focus onto the layout itself.
            _layout.Focusable = true;
            _layout.FocusableInTouchMode = true;

            _set = this.CreateBindingSet<DynamicFragmentView, DynamicViewModel>();
            var bindingContext = new MvxAndroidBindingContext(Activity, new LayoutInflaterProvider(inflater), ViewModel);

            // Widgets are added in the order the controls are listed. A type not matched by the
            // switch adds nothing.
            foreach (var control in tabConfig["controls"])
            {
                var id = (string)control["id"];
                var type = (string)control["type"];
                var label = (string)control["label"];

                switch (type)
                {
                    case "text":
                    case "number":
                        var editText = BuildEditText(_layout, label);
                        if (type == "number")
                        {
                            editText.InputType = InputTypes.ClassNumber | InputTypes.NumberFlagSigned | InputTypes.NumberFlagDecimal;
                        }
                        // The binding path indexes Json by the control id. For id "notes" the path
                        // is Json['notes'].
                        _set.Bind(editText).For(x => x.Text).To("Json['" + id + "']");
                        break;

                    case "autocomplete":
                        var listName = (string)control["list"];
                        // Suggestions come from a list in the view model, named by the control's
                        // "list" value.
                        var listItems = VM.GetAutoCompleteList(listName);
                        var autoComplete = BuildAutoComplete(_layout, inflater, label, listItems);
                        _set.Bind(autoComplete).For(x => x.Text).To("Json['" + id + "']");
                        autoComplete.FocusChange += ControlOnFocusChange;
                        break;

                    case "popup":
                        var url = (string)control["url"];
                        var property = (string)control["property"];
                        var popupButton = BuildPopup(_layout, label);
                        // The url and property travel together as one PopupCommandInfo, which the
                        // click passes to ShowPopupCommand as its parameter.
                        _set.Bind(popupButton).For("Click").To(vm => vm.ShowPopupCommand).WithConversion("CommandParameter", new PopupCommandInfo { Url = url, Property = property });
                        break;

                    case "photo":
                    case "signature":
                        // Photo and signature controls differ only in the layout inflated and the
                        // command bound to the take button. The gallery and image-click bindings
                        // are the same for both.
                        var layoutId = type == "photo" ? Resource.Layout.photo_control : Resource.Layout.signature_control;
                        var photoLayout = BuildPhotoLayout(_layout, inflater, layoutId, id, label);
                        var takeButton = photoLayout.FindViewById<ImageButton>(Resource.Id.takeButton);
                        var galleryButton = photoLayout.FindViewById<ImageButton>(Resource.Id.galleryButton);
                        var imageView = photoLayout.FindViewById<ImageView>(Resource.Id.imageView);
                        if (type == "signature")
                        {
                            _set.Bind(takeButton).For("Click").To(vm => vm.SignatureCommand).WithConversion("CommandParameter", id);
                        }
                        else
                        {
                            _set.Bind(takeButton).For("Click").To(vm => vm.TakePhotoCommand).WithConversion("CommandParameter", id);
                        }
                        _set.Bind(galleryButton).For("Click").To(vm => vm.OpenGalleryCommand).WithConversion("CommandParameter", id);
                        _set.Bind(imageView).For("Click").To(vm => vm.ShowPictureCommand).WithConversion("CommandParameter", id);
                        // Runs after BuildPhotoLayout has registered the image view under this id.
                        // It shows an image already recorded in Json, if there is one.
                        SetImageView(id);
                        break;

                    case "dropdown":
                        var values = control["values"].ToObject<string[]>();
                        var spinner = BuildSpinner(_layout, inflater, bindingContext, label, (string)VM.Json[id], values);
                        // FindIndex returns -1 when the stored value is null or is not among the
                        // values.
                        var selectedIndex = Array.FindIndex(values, x => x == (string)VM.Json[id]);
                        spinner.SetSelection(selectedIndex);
                        // The selection is written straight into Json rather than through the
                        // binding set. The handler then moves focus onto the layout.
                        spinner.ItemSelected += (sender, args) =>
                        {
                            VM.Json[id] = spinner.GetItemAtPosition(args.Position).ToString();
                            _layout.RequestFocus();
                        };
                        spinner.FocusChange += ControlOnFocusChange;
                        break;

                    case "switch":
                        // The switch carries its own label, so no TextView is added above it. Its
                        // Checked state is bound to Json by id.
                        var switchView = BuildSwitch(_layout, label, "Yes", "No");
                        _set.Bind(switchView).For(x => x.Checked).To("Json['" + id + "']");
                        break;

                    case "barcode":
                        BindBarcode(control, id, label);
                        break;

                    case "meter":
                        // For RoomId 12, tab "t1" and control "m1", the id is "12/meter/t1/m1".
                        // This same string keys the graph and is the scan command's parameter.
                        var scanItemId = VM.RoomId + "/meter/" + tabId + "/" + id;
                        var scanButton = BuildGraphView(_layout, inflater, scanItemId).FindViewById<Button>(Resource.Id.scanButton);
                        _set.Bind(scanButton).For("Click").To(vm => vm.ScanCommand).WithConversion("CommandParameter", scanItemId);
                        // Every meter button binds its text to the same ScanStatus, so all meter
                        // buttons on the tab show one status.
                        _set.Bind(scanButton).For("Text").To(vm => vm.ScanStatus);
                        // A scan already held by the meter service is drawn at once, without
                        // waiting for a MeterUpdateMessage.
                        var latestScan = _meterService.GetLatestScan(scanItemId);
                        if (latestScan != null)
                        {
                            _graphViews[scanItemId].ChannelScan = latestScan;
                        }
                        break;
                }
            }

            // Applies every binding queued in the loop, including those added by BindBarcode.
            _set.Apply();

            // The scroll view wrapping the layout is the fragment's root view.
            _scrollView.AddView(_layout);
            return _scrollView;
        }

        /// <summary>
        /// Taken from the host RoomView. Here it is only read for tracing.
        /// </summary>
        public RoomViewModel ParentVm { get; set; }

        /// <summary>
        /// Draws the meter service's current scan, not data carried in the message. When there is
        /// no current scan, neither the notification nor any graph changes.
        /// </summary>
        private void OnMeterUpdate(MeterUpdateMessage message)
        {
            var scan = _meterService.GetCurrentScan();
            if (scan == null)
            {
                return;
            }

            // A message with Count 0 skips the notification but still updates the graph below.
            if (message.Count != 0)
            {
                // Index 0 creates the manager and builder, and so does a later message that finds
                // none (this view was made again mid-scan). The branches below reuse them.
                if (message.Index == 0 || _notificationBuilder == null)
                {
                    _notifyManager = (NotificationManager)Activity.GetSystemService(Context.NotificationService);
                    _notificationBuilder = new NotificationCompat.Builder(Activity);
                    _notificationBuilder.SetContentTitle("System Scan").SetContentText("Scan in progress").SetSmallIcon(Resource.Drawable.ic_scan_notification);
                }
                if (message.Index == message.Count - 1)
                {
                    // SetProgress(0, 0, false) removes the progress bar, leaving only the
                    // completion text.
                    _notificationBuilder.SetContentText("Scan complete");
                    _notificationBuilder.SetProgress(0, 0, false);
                }
                else if (message.Index != 0)
                {
                    // The progress shown is one-based. With Count 5 and Index 2 the bar reads 3 of
                    // 5. When Count is 1, Index 0 is both first and last, so the scan completes.
                    _notificationBuilder.SetProgress(message.Count, message.Index + 1, false);
                }
                _notifyManager.Notify(MeterProgressNotificationId, _notificationBuilder.Build());
            }

            GraphView graphView;
            // Only a scan whose item id has a graph on this tab is drawn. Scans for other tabs are
            // ignored here.
            if (_graphViews.TryGetValue(scan.ScanItemId, out graphView))
            {
                graphView.ChannelScan = scan;
            }
        }

        /// <summary>
        /// Only traces the sender type and the new focus state.
        /// </summary>
        private void ControlOnFocusChange(object sender, View.FocusChangeEventArgs focusChangeEventArgs)
        {
            Mvx.Trace("FocusChange: " + sender.GetType().Name + " " + focusChangeEventArgs.HasFocus);
        }

        private void OnPictureTaken(PictureTakenMessage message)
        {
            // Messages are matched to this tab by title, and message.Name is the control id whose
            // image changed.
            if (message.Title != ((DynamicViewModel)ViewModel).Title)
            {
                return;
            }

            Mvx.Trace("OnPictureTaken: " + message.Name);
            SetImageView(message.Name);
        }

        /// <summary>
        /// Shows the image whose file name is stored in Json under the control id. If that file is
        /// not in the file store, it asks the view model to download it and shows nothing for now.
        /// </summary>
        private void SetImageView(string name)
        {
            // Focus moves to the layout before the image changes, on every call, including the
            // early returns.
            _layout.RequestFocus();
            var viewModel = (DynamicViewModel)ViewModel;
            var fileName = (string)viewModel.Json[name];
            // A control with no stored file name leaves its image view untouched.
            if (fileName == null)
            {
                return;
            }

            var imageView = _imageViews[name];
            if (!_fileStore.Exists(fileName))
            {
                viewModel.DownloadPhoto(viewModel.Title, name, fileName);
                return;
            }

            // Loads the image from the file store's native path into the registered image view.
            BitmapHelper.SetImageFromFile(imageView, _fileStore.NativePath(fileName));
        }

        public override void OnStart()
        {
            base.OnStart();
            Mvx.Trace("DFG OnStart: " + VM.RoomId);
            // Subscribes the view model's events on each start. OnDestroy makes the matching
            // UnsubscribeEvents call.
            VM.SubscribeEvents();
        }

        public override void OnPause()
        {
            base.OnPause();
            Mvx.Trace("DFG OnPause: " + VM.RoomId);
        }

        public override void OnResume()
        {
            base.OnResume();
            Mvx.Trace("DFG OnResume: " + VM.RoomId);
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            Mvx.Trace("DFG OnSaveInstanceState: " + VM.RoomId);
            // Saved under "ScrollY", the key OnActivityCreated reads back.
            outState.PutInt("ScrollY", _scrollView.ScrollY);
        }

        public override void OnActivityCreated(Bundle savedInstanceState)
        {
            base.OnActivityCreated(savedInstanceState);
            Mvx.Trace("DFG OnActivityCreated: " + VM.RoomId);
            // On first creation there is no saved state, so the view keeps its default top
            // position.
            if (savedInstanceState != null)
            {
                var scrollY = savedInstanceState.GetInt("ScrollY");
                // Set once the view is laid out; before that a scroll view clamps it to zero.
                _scrollView.Post(() => _scrollView.ScrollY = scrollY);
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Mvx.Trace("DFG OnDestroy: " + VM.RoomId);
            // Releases the view model events and both messenger subscriptions, and clears the
            // tokens after use.
            VM.UnsubscribeEvents();
            _messenger.Unsubscribe<PictureTakenMessage>(_tokenPictureTaken);
            _tokenPictureTaken = null;
            _messenger.Unsubscribe<MeterUpdateMessage>(_tokenMeterUpdate);
            _tokenMeterUpdate = null;
        }

        /// <summary>
        /// Adds a bold label, coloured RGB (59, 140, 212), above a control. Its bottom padding is
        /// zero so the label sits close to the control below it.
        /// </summary>
        private TextView BuildTextView(ViewGroup parentView, string label)
        {
            var textView = new TextView(parentView.Context) { Text = label, TextSize = 16f };
            textView.SetTextColor(new Color(59, 140, 212));
            textView.SetTypeface(null, TypefaceStyle.Bold);
            var layoutParams = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            textView.LayoutParameters = layoutParams;
            var padding = textView.DipsToPixels(8f);
            textView.SetPadding(padding, padding, padding, 0);
            parentView.AddView(textView);
            return textView;
        }

        /// <summary>
        /// Adds a label, then a single-line field that also shows the label as its hint. A
        /// Threshold of 1 shows suggestions from the first typed character.
        /// </summary>
        private AutoCompleteTextView BuildAutoComplete(ViewGroup parentView, LayoutInflater inflater, string hint, string[] items)
        {
            BuildTextView(parentView, hint);
            var autoComplete = new AutoCompleteTextView(parentView.Context) { Hint = hint, TextSize = TEXT_SIZE };
            autoComplete.SetSingleLine(true);
            var layoutParams = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            autoComplete.LayoutParameters = layoutParams;
            var padding = autoComplete.DipsToPixels(8f);
            autoComplete.SetPadding(padding, padding, padding, padding * 2);
            var adapter = new AutoCompleteCustomAdapter(inflater, Android.Resource.Layout.SelectDialogItem, items);
            autoComplete.Threshold = 1;
            autoComplete.Adapter = adapter;
            parentView.AddView(autoComplete);
            return autoComplete;
        }

        /// <summary>
        /// Adds a label, then a full-width field with the label as its hint. Its bottom padding is
        /// twice the other sides.
        /// </summary>
        private EditText BuildEditText(ViewGroup parentView, string hint)
        {
            BuildTextView(parentView, hint);
            var editText = new EditText(parentView.Context) { Hint = hint, TextSize = TEXT_SIZE };
            var layoutParams = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            editText.LayoutParameters = layoutParams;
            var padding = editText.DipsToPixels(8f);
            editText.SetPadding(padding, padding, padding, padding * 2);
            parentView.AddView(editText);
            return editText;
        }

        /// <summary>
        /// Adds a full-width button whose text is the hint, with no separate label above it.
        /// </summary>
        private Button BuildBarcode(ViewGroup parentView, string hint)
        {
            var button = new Button(parentView.Context) { Text = hint, TextSize = TEXT_SIZE };
            var layoutParams = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            button.LayoutParameters = layoutParams;
            var padding = button.DipsToPixels(8f);
            button.SetPadding(padding, padding, padding, padding * 2);
            parentView.AddView(button);
            return button;
        }

        /// <summary>
        /// Builds the popup control. The button text is the label, so no TextView is added above
        /// it.
        /// </summary>
        private Button BuildPopup(ViewGroup parentView, string hint)
        {
            var button = new Button(parentView.Context) { Text = hint, TextSize = TEXT_SIZE };
            var layoutParams = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            button.LayoutParameters = layoutParams;
            var padding = button.DipsToPixels(8f);
            button.SetPadding(padding, padding, padding, padding * 2);
            parentView.AddView(button);
            return button;
        }

        /// <summary>
        /// The text argument is the switch's own label, and textOn and textOff are the captions for
        /// its two states.
        /// </summary>
        private Switch BuildSwitch(ViewGroup parentView, string text, string textOn, string textOff)
        {
            var switchView = new Switch(parentView.Context) { Text = text, TextOn = textOn, TextOff = textOff, TextSize = TEXT_SIZE };
            var layoutParams = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            var padding = switchView.DipsToPixels(8f);
            switchView.SetPadding(padding, padding, padding, padding * 2);
            switchView.LayoutParameters = layoutParams;
            parentView.AddView(switchView);
            return switchView;
        }

        /// <summary>
        /// Adds a label, then a full-width spinner over the given items. On Lollipop and later the
        /// spinner is built in dropdown mode with the app's SpinnerStyle, and older versions use
        /// the default constructor.
        /// </summary>
        private Spinner BuildSpinner(ViewGroup parentView, LayoutInflater inflater, IMvxAndroidBindingContext bindingContext, string text, string value, string[] items)
        {
            BuildTextView(parentView, text);
            var spinner = Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop
                ? new Spinner(parentView.Context, null, 0, Resource.Style.SpinnerStyle, SpinnerMode.Dropdown)
                : new Spinner(parentView.Context);
            var layoutParams = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            var padding = spinner.DipsToPixels(8f);
            spinner.SetPadding(padding, padding, padding, padding * 2);
            spinner.LayoutParameters = layoutParams;
            // ArrayAdapter takes the string array itself as its IList, not a copy.
            var adapter = new ArrayAdapter(parentView.Context, Resource.Layout.spinner_item, items);
            spinner.Adapter = adapter;
            // Made focusable so it can take focus and raise the FocusChange event wired in
            // OnCreateView.
            spinner.Focusable = true;
            parentView.AddView(spinner);
            return spinner;
        }

        /// <summary>
        /// Inflates a photo or signature layout, which must contain the caption and imageView ids.
        /// It sets the caption and registers the image view under the control id. The caller looks
        /// up the buttons in the returned view.
        /// </summary>
        private View BuildPhotoLayout(ViewGroup parentView, LayoutInflater inflater, int layoutId, string name, string caption)
        {
            var view = inflater.Inflate(layoutId, null);
            view.FindViewById<TextView>(Resource.Id.caption).Text = caption;
            var imageView = view.FindViewById<ImageView>(Resource.Id.imageView);
            _imageViews[name] = imageView;
            parentView.AddView(view);
            return view;
        }

        /// <summary>
        /// Adds a label, then a relative layout holding a full-width text field. A 48 dp square
        /// image button is pinned to the top-right corner over the field. Both are handed back
        /// through the out parameters for BindBarcode to bind.
        /// </summary>
        private View BuildBarcodeLayout(ViewGroup parentView, LayoutInflater inflater, string label, out ImageButton barcodeButton, out EditText barcodeTextView)
        {
            BuildTextView(parentView, label);
            var relativeLayout = new RelativeLayout(parentView.Context);
            var layoutParams = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            relativeLayout.LayoutParameters = layoutParams;

            barcodeTextView = new EditText(relativeLayout.Context) { TextSize = TEXT_SIZE };
            var textLayoutParams = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
            var padding = barcodeTextView.DipsToPixels(8f);
            barcodeTextView.SetPadding(padding, padding * 2, padding, padding * 2);
            barcodeTextView.LayoutParameters = textLayoutParams;

            barcodeButton = new ImageButton(relativeLayout.Context);
            var buttonSize = barcodeButton.DipsToPixels(48f);
            var buttonLayoutParams = new RelativeLayout.LayoutParams(buttonSize, buttonSize);
            buttonLayoutParams.AddRule(LayoutRules.AlignParentRight);
            buttonLayoutParams.AddRule(LayoutRules.AlignParentTop);
            var margin = barcodeButton.DipsToPixels(5f);
            buttonLayoutParams.SetMargins(margin, 0, margin, margin);
            barcodeButton.LayoutParameters = buttonLayoutParams;

            relativeLayout.AddView(barcodeTextView);
            // The button is added after the text field, so it is drawn on top of the field's right
            // edge.
            relativeLayout.AddView(barcodeButton);
            parentView.AddView(relativeLayout);
            return relativeLayout;
        }

        /// <summary>
        /// Inflates the meter layout and registers its graph view under the scan item id. The
        /// caller finds the scan button in the returned view.
        /// </summary>
        private View BuildGraphView(ViewGroup parentView, LayoutInflater inflater, string scanId)
        {
            var view = inflater.Inflate(Resource.Layout.meter_graph, null);
            var graphView = view.FindViewById<GraphView>(Resource.Id.graphView);
            _graphViews[scanId] = graphView;
            parentView.AddView(view);
            return view;
        }

        private void BindBarcode(JToken control, string id, string label)
        {
            // A missing barcodeType falls back to "PellatraQrCode".
            var barcodeType = (string)control["barcodeType"] ?? "PellatraQrCode";
            // May be null, and is passed on as the command's Suffix unchanged.
            var roomSuffix = (string)control["roomSuffix"];

            ImageButton barcodeButton;
            EditText barcodeText;
            BuildBarcodeLayout(_layout, _inflater, label, out barcodeButton, out barcodeText);

            // Only "1d", "qr" and "PellatraQrCode" get an icon. Any other type keeps a blank button
            // but is still bound below as plain text.
            if (barcodeType == "1d")
            {
                barcodeButton.SetImageResource(Resource.Drawable.ic_barcode);
            }
            else if (barcodeType == "qr" || barcodeType == "PellatraQrCode")
            {
                barcodeButton.SetImageResource(Resource.Drawable.ic_qrcode);
            }

            if (barcodeType == "PellatraQrCode")
            {
                // For this type the text is bound to the property named by "macAddressProperty",
                // which defaults to "macAddress", instead of the control id. The early return
                // skips the id-based bindings below.
                var macAddressProperty = (string)control["macAddressProperty"] ?? "macAddress";
                _set.Bind(barcodeButton).For("Click").To(vm => vm.GetBarcodeCommand).WithConversion("CommandParameter", new BarcodeCommandInfo { BarcodeType = barcodeType, PropertyName = macAddressProperty, Suffix = roomSuffix });
                _set.Bind(barcodeText).For(x => x.Text).To(vm => vm.Json[macAddressProperty]).WithConversion("QrCodeCleaner", null);
                return;
            }

            if (barcodeType == "qr")
            {
                // QR text goes through the "QrCodeCleaner" converter, while "1d" and unknown types
                // are bound with no converter.
                _set.Bind(barcodeText).For(x => x.Text).To(vm => vm.Json[id]).WithConversion("QrCodeCleaner", null);
            }
            else
            {
                _set.Bind(barcodeText).For(x => x.Text).To(vm => vm.Json[id]);
            }

            // The command parameter carries the barcode type, the control id as the property to
            // fill, and the room suffix.
            _set.Bind(barcodeButton).For("Click").To(vm => vm.GetBarcodeCommand).WithConversion("CommandParameter", new BarcodeCommandInfo { BarcodeType = barcodeType, PropertyName = id, Suffix = roomSuffix });
        }
    }
}
