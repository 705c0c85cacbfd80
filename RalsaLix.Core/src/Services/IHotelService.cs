/*
 * Contract for the app's hotel data: hotels and their rooms, JSON templates for a room or key,
 * notes, messages, HotelTech check-ins and check-outs, queued room changes and photos, and syncing
 * a hotel with the server. Reads and local edits are synchronous and return plain values or lists.
 * Syncing, notifications, pings and error uploads return tasks, and IsSyncing tells callers
 * whether a sync is under way. LogError is the synchronous counterpart to UploadError and takes no
 * extra text.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RalsaLix.Core.Models;
using Newtonsoft.Json.Linq;

namespace RalsaLix.Core.Services
{
	public interface IHotelService
	{
		IList<Hotel> List();
		Hotel Get(string id);
		IList<HotelRoom> RoomList(string hotelId);
		HotelRoom GetRoom(string id);
		JObject GetTemplate(Hotel hotel, HotelRoom room);
		JObject GetTemplate(Hotel hotel, string key);
		void UpdateRoom(HotelRoom room);
		void UpdateRoom(HotelRoom room, JObject changed);
		void DeleteRoom(string id);
		void AddRoom(HotelRoom room);
		Task Sync(string hotelId, SyncModes mode);
		bool IsSyncing { get; }
		string[] GetAutoCompleteList(string id);
		void AddPhoto(string roomId, string key, string name, string filename);
		HotelTech GetCheckIn(string hotelId, string roomId);
		void CheckInRoom(string hotelId, string roomId);
		void CheckOutRoom(string hotelId, string roomId);
		IList<HotelTech> GetHotelTechs(string hotelId);
		IList<Note> NotesList(string hotelId);
		Note GetNote(string id);
		void SaveNote(Note note);
		void DeleteNote(Note note);
		IList<Message> MessagesList(string hotelId);
		void AddMessage(Message message);
		Task SendNotification(Message message);
		Message AddMessageFromString(string json);
		IList<RoomChange> GetChangeList();
		void DeleteRoomChange(string id);
		void UpdateRoomChange(RoomChange roomChange);
		IList<PhotoQueue> GetPhotoQueue();
		Task<string> SendPing();
		Task UploadError(Exception exception, string text);
		void LogError(Exception exception);
	}
}
