/*
 * Drives a meter over a Bluetooth text link and keeps what it reports in a SQLite database stored
 * under the current host's folder. Each meter call writes one command with WriteLine and awaits
 * one reply from Read, then parses or checks that reply. Exceptions become false, null or an empty
 * list rather than reaching the caller. Channel plans and channels read from the meter are stored,
 * and later lookups find them by plan id and channel Index. StartChannelFeed polls readings on a
 * timer, while StartScan steps through a plan's channels and appends each reading to a ChannelScan
 * row; both report through MeterUpdateMessage.
 */
using Cirrious.MvvmCross.Community.Plugins.Sqlite;
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.MvvmCross.Plugins.Messenger;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cirrious.CrossCore;
using RalsaLix.Core.Helpers;
using RalsaLix.Core.Models;
using RalsaLix.Core.Plugins;

namespace RalsaLix.Core.Services
{
    public class MeterService : IMeterService
    {
        private readonly ISQLiteConnectionFactory _factory;
        private readonly IMvxMessenger _messenger;
        private readonly IMvxFileStore _fileStore;
        private readonly IBluetoothMeterService _bluetoothMeterService;
        private readonly IToastPlugin _toastPlugin;
        private bool _isScanning;
        /// <summary>
        /// Timer for the live channel feed; null when no feed runs, and StopChannelFeed cancels and
        /// clears it.
        /// </summary>
        private Timer _timer;
        /// <summary>
        /// Hands out connections built by InitConnection, so every data method below reads and
        /// writes the same per-host database file.
        /// </summary>
        private DataStore _dataStore;
        /// <summary>
        /// Kept in a field because an MvvmCross messenger subscription lasts only as long as its
        /// token is referenced.
        /// </summary>
        private MvxSubscriptionToken _toastToken;

        public MeterService(ISQLiteConnectionFactory factory, IMvxMessenger messenger, IMvxFileStore fileStore, IBluetoothMeterService bluetoothMeterService, IToastPlugin toastPlugin)
        {
            _factory = factory;
            _messenger = messenger;
            _fileStore = fileStore;
            _bluetoothMeterService = bluetoothMeterService;
            _toastPlugin = toastPlugin;
            // The store receives InitConnection itself as the way to build connections.
            _dataStore = new DataStore(InitConnection);
            // The meter link's own messages (a failed or lost connection) reach the user here.
            _toastToken = _messenger.SubscribeOnMainThread<BluetoothMeterToastMessage>(message => _toastPlugin.Show(message.Message));
        }

        /// <summary>
        /// The file is "hotel.db" inside the folder named by AppSettings.Instance.Host, so each
        /// host has its own database. With initSchema the folder is created first so the factory
        /// can create the file there, and the ChannelPlan and Channel tables are then created on
        /// the new connection.
        /// </summary>
        public ISQLiteConnection InitConnection(bool initSchema)
        {
            var fileName = _fileStore.PathCombine(AppSettings.Instance.Host, "hotel.db");

            if (initSchema)
            {
                _fileStore.EnsureFolderExists(AppSettings.Instance.Host);
            }

            var connection = _factory.Create(fileName);
            if (initSchema)
            {
                connection.CreateTable<ChannelPlan>();
                connection.CreateTable<Channel>();
            }

            return connection;
        }

        /// <summary>
        /// Returns false without writing anything when the link is not connected, and publishes
        /// state None so listeners see the meter as unavailable. Otherwise it sends "set remote=1"
        /// on a worker task and returns true whatever the reply was, since the reply is only
        /// traced.
        /// </summary>
        public async Task<bool> Connect(string address)
        {
            if (_bluetoothMeterService.GetState() != BluetoothMeterState.Connected)
            {
                _messenger.Publish(new BluetoothMeterStateChangeMessage(this, BluetoothMeterState.None));
                return false;
            }

            var command = "set remote=1\r\n";

            Mvx.Trace("command = " + command);
            await Task.Run(async () =>
            {
                _bluetoothMeterService.WriteLine(command);
                var result = await _bluetoothMeterService.Read().ConfigureAwait(false);

                Mvx.Trace("result = " + result);
            });

            return true;
        }

        /// <summary>
        /// True means the command and its read finished without an exception; the reply text is not
        /// checked.
        /// </summary>
        public async Task<bool> SelectChannel(string address, int channelIndex)
        {
            var command = "set channel=" + channelIndex;

            Mvx.Trace("command = " + command);

            try
            {
                _bluetoothMeterService.WriteLine(command);
                var result = await _bluetoothMeterService.Read().ConfigureAwait(false);

                Mvx.Trace("result = " + result);

                return true;
            }
            catch (Exception ex)
            {
                Mvx.Error(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// An empty reply gives null, as does any exception, including one from MeterData.Parse, so
        /// callers treat null as "no reading".
        /// </summary>
        public async Task<MeterData> GetMeterData(string address)
        {
            var command = "GET data_measures";

            Mvx.Trace("command = " + command);

            try
            {
                _bluetoothMeterService.WriteLine(command);
                var result = await _bluetoothMeterService.Read().ConfigureAwait(false);

                Mvx.Trace("result = " + result);

                if (result == "")
                    return null;

                return MeterData.Parse(result);
            }
            catch (Exception ex)
            {
                Mvx.Error(ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Each non-empty reply line is read as "id|name|type|sequence"; for example
        /// "3|Cable|STD|2" gives Id 3, Name "Cable", PlanType "STD", Sequence 2. Rows are inserted
        /// or replaced by Id, and the result is every stored plan ordered by Sequence, including
        /// plans the reply did not list. A line with too few fields or a non-numeric number throws,
        /// and the method returns an empty list.
        /// </summary>
        public async Task<IList<ChannelPlan>> GetChannelPlans(string address)
        {
            var command = "GET data_plans";

            Mvx.Trace("command = " + command);

            try
            {
                _bluetoothMeterService.WriteLine(command);
                var result = await _bluetoothMeterService.Read().ConfigureAwait(false);

                Mvx.Trace("result = " + result);

                using (var connection = _dataStore.OpenConnection())
                {
                    using (var reader = new StringReader(result))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            if (line == "")
                                continue;

                            var parts = line.Split('|');

                            var channelPlan = new ChannelPlan
                            {
                                Id = Convert.ToInt32(parts[0]),
                                Name = parts[1],
                                PlanType = parts[2],
                                Sequence = Convert.ToInt32(parts[3])
                            };

                            connection.InsertOrReplace(channelPlan);
                        }
                    }

                    return connection.Table<ChannelPlan>().OrderBy(x => x.Sequence).ToList();
                }
            }
            catch (Exception ex)
            {
                Mvx.Error(ex.ToString());
                return new List<ChannelPlan>();
            }
        }

        /// <summary>
        /// Succeeds only when the reply is exactly "OK 1\n"; any other text, such as "OK 1" without
        /// the newline, gives false.
        /// </summary>
        public async Task<bool> SelectChannelPlan(string address, int channelPlanId)
        {
            var command = "set plan=" + channelPlanId;

            Mvx.Trace("command = " + command);

            try
            {
                _bluetoothMeterService.WriteLine(command);
                var result = await _bluetoothMeterService.Read().ConfigureAwait(false);

                Mvx.Trace("result = " + result);

                return result == "OK 1\n";
            }
            catch (Exception ex)
            {
                Mvx.Error(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Looks the plan up by primary key in the local database only; the meter is not contacted.
        /// </summary>
        public Task<ChannelPlan> GetChannelPlan(int channelPlanId)
        {
            return Task.Run(() =>
            {
                using (var connection = _dataStore.OpenConnection())
                {
                    return connection.Find<ChannelPlan>(channelPlanId);
                }
            });
        }

        /// <summary>
        /// With useExisting and at least one stored channel for the plan, the stored rows are
        /// returned and the meter is not asked. Otherwise the plan's rows are deleted and rebuilt
        /// from the reply.
        /// </summary>
        public async Task<IList<Channel>> GetChannels(string address, int channelPlanId, bool useExisting = false)
        {
            try
            {
                using (var connection = _dataStore.OpenConnection())
                {
                    var channels = connection.Table<Channel>().Where(x => x.ChannelPlanId == channelPlanId).ToList();
                    if (useExisting && channels.Count > 0)
                        return channels;

                    var command = "GET plan=" + channelPlanId;
                    Mvx.Trace("command = " + command);

                    _bluetoothMeterService.WriteLine(command);
                    var result = await _bluetoothMeterService.Read().ConfigureAwait(false);

                    Mvx.Trace("result = " + result);

                    // Old rows go before parsing, so if parsing fails afterwards the plan keeps
                    // only the channels inserted before the failure.
                    connection.Execute("delete from Channel where ChannelPlanId=@0", channelPlanId);

                    channels = await Task.Run(() =>
                        {
                            using (var reader = new StringReader(result))
                            {
                                string line;
                                var index = 0;
                                // Each non-empty line "number|frequency|bandwidth|offset" becomes
                                // one channel. Index counts only non-empty lines from 0, so the
                                // third non-empty line gets Index 2; for example "2|55.25|6|1.25"
                                // gives ChannelNumber "2", Frequency 55.25, Bandwidth 6 and
                                // VideoOffset 1.25.
                                while ((line = reader.ReadLine()) != null)
                                {
                                    if (line == "")
                                        continue;

                                    var parts = line.Split('|');

                                    var channel = new Channel
                                    {
                                        ChannelPlanId = channelPlanId,
                                        Index = index++,
                                        ChannelNumber = parts[0],
                                        Frequency = Convert.ToDecimal(parts[1]),
                                        Bandwidth = Convert.ToDecimal(parts[2]),
                                        VideoOffset = Convert.ToDecimal(parts[3])
                                    };

                                    connection.Insert(channel);
                                }

                                return
                                    connection.Table<Channel>()
                                        .Where(x => x.ChannelPlanId == channelPlanId)
                                        .OrderBy(x => x.Index)
                                        .ToList();
                            }
                        })
                        .ConfigureAwait(false);

                    return channels;
                }
            }
            catch (Exception ex)
            {
                Mvx.Error(ex.ToString());
                return new List<Channel>();
            }
        }

        /// <summary>
        /// Finds a channel by the Index that GetChannels assigned, not by its ChannelNumber; null
        /// when none matches.
        /// </summary>
        public Task<Channel> GetChannel(int channelPlanId, int channelIndex)
        {
            return Task.Run(() =>
            {
                using (var connection = _dataStore.OpenConnection())
                {
                    return
                        connection.Table<Channel>()
                            .FirstOrDefault(x => x.ChannelPlanId == channelPlanId && x.Index == channelIndex);
                }
            });
        }


        /// <summary>
        /// Stops any earlier feed first, so only one timer is polling at a time. The results of
        /// Connect and SelectChannel are not checked, so the timer starts even if they fail.
        /// </summary>
        public async Task StartChannelFeed(string address, FeedType feedType, int channelPlanId, int channelIndex)
        {
            StopChannelFeed();

            await Connect(address).ConfigureAwait(false);
            await SelectChannel(address, channelIndex).ConfigureAwait(false);

            _timer = new Timer(async state =>
            {
                // Readings that come back null are skipped; the others are published with index
                // and count 0, which tells them apart from scan progress.
                var data = await GetMeterData(address).ConfigureAwait(false);
                if (data != null)
                {
                    _messenger.Publish(new MeterUpdateMessage(this, data, 0, 0));
                }
            }, new object(), 0, 1 * 1000);
        }

        public void StopChannelFeed()
        {
            if (_timer != null)
            {
                _timer.Cancel();
                _timer = null;
            }
        }

        public int CurrentScanId { get; set; }

        /// <summary>
        /// The setter publishes MeterScanStatusChange on every assignment, even when the value does
        /// not change.
        /// </summary>
        public bool IsScanning
        {
            get { return _isScanning; }
            set
            {
                _isScanning = value;
                _messenger.Publish(new MeterScanStatusChange(this, _isScanning));
            }
        }

        public ChannelScan GetCurrentScan()
        {
            using (var connection = _dataStore.OpenConnection())
            {
                return connection.Find<ChannelScan>(CurrentScanId);
            }
        }

        public void AddScan(ChannelScan scan)
        {
            using (var connection = _dataStore.OpenConnection())
            {
                connection.Insert(scan);
            }
        }

        /// <summary>
        /// Returns the scan with the highest Id for the given item, or null when there is none.
        /// </summary>
        public ChannelScan GetLatestScan(string scanItemId)
        {
            if (IsScanning)
            {
                using (var connection = _dataStore.OpenConnection())
                {
                    return connection.Table<ChannelScan>().OrderByDescending(x => x.Id).FirstOrDefault(x => x.ScanItemId == scanItemId);
                }
            }

            using (var connection = _dataStore.OpenConnection())
            {
                return connection.Table<ChannelScan>().OrderByDescending(x => x.Id).FirstOrDefault(x => x.ScanItemId == scanItemId);
            }
        }

        /// <summary>
        /// Returns at once if a scan is already running. Every path out, including early returns
        /// and exceptions, passes through the finally that clears IsScanning, which also publishes
        /// the stopped state.
        /// </summary>
        public async Task StartScan(string address, FeedType feedType, int channelPlanId, string scanItemId)
        {
            if (IsScanning) return;

            IsScanning = true;

            // Each read and write below opens its own connection, so screens can read the scan
            // while it runs.
            {
                try
                {
                    var result = await Connect(address).ConfigureAwait(false);
                    if (!result)
                        return;

                    // Stored channels are reused when present, so the meter is asked for the plan
                    // only on its first scan.
                    var channels = await GetChannels(address, channelPlanId, useExisting: true).ConfigureAwait(false);
                    if (channels.Count == 0)
                        return;

                    var scan = new ChannelScan
                        {
                            ScanItemId = scanItemId,
                            ChannelPlanId = channelPlanId,
                            ChannelCount = channels.Count,
                            LowFrequency = channels.Min(x => x.Frequency),
                            HighFrequency = channels.Max(x => x.Frequency),
                            StartTimeUtc = DateTime.UtcNow
                        };

                    // CurrentScanId takes the Id that the insert leaves on scan, and
                    // GetCurrentScan looks the row up by that Id later.
                    AddScan(scan);

                    CurrentScanId = scan.Id;
                    var counter = 0;

                    // Runs a single pass; index steps by offset, which is 1, so each channel is
                    // visited once in list order.
                    for (var pass = 0; pass < 1; pass++)
                    {
                        var index = 0;
                        var offset = 1;

                        while (index < channels.Count)
                        {
                            var channel = channels[index];

                            Mvx.Trace("Switching to {0} - {1}", channel.ChannelNumber, channel.Index);

                            var selectSuccess = await SelectChannel(address, channel.Index).ConfigureAwait(false);
                            if (!selectSuccess)
                            {
                                Mvx.Warning("Could not switch to CH{0} - {1}", channel.ChannelNumber, channel.Index);
                                // A failed switch moves on to the next channel, as a channel with
                                // no reading does; StopScan still ends the scan here.
                                if (!IsScanning)
                                    return;
                                index += offset;
                                continue;
                            }

                            //Wait for the meter to start returning data
                            await Task.Delay(500).ConfigureAwait(false);

                            MeterData data = null;

                            // After the first 500 ms wait, tries up to five reads with 250 ms
                            // between them, so a channel can add up to 1750 ms of waiting. A
                            // reading is accepted only if it reports the channel that was
                            // selected.
                            for (var i = 0; i < 5; i++)
                            {
                                data = await GetMeterData(address).ConfigureAwait(false);
                                if (data != null && data.ChannelNumber == channel.ChannelNumber)
                                {
                                    break;
                                }

                                await Task.Delay(250).ConfigureAwait(false);
                            }

                            if (data != null && data.ChannelNumber == channel.ChannelNumber)
                            {
                                // The row is read again before each append, so Readings builds on
                                // the last saved text. For example, raw text R on plan 4 at index
                                // 7 adds "R|4;7\n".
                                scan = GetCurrentScan();

                                // Each reading appends the meter's raw text, then "|", the plan
                                // id, ";", the loop index (MeterData's optional last section) and
                                // a newline; IsSynced is cleared so the row is picked up for
                                // syncing again.
                                scan.Readings += data.RawData + "|" + channelPlanId + ";" + index + "\n";
                                scan.IsSynced = false;
                                using (var connection = _dataStore.OpenConnection())
                                {
                                    connection.Update(scan);
                                }

                                // counter grows only on accepted readings, so Index counts
                                // published readings, while Count is the number of channels in the
                                // plan.
                                _messenger.Publish(new MeterUpdateMessage(this, data, counter++, channels.Count));
                            }
                            else
                            {
                                Mvx.Warning("Did not get data for CH{0} - {1}", channel.ChannelNumber, channel.Index);
                            }

                            index += offset;

                            // StopScan only clears the flag, so the scan ends after the current
                            // channel finishes.
                            if (!IsScanning)
                                return;

                            data = null;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Mvx.Error(ex.ToString());
                }
                finally
                {
                    IsScanning = false;
                }
            }
        }

        public void StopScan()
        {
            IsScanning = false;
        }

        /// <summary>
        /// Returns all scans, newest first by Id.
        /// </summary>
        public IList<ChannelScan> GetScans()
        {
            using (var connection = _dataStore.OpenConnection())
            {
                return connection.Table<ChannelScan>().OrderByDescending(x => x.Id).ToList();
            }
        }

        public void DeleteScan(int id)
        {
            using (var connection = _dataStore.OpenConnection())
            {
                connection.Execute("delete from ChannelScan where Id = ?", id);
            }
        }
    }
}
