/*
 * Drives the debug screen's pages the way a user would, by sending host commands to a freshly
 * signed-in app that talks to a new ServerFixture, and checks the rendered screen text, the
 * server's store and the app's own services. One test stops the server part-way through. The room
 * edits made after that point stay on the device as room changes, and the same keys and seed
 * restart the server at the end so the pending change can still sync.
 */
using System.Text.Json.Nodes;
using Cirrious.CrossCore;
using RalsaLix.Core.Models;
using RalsaLix.Core.Services;
using Xunit;

namespace RalsaLix.Tests
{
    /// <summary>The debug screen's pages, through the host.</summary>
    public class DebugTests
    {
        [Fact]
        public void TheStatusPagePingsUploadsTheLogAndSyncsAndTheLogPageShowsTheLog()
        {
            using var server = new ServerFixture();
            using var app = new DroidApp(server);
            app.Run("tap hotelList 0", "menu menu_status");

            Assert.Matches("pingResult TextView \"pong .* for terry@techs.example\"", app.Run("tap ping"));
            Assert.Contains("toast: Upload Log was successful", app.Run("tap uploadLog"));
            // Uploading the log stores an "errors" entry on the server, and its userName is the
            // account that signed in.
            Assert.Equal("terry@techs.example", (string)server.Store.List("errors")[0]["userName"]);
            app.Run("tap sync");
            // The sync runs in the background, so the main loop is pumped until the screen reports
            // it done. Only then does the log page hold its requests.
            DroidApp.ScreenWhen(s => s.Contains("Sync: done"));
            // The log page (page 1) records the rooms request for the chosen hotel, with the slash
            // in "hotels/1" escaped as %2F.
            Assert.Contains("D/mvx: Rest: GET http://" + server.Host + "/Api/Rooms?hotelId=hotels%2F1", app.Run("page debugPages 1"));
        }

        [Fact]
        public void RoomChangesAreDeletedOnAYesAndFixIdsLeavesEachUnderItsCleanedId()
        {
            // The ids of these rooms are "hotels/1/rooms/" plus the raw room number, so one of
            // them holds a space and a '#'.
            var rooms = new[] { "Lobby Bar #2", "Pool Deck" };
            System.Action<JsonObject> seed = s =>
            {
                foreach (var name in rooms)
                    ((JsonArray)s["rooms"]).Add(new JsonObject { ["id"] = "hotels/1/rooms/" + name, ["hotelId"] = "hotels/1", ["roomNumber"] = name, ["floor"] = "Public Areas", ["roomTemplate"] = "publicarea.json", ["status"] = "Pending", ["json"] = "{}" });
            };
            // No `using` here because the server is disposed by hand before the edits below, so
            // each edit stays in the room change list.
            var server = new ServerFixture(changeSeed: seed);
            using var app = new DroidApp(server);
            app.Run("tap hotelList 0", "select floors 3");
            server.Dispose();
            app.Run("tap rooms 0", "type #13 Bar TV loose", "back", "tap rooms 1", "type #13 Deck speaker", "back");

            var changes = app.Run("menu menu_status", "page debugPages 2");
            // Before the fixup, the room change is still listed under its raw id.
            Assert.Contains("roomChanges MvxListView 2 row(s)\n    [0] hotels/1/rooms/Lobby Bar #2", changes);
            changes = app.Run("tap fixup");
            Assert.Contains("toast: Room changes have been fixed.", changes);
            // The fixup turns "Lobby Bar #2" into "Lobby-Bar-2": the spaces become hyphens and the
            // '#' is dropped. The id inside the stored JSON changes to match.
            Assert.Contains("roomChanges MvxListView 2 row(s)\n    [0] hotels/1/rooms/Lobby-Bar-2 | {\"id\":\"hotels/1/rooms/Lobby-Bar-2\"", changes);
            Assert.Contains("[1] hotels/1/rooms/Pool-Deck", changes);

            app.RunUntil("tap delete", "dialog: Delete Room Change - Are you sure you want to delete this item? [Yes | No]");
            // Answering No leaves both changes in place.
            Assert.Contains("roomChanges MvxListView 2 row(s)", app.Run("answer No"));
            app.RunUntil("tap delete", "dialog: Delete Room Change");
            app.RunUntil("answer Yes", "roomChanges MvxListView 1 row(s)\n    [0] hotels/1/rooms/Pool-Deck");
            Assert.Contains("rooms MvxListView 2 row(s)\n    [0] Lobby Bar #2 | Pending\n    [1] Pool Deck | Pending", app.Run("back"));
            // The room itself is now found under the cleaned id, while its RoomNumber keeps the
            // original text.
            Assert.Equal("Lobby Bar #2", Mvx.Resolve<IHotelService>().GetRoom("hotels/1/rooms/Lobby-Bar-2").RoomNumber);

            // The server comes back with the same keys, and the sync sends the change left.
            using var restarted = new ServerFixture(server.Port, seed);
            // The restarted server reuses the old port, so the app's Host setting still reaches
            // it. After the sync, no room changes remain.
            app.Sync();
            Assert.Empty(Mvx.Resolve<IHotelService>().GetChangeList());
        }

        [Fact]
        public void ThePhotosPageListsAPhotoNotYetSentAndTheScansPageDeletesAScan()
        {
            // Disposed after navigating, so the photo picked below cannot be sent and stays listed
            // as unsent.
            var server = new ServerFixture();
            using var app = new DroidApp(server);
            var picture = app.Picture(640, 480);
            app.Run("tap hotelList 0", "select floors 0", "tap rooms 0");
            server.Dispose();
            app.Run("tap galleryButton");
            app.RunUntil("answer " + picture, "imageView ImageView picture");
            ((MeterService)Mvx.Resolve<IMeterService>()).AddScan(new ChannelScan { ScanItemId = "hotels/1/rooms/101/meter/devices/signal", ChannelCount = 4 });
            // Each photos row shows the room id, the survey field that holds the photo and the
            // stored path.
            Assert.Matches("photos MvxListView 1 row\\(s\\)\n    \\[0\\] hotels/1/rooms/101 \\| picRoomNumber \\| Images/Photos/", app.Run("back", "menu menu_status", "page debugPages 3"));

            // The scan added above appears on page 4 with its channel count of 4.
            Assert.Contains("[0] hotels/1/rooms/101/meter/devices/signal | 4 | False | Delete", app.Run("page debugPages 4"));
            app.RunUntil("tap delete", "dialog: ");
            app.RunUntil("answer Yes", "channelScans MvxListView 0 row(s)");
            // The Yes in the dialog removed the scan from the service as well as from the list.
            Assert.Empty(Mvx.Resolve<IMeterService>().GetScans());
        }
    }
}
