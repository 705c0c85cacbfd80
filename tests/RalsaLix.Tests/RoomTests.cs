/*
 * Exercises the room list and a room's survey pages through host commands, then checks the results
 * in the app's services and, after a sync, on the server. Room and Survey read a room by number
 * through IHotelService and parse its stored survey JSON. The survey edits covered are status
 * checkboxes, QR and barcode scans, camera, gallery and signature pictures, the issue popup and
 * check-in with Do Not Disturb. Several tests change the server's seed first, or run two signed-in
 * apps one after the other.
 */
using System.Linq;
using System.Text.Json.Nodes;
using Cirrious.CrossCore;
using RalsaLix.Core.Models;
using RalsaLix.Core.Services;
using Xunit;

namespace RalsaLix.Tests
{
    /// <summary>The rooms screen and a room's survey, through the host.</summary>
    public class RoomTests
    {
        /// <summary>
        /// Builds the room id from the number, so Room("101") looks up "hotels/1/rooms/101".
        /// </summary>
        private static HotelRoom Room(string number) => Mvx.Resolve<IHotelService>().GetRoom("hotels/1/rooms/" + number);

        private static JsonNode Survey(string number) => JsonNode.Parse(Room(number).Json);

        [Fact]
        public void TheFloorListNamesTheFloorOrStatusWhoseRoomsItLists()
        {
            using var server = new ServerFixture();
            using var app = new DroidApp(server);

            // The first visit loads before the sync brings rooms, so "All Pending" is chosen.
            var screen = app.Run("tap hotelList 0");
            Assert.Contains("floors MvxSpinner \"All Pending\"", screen);
            Assert.Contains("[2] 1001 | Pending", screen);
            // Index 0 of the spinner is the first floor, which lists room 102 second.
            screen = app.Run("select floors 0");
            Assert.Contains("floors MvxSpinner \"1st Floor\"", screen);
            Assert.Contains("[1] 102 | In Progress", screen);
            // Index 6 is the "All Issue" status entry, which holds a single room.
            screen = app.Run("select floors 6");
            Assert.Contains("floors MvxSpinner \"All Issue\"", screen);
            Assert.Contains("rooms MvxListView 1 row(s)\n    [0] 301 | Issue", screen);

            // The choice is kept for the hotel's next visit.
            screen = app.Run("back", "tap hotelList 0");
            Assert.Contains("floors MvxSpinner \"All Issue\"", screen);
            Assert.Contains("== Room (RoomView)\n  roomNumber TextView \"301\"", app.Run("tap rooms 0"));
        }

        [Fact]
        public void ARoomEditMovesItThroughItsStatusesAndReachesTheServer()
        {
            using var server = new ServerFixture();
            using var app = new DroidApp(server);
            var screen = app.Run("tap hotelList 0", "select floors 0", "tap rooms 0");
            // A room opens on the first of its three pages, and the issue spinner starts on its
            // blank entry.
            Assert.Contains("roomPages ViewPager page 0 of [Room | Devices | Check In/Out]", screen);
            Assert.Contains("Spinner \"\" of [ | No Signal | Remote Missing | Damaged Cable]", screen);

            // Typing a comment alone does not move the room out of Pending.
            app.Run("type #17 Cable loose");
            Assert.Equal("Pending", Room("101").Status);
            Assert.Contains("[0] 101 | Completed", app.Run("check Completed on", "back"));

            // An Issue room leaves Issue only once it is resolved.
            app.Run("select floors 1", "tap rooms 0", "check Completed on");
            Assert.Equal("Issue", Room("301").Status);
            app.Run("check \"Issue Resolved\" on");
            Assert.Equal("Completed", Room("301").Status);

            app.Run("back");
            // The sync sends the status and the survey JSON, whose info.comments holds the typed
            // text, and leaves no changes pending.
            app.Sync();
            var onServer = server.Item("rooms", "hotels/1/rooms/101");
            Assert.Equal("Completed", (string)onServer["status"]);
            Assert.Equal("Cable loose", (string)JsonNode.Parse((string)onServer["json"])["info"]["comments"]);
            Assert.Empty(Mvx.Resolve<IHotelService>().GetChangeList());
        }

        [Fact]
        public void AddsRoomsFromRangesAndNamesAndRejectsABadRange()
        {
            using var server = new ServerFixture();
            using var app = new DroidApp(server);
            // Saving an empty form shows both the room number error and the template error.
            var screen = app.Run("tap hotelList 0", "tap addRoom", "tap save");
            Assert.Contains("roomNumberError TextView \"Room Number is required.\"", screen);
            Assert.Contains("templateRequired TextView \"A template is required\"", screen);

            // A range with a non-numeric end is rejected, and the message names the text that
            // failed.
            screen = app.Run("type roomNumber 2x-4", "select template 1", "tap save");
            Assert.Contains("error TextView \"Invalid syntax. Room ranges must be numeric (e.g., 201-210): 2x-4\"", screen);

            // Commas separate the entries, and "201-203" expands to rooms 201, 202 and 203 next to
            // the named room Lobby.
            screen = app.Run("type roomNumber 201-203,Lobby", "select template 2", "tap save");
            Assert.Contains("floors MvxSpinner \"All Pending\" of [1st Floor | 2nd Floor | 3rd Floor | 10th Floor | Public Areas |", screen);
            // Index 1 of the floor list is the second floor, where the three numbered rooms go;
            // Lobby goes under Public Areas at index 4.
            Assert.Contains("[2] 203 | Pending", app.Run("select floors 1"));
            Assert.Contains("[0] Lobby | Pending", app.Run("select floors 4"));

            app.Sync();
            Assert.Equal("Pending", (string)server.Item("rooms", "hotels/1/rooms/203")["status"]);
            Assert.Equal("Public Areas", (string)server.Item("rooms", "hotels/1/rooms/Lobby")["floor"]);
        }

        [Fact]
        public void AQrCodeFillsItsOwnFieldOnlyForItsRoomAndABarcodeFillsItsField()
        {
            using var server = new ServerFixture(changeSeed: seed =>
            {
                // Inserts a second barcode control at position 1 of the survey's devices tab. Its
                // MAC goes into the survey's "suiteMac" property.
                var devices = (JsonArray)seed["clients"]["harbourgroup"]["files"]["survey.json"]["tabs"][1]["controls"];
                devices.Insert(1, new JsonObject { ["id"] = "suiteQrCode", ["type"] = "barcode", ["label"] = "Suite Box QR Code", ["macAddressProperty"] = "suiteMac" });
            });
            using var app = new DroidApp(server);
            app.Run("tap hotelList 0", "select floors 0", "tap rooms 0", "page roomPages 1");

            app.Run("tap #10");
            // The scanned link's m value, twelve hex digits, is shown in colon-separated pairs
            // next to the room from rm.
            app.RunUntil("answer http://stb.example/setup?m=a1b2c3d4e5f6&rm=101", "dialog: QR Code - Room: 101\nMAC: a1:b2:c3:d4:e5:f6");
            app.Run("back", "tap #14");
            app.RunUntil("answer http://stb.example/setup?m=0a0b0c0d0e0f&rm=101", "dialog: QR Code");
            var screen = app.Run("back");
            // Each QR field fills only its own MAC field, and the second one also writes suiteMac
            // into the survey.
            Assert.Contains("#9 EditText \"a1:b2:c3:d4:e5:f6\"", screen);
            Assert.Contains("#13 EditText \"0a:0b:0c:0d:0e:0f\"", screen);
            Assert.Equal("0a:0b:0c:0d:0e:0f", (string)Survey("101")["devices"]["suiteMac"]);

            app.Run("tap #14");
            screen = app.RunUntil("answer http://stb.example/setup?m=111111111111&rm=102", "dialog: NO MATCH");
            // A code naming another room shows NO MATCH with the expected room and leaves suiteMac
            // unchanged.
            Assert.Contains("dialog: NO MATCH - Room: 102\nMAC: 11:11:11:11:11:11\n\n*** NO MATCH ***\n\nRoom should be: 101", screen);
            Assert.Equal("0a:0b:0c:0d:0e:0f", (string)Survey("101")["devices"]["suiteMac"]);

            app.Run("back", "tap #18");
            // A plain barcode puts the scanned text as it is into its field.
            app.RunUntil("answer SN-4471", "#17 EditText \"SN-4471\"");
        }

        [Fact]
        public void ACameraPhotoShowsScaledMovesTheRoomOnAndOpensFullSize()
        {
            using var server = new ServerFixture();
            using var app = new DroidApp(server);
            var picture = app.Picture(2048, 1536);

            Assert.Contains("asks: Camera", app.Run("tap hotelList 0", "select floors 0", "tap rooms 0", "tap takeButton"));
            var screen = app.RunUntil("answer " + picture, "imageView ImageView picture");

            // The 120dp x 90dp view is 360x270 px; BitmapHelper's factor 5 decodes at 4.
            Assert.Contains("imageView ImageView picture 512x384", screen);
            Assert.StartsWith("Images/Photos/", (string)Survey("101")["info"]["picRoomNumber"]);
            // Adding the photo moves the room from Pending to In Progress and records the
            // signed-in tech as StartedBy.
            Assert.Equal("In Progress", Room("101").Status);
            Assert.Equal("Terry Walsh", Room("101").StartedBy);
            // Tapping the thumbnail opens the full 2048x1536 picture under its caption.
            Assert.Contains("caption TextView \"Room Number Photo\"\n  picture ImageView picture 2048x1536", app.Run("tap imageView"));
        }

        [Fact]
        public void APhotoTakenOnOneDeviceShowsOnAnotherAfterItsSync()
        {
            using var server = new ServerFixture();
            // The first app is disposed before the second starts, once the server holds its
            // uploaded photo.
            using (var terry = new DroidApp(server))
            {
                terry.Run("tap hotelList 0", "select floors 0", "tap rooms 0", "tap galleryButton", "answer " + terry.Picture(640, 480));
                DroidApp.WaitUntil(() => server.Store.List("photos").Count == 1);
            }

            // A second tech on a new data folder signs in and gets the photo through their own
            // sync.
            using var dana = new DroidApp(server, user: "dana@techs.example", password: "coax99");
            Assert.Contains("imageView ImageView picture 640x480", dana.Run("tap hotelList 0", "select floors 0", "tap rooms 0"));
        }

        [Fact]
        public void ASignatureDrawnOnThePadIsSavedAndShown()
        {
            using var server = new ServerFixture();
            using var app = new DroidApp(server);
            app.Run("tap hotelList 0", "select floors 0", "tap rooms 0", "page roomPages 1");

            // On the devices page the take button opens a blank signature pad.
            Assert.Contains("signatureView SignaturePadView blank", app.Run("tap takeButton"));
            var screen = app.Run("type signatureView stroke", "tap clearSignatureView");
            Assert.Contains("== Room (RoomView)", screen);
            Assert.Contains("imageView ImageView picture 600x200", screen);
            // The drawn signature is saved as a 600x200 picture, and its path goes into the
            // survey's devices.guestSignature.
            Assert.StartsWith("Images/Photos/", (string)Survey("101")["devices"]["guestSignature"]);
        }

        [Fact]
        public void TheInfoPopupExplainsTheChosenIssueAndTheAutoCompleteOffersMatchingModels()
        {
            using var server = new ServerFixture();
            using var app = new DroidApp(server);
            app.Run("tap hotelList 0", "select floors 0", "tap rooms 0");

            // With no issue chosen, the popup shows nothing.
            Assert.DoesNotContain("dialog:", app.Run("tap \"What to do\""));
            // Choosing entry 1 of the issue spinner makes the popup explain that issue.
            Assert.Contains("dialog: No Signal - Check the coax at the wall plate, then run a signal scan. [OK]", app.Run("select #19 1", "tap \"What to do\""));
            // Entries that hold the text anywhere, in any case.
            Assert.Contains("AutoCompleteTextView \"hg4\" (TV Model) suggests [Samsung HG43]", app.Run("back", "type #13 hg4"));
        }

        [Fact]
        public void ChecksInAndOutListsTheTechsAndSetsDoNotDisturb()
        {
            using var server = new ServerFixture();
            using var app = new DroidApp(server);
            var screen = app.Run("tap hotelList 0", "select floors 0", "tap rooms 0", "page roomPages 2");
            Assert.Contains("checkInStatus TextView \"Not checked in\"", screen);

            // Checking in turns the button into Check Out, and room 101 is then named on other
            // rooms' check-in pages.
            Assert.Contains("checkIn Button \"Check Out\"", app.Run("tap checkIn"));
            Assert.Contains("checkInStatus TextView \"You are currently checked in to room 101\"", app.Run("back", "tap rooms 1", "page roomPages 2"));
            screen = app.Run("back", "menu home", "tap Techs");
            // The Techs screen lists every tech with the room each is checked in to.
            Assert.Contains("Dana Ortiz | Checked in to room 102", screen);
            Assert.Contains("Terry Walsh | Checked in to room 101", screen);

            // Tapping checkIn again in room 101 checks the tech out, before Do Not Disturb is set.
            app.Run("back", "tap hotelList 0", "tap rooms 0", "page roomPages 2", "tap checkIn");
            app.RunUntil("tap dnd", "dialog: Select Time");
            // The picked time becomes the Do Not Disturb time, and the survey records the tech who
            // set it.
            screen = app.RunUntil("answer 15:30", "Do Not Disturb until");
            Assert.Contains("checkIn Button \"Check In\"", screen);
            Assert.Matches("dndStatus TextView \"Do Not Disturb until .* 15:30:00\"", screen);
            Assert.Equal("Terry Walsh", (string)Survey("101")["dnd"]["techName"]);
            app.Sync();
            // After the sync, the server's record for this tech has no check-in and has a
            // check-out set.
            var onServer = server.Item("techs", "hotels/1/techs/terry@techs.example");
            Assert.Null(onServer["checkedIn"]);
            Assert.NotNull(onServer["checkedOut"]);
        }
    }
}
