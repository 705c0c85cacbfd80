using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Community.Plugins.Sqlite;
using Cirrious.MvvmCross.Plugins.File;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using RalsaLix.Core.Helpers;
using RalsaLix.Core.Models;
using RalsaLix.Core.Services.Messages;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace RalsaLix.Core.Services
{
	/// <summary>
	/// The hotel data in hotel.db (the file MeterService opens), the templates and lists under
	/// the file store, and the sync that sends what is queued and fetches what the screens show.
	/// Every change a screen shows is announced through the messenger.
	/// </summary>
	public class HotelService : IHotelService
	{
		private static readonly JsonSerializer CamelCase = JsonSerializer.Create(new JsonSerializerSettings
		{
			ContractResolver = new CamelCasePropertyNamesContractResolver()
		});

		private readonly ISQLiteConnectionFactory _factory;
		private readonly IMvxFileStore _fileStore;
		private readonly IMvxMessenger _messenger;
		private readonly ISimpleRestService _restService;
		private readonly DataStore _dataStore;
		private readonly Dictionary<string, string> _messageEtags = new Dictionary<string, string>();
		private readonly Dictionary<string, DateTime> _lastFetch = new Dictionary<string, DateTime>();
		private int _isSyncing;

		public HotelService(ISQLiteConnectionFactory factory, IMvxFileStore fileStore, IMvxMessenger messenger, ISimpleRestService restService)
		{
			_factory = factory;
			_fileStore = fileStore;
			_messenger = messenger;
			_restService = restService;
			_dataStore = new DataStore(InitConnection);
			// The tables are made at once, so MeterService finds ChannelScan whichever opens first.
			using (_dataStore.OpenConnection())
			{
			}
		}

		private ISQLiteConnection InitConnection(bool initSchema)
		{
			var fileName = _fileStore.PathCombine(AppSettings.Instance.Host, "hotel.db");
			// Another server chosen in the settings has a database of its own, made on its first use.
			initSchema = initSchema || !_fileStore.Exists(fileName);
			if (initSchema)
				_fileStore.EnsureFolderExists(AppSettings.Instance.Host);

			var connection = _factory.Create(fileName);
			if (initSchema)
			{
				connection.CreateTable<Hotel>();
				connection.CreateTable<HotelRoom>();
				connection.CreateTable<HotelTech>();
				connection.CreateTable<Note>();
				connection.CreateTable<Message>();
				connection.CreateTable<RoomChange>();
				connection.CreateTable<PhotoQueue>();
				connection.CreateTable<ChannelScan>();
			}
			return connection;
		}

		/// <summary>
		/// Changes are announced on the main thread, so a screen that is starting has subscribed
		/// by the time they arrive.
		/// </summary>
		private void Announce(MvxMessage message)
		{
			IMvxMainThreadDispatcher dispatcher;
			if (Mvx.TryResolve(out dispatcher))
				dispatcher.RequestMainThreadAction(() => _messenger.Publish(message));
			else
				_messenger.Publish(message);
		}

		private T Query<T>(Func<ISQLiteConnection, T> query)
		{
			using (var connection = _dataStore.OpenConnection())
				return query(connection);
		}

		#region Hotels and rooms

		public IList<Hotel> List()
		{
			return Query(c => c.Table<Hotel>().OrderBy(x => x.Name).ToList());
		}

		public Hotel Get(string id)
		{
			return id == null ? null : Query(c => c.Find<Hotel>(id));
		}

		public IList<HotelRoom> RoomList(string hotelId)
		{
			return Query(c => c.Table<HotelRoom>().Where(x => x.HotelId == hotelId).ToList());
		}

		public HotelRoom GetRoom(string id)
		{
			return id == null ? null : Query(c => c.Find<HotelRoom>(id));
		}

		public JObject GetTemplate(Hotel hotel, HotelRoom room)
		{
			return GetTemplate(hotel, room.RoomTemplate);
		}

		/// <summary>
		/// Templates/&lt;client&gt;/&lt;key&gt; as the last sync stored it; empty when it is not there.
		/// </summary>
		public JObject GetTemplate(Hotel hotel, string key)
		{
			string json;
			if (key == null || !_fileStore.TryReadTextFile("Templates/" + hotel.Client + "/" + key, out json))
				return new JObject();
			return JObject.Parse(json);
		}

		public void UpdateRoom(HotelRoom room)
		{
			Query(c => c.InsertOrReplace(room));
			Announce(new RoomsChangedMessage(this));
		}

		public void DeleteRoom(string id)
		{
			Query(c => c.Execute("delete from HotelRoom where Id = ?", id));
			Announce(new RoomsChangedMessage(this));
		}

		/// <summary>
		/// Saves the room and queues its change: the room's fields and, under "changes", every
		/// changed part since the last sync merged together.
		/// </summary>
		public void UpdateRoom(HotelRoom room, JObject changed)
		{
			Query(c =>
			{
				c.InsertOrReplace(room);
				var roomChange = c.Find<RoomChange>(room.Id) ?? new RoomChange { Id = room.Id, HotelId = room.HotelId };
				var changes = roomChange.Json == null ? new JObject() : (JObject)JObject.Parse(roomChange.Json)["changes"];
				changes.Merge(changed);
				var json = ToServerJson(room);
				json.Remove("json");
				json["changes"] = changes;
				roomChange.Json = json.ToString(Formatting.None);
				return c.InsertOrReplace(roomChange);
			});
			Announce(new RoomsChangedMessage(this));
		}

		public void AddRoom(HotelRoom room)
		{
			Query(c =>
			{
				c.Insert(room);
				return c.InsertOrReplace(new RoomChange
				{
					Id = room.Id,
					HotelId = room.HotelId,
					NewJson = ToServerJson(room).ToString(Formatting.None)
				});
			});
			Announce(new RoomsChangedMessage(this));
		}

		private static JObject ToServerJson(object item)
		{
			return JObject.FromObject(item, CamelCase);
		}

		/// <summary>
		/// id is "&lt;hotel id&gt;/autocomplete/&lt;list&gt;"; a list the last sync did not bring is empty.
		/// </summary>
		public string[] GetAutoCompleteList(string id)
		{
			string json;
			return _fileStore.TryReadTextFile(id + ".json", out json)
				? JsonConvert.DeserializeObject<string[]>(json)
				: new string[0];
		}

		public void AddPhoto(string roomId, string key, string name, string filename)
		{
			Query(c => c.Insert(new PhotoQueue { RoomId = roomId, Key = key, Name = name, Filename = filename }));
		}

		#endregion

		#region Techs, notes and messages

		private static string TechId(string hotelId)
		{
			return hotelId + "/techs/" + AppSettings.Instance.UserName;
		}

		/// <summary>
		/// The signed-in technician's record in the hotel, whichever room it names.
		/// </summary>
		public HotelTech GetCheckIn(string hotelId, string roomId)
		{
			return Query(c => c.Find<HotelTech>(TechId(hotelId)));
		}

		public void CheckInRoom(string hotelId, string roomId)
		{
			SaveCheckIn(hotelId, roomId, DateTime.UtcNow, null);
		}

		public void CheckOutRoom(string hotelId, string roomId)
		{
			SaveCheckIn(hotelId, roomId, null, DateTime.UtcNow);
		}

		private void SaveCheckIn(string hotelId, string roomId, DateTime? checkedIn, DateTime? checkedOut)
		{
			Query(c => c.InsertOrReplace(new HotelTech
			{
				Id = TechId(hotelId),
				HotelId = hotelId,
				Email = AppSettings.Instance.UserName,
				TechName = AppSettings.Instance.Name,
				RoomId = roomId,
				CheckedIn = checkedIn,
				CheckedOut = checkedOut
			}));
		}

		public IList<HotelTech> GetHotelTechs(string hotelId)
		{
			return Query(c => c.Table<HotelTech>().Where(x => x.HotelId == hotelId).OrderBy(x => x.TechName).ToList());
		}

		public IList<Note> NotesList(string hotelId)
		{
			return Query(c => c.Table<Note>().Where(x => x.HotelId == hotelId && !x.IsDeleted)
				.OrderByDescending(x => x.ModifiedDateTimeUtc).ToList());
		}

		public Note GetNote(string id)
		{
			return id == null ? null : Query(c => c.Find<Note>(id));
		}

		public void SaveNote(Note note)
		{
			note.Id = note.Id ?? Guid.NewGuid().ToString("D");
			note.IsSynced = false;
			Query(c => c.InsertOrReplace(note));
			Announce(new NotesChangedMessage(this));
		}

		/// <summary>
		/// The note is hidden at once and removed once the server has been told.
		/// </summary>
		public void DeleteNote(Note note)
		{
			if (note.Id == null)
				return;
			note.IsDeleted = true;
			note.IsSynced = false;
			Query(c => c.InsertOrReplace(note));
			Announce(new NotesChangedMessage(this));
		}

		public IList<Message> MessagesList(string hotelId)
		{
			return Query(c => c.Table<Message>().Where(x => x.HotelId == hotelId).OrderBy(x => x.SentDateTime).ToList());
		}

		/// <summary>
		/// Stores the message and sends it at once.
		/// </summary>
		public void AddMessage(Message message)
		{
			message.Id = message.Id ?? Guid.NewGuid().ToString("D");
			message.IsSynced = false;
			Query(c => c.InsertOrReplace(message));
			Announce(new MessagesChangedMessage(this));
			Sync(message.HotelId, SyncModes.Quick);
		}

		/// <summary>
		/// A message that arrived by push: it is the server's already.
		/// </summary>
		public Message AddMessageFromString(string json)
		{
			var message = JsonConvert.DeserializeObject<Message>(json);
			message.IsSynced = true;
			Query(c => c.InsertOrReplace(message));
			Announce(new MessagesChangedMessage(this));
			return message;
		}

		/// <summary>
		/// Asks the server to push the message to the hotel's other devices.
		/// </summary>
		public Task SendNotification(Message message)
		{
			return _restService.PostAsync("/Api/SendNotification", new FormUrlEncodedContent(new Dictionary<string, string>
			{
				{ "id", message.Id },
				{ "from", message.SenderEmail },
				{ "text", message.Text },
				{ "tag", message.HotelId }
			}));
		}

		#endregion

		#region Debug

		public IList<RoomChange> GetChangeList()
		{
			return Query(c => c.Table<RoomChange>().ToList());
		}

		public void DeleteRoomChange(string id)
		{
			Query(c => c.Execute("delete from RoomChange where Id = ?", id));
		}

		public void UpdateRoomChange(RoomChange roomChange)
		{
			Query(c => c.InsertOrReplace(roomChange));
		}

		public IList<PhotoQueue> GetPhotoQueue()
		{
			return Query(c => c.Table<PhotoQueue>().ToList());
		}

		public Task<string> SendPing()
		{
			return _restService.GetAsync<string>("/Api/Ping");
		}

		public Task UploadError(Exception exception, string text)
		{
			return _restService.PostAsync<JToken>("/Api/Errors", new
			{
				userName = AppSettings.Instance.UserName,
				error = exception == null ? null : exception.ToString(),
				text
			});
		}

		public void LogError(Exception exception)
		{
			Mvx.Error("Unhandled exception: " + exception);
		}

		#endregion

		#region Sync

		public bool IsSyncing
		{
			get { return _isSyncing == 1; }
		}

		/// <summary>
		/// Sends what is queued; then, but for Quick, fetches the hotels and, for a hotel id, what
		/// its screens show. Normal skips the fetch when the same hotel was fetched in the last
		/// minute; Force fetches whatever ran before. A sync that starts while one runs does nothing.
		/// </summary>
		public async Task Sync(string hotelId, SyncModes mode)
		{
			if (Interlocked.Exchange(ref _isSyncing, 1) == 1)
				return;
			Mvx.Trace("Sync: " + hotelId + " " + mode);
			Announce(new SyncStartedMessage(this));
			try
			{
				await SendQueued().ConfigureAwait(false);

				DateTime last;
				var key = hotelId ?? "";
				if (mode == SyncModes.Quick
					|| (mode == SyncModes.Normal && _lastFetch.TryGetValue(key, out last) && DateTime.UtcNow - last < TimeSpan.FromMinutes(1)))
					return;
				await Fetch(hotelId).ConfigureAwait(false);
				_lastFetch[key] = DateTime.UtcNow;
			}
			catch (Exception ex)
			{
				Mvx.Error("Sync failed: " + ex.Message);
			}
			finally
			{
				_isSyncing = 0;
				Mvx.Trace("Sync: done");
				Announce(new SyncCompletedMessage(this));
			}
		}

		private async Task SendQueued()
		{
			var roomChanges = GetChangeList();
			if (roomChanges.Count > 0)
			{
				await _restService.PostAsync<JToken>("/Api/RoomChanges", roomChanges.Select(x => new
				{
					id = x.Id,
					hotelId = x.HotelId,
					json = x.Json == null ? null : JObject.Parse(x.Json),
					newJson = x.NewJson == null ? null : JObject.Parse(x.NewJson)
				})).ConfigureAwait(false);
				// A change edited meanwhile stays queued.
				foreach (var sent in roomChanges)
					Query(c => c.Execute("delete from RoomChange where Id = ? and Json is ? and NewJson is ?", sent.Id, sent.Json, sent.NewJson));
			}

			foreach (var photo in GetPhotoQueue())
			{
				if (_fileStore.Exists(photo.Filename))
				{
					await _restService.PostAsync<JToken>("/Api/Photos", new
					{
						photo.RoomId,
						photo.Key,
						photo.Name,
						photo.Filename,
						data = Convert.ToBase64String(System.IO.File.ReadAllBytes(_fileStore.NativePath(photo.Filename)))
					}).ConfigureAwait(false);
				}
				else
				{
					Mvx.Warning("Photo file is missing: " + photo.Filename);
				}
				Query(c => c.Delete(photo));
			}

			var techs = Query(c => c.Table<HotelTech>().Where(x => !x.IsSynced).ToList());
			if (techs.Count > 0)
			{
				await _restService.PostAsync<JToken>("/Api/Techs", techs).ConfigureAwait(false);
				foreach (var tech in techs)
					Query(c => c.Execute("update HotelTech set IsSynced = 1 where Id = ? and CheckedIn is ? and CheckedOut is ?", tech.Id, tech.CheckedIn, tech.CheckedOut));
			}

			var notes = Query(c => c.Table<Note>().Where(x => !x.IsSynced).ToList());
			if (notes.Count > 0)
			{
				await _restService.PostAsync<JToken>("/Api/Notes", notes).ConfigureAwait(false);
				foreach (var note in notes)
				{
					if (note.IsDeleted)
						Query(c => c.Execute("delete from Note where Id = ? and IsDeleted = 1", note.Id));
					else
						Query(c => c.Execute("update Note set IsSynced = 1 where Id = ? and ModifiedDateTimeUtc = ?", note.Id, note.ModifiedDateTimeUtc));
				}
			}

			var messages = Query(c => c.Table<Message>().Where(x => !x.IsSynced).ToList());
			if (messages.Count > 0)
			{
				await _restService.PostAsync<JToken>("/Api/Messages", messages).ConfigureAwait(false);
				foreach (var message in messages)
					Query(c => c.Execute("update Message set IsSynced = 1 where Id = ?", message.Id));
			}

			var scans = Query(c => c.Table<ChannelScan>().Where(x => !x.IsSynced).ToList());
			if (scans.Count > 0)
			{
				await _restService.PostAsync<JToken>("/Api/Scans", scans).ConfigureAwait(false);
				// A scan that got another reading meanwhile is sent again next time.
				foreach (var scan in scans)
					Query(c => c.Execute("update ChannelScan set IsSynced = 1 where Id = ? and Readings is ?", scan.Id, scan.Readings));
			}
		}

		private async Task Fetch(string hotelId)
		{
			var hotels = await _restService.GetAsync<List<Hotel>>("/Api/Hotels").ConfigureAwait(false);
			Query(c =>
			{
				c.Execute("delete from Hotel");
				hotels.ForEach(x => c.Insert(x));
				return hotels.Count;
			});
			Announce(new HotelsChangedMessage(this));

			var hotel = Get(hotelId);
			if (hotel == null)
				return;
			var query = "?hotelId=" + Uri.EscapeDataString(hotelId);

			var templates = await _restService.GetAsync<Dictionary<string, string>>("/Api/Templates?client=" + Uri.EscapeDataString(hotel.Client)).ConfigureAwait(false);
			_fileStore.EnsureFolderExists("Templates/" + hotel.Client);
			foreach (var template in templates)
				_fileStore.WriteFile("Templates/" + hotel.Client + "/" + template.Key, template.Value);

			var lists = await _restService.GetAsync<Dictionary<string, string[]>>("/Api/AutoComplete" + query).ConfigureAwait(false);
			_fileStore.EnsureFolderExists(hotelId + "/autocomplete");
			foreach (var list in lists)
				_fileStore.WriteFile(hotelId + "/autocomplete/" + list.Key + ".json", JsonConvert.SerializeObject(list.Value));

			// Rows with changes not yet sent keep the local version.
			var rooms = await _restService.GetAsync<List<HotelRoom>>("/Api/Rooms" + query).ConfigureAwait(false);
			Query(c =>
			{
				foreach (var room in rooms.Where(x => c.Find<RoomChange>(x.Id) == null))
					c.InsertOrReplace(room);
				return rooms.Count;
			});
			Announce(new RoomsChangedMessage(this));

			var techs = await _restService.GetAsync<List<HotelTech>>("/Api/Techs" + query).ConfigureAwait(false);
			SaveFetched(techs, x => x.IsSynced = true, (c, x) => c.Find<HotelTech>(x.Id), x => x.IsSynced);

			var notes = await _restService.GetAsync<List<Note>>("/Api/Notes" + query).ConfigureAwait(false);
			SaveFetched(notes, x => x.IsSynced = true, (c, x) => c.Find<Note>(x.Id), x => x.IsSynced);
			// A synced note the server no longer holds was deleted there; unsynced ones stay.
			var noteIds = notes.Select(x => x.Id).ToList();
			Query(c =>
			{
				foreach (var gone in c.Table<Note>().Where(x => x.HotelId == hotelId && x.IsSynced).ToList().Where(x => !noteIds.Contains(x.Id)))
					c.Execute("delete from Note where Id = ?", gone.Id);
				return 0;
			});
			Announce(new NotesChangedMessage(this));

			string etag;
			_messageEtags.TryGetValue(hotelId, out etag);
			var response = await _restService.GetAsync<GetMessagesResponse>("/Api/Messages" + query + "&etag=" + Uri.EscapeDataString(etag ?? "")).ConfigureAwait(false);
			SaveFetched(response.Updates, x => x.IsSynced = true, (c, x) => c.Find<Message>(x.Id), x => x.IsSynced);
			_messageEtags[hotelId] = response.Etag;
			Announce(new MessagesChangedMessage(this));
		}

		/// <summary>
		/// Stores what the server sent, but for rows changed here and not yet sent.
		/// </summary>
		private void SaveFetched<T>(IList<T> items, Action<T> markSynced, Func<ISQLiteConnection, T, T> findLocal, Func<T, bool> isSynced) where T : class
		{
			Query(c =>
			{
				foreach (var item in items)
				{
					var local = findLocal(c, item);
					if (local != null && !isSynced(local))
						continue;
					markSynced(item);
					c.InsertOrReplace(item);
				}
				return items.Count;
			});
		}

		#endregion
	}
}
