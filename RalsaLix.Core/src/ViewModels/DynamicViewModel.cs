/*
 * Backs one data-entry tab of a room. The tab's field values live in an observable dictionary and
 * are filled from photos, gallery picks, signatures and barcode scans; the class also shows popups
 * and autocomplete lists looked up from those values. While events are subscribed, any change the
 * dictionary reports through CollectionChanged is published as a JsonChangedMessage. That message
 * carries both the whole tab and just the new entries. Photo and signature results are also
 * registered with the hotel service and followed by a quick sync. Callers pair SubscribeEvents
 * with UnsubscribeEvents, and a second SubscribeEvents before unsubscribing does nothing.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Acr.MvvmCross.Plugins.BarCodeScanner;
using Acr.MvvmCross.Plugins.UserDialogs;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.Plugins.PictureChooser;
using Cirrious.MvvmCross.ViewModels;
using RalsaLix.Common.ViewModels;
using RalsaLix.Core.Common;
using RalsaLix.Core.Helpers;
using RalsaLix.Core.Models;
using RalsaLix.Core.Plugins;
using RalsaLix.Core.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RalsaLix.Core.ViewModels
{
    /// <summary>
    /// RoomViewModel creates one instance per template tab, passing the tab's id as Key and the
    /// room's stored JSON section for that id.
    /// </summary>
    public class DynamicViewModel : BaseViewModel
    {
        private readonly IMvxMessenger _messenger;
        private readonly IHotelService _hotelService;
        private readonly IMeterService _meterService;
        private readonly IBarCodeScanner _scanner;
        private readonly IUserDialogService _userDialog;
        private readonly IToastPlugin _toastPlugin;
        private readonly IMvxFileStore _fileStore;

        /// <summary>
        /// Messenger subscriptions kept so UnsubscribeEvents can release them; _isSubscribed stops
        /// SubscribeEvents from attaching the handlers twice.
        /// </summary>
        private MvxSubscriptionToken _token;
        private MvxSubscriptionToken _tokenSignature;
        private bool _isSubscribed;

        /// <summary>
        /// Services come from the Mvx container because RoomViewModel creates this object with new.
        /// A null jObject starts the tab empty. The JSON is flattened into Json through
        /// ToDictionary, and the scan label is set from the meter's current state.
        /// </summary>
        public DynamicViewModel(string hotelId, string roomId, string title, string key, JObject jObject, JObject tabConfig,
            HotelRoom room, Models.Hotel hotel)
        {
            HotelId = hotelId;
            RoomId = roomId;
            Room = room;
            Key = key;
            Hotel = hotel;

            _messenger = Mvx.Resolve<IMvxMessenger>();
            _hotelService = Mvx.Resolve<IHotelService>();
            _meterService = Mvx.Resolve<IMeterService>();
            _scanner = Mvx.Resolve<IBarCodeScanner>();
            _userDialog = Mvx.Resolve<IUserDialogService>();
            _toastPlugin = Mvx.Resolve<IToastPlugin>();
            _fileStore = Mvx.Resolve<IMvxFileStore>();

            Title = title;
            if (jObject == null)
                jObject = new JObject();
            TabConfig = tabConfig;
            Json = new ObservableDictionary<string, object>(jObject.ToDictionary());
            Lists = new Dictionary<string, string[]>();
            UpdateScanStatus();
        }

        private void UpdateScanStatus()
        {
            // The label reads "Stop Scan" while the meter service is scanning, otherwise "Start
            // Scan". It is refreshed after each toggle and on every MeterScanStatusChange message.
            ScanStatus = _meterService.IsScanning ? "Stop Scan" : "Start Scan";
        }

        public string Key { get; set; }

        public string RoomId { get; set; }

        public HotelRoom Room { get; set; }

        public Models.Hotel Hotel { get; set; }

        public JObject TabConfig { get; set; }

        #region Bindings

        private string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        private bool _boolValue;
        public bool BoolValue
        {
            get { return _boolValue; }
            set
            {
                _boolValue = value;
                RaisePropertyChanged(() => BoolValue);
            }
        }

        /// <summary>
        /// Field values of this tab keyed by control id; writes here are what the
        /// collection-changed handler forwards to the room.
        /// </summary>
        public ObservableDictionary<string, object> Json { get; set; }

        public IDictionary<string, string[]> Lists { get; set; }

        /// <summary>
        /// Returns the cached list for key, or fetches it once from the hotel service under
        /// "{HotelId}/autocomplete/{key}" and caches it. For example, key "vendor" in hotel "h1"
        /// asks for "h1/autocomplete/vendor". Whatever the service returns is cached, so later
        /// calls never fetch it again.
        /// </summary>
        public string[] GetAutoCompleteList(string key)
        {
            if (Lists.ContainsKey(key))
                return Lists[key];

            var id = HotelId + "/autocomplete/" + key;
            Lists[key] = _hotelService.GetAutoCompleteList(id);
            return Lists[key];
        }

        #endregion

        #region Photo Handling

        /// <summary>
        /// Commands are built on first access and reused. The string parameter is the field name
        /// the result is stored under; for ShowPicture it is the control id to display.
        /// </summary>
        private MvxCommand<string> _takePhotoCommand;
        public ICommand TakePhotoCommand
        {
            get
            {
                _takePhotoCommand = _takePhotoCommand ?? new MvxCommand<string>(DoTakePhoto);
                return _takePhotoCommand;
            }
        }

        private MvxCommand<string> _openGalleryCommand;
        public ICommand OpenGalleryCommand
        {
            get
            {
                _openGalleryCommand = _openGalleryCommand ?? new MvxCommand<string>(DoOpenGallery);
                return _openGalleryCommand;
            }
        }

        private MvxCommand<string> _showPictureCommand;
        public ICommand ShowPictureCommand
        {
            get
            {
                _showPictureCommand = _showPictureCommand ?? new MvxCommand<string>(DoShowPicture);
                return _showPictureCommand;
            }
        }

        /// <summary>
        /// The parameter is the scan item id handed to the meter service when a scan starts.
        /// </summary>
        private MvxCommand<string> _scanCommand;
        public ICommand ScanCommand
        {
            get
            {
                _scanCommand = _scanCommand ?? new MvxCommand<string>(DoScan);
                return _scanCommand;
            }
        }

        private string _scanStatus;
        public string ScanStatus
        {
            get { return _scanStatus; }
            set
            {
                _scanStatus = value;
                RaisePropertyChanged(() => ScanStatus);
            }
        }

        /// <summary>
        /// Unlike the commands above, a new command is built on every get. It reads a barcode, and
        /// on failure it shows a toast and leaves Json untouched. For any other barcode type the
        /// raw code is stored under info.PropertyName.
        /// </summary>
        public ICommand GetBarcodeCommand
        {
            get
            {
                return new MvxCommand<BarcodeCommandInfo>(async info =>
                {
                    var result = await _scanner.ReadAsync();

                    if (!result.Success)
                    {
                        _toastPlugin.Show("Failed to get barcode");
                        return;
                    }

                    switch (info.BarcodeType)
                    {
                        // Codes of this type carry a query string. Only the text after the first
                        // "?" is parsed: the "m" value becomes a colon-separated MAC and "rm" the
                        // room number, which defaults to "Unknown".
                        case "PellatraQrCode":
                            try
                            {
                                var url = result.Code ?? "";
                                if (url.Contains("?"))
                                    url = url.Substring(url.IndexOf("?", StringComparison.Ordinal) + 1);

                                var values = HttpUtility.ParseQueryString(url);
                                var mac = values["m"];
                                var s = new StringBuilder();
                                if (mac != null)
                                {
                                    // Pairs characters two at a time, so "a1b2c3" becomes
                                    // "a1:b2:c3". An exception anywhere in this block ends in the
                                    // catch's toast, and nothing is stored.
                                    for (var i = 0; i < mac.Length; i += 2)
                                    {
                                        if (i > 0)
                                            s.Append(':');
                                        s.Append(mac[i]);
                                        s.Append(mac[i + 1]);
                                    }
                                }
                                var macAddress = s.ToString();
                                var roomNumber = values["rm"] ?? "Unknown";
                                var suffix = info.Suffix ?? "";

                                // A suffix written as "{name}" is replaced by the current value of
                                // Json[name]. For example, "{wing}" with Json["wing"] = "B" gives
                                // suffix "B", so room "101" expects "101B".
                                if (suffix.StartsWith("{"))
                                {
                                    var k = suffix.Substring(1, suffix.Length - 2);
                                    suffix = (string)Json[k];
                                }

                                var match = roomNumber == Room.RoomNumber + suffix;
                                var message = $"Room: {roomNumber}\nMAC: {macAddress}";
                                if (!match)
                                    message += "\n\n*** NO MATCH ***\n\nRoom should be: " + Room.RoomNumber + suffix;
                                // Only a matching room stores anything: the full code under
                                // "qrCode" and the MAC under the target property. The alert is
                                // shown either way and is titled "NO MATCH" on a mismatch.
                                if (match)
                                {
                                    Json["qrCode"] = result.Code;
                                    Json[info.PropertyName] = macAddress;
                                }
                                await _userDialog.AlertAsync(message, match ? "QR Code" : "NO MATCH");
                            }
                            catch
                            {
                                _toastPlugin.Show($"{result.Code} is not a valid Enseo code");
                            }
                            break;
                        default:
                            Json[info.PropertyName] = result.Code;
                            break;
                    }
                });
            }
        }

        /// <summary>
        /// Reads the template file Templates/{Hotel.Client}/{info.Url} from local storage. The
        /// popup is chosen by using the value currently held in Json[info.Property] as a top-level
        /// key of that file. A missing file shows an error toast.
        /// </summary>
        public ICommand ShowPopupCommand
        {
            get
            {
                return new MvxCommand<PopupCommandInfo>(async info =>
                {
                    const string prefix = "Templates/";
                    string json;
                    var path = prefix + Hotel.Client + "/" + info.Url;
                    if (_fileStore.TryReadTextFile(path, out json))
                    {
                        try
                        {
                            var jObject = JObject.Parse(json);
                            // Nothing is shown when the field is empty or the template has no
                            // entry for its value. A missing "body" shows "No Data", with the key
                            // as the alert title. Parse and cast errors are only logged.
                            var key = (string)Json[info.Property];
                            if (string.IsNullOrEmpty(key))
                                return;
                            var item = (JObject)jObject[key];
                            if (item == null)
                                return;
                            var body = (string)item["body"] ?? "No Data";
                            await _userDialog.AlertAsync(body, key);
                        }
                        catch (Exception ex)
                        {
                            Mvx.Error(ex.ToString());
                        }
                    }
                    else
                    {
                        _toastPlugin.Show("Error showing popup");
                    }
                });
            }
        }

        private void DoShowPicture(string key)
        {
            // The caption is the label of the control in TabConfig's "controls" array whose id
            // equals key. The image path is whatever the photo, gallery or signature flow stored
            // under that key, and nothing opens while it is null.
            var caption = TabConfig["controls"].Value<JArray>().Values<JObject>()
                .FirstOrDefault(x => x["id"].Value<string>() == key)["label"].Value<string>();

            var imagePath = (string)Json[key];
            if (imagePath == null)
                return;

            ShowViewModel<PictureViewModel>(new PictureViewModel.Nav
            {
                Caption = caption,
                ImagePath = imagePath,
            });
        }

        private MvxCommand<string> _signatureCommand;
        public ICommand SignatureCommand
        {
            get
            {
                _signatureCommand = _signatureCommand ?? new MvxCommand<string>(DoSignature);
                return _signatureCommand;
            }
        }

        /// <summary>
        /// Opens the signature screen with this tab's room id, key and field name. The saved result
        /// comes back through SignatureSavedMessage, which OnSignatureSaved handles.
        /// </summary>
        private void DoSignature(string name)
        {
            ShowViewModel<SignatureViewModel>(new SignatureViewModel.Nav
            {
                RoomId = RoomId,
                Key = Key,
                Name = name
            });
        }

        /// <summary>
        /// Both messenger handlers run on the main thread, so ScanStatus and Json are updated
        /// there.
        /// </summary>
        public void SubscribeEvents()
        {
            if (_isSubscribed)
                return;

            Json.CollectionChanged += OnJsonOnCollectionChanged;
            _token = _messenger.SubscribeOnMainThread<MeterScanStatusChange>(change =>
            {
                UpdateScanStatus();
            });

            _tokenSignature = _messenger.SubscribeOnMainThread<SignatureSavedMessage>(message =>
            {
                OnSignatureSaved(message);
            });
            _isSubscribed = true;
        }

        /// <summary>
        /// Detaches all three hooks and clears the flag, so SubscribeEvents can attach them again
        /// later.
        /// </summary>
        public void UnsubscribeEvents()
        {
            Json.CollectionChanged -= OnJsonOnCollectionChanged;
            _messenger.Unsubscribe<MeterScanStatusChange>(_token);
            _token = null;
            _messenger.Unsubscribe<SignatureSavedMessage>(_tokenSignature);
            _tokenSignature = null;
            _isSubscribed = false;
        }

        /// <summary>
        /// Signature messages reach every subscribed tab, and only those whose Key equals this
        /// tab's Key are handled. The file path is stored under the field name, the photo is
        /// registered under message.Id, and then a quick sync is requested.
        /// </summary>
        private void OnSignatureSaved(SignatureSavedMessage message)
        {
            if (message.Key != Key)
                return;

            Json[message.Name] = message.Filename;
            Messenger.Publish(new PictureTakenMessage(this, Title, message.Name));
            _hotelService.AddPhoto(message.Id, message.Key, message.Name, message.Filename);
            _hotelService.Sync(HotelId, SyncModes.Quick);
        }

        /// <summary>
        /// Builds a delta from only the entries in NewItems, so setting "serial" to "X1" gives
        /// {"serial":"X1"}. The delta is published together with a full snapshot of Json.
        /// RoomViewModel stores the snapshot under Key and sends the delta to UpdateRoom.
        /// </summary>
        private void OnJsonOnCollectionChanged(object o, NotifyCollectionChangedEventArgs args)
        {
            var jObject = new JObject();
            foreach (KeyValuePair<string, object> item in args.NewItems)
            {
                Mvx.Trace("OnJsonOnCollectionChanged: " + RoomId + " " + Key + " " + item);
                jObject[item.Key] = JToken.FromObject(item.Value);
            }
            _messenger.Publish(new JsonChangedMessage(this, RoomId, Key, Json.ToJObject(), jObject));
        }

        /// <summary>
        /// Downloads {Server}/{filename} to the local path filename, then announces a picture for
        /// field name. After ConfigureAwait(false) the publish may run off the calling thread.
        /// Failures are only logged.
        /// </summary>
        public async void DownloadPhoto(string title, string name, string filename)
        {
            var service = Mvx.Resolve<ISimpleRestService>();
            var messenger = Mvx.Resolve<IMvxMessenger>();
            var serverFilename = AppSettings.Instance.Server + "/" + filename;
            Mvx.Trace("DownloadPhoto: " + serverFilename);
            try
            {
                await service.DownloadFile(serverFilename, filename).ConfigureAwait(false);
                messenger.Publish(new PictureTakenMessage(this, Title, name));
            }
            catch (Exception ex)
            {
                Mvx.Error(ex.ToString());
            }
        }

        private void DoScan(string scanItemId)
        {
            // Stops a running scan, or starts a power-feed scan on the meter MAC from app settings
            // for this item. The label is refreshed immediately rather than waiting for the status
            // message.
            if (_meterService.IsScanning)
                _meterService.StopScan();
            else
                _meterService.StartScan(AppSettings.Instance.MeterMac, FeedType.Power, 0, scanItemId);

            UpdateScanStatus();
        }

        private void DoTakePhoto(string name)
        {
            // Both pickers ask for at most 1024 pixels at quality 90 and route the stream to
            // OnPicture; cancelling does nothing.
            Mvx.Resolve<IMvxPictureChooserTask>()
                .TakePicture(1024, 90, stream => OnPicture(stream, name), () => { });
        }

        private void DoOpenGallery(string name)
        {
            Mvx.Resolve<IMvxPictureChooserTask>()
                .ChoosePictureFromLibrary(1024, 90, stream => OnPicture(stream, name), () => { });
        }

        /// <summary>
        /// Saves the image and records its local path under the field name. It then announces the
        /// picture, registers it for this room and tab, and requests a quick sync.
        /// </summary>
        private void OnPicture(Stream stream, string name)
        {
            var filename = SaveImage(stream);
            Json[name] = filename;

            Mvx.Trace("OnPicture: " + name + "=" + filename);
            Mvx.Resolve<IMvxMessenger>().Publish(new PictureTakenMessage(this, Title, name));

            _hotelService.AddPhoto(RoomId, Key, name, filename);
            _hotelService.Sync(HotelId, SyncModes.Quick);
        }

        /// <summary>
        /// Buffers the whole stream, then writes it as a new GUID-named .jpg in a folder named by
        /// the GUID's first two characters. For example, "3fa8..." goes to
        /// Images/Photos/3f/3fa8....jpg. The return value is that combined store path, not the bare
        /// file name.
        /// </summary>
        private string SaveImage(Stream stream)
        {
            var memoryStream = new MemoryStream();
            stream.CopyTo(memoryStream);

            var fileStore = Mvx.Resolve<IMvxFileStore>();
            var filename = Guid.NewGuid().ToString("D") + ".jpg";

            var id = filename.Substring(0, 2);
            var folder = fileStore.PathCombine("Images/Photos", id);
            fileStore.EnsureFolderExists(folder);

            var path = fileStore.PathCombine(folder, filename);

            fileStore.WriteFile(path, memoryStream.ToArray());
            return path;
        }

        #endregion
    }

    /// <summary>
    /// Parameters of ShowPopupCommand: the template file path under the client's Templates folder,
    /// and the Json key whose value selects the popup entry.
    /// </summary>
    public class PopupCommandInfo
    {
        public string Url { get; set; }
        public string Property { get; set; }
    }

    /// <summary>
    /// Parameters of GetBarcodeCommand: the barcode kind, the Json key to store into, and an
    /// optional room-number suffix given either literally or as "{key}" naming another field.
    /// </summary>
    public class BarcodeCommandInfo
    {
        public string BarcodeType { get; set; }
        public string PropertyName { get; set; }
        public string Suffix { get; set; }
    }
}
