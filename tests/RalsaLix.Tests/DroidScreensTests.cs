using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Cirrious.CrossCore;
using RalsaLix.Core.Services;
using RalsaLix.Droid.Views;
using Xunit;

namespace RalsaLix.Tests
{
    /// <summary>
    /// Screen-level jobs of the Droid part, on the Android stand-in through the real Setup.
    /// </summary>
    public class DroidScreensTests
    {
        [Fact]
        public void TheRoomScreenBuildsATabFromTheTemplateAndTypingReachesTheStoredRoom()
        {
            using var server = new ServerFixture();
            using var app = new DroidApp(server);
            var screen = app.Run("tap hotelList 0", "select floors 0", "tap rooms 0");

            Assert.Contains("roomPages ViewPager page 0 of [Room | Devices | Check In/Out]", screen);
            Assert.Contains("AutoCompleteTextView \"\" (TV Model)", screen);
            Assert.Contains("Spinner \"\" of [ | No Signal | Remote Missing | Damaged Cable]", screen);
            Assert.Contains("Switch \"Completed\" off", screen);
            var comments = AndroidHost.CurrentActivity.ContentView.Descendants().OfType<EditText>().Single(x => x.Hint == "Comments");
            comments.Text = "Cable loose";

            var room = Mvx.Resolve<IHotelService>().GetRoom("hotels/1/rooms/101");
            Assert.Equal("Cable loose", (string)JsonNode.Parse(room.Json)["info"]["comments"]);
            Assert.Contains(Mvx.Resolve<IHotelService>().GetChangeList(), x => x.Id == room.Id);
        }

        [Fact]
        public void TheDrawerListsSignInWhenSignedOutAndTheHotelScreensWhenSignedIn()
        {
            using var server = new ServerFixture();
            using (var signedIn = new DroidApp(server))
            {
                var drawer = signedIn.Run("tap hotelList 0", "menu home");
                var titles = new[] { "Hotels", "Rooms", "Techs", "Daily Report", "Messages", "Settings" };
                Assert.All(titles, t => Assert.Contains("title TextView \"" + t + "\"", drawer));
                Assert.Contains("profile_name TextView \"Terry Walsh\"", drawer);

                Assert.Contains("Dana Ortiz | Checked in to room 102", signedIn.Run("tap Techs"));
            }

            using var signedOut = new DroidApp(server, signIn: false);
            AndroidHost.Application.StartActivity(new Intent(AndroidHost.Application, typeof(SettingsView)));
            AndroidHost.Settle();
            var screen = signedOut.Run("menu home");
            Assert.Contains("title TextView \"Sign in\"", screen);
            Assert.Contains("title TextView \"Settings\"", screen);
            Assert.DoesNotContain("\"Hotels\"", screen);
            var after = signedOut.Run("tap \"Sign in\"");
            Assert.Contains("== Sign in (SigninView)", after);
        }

        [Fact]
        public void ThePhotoControlShowsThePictureTheGalleryAnswerNames()
        {
            using var server = new ServerFixture();
            using var app = new DroidApp(server);
            var picture = Path.Combine(app.Folder, "picked.jpg");
            using (var file = File.Create(picture))
                new Bitmap(2048, 1536).Compress(Bitmap.CompressFormat.Jpeg, 90, file);

            var asked = app.Run("tap hotelList 0", "select floors 0", "tap rooms 0", "tap galleryButton");
            Assert.Contains("asks: Gallery", asked);
            var screen = app.Run("answer " + picture);

            // The 120dp x 90dp view is 360x270 px; BitmapHelper's factor 5 decodes at 4.
            Assert.Contains("imageView ImageView picture 512x384", screen);
            var stored = (string)JsonNode.Parse(Mvx.Resolve<IHotelService>().GetRoom("hotels/1/rooms/101").Json)["info"]["picRoomNumber"];
            Assert.StartsWith("Images/Photos/", stored);
            Assert.Equal("In Progress", Mvx.Resolve<IHotelService>().GetRoom("hotels/1/rooms/101").Status);
            Assert.Contains("== Picture (PictureView)", app.Run("tap imageView"));
        }
    }
}
