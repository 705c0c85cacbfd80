using System.Linq;
using System.Text.Json.Nodes;
using Android.Bluetooth;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Community.Plugins.Sqlite;
using Cirrious.MvvmCross.Plugins.Messenger;
using RalsaLix.Core.Helpers;
using RalsaLix.Core.Services;
using Xunit;

namespace RalsaLix.Tests
{
    /// <summary>
    /// A scan through the real chain: MeterService, BluetoothMeterService, the Bluetooth stand-in
    /// and the meter behind it.
    /// </summary>
    public class MeterScanTests
    {
        private static (MeterService Meter, string Address) Connect(DroidApp app)
        {
            var address = BluetoothAdapter.DefaultAdapter.BondedDevices.First().Address;
            var link = Mvx.Resolve<IBluetoothMeterService>();
            link.Connect(address);
            CoreApp.WaitUntil(() => link.GetState() == BluetoothMeterState.Connected);
            return ((MeterService)Mvx.Resolve<IMeterService>(), address);
        }

        private static string[] Lines(string readings) => readings.Split('\n').Where(x => x != "").ToArray();

        [Fact]
        public void AScanStoresAReadingPerChannelAndTheNextSyncSendsIt()
        {
            using var server = new ServerFixture();
            using var app = new DroidApp(server);
            var (meter, address) = Connect(app);

            app.Await(async () => { await meter.StartScan(address, FeedType.Power, 0, "hotels/1/rooms/101/meter/devices/signal"); return 0; });

            Assert.False(meter.IsScanning);
            var scan = meter.GetLatestScan("hotels/1/rooms/101/meter/devices/signal");
            var lines = Lines(scan.Readings);
            Assert.Equal(4, scan.ChannelCount);
            Assert.Equal(new[] { "2", "3", "4", "5" }, lines.Select(x => MeterData.Parse(x).ChannelNumber));
            Assert.Equal(new[] { 0, 1, 2, 3 }, lines.Select(x => MeterData.Parse(x).ChannelIndex));
            Assert.Equal(55.25m, scan.LowFrequency);
            Assert.False(scan.IsSynced);

            app.Await(async () => { await Mvx.Resolve<IHotelService>().Sync("hotels/1", SyncModes.Quick); return 0; });
            Assert.True(meter.GetLatestScan("hotels/1/rooms/101/meter/devices/signal").IsSynced);
            Assert.Equal(scan.Readings, (string)server.Store.List("scans").Single()["readings"]);
        }

        [Fact]
        public void StopScanTakesEffectAfterTheCurrentChannel()
        {
            using var server = new ServerFixture();
            using var app = new DroidApp(server);
            var (meter, address) = Connect(app);
            var token = Mvx.Resolve<IMvxMessenger>().Subscribe<MeterUpdateMessage>(m => meter.StopScan());

            app.Await(async () => { await meter.StartScan(address, FeedType.Power, 0, "stopped"); return 0; });

            Assert.False(meter.IsScanning);
            Assert.Single(Lines(meter.GetLatestScan("stopped").Readings));
            Assert.NotNull(token);
        }

        [Fact]
        public void ARecordForAnotherChannelIsDiscardedAfterFivePolls()
        {
            using var server = new ServerFixture();
            using var app = new DroidApp(server);
            var (meter, address) = Connect(app);
            app.Await(() => meter.GetChannels(address, 0));
            // The stored plan now names a channel that the meter never reports for that index.
            using (var connection = Mvx.Resolve<ISQLiteConnectionFactory>().Create(AppSettings.Instance.Host + "/hotel.db"))
                connection.Execute("update Channel set ChannelNumber = ? where ChannelPlanId = ? and \"Index\" = ?", "99", 0, 1);

            app.Await(async () => { await meter.StartScan(address, FeedType.Power, 0, "mismatch"); return 0; });

            var lines = Lines(meter.GetLatestScan("mismatch").Readings);
            Assert.Equal(new[] { "2", "4", "5" }, lines.Select(x => MeterData.Parse(x).ChannelNumber));
            Assert.Equal(4, meter.GetLatestScan("mismatch").ChannelCount);
        }
    }
}
