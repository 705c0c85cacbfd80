/*
 * Runs meter scans through MeterService and the app's Bluetooth link, either from the room screen
 * or by calling the service directly. The helpers connect to the first bonded device, let the
 * meter report plan 0's channels and then rewrite them in SQLite, and start a scan. Each helper
 * waits by pumping the main loop, because the service's tasks and messages complete there. The
 * tests then read the stored scan and its newline-separated readings.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Bluetooth;
using Android.Util;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Community.Plugins.Sqlite;
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.MvvmCross.Plugins.Messenger;
using RalsaLix.Core.Helpers;
using RalsaLix.Core.Models;
using RalsaLix.Core.Plugins;
using RalsaLix.Core.Services;
using RalsaLix.Droid.Services;
using Xunit;

namespace RalsaLix.Tests
{
    /// <summary>
    /// Scans through the real chain: the room screen, MeterService, BluetoothMeterService, the
    /// Bluetooth stand-in and the meter behind it.
    /// </summary>
    public class MeterScanTests
    {
        private const string Signal = "hotels/1/rooms/101/meter/devices/signal";

        /// <summary>
        /// Blank entries are dropped, so "a\nb\n" gives two records, not three.
        /// </summary>
        private static string[] Lines(string readings) => readings.Split('\n').Where(x => x != "").ToArray();

        [Fact]
        public void AScanFromTheRoomScreenShowsItsProgressAndGraphAndTheNextSyncSendsIt()
        {
            using var server = new ServerFixture();
            using var app = new DroidApp(server);
            // Connects the meter from the settings screen, then opens room 101's second page,
            // where the scan button is.
            app.Run("menu menu_settings", "tap connect", "tap \"ChannelMeter 3000\"", "back", "tap hotelList 0", "select floors 0", "tap rooms 0", "page roomPages 1");
            // The log's current length marks where this scan's entries begin, so the timeout check
            // below looks only at text written after this point.
            var logged = Log.Dump().Length;

            Assert.Contains("scanButton Button \"Stop Scan\"", app.Run("tap scanButton"));
            // The screen stays live while the scan runs: the count rises and the graph grows.
            var during = DroidApp.ScreenWhen(s => s.Contains("notification 1234: System Scan - Scan in progress (2/4)"));
            Assert.Matches("graphView GraphView drawn \\[CH2 [0-9.]+ \\| line [0-9,-]+ \\| CH3 [0-9.]+\\]", during);
            var done = DroidApp.ScreenWhen(s => s.Contains("notification 1234: System Scan - Scan complete"));
            Assert.Contains("scanButton Button \"Start Scan\"", done);
            Assert.Matches("CH2 .* \\| CH3 .* \\| CH4 .* \\| CH5 [0-9.]+\\]", done);
            Assert.DoesNotContain("Timeout expired", Log.Dump().Substring(logged));

            var meter = Mvx.Resolve<IMeterService>();
            var scan = meter.GetLatestScan(Signal);
            // Each stored record carries its channel number and its position in the plan, so
            // channels 2 to 5 pair with indexes 0 to 3.
            Assert.Equal(new[] { "2", "3", "4", "5" }, Lines(scan.Readings).Select(x => MeterData.Parse(x).ChannelNumber));
            Assert.Equal(new[] { 0, 1, 2, 3 }, Lines(scan.Readings).Select(x => MeterData.Parse(x).ChannelIndex));
            Assert.Equal(55.25m, scan.LowFrequency);
            app.Sync();
            // The sync marks the scan as synced and sends exactly one scan whose readings match
            // the stored text.
            Assert.True(meter.GetLatestScan(Signal).IsSynced);
            Assert.Equal(scan.Readings, (string)server.Store.List("scans").Single()["readings"]);
        }

        [Fact]
        public void AMeterNoBondedDeviceAnswersIsToldAndStoresNoScan()
        {
            using var server = new ServerFixture();
            // The settings name a meter address that the app tries to connect to when a room
            // opens, and that connection fails.
            using var app = new DroidApp(server, settings: ",\"MeterMac\":\"00:11:22:33:44:55\",\"MeterName\":\"Old Meter\"");

            Assert.Contains("toast: Unable to connect device", app.Run("tap hotelList 0", "select floors 0", "tap rooms 0"));
            Assert.Contains("scanButton Button \"Start Scan\"", app.Run("page roomPages 1", "tap scanButton"));
            // The failed connection leaves nothing stored, even after the scan button is tapped.
            Assert.Empty(Mvx.Resolve<IMeterService>().GetScans());
        }

        private static (MeterService Meter, string Address) Connect(DroidApp app)
        {
            // Uses the first bonded device and waits until the link reports Connected before
            // returning the concrete MeterService.
            var address = BluetoothAdapter.DefaultAdapter.BondedDevices.First().Address;
            var link = Mvx.Resolve<IBluetoothMeterService>();
            link.Connect(address);
            DroidApp.WaitUntil(() => link.GetState() == BluetoothMeterState.Connected);
            return ((MeterService)Mvx.Resolve<IMeterService>(), address);
        }

        /// <summary>Stores plan 0's channels as the meter reports them, then changes them in the app's store.</summary>
        private static void ChangeStoredChannels(MeterService meter, string address, string sql, params object[] args)
        {
            var channels = meter.GetChannels(address, 0);
            // The channels must be in the store before the SQL runs, or the update or delete would
            // find no rows.
            DroidApp.WaitUntil(() => channels.IsCompleted);
            // Opens its own connection to hotel.db under AppSettings.Instance.Host, apart from the
            // service's connections, and disposes it right after the statement.
            using (var connection = Mvx.Resolve<ISQLiteConnectionFactory>().Create(AppSettings.Instance.Host + "/hotel.db"))
                connection.Execute(sql, args);
        }

        private static void Scan(MeterService meter, string address, string scanItemId)
        {
            // Scans plan 0 with FeedType.Power under the given item id, then pumps the main loop
            // until the task finishes.
            var task = meter.StartScan(address, FeedType.Power, 0, scanItemId);
            DroidApp.WaitUntil(() => task.IsCompleted);
        }

        [Fact]
        public void StopScanTakesEffectAfterTheCurrentChannel()
        {
            using var server = new ServerFixture();
            using var app = new DroidApp(server);
            var (meter, address) = Connect(app);
            // The first progress message asks for a stop. The stop only takes effect after the
            // channel being read, so exactly one reading is kept.
            var token = Mvx.Resolve<IMvxMessenger>().Subscribe<MeterUpdateMessage>(m => meter.StopScan());

            Scan(meter, address, "stopped");

            Assert.Single(Lines(meter.GetLatestScan("stopped").Readings));
            // MvvmCross messenger subscriptions are weak by default, so the token is kept alive
            // until the scan has ended.
            GC.KeepAlive(token);
        }

        [Fact]
        public void AOneChannelScanFromTheRoomScreenEndsItsNotificationAsComplete()
        {
            using var server = new ServerFixture();
            using var app = new DroidApp(server);
            var (meter, address) = Connect(app);
            // Deletes every plan 0 channel past index 0, leaving a plan of one channel.
            ChangeStoredChannels(meter, address, "delete from Channel where ChannelPlanId = ? and \"Index\" > ?", 0, 0);
            app.Run("menu menu_settings", "tap connect", "tap \"ChannelMeter 3000\"", "back", "tap hotelList 0", "select floors 0", "tap rooms 0", "page roomPages 1");

            app.Run("tap scanButton");

            var done = DroidApp.ScreenWhen(s => s.Contains("scanButton Button \"Start Scan\""));
            Assert.Contains("notification 1234: System Scan - Scan complete", done);
        }

        [Fact]
        public void ConnectingAgainWhileConnectedKeepsTheNewLinkAndTellsOfNoLoss()
        {
            using var server = new ServerFixture();
            using var app = new DroidApp(server);
            var (meter, address) = Connect(app);

            // A second Connect on the same address while already connected; the plans request
            // afterwards proves the new link works.
            Connect(app);
            var plans = meter.GetChannelPlans(address);
            DroidApp.WaitUntil(() => plans.IsCompleted);

            Assert.Equal(2, plans.Result.Count);
            Assert.Equal(BluetoothMeterState.Connected, Mvx.Resolve<IBluetoothMeterService>().GetState());
            Assert.DoesNotContain("Device connection was lost", AndroidHost.Toasts);
        }

        [Fact]
        public void AScanWhoseLinkClosesMidwayEndsWithWhatItRead()
        {
            using var server = new ServerFixture();
            using var app = new DroidApp(server);
            var (meter, address) = Connect(app);
            var link = (BluetoothMeterService)Mvx.Resolve<IBluetoothMeterService>();
            // Closes the link itself at the first progress message; the scan still ends and keeps
            // the one reading it had.
            var token = Mvx.Resolve<IMvxMessenger>().Subscribe<MeterUpdateMessage>(m => link.Stop());

            Scan(meter, address, "closed");

            Assert.Single(Lines(meter.GetLatestScan("closed").Readings));
            GC.KeepAlive(token);
        }

        [Fact]
        public void ARecordForAnotherChannelIsDiscardedAfterFivePolls()
        {
            using var server = new ServerFixture();
            using var app = new DroidApp(server);
            var (meter, address) = Connect(app);
            // The stored plan now names a channel that the meter never reports for that index.
            ChangeStoredChannels(meter, address, "update Channel set ChannelNumber = ? where ChannelPlanId = ? and \"Index\" = ?", "99", 0, 1);

            Scan(meter, address, "mismatch");

            var lines = Lines(meter.GetLatestScan("mismatch").Readings);
            // Index 1 now expects channel "99", but the meter reports another channel there, so
            // that record is dropped and only 2, 4 and 5 remain.
            Assert.Equal(new[] { "2", "4", "5" }, lines.Select(x => MeterData.Parse(x).ChannelNumber));
            // ChannelCount still counts every channel in the plan, not only the readings kept.
            Assert.Equal(4, meter.GetLatestScan("mismatch").ChannelCount);
        }

        /// <summary>The app's link to the meter, except that the meter never takes a channel switch.</summary>
        private class NoSwitchLink : IBluetoothMeterService
        {
            /// <summary>
            /// Every call except WriteLine passes straight to the link resolved from the container.
            /// </summary>
            private readonly IBluetoothMeterService _link = Mvx.Resolve<IBluetoothMeterService>();

            public BluetoothMeterState GetState() => _link.GetState();
            public void Connect(string deviceAddress) => _link.Connect(deviceAddress);
            public Task<string> Read() => _link.Read();

            public void WriteLine(string s)
            {
                // Only commands starting with "set channel" fail; other writes go through
                // unchanged.
                if (s.StartsWith("set channel"))
                    throw new Java.IO.IOException("Broken pipe");
                _link.WriteLine(s);
            }
        }

        [Fact]
        public void AChannelTheMeterWillNotSwitchToIsSkippedAndTheScanEnds()
        {
            using var server = new ServerFixture();
            using var app = new DroidApp(server);
            var (_, address) = Connect(app);
            // Builds a MeterService with the failing link and the container's other services, so
            // the link connected above is used through the wrapper.
            var meter = new MeterService(Mvx.Resolve<ISQLiteConnectionFactory>(), Mvx.Resolve<IMvxMessenger>(), Mvx.Resolve<IMvxFileStore>(), new NoSwitchLink(), Mvx.Resolve<IToastPlugin>());

            Scan(meter, address, "noswitch");

            Assert.False(meter.IsScanning);
            // Readings may be null when nothing was read, hence the empty-string fallback before
            // splitting.
            Assert.Empty(Lines(meter.GetLatestScan("noswitch").Readings ?? ""));
        }

        [Fact]
        public void AConnectionHeldPastTheTimeoutIsClosedAndItsSlotGivenBackOnce()
        {
            using var server = new ServerFixture();
            using var app = new DroidApp(server);
            // A DataStore over MeterService's InitConnection. The first connection is held open
            // and never disposed before the timeout.
            var store = new DataStore(((MeterService)Mvx.Resolve<IMeterService>()).InitConnection);
            var held = store.OpenConnection();

            using (var next = store.OpenConnection())
                Assert.Empty(next.Table<ChannelPlan>().ToList());
            // The held connection has been closed after its timeout, so any use of it now throws.
            Assert.ThrowsAny<Exception>(() => held.Table<ChannelPlan>().ToList());
            held.Dispose();
            // Opening again after the late Dispose must still succeed.
            using (store.OpenConnection())
            {
            }
        }
    }
}
