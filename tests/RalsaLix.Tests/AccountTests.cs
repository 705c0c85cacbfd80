using RalsaLix.Core.Helpers;
using RalsaLix.Host;
using Xunit;

namespace RalsaLix.Tests
{
    /// <summary>Signing in and out, the drawer, and the settings screen, through the host.</summary>
    public class AccountTests
    {
        /// <summary>
        /// A failed sign-in must leave the user on the sign-in screen, and signing out must still
        /// hold after a fresh start from the same folder.
        /// </summary>
        [Fact]
        public void SignInRefusesAnEmptyFieldAndAWrongPasswordThenListsTheHotels()
        {
            using var server = new ServerFixture();
            // With signIn false the app opens on the sign-in screen instead of the hotel list.
            using var app = new DroidApp(server, signIn: false);

            // With both fields empty, the app shows a prompt and does not try to reach the server.
            Assert.Contains("error TextView \"Enter your user name and password.\"", app.Run("tap signin"));
            var refused = app.Run("type userName terry@techs.example", "type password wrong", "tap signin");
            Assert.Contains("error TextView \"Sign in failed: 401 Wrong user name or password\"", refused);
            Assert.Contains("== Sign in (SigninView)", refused);

            var hotels = app.Run("type password fixit42", "tap signin");
            Assert.Contains("[0] Harbour View Hotel", hotels);
            Assert.Contains("[1] Summit Lodge", hotels);

            // Sign-out returns to the sign-in screen at once.
            Assert.Contains("== Sign in (SigninView)", app.Run("menu menu_signout"));
            // Restarting from the same folder still opens at sign-in, so the sign-out is kept on
            // the device.
            Screen.Start(app.Folder);
            Assert.Contains("== Sign in (SigninView)", Screen.Render());
        }

        [Fact]
        public void TheDrawerListsTheHotelScreensWhenSignedInAndSignInWhenSignedOut()
        {
            using var server = new ServerFixture();
            using var app = new DroidApp(server);
            // The drawer is opened from the rooms screen, one level below the hotel list.
            var drawer = app.Run("tap hotelList 0", "menu home");
            var titles = new[] { "Hotels", "Rooms", "Techs", "Daily Report", "Messages", "Settings" };
            // Every hotel screen and Settings appear in the drawer while signed in.
            Assert.All(titles, t => Assert.Contains("title TextView \"" + t + "\"", drawer));
            Assert.Contains("profile_name TextView \"Terry Walsh\"", drawer);

            // Signed out, the screen left below sign-in still opens Settings, whose drawer is new.
            app.Run("back", "menu menu_signout", "back", "menu home", "tap Settings");
            var signedOut = app.Run("menu home");
            Assert.Contains("title TextView \"Sign in\"", signedOut);
            Assert.Contains("title TextView \"Settings\"", signedOut);
            // Once signed out, the drawer offers only Sign in and Settings.
            Assert.DoesNotContain("\"Hotels\"", signedOut);
            Assert.Contains("== Sign in (SigninView)", app.Run("tap \"Sign in\""));
        }

        [Fact]
        public void SettingsChooseTheMeterFromTheDeviceListAndAServerThatTheRoomsScreenSurvives()
        {
            using var server = new ServerFixture();
            using var app = new DroidApp(server);
            app.Run("tap hotelList 0");

            // Choosing a listed device stores its MAC, not only the name shown on the screen.
            var settings = app.Run("menu menu_settings", "tap connect", "tap \"ChannelMeter 3000\"");
            Assert.Contains("meterName TextView \"ChannelMeter 3000\"", settings);
            Assert.Equal("00:1A:7D:DA:71:13", AppSettings.Instance.MeterMac);
            // The meter IP is written to AppSettings once the settings are saved.
            Assert.Contains("toast: Settings saved", app.Run("type meterIp 10.1.2.3", "tap saveSettings"));
            Assert.Equal("10.1.2.3", AppSettings.Instance.MeterIp);

            // The listed hosts can't be reached here, and no test may call them.
            DroidApp.ShutOffNetwork();
            // Choosing entry 2 switches AppSettings.Host to that server.
            app.Run("select server 2");
            Assert.Equal("svc.service.example", AppSettings.Instance.Host);
            var rooms = app.Run("back");
            Assert.Contains("== Rooms (HotelView)", rooms);
            // The rooms screen falls back to an empty list instead of crashing when the new server
            // can't be reached.
            Assert.Contains("rooms MvxListView 0 row(s)", rooms);
            Assert.DoesNotContain("has stopped", rooms);
        }
    }
}
