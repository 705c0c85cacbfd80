/*
 * Scripts emulated app sessions against one shared server fixture and checks both the rendered
 * screen text and the JSON records in the server's store. The notes test has one tech write
 * offline while another adds, retypes, edits and deletes notes, then checks the merge at the
 * offline tech's later sync. The messages test checks that sending stores a message plus one
 * notification, and that a second login fetches it.
 */
using System.Linq;
using System.Text.Json.Nodes;
using RalsaLix.Host;
using Xunit;

namespace RalsaLix.Tests
{
    /// <summary>The daily report's notes and the messages between techs, through the host.</summary>
    public class TeamTests
    {
        /// <summary>
        /// Matches on exact text and returns null when no note has it, which is how a deletion is
        /// proved.
        /// </summary>
        private static JsonObject Note(ServerFixture server, string text)
            => server.Store.List("notes").OfType<JsonObject>().FirstOrDefault(x => (string)x["text"] == text);

        [Fact]
        public void NotesAreAddedWithTheirTypeEditedDeletedAndFollowTheServer()
        {
            using var server = new ServerFixture();
            using var terry = new DroidApp(server);
            Assert.Contains("Dana Ortiz | Engineering has the spare remotes.", terry.Run("tap hotelList 0", "menu home", "tap \"Daily Report\""));
            // With the network off, terry's note can only reach the server through his later sync,
            // checked at the end.
            DroidApp.ShutOffNetwork();
            terry.Run("tap addNote", "type noteText Written offline", "tap save");

            using (var dana = new DroidApp(server, user: "dana@techs.example", password: "coax99"))
            {
                var report = dana.Run("tap hotelList 0", "menu home", "tap \"Daily Report\"", "tap addNote", "select noteType 2", "type noteText Cable tray blocked", "tap save");
                Assert.Contains("[0] Dana Ortiz | Cable tray blocked", report);
                // The edit screen must still show the type picked at creation, and the server
                // record must keep it after the text changes.
                dana.RunUntil("tap notes 0", "noteType MvxSpinner \"Concern\"");
                dana.Run("type noteText Cable tray cleared", "tap save");
                dana.Sync();
                Assert.Equal("Concern", (string)Note(server, "Cable tray cleared")["type"]);

                // The new note took index 0, so the existing note has moved to index 1.
                dana.RunUntil("tap notes 1", "noteText EditText \"Engineering has the spare remotes.\"");
                dana.RunUntil("tap delete", "== Daily Report");
                dana.Sync();
                Assert.Null(Note(server, "Engineering has the spare remotes."));
            }

            // terry's sync drops the note deleted on the server and keeps, and sends, his own.
            Screen.Start(terry.Folder);
            terry.Run("menu home", "tap \"Daily Report\"");
            var synced = terry.Sync();
            Assert.Contains("Terry Walsh | Written offline", synced);
            Assert.Contains("Dana Ortiz | Cable tray cleared", synced);
            Assert.DoesNotContain("Engineering has the spare remotes.", synced);
            // A note saved without choosing a type is stored as "Note".
            Assert.Equal("Note", (string)Note(server, "Written offline")["type"]);
        }

        [Fact]
        public void AMessageIsSentWithItsNotificationAndAnotherDeviceFetchesIt()
        {
            using var server = new ServerFixture();
            using (var terry = new DroidApp(server))
            {
                var screen = terry.Run("tap hotelList 0", "menu home", "tap Messages", "type messageText Room 301 needs a new cable", "tap send");
                Assert.Contains("messageText EditText \"\"", screen);
                Assert.Contains("[1] Terry Walsh | Room 301 needs a new cable", screen);
                // Two messages means the existing one plus this one; the wait is needed because
                // the store can lag the screen.
                DroidApp.WaitUntil(() => server.Store.List("messages").Count == 2 && server.Store.List("notifications").Count == 1);
                Assert.Equal("Room 301 needs a new cable", (string)server.Store.List("notifications")[0]["text"]);
            }

            // Terry's app is already disposed, so Dana's copy can only come from the server.
            using var dana = new DroidApp(server, user: "dana@techs.example", password: "coax99");
            Assert.Contains("Terry Walsh | Room 301 needs a new cable", dana.Run("tap hotelList 0", "menu home", "tap Messages"));
        }
    }
}
