using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Android.App;
using Cirrious.CrossCore;
using RalsaLix.Core.Services;
using RalsaLix.Droid.Views;
using RalsaLix.Host;
using Xunit;

namespace RalsaLix.Tests
{
    /// <summary>
    /// Push delivery, push registration and crash upload through the real Droid classes on the stand-in.
    /// </summary>
    public class BackgroundJobsTests
    {
        /// <summary>
        /// The push is for hotels/1, the hotel that "tap hotelList 0" opens, and shows in lists as
        /// "Dana Ortiz | Lobby is done".
        /// </summary>
        private const string Push = "push {\"id\":\"push-1\",\"hotelId\":\"hotels/1\",\"senderEmail\":\"dana@techs.example\",\"senderName\":\"Dana Ortiz\",\"sentDateTime\":\"2026-12-14T11:00:00Z\",\"text\":\"Lobby is done\"}";

        [Fact]
        public void APushWhileMessagesIsShownLandsInItsListAndGoesNoFurther()
        {
            using var server = new ServerFixture();
            using var app = new DroidApp(server);
            // Messages must be on screen before the push arrives.
            app.Run("tap hotelList 0", "menu home", "tap Messages");

            var screen = app.Run(Push);

            Assert.Contains("Dana Ortiz | Lobby is done", screen);
            Assert.DoesNotContain("notification", screen);
            // No service was started, so the open screen took the push by itself.
            Assert.Empty(AndroidHost.Services);
        }

        [Fact]
        public void APushWithNoMessagesScreenEndsAsANotificationThatOpensMessages()
        {
            using var server = new ServerFixture();
            using var app = new DroidApp(server);
            // Start-up work finishes before the push is sent.
            AndroidHost.Settle();

            var screen = app.Run("tap hotelList 0", Push);

            // The notification id is 1, the key used to read it back below.
            Assert.Contains("notification 1: Dana Ortiz - Lobby is done -> MessagesView", screen);
            // The message is stored even though no screen showed it.
            Assert.Contains(Mvx.Resolve<IHotelService>().MessagesList("hotels/1"), x => x.Id == "push-1");
            // Sending the notification's intent opens Messages, and Settle lets it draw.
            AndroidHost.Notifications[1].ContentIntent.Send();
            AndroidHost.Settle();
            Assert.Contains("Dana Ortiz | Lobby is done", Screen.Render());
        }

        [Fact]
        public void RegistrationPostsOnceAndNotAgainOnTheNextStart()
        {
            using var server = new ServerFixture();
            using var app = new DroidApp(server);
            // Registration is posted in the background, so the test waits for the server to hold
            // it.
            DroidApp.WaitUntil(() => server.Store.List("registrations").Count == 1);
            var registration = (JsonObject)server.Store.List("registrations")[0];
            Assert.Equal("terry@techs.example", (string)registration["userName"]);
            Assert.Equal("android", (string)registration["platform"]);

            // The next start finds the stored registration and posts none; its sync reaches the
            // server with no registration before it.
            var logged = Android.Util.Log.Dump().Length;
            Screen.Start(app.Folder);
            Assert.Contains("I/RalsaLix: Registration found.", Android.Util.Log.Dump().Substring(logged));
            Assert.Contains("pong", app.Run("menu menu_status", "tap ping"));
            // The server still holds the same single object, so the second start posted no
            // registration.
            Assert.Same(registration, server.Store.List("registrations").Single());
        }

        [Fact]
        public void AnUnhandledExceptionReachesTheServersErrorStore()
        {
            using var server = new ServerFixture();
            using var app = new DroidApp(server);
            var logged = Android.Util.Log.Dump().Length;

            // The exception is thrown on the main loop, where nothing catches it.
            AndroidHost.Post(() => throw new InvalidOperationException("Meter cable unplugged"));
            AndroidHost.Settle();

            Assert.Contains("the app has stopped", Screen.Render());
            // The handlers end the crash: nothing of it reaches the main loop a second time.
            Assert.Single(Regex.Matches(Android.Util.Log.Dump().Substring(logged), "FATAL EXCEPTION"));
            // The crash report is uploaded in the background.
            DroidApp.WaitUntil(() => server.Store.List("errors").Count == 1);
            Assert.Contains("Meter cable unplugged", (string)server.Store.List("errors")[0]["error"]);
            Assert.Equal("terry@techs.example", (string)server.Store.List("errors")[0]["userName"]);
        }
    }
}
