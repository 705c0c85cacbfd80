using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Windows.Input;
using Cirrious.CrossCore;
using RalsaLix.Core;
using RalsaLix.Core.Helpers;
using RalsaLix.Core.Models;
using RalsaLix.Core.Services;
using RalsaLix.Core.ViewModels;
using Xunit;

namespace RalsaLix.Tests
{
    /// <summary>
    /// The core's jobs through their view models, against the server stand-in.
    /// </summary>
    public class CoreJobsTests
    {
        private static JsonObject ServerItem(ServerFixture server, string kind, string id)
            => server.Store.List(kind).OfType<JsonObject>().FirstOrDefault(x => (string)x["id"] == id);

        [Fact]
        public void SignsInAndRefusesAWrongPasswordOrAnEmptyField()
        {
            using var server = new ServerFixture();
            var app = new CoreApp(server.Host, signIn: false);
            var vm = app.Load<SigninViewModel>();

            vm.SigninCommand.Execute(null);
            Assert.NotNull(vm.ErrorMessage);

            vm.UserName = "terry@techs.example";
            vm.Password = "wrong";
            vm.SigninCommand.Execute(null);
            CoreApp.WaitUntil(() => vm.ErrorMessage != null && vm.ErrorMessage.Contains("Wrong user name or password"));
            Assert.False(vm.SigninService.IsSignedIn);
            Assert.Empty(app.Shown);

            vm.Password = "fixit42";
            vm.SigninCommand.Execute(null);
            CoreApp.WaitUntil(() => app.Shown.Count == 1);
            Assert.Equal(typeof(HomeViewModel), app.Shown[0].ViewModelType);
            Assert.Contains(vm, app.Closed);
            Assert.Equal("Terry Walsh", AppSettings.Instance.Name);
            Assert.True(vm.SigninService.IsSignedIn);

            new AppStart().Start();
            Assert.Equal(typeof(HomeViewModel), app.Shown.Last().ViewModelType);
            vm.SignoutCommand.Execute(null);
            Assert.False(vm.SigninService.IsSignedIn);
            Assert.Equal(typeof(SigninViewModel), app.Shown.Last().ViewModelType);
        }

        [Fact]
        public void ListsTheHotelsAfterASync()
        {
            using var server = new ServerFixture();
            var app = new CoreApp(server.Host);
            var vm = new HomeViewModel();
            vm.SubscribeEvents();
            vm.Start();

            CoreApp.WaitUntil(() => vm.HotelList.Count == 2);
            Assert.Equal(new[] { "Harbour View Hotel", "Summit Lodge" }, vm.HotelList.Select(x => x.Name));

            vm.ShowHotelCommand.Execute(vm.HotelList[1]);
            Assert.Equal("hotels/2", AppSettings.Instance.CurrentHotelId);
            Assert.Equal(typeof(HotelViewModel), app.Shown.Last().ViewModelType);
        }

        [Fact]
        public void ShowsRoomsByFloorAndByStatus()
        {
            using var server = new ServerFixture();
            var app = new CoreApp(server.Host);
            app.Sync("hotels/1", SyncModes.Force);
            AppSettings.Instance.CurrentHotelId = "hotels/1";
            var vm = app.Load<HotelViewModel>();
            vm.Resume();

            Assert.Equal(new[] { "1st Floor", "3rd Floor", "10th Floor", "All Pending", "All In Progress", "All Completed", "All Issue" }, vm.Floors);
            Assert.Equal("1st Floor", vm.CurrentFloor);
            Assert.Equal(new[] { "101", "102", "103" }, vm.RoomsOnFloor.Select(x => x.RoomNumber));

            vm.CurrentFloor = "All Pending";
            Assert.Equal(new[] { "101", "302", "1001" }, vm.RoomsOnFloor.Select(x => x.RoomNumber));
            Assert.Equal(3, vm.FloorIndex);

            // The chosen floor is kept per hotel for the next visit.
            var again = app.Load<HotelViewModel>();
            again.Resume();
            Assert.Equal("All Pending", again.CurrentFloor);

            vm.ShowRoomCommand.Execute(vm.RoomsOnFloor[1]);
            Assert.Equal("hotels/1/rooms/302", app.Shown.Last().ParameterValues.Data["Id"]);
        }

        [Fact]
        public void ARoomEditMovesItThroughItsStatusesAndReachesTheServer()
        {
            using var server = new ServerFixture();
            var app = new CoreApp(server.Host);
            app.Sync("hotels/1", SyncModes.Force);
            var vm = app.Load<RoomViewModel>(new RoomViewModel.Nav { Id = "hotels/1/rooms/101" });
            vm.SubscribeEvents();
            var info = vm.DynamicViewModels.Single(x => x.Key == "info");
            info.SubscribeEvents();

            info.Json["comments"] = "Cable loose";
            Assert.Equal("Pending", app.Hotels.GetRoom("hotels/1/rooms/101").Status);

            info.Json["picRoomNumber"] = "Images/Photos/ab/101.jpg";
            var room = app.Hotels.GetRoom("hotels/1/rooms/101");
            Assert.Equal("In Progress", room.Status);
            Assert.Equal("Terry Walsh", room.StartedBy);

            info.Json["completed"] = true;
            room = app.Hotels.GetRoom("hotels/1/rooms/101");
            Assert.Equal("Completed", room.Status);
            Assert.Equal("Cable loose", JsonNode.Parse(room.Json)["info"]["comments"].ToString());
            Assert.Single(app.Hotels.GetChangeList());

            app.Sync("hotels/1", SyncModes.Quick);
            var onServer = ServerItem(server, "rooms", "hotels/1/rooms/101");
            Assert.Equal("Completed", (string)onServer["status"]);
            var survey = JsonNode.Parse((string)onServer["json"])["info"];
            Assert.Equal("Cable loose", (string)survey["comments"]);
            Assert.True((bool)survey["completed"]);
            Assert.Empty(app.Hotels.GetChangeList());
        }

        [Fact]
        public void AnIssueRoomLeavesIssueOnlyOnceResolved()
        {
            using var server = new ServerFixture();
            var app = new CoreApp(server.Host);
            app.Sync("hotels/1", SyncModes.Force);
            var vm = app.Load<RoomViewModel>(new RoomViewModel.Nav { Id = "hotels/1/rooms/301" });
            vm.SubscribeEvents();
            var info = vm.DynamicViewModels.Single(x => x.Key == "info");
            info.SubscribeEvents();

            info.Json["completed"] = true;
            Assert.Equal("Issue", app.Hotels.GetRoom("hotels/1/rooms/301").Status);
            info.Json["issueResolved"] = true;
            Assert.Equal("Completed", app.Hotels.GetRoom("hotels/1/rooms/301").Status);
        }

        [Fact]
        public void AddsRoomsFromRangesAndNamesAndRejectsABadRange()
        {
            using var server = new ServerFixture();
            var app = new CoreApp(server.Host);
            app.Sync("hotels/1", SyncModes.Force);
            var vm = app.Load<AddRoomViewModel>(new AddRoomViewModel.Nav { Id = "hotels/1" });
            Assert.Equal(new[] { "", "Guest Room", "Public Area" }, vm.RoomTemplates);

            vm.SaveCommand.Execute(null);
            Assert.Equal("Room Number is required.", vm.Errors["RoomNumber"]);
            Assert.True(vm.TemplateRequiredVisible);

            vm.RoomNumber = "2x-4";
            vm.RoomTemplate = "Guest Room";
            vm.SaveCommand.Execute(null);
            Assert.StartsWith("Invalid syntax", vm.ErrorMessage);
            Assert.Empty(app.Closed);

            vm.RoomNumber = "201-203,Lobby";
            vm.RoomTemplate = "Public Area";
            vm.SaveCommand.Execute(null);
            Assert.Single(app.Closed);
            var rooms = app.Hotels.RoomList("hotels/1");
            Assert.Equal("2nd Floor", rooms.Single(x => x.Id == "hotels/1/rooms/202").Floor);
            Assert.Equal("Public Areas", rooms.Single(x => x.Id == "hotels/1/rooms/Lobby").Floor);
            Assert.Equal(10, rooms.Count);

            app.Sync("hotels/1", SyncModes.Quick);
            Assert.Equal("Pending", (string)ServerItem(server, "rooms", "hotels/1/rooms/203")["status"]);
            Assert.NotNull(ServerItem(server, "rooms", "hotels/1/rooms/Lobby"));
        }

        [Fact]
        public void AddsEditsAndDeletesANote()
        {
            using var server = new ServerFixture();
            var app = new CoreApp(server.Host);
            app.Sync("hotels/1", SyncModes.Force);
            AppSettings.Instance.CurrentHotelId = "hotels/1";
            var report = app.Load<DailyReportViewModel>();
            Assert.Single(report.NotesList);

            report.AddNoteCommand.Execute(null);
            var editor = (EditNoteViewModel)new Cirrious.MvvmCross.ViewModels.MvxViewModelLoader().LoadViewModel(app.Shown.Last());
            editor.Note.Text = "Lobby TV needs a new mount";
            editor.SaveCommand.Execute(null);
            Assert.Equal(2, report.NotesList.Count);
            var note = report.NotesList[0];
            Assert.Equal("Terry Walsh", note.Who);

            report.EditNoteCommand.Execute(note);
            editor = (EditNoteViewModel)new Cirrious.MvvmCross.ViewModels.MvxViewModelLoader().LoadViewModel(app.Shown.Last());
            Assert.Equal("Lobby TV needs a new mount", editor.Note.Text);
            editor.Note.Text = "Lobby TV mounted";
            editor.SaveCommand.Execute(null);
            app.Sync("hotels/1", SyncModes.Quick);
            Assert.Equal("Lobby TV mounted", (string)ServerItem(server, "notes", note.Id)["text"]);

            editor.DeleteCommand.Execute(null);
            Assert.Single(report.NotesList);
            app.Sync("hotels/1", SyncModes.Quick);
            Assert.Null(ServerItem(server, "notes", note.Id));
            Assert.Equal(3, app.Closed.Count);
        }

        [Fact]
        public void AddsAMessageSendsItAndAnotherDeviceFetchesIt()
        {
            using var server = new ServerFixture();
            var app = new CoreApp(server.Host);
            app.Sync("hotels/1", SyncModes.Force);
            AppSettings.Instance.CurrentHotelId = "hotels/1";
            var vm = app.Load<MessagesViewModel>();
            CoreApp.WaitUntil(() => !app.Hotels.IsSyncing);
            Assert.Single(vm.MessagesList);

            vm.Text = "Room 301 needs a new cable";
            vm.AddMessageCommand.Execute(null);
            Assert.Equal("", vm.Text);
            Assert.Equal(2, vm.MessagesList.Count);
            CoreApp.WaitUntil(() => server.Store.List("messages").Count == 2 && server.Store.List("notifications").Count == 1);
            Assert.Equal("Room 301 needs a new cable", (string)server.Store.List("notifications")[0]["text"]);

            var other = new CoreApp(server.Host);
            other.Sync("hotels/1", SyncModes.Force);
            Assert.Contains(other.Hotels.MessagesList("hotels/1"), x => x.Text == "Room 301 needs a new cable");
        }

        [Fact]
        public void ChecksInAndOutAndListsTheTechs()
        {
            using var server = new ServerFixture();
            var app = new CoreApp(server.Host);
            app.Sync("hotels/1", SyncModes.Force);
            AppSettings.Instance.CurrentHotelId = "hotels/1";
            var room = app.Hotels.GetRoom("hotels/1/rooms/101");
            var vm = new CheckInViewModel("hotels/1", room.Id, "Check In/Out", room);
            Assert.Equal("Not checked in", vm.CheckInStatus);

            vm.CheckInCommand.Execute(null);
            Assert.Equal("Check Out", vm.CheckInButtonLabel);
            Assert.True(vm.IsCheckedIn);
            var elsewhere = new CheckInViewModel("hotels/1", "hotels/1/rooms/102", "Check In/Out", app.Hotels.GetRoom("hotels/1/rooms/102"));
            Assert.Equal("You are currently checked in to room 101", elsewhere.CheckInStatus);

            var techs = app.Load<TechsViewModel>();
            Assert.Contains(techs.TechList, x => x.TechName == "Dana Ortiz" && x.Status.StartsWith("Checked in to room 102"));
            Assert.Contains(techs.TechList, x => x.TechName == "Terry Walsh" && x.Status.StartsWith("Checked in to room 101"));

            vm.CheckInCommand.Execute(null);
            Assert.Equal("Check In", vm.CheckInButtonLabel);
            Assert.False(vm.IsCheckedIn);
            app.Sync("hotels/1", SyncModes.Quick);
            var onServer = ServerItem(server, "techs", "hotels/1/techs/terry@techs.example");
            Assert.Null(onServer["checkedIn"]);
            Assert.NotNull(onServer["checkedOut"]);
        }

        [Fact]
        public void SetsDoNotDisturbForTheRoom()
        {
            using var server = new ServerFixture();
            var app = new CoreApp(server.Host);
            app.Sync("hotels/1", SyncModes.Force);
            var vm = app.Load<RoomViewModel>(new RoomViewModel.Nav { Id = "hotels/1/rooms/102" });
            vm.SubscribeEvents();
            app.PickedTime = new TimeSpan(15, 30, 0);

            vm.CheckInViewModel.DndCommand.Execute(null);
            Assert.StartsWith("Do Not Disturb until", vm.CheckInViewModel.DndStatus);
            var json = JsonNode.Parse(app.Hotels.GetRoom("hotels/1/rooms/102").Json);
            Assert.Equal("Terry Walsh", (string)json["dnd"]["techName"]);
        }

        [Fact]
        public void DebugPagesPingAndDeleteARoomChangeAndAChannelScan()
        {
            using var server = new ServerFixture();
            var app = new CoreApp(server.Host);
            app.Sync("hotels/1", SyncModes.Force);

            var status = new DebugStatusViewModel();
            status.PingCommand.Execute(null);
            CoreApp.WaitUntil(() => status.PingResult != null);
            Assert.StartsWith("pong ", status.PingResult);
            Assert.EndsWith("terry@techs.example", status.PingResult);
            status.DebugSyncCommand.Execute(null);
            CoreApp.WaitUntil(() => status.LogView.Contains("Sync: done"));

            var room = app.Hotels.GetRoom("hotels/1/rooms/101");
            app.Hotels.UpdateRoom(room, new Newtonsoft.Json.Linq.JObject { ["info"] = new Newtonsoft.Json.Linq.JObject { ["comments"] = "x" } });
            var changes = new DebugRoomChangeViewModel();
            changes.Subscribe();
            var delete = (ICommand)new CommandToMessageValueConverter().Convert("RalsaLix.Core.RoomChangeDeleteMessage", typeof(ICommand), changes.RoomChangeList[0], null);
            app.ConfirmAnswer = false;
            delete.Execute(null);
            Assert.Single(changes.RoomChangeList);
            app.ConfirmAnswer = true;
            delete.Execute(null);
            Assert.Empty(changes.RoomChangeList);

            var meter = Mvx.Resolve<IMeterService>();
            ((MeterService)meter).AddScan(new ChannelScan { ScanItemId = "hotels/1/rooms/101/meter/devices/signal", Readings = "" });
            var scans = new DebugChannelScanViewModel();
            scans.Subscribe();
            Assert.Single(scans.ChannelScanList);
            ((ICommand)new CommandToMessageValueConverter().Convert("RalsaLix.Core.ChannelScanDeleteMessage", typeof(ICommand), scans.ChannelScanList[0], null)).Execute(null);
            Assert.Empty(scans.ChannelScanList);
            Assert.Empty(meter.GetScans());
        }
    }
}
