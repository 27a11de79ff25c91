/*
 * Keeps the list of save slots and reads and writes each save as a zip archive holding meta.json,
 * the slot's SaveSlotData, and savedata.json, the full SaveState. The first Awake while the static
 * Slots list is null fills it from packaged archives and from the .sav files in Game.SavePath, and
 * adds an in-memory autosave entry when none was found. Saving runs SaveToSlot, which copies
 * fields from Game.State into the slot, then SaveToFile. Loading runs LoadStateFromSlotData and
 * LoadStateFromZipArchive, cleans the state in SanitizeState and passes it to Loading. Static
 * LastSaveDate and LastSaveScene are shared by every instance and set on save and load.
 */
using UnityEngine;
using System.Collections;
using System.IO.Compression;
using System.IO;
using System;
using System.Collections.Generic;
using Unity.Cloud.UserReporting;
using System.Threading;
using System.Linq;
using System.Globalization;
using Melnelin;


namespace Melnelin
{
	/// <summary>
	/// Slot metadata written to meta.json; the JsonIgnore members are filled in after reading, from
	/// the file name or the packaged asset entry, and are never written.
	/// </summary>
	[Serializable]
	public class SaveSlotData
	{
		public string NextScene;
		public string NextScenePortal;
		public string Title;
		public string Description;
		
		/// <summary>
		/// UTC time in SaveDateFormat; its fixed-width digits make the string comparison in
		/// LoadSlots sort saves by time, and GetAgoString parses it back.
		/// </summary>
		public string Date;
		public string Version;
		
		// The version of the save itself, so we can update old saves if need be
		public string SaveVersion;
		
		/// <summary>
		/// SaveToSlot stores Time rounded to two decimals (12.3456 becomes 12.35) and Playtime
		/// rounded to a whole number.
		/// </summary>
		public float Time;
		public float Playtime;
		
		// Volatile, don't serialize.
		[Newtonsoft.Json.JsonIgnore]
		public bool Builtin;
		[Newtonsoft.Json.JsonIgnore]
		public string Caption { get; set; }
		[Newtonsoft.Json.JsonIgnore]
		public string FileName { get; set; }
	}
	
	public class SaveGame : MonoBehaviour
	{
		/// <summary>
		/// Packaged save archives; LoadSlots reads their metadata, and LoadStateFromSlotData finds
		/// the same asset again by matching its name to FileName.
		/// </summary>
		public BuiltinSaveSO BuiltinSaves;
		/// <summary>
		/// While Game.State has this token, GetSaveBlocker refuses saving with the controls
		/// message.
		/// </summary>
		readonly string TokenManualSaveOff = "manualSaveOff";
		
		// constants
		
		const int HeaderLength = 1000;
		
		/// <summary>
		/// LoadSlots drops disk saves whose SaveVersion differs unless ignoreVersion is set, and
		/// drops mismatched packaged saves in every case.
		/// </summary>
		const string CurrentSaveVersion = "3";
		
		// public variables
		public static string LastSaveDate;
		public static string LastSaveScene;
		/// <summary>
		/// Null until the first Awake fills it; being static, later instances reuse the same list.
		/// Packaged saves come first, then disk saves oldest to newest, with a newly created
		/// autosave placed at index 0.
		/// </summary>
		public static List<SaveSlotData> Slots = null;
		public static SaveSlotData Autosave;

		/// <summary>
		/// Fourteen fixed-width digits from year down to seconds, so ordinal and chronological
		/// order agree; also the timestamp in new slot file names.
		/// </summary>
		const string SaveDateFormat = "yyyyMMddHHmmss";
		
		
		void Awake()
		{
			// Only the first instance loads; later ones keep the existing Slots and Autosave.
			if (Slots == null)
			{
				Slots = LoadSlots(BuiltinSaves);
				Autosave = Slots.Find(x=>x.FileName == "autosave.sav");
				
				// With no autosave on disk the entry exists only in memory with a null NextScene,
				// so HasAutoSave stays false until SaveAuto writes it.
				if (Autosave == null)
				{
					Autosave = new SaveSlotData();
					Autosave.FileName = "autosave.sav";
					Autosave.SaveVersion = CurrentSaveVersion;
					Slots.Insert(0, Autosave);
					Debug.Log("Creating new autosave...");
				}
				
				Debug.Log("FOUND SLOTS: " + Slots.Count);
			}
		}

		/// <summary>
		/// Always true, so packaged saves are gated only by null checks and, in HasAnySave, by
		/// DebugMenu.BUILTIN_SAVES.
		/// </summary>
		public static bool AllowBuiltinSaves()
		{
			return true;
		}

		/// <summary>
		/// Opens the packaged archive from the asset's bytes in memory and reads only meta.json;
		/// Builtin tells LoadStateFromSlotData to read from the asset rather than disk. FileName
		/// and Caption are left for LoadSlots to set.
		/// </summary>
		public static SaveSlotData LoadBuiltinSlot(TextAsset saveFile)
		{
			SaveSlotData res = null;
			using (MemoryStream stream = new MemoryStream(saveFile.bytes))
			using (ZipArchive archive = new ZipArchive(stream))
			{
				res = ParseSlotFromZip(archive);
				res.Builtin = true;
			}
			return res;
		}

		//Special recovery handling for when users on the Steam build get broken
		//By the original save convention. 
		static void SteamCompatibilityPull()
		{
			// Runs on every LoadSlots call; a file is copied into Game.SavePath only when no file
			// of that name is there, so files already present are never overwritten.
			string dir = Game.SavePathDefault;
			
			if (!System.IO.Directory.Exists(dir))
			{
				Debug.Log("No compatibility dir " + dir);
				return;
			}

			// Top-level files only, of every extension; an error on one file is logged and the
			// loop goes on.
			IEnumerable<string> filePaths = System.IO.Directory.EnumerateFiles(dir);

			foreach (string pathOriginal in filePaths)
			{
				try
				{
					string filename = Path.GetFileName(pathOriginal);
					string pathReplicated = Path.Combine(Game.SavePath, filename);

					if (!System.IO.File.Exists(pathReplicated))
					{
						Debug.Log("Copying " + pathOriginal + " to " + pathReplicated);
						System.IO.File.Copy(pathOriginal, pathReplicated);
					}
				}
				catch (Exception e)
				{
					Debug.Log("" + e);
				}
			}
		}
		
		/// <summary>
		/// Builds the slot list: packaged saves of the current version, then every readable .sav
		/// file in Game.SavePath, sorted oldest to newest by Date. ignoreVersion affects disk saves
		/// only.
		/// </summary>
		public static List<SaveSlotData> LoadSlots(BuiltinSaveSO builtinSlots, bool ignoreVersion = false)
		{
			List<SaveSlotData> list = new List<SaveSlotData>();
			
			if (builtinSlots != null && AllowBuiltinSaves())
			{
				foreach (var builtin in builtinSlots.Slots)
				{
					// Entries with no assigned asset are skipped.
					if (builtin.file == null) continue;
					SaveSlotData slot = LoadBuiltinSlot(builtin.file);

					if (slot.SaveVersion != CurrentSaveVersion)
					{
						Debug.Log("Skipped legacy builtin save " + builtin.file.name + " v " + slot.SaveVersion + " current " + CurrentSaveVersion);
						continue;
					}
					
					slot.FileName = builtin.file.name;
					slot.Caption = builtin.caption;
					list.Add(slot);
				}
			}

			// Runs before the scan so files it copies show up in this same listing.
			SteamCompatibilityPull();
			
			IEnumerable<string> filePaths = Directory.EnumerateFiles(Game.SavePath);
			List<string> filtered = new List<string>();
			if (filePaths != null)filtered.AddRange(filePaths);

			// Keeps .sav files but drops any path ending with the settings file name, so the
			// settings file is never read as a save.
			filtered = filtered.FindAll( x => x.EndsWith(".sav")
				                                  && !x.EndsWith(Settings.SettingsFilename));

			var discoveredSaves = new List<SaveSlotData>();
		
			foreach (string path in filtered)
			{
				try
				{
					// Any failure for one file, such as a bad archive, a missing meta.json or
					// invalid JSON, skips that file with a warning and leaves the others.
					using (ZipArchive archive = ZipFile.Open(path, ZipArchiveMode.Read))
					{
						var slot = ParseSlotFromZip(archive);
						slot.FileName = Path.GetFileName(path);
						
						// The continue still disposes the archive, since it leaves the using
						// block.
						if (!ignoreVersion && slot.SaveVersion != CurrentSaveVersion)
						{
							Debug.Log("Skipped legacy save " + slot.FileName + " v " + slot.SaveVersion + " current " + CurrentSaveVersion);
							continue;
						}
						
						discoveredSaves.Add(slot);
					}
				}
				catch (Exception e)
				{
					Debug.LogWarning("Invalid save file skipped: " + path + " - " + e);
				}				
			}
			
			// oldest to newest
			discoveredSaves.Sort((x,y)=> x.Date.CompareTo(y.Date));
			// Disk saves go after the packaged ones already in list.
			list.AddRange(discoveredSaves);

			return list;
		}

		/// <summary>
		/// Reads only meta.json, leaving savedata.json untouched while listing. A missing entry
		/// makes GetEntry return null and Open throw; LoadSlots catches that per file, while
		/// LoadBuiltinSlot lets it propagate.
		/// </summary>
		static SaveSlotData ParseSlotFromZip(ZipArchive archive)
		{
			SaveSlotData res = null;
			using (StreamReader reader = new StreamReader(archive.GetEntry("meta.json").Open()))
			{
				res = Newtonsoft.Json.JsonConvert.DeserializeObject<SaveSlotData>(reader.ReadToEnd());
			}
			return res;
		}

		/// <summary>
		/// From here on each user report gets state and log attachments via OnReportCreated.
		/// </summary>
		void Start()
		{
			Game.Report.OnReportCreated += OnReportCreated;
		}
		
		public void SaveAuto()
		{
			Debug.Log("AUTOSAVE...");
			// Writes through the shared Autosave entry, so autosave.sav is rewritten in place and
			// Slots keeps a single autosave item.
			SaveToSlot(Autosave);
		}
		
		/// <summary>
		/// Names the file from the UTC time, as save_ followed by the 14 timestamp digits and .sav,
		/// and adds the slot to Slots before writing it.
		/// </summary>
		public SaveSlotData SaveToNewSlot()
		{
			string date = DateTime.UtcNow.ToString(SaveDateFormat);
			string filename = "save_" + date + ".sav";
			
			SaveSlotData newSlot = new SaveSlotData();
			
			newSlot.FileName = filename;
			newSlot.SaveVersion = CurrentSaveVersion;
			Slots.Add(newSlot);
			SaveToSlot(newSlot);
			return newSlot;
		}

		public void SaveToMarkedSlot(string filename, string title)
		{
			string date = DateTime.UtcNow.ToString(SaveDateFormat);
			
			SaveSlotData newSlot = new SaveSlotData();
			
			newSlot.FileName = filename;
			newSlot.Title = title;
			newSlot.SaveVersion = CurrentSaveVersion;
			// Drops any list entry with the same file name first, so saving to a marked slot again
			// leaves one entry, which carries the given Title.
			Slots.RemoveAll(x => x.FileName == filename);
			Slots.Add(newSlot);
			SaveToSlot(newSlot);
		}
		
		public string SaveToSlot(SaveSlotData slot)
		{
			// Called first so Game.State holds the room to resume in before NextScene and
			// NextScenePortal are copied from it.
			Game.State.SaveNextRoom();
			var state = Game.State;
			slot.Date = DateTime.UtcNow.ToString(SaveDateFormat);
			slot.NextScene = state.NextScene;
			slot.NextScenePortal = state.NextScenePortal;
			slot.Version = Game.BUILD_VERSION;
			slot.Time = (float)Math.Round(state.Time, 2);
			slot.Playtime = Mathf.Round(state.Playtime);
			slot.Description = state.Task;
			// Returns the savedata.json text; LastSaveDate and LastSaveScene change only after the
			// write returns.
			var dataOut = SaveToFile(slot, Game.State, slot.FileName);
			
			LastSaveDate = slot.Date;
			LastSaveScene = state.NextScene;

			return dataOut;
		}

		public void LoadAuto(bool tapeAnimation = true)
		{
			LoadSlot(Autosave, tapeAnimation);
		}
		
		/// <summary>
		/// Reads and cleans the state first, then records the slot's date and scene and hands the
		/// state to Loading.LoadFromSlot with the tapeAnimation flag.
		/// </summary>
		public void LoadSlot(SaveSlotData slot, bool tapeAnimation = true)
		{
			var state = LoadStateFromSlotData(slot);
			
			LastSaveDate = slot.Date;
			LastSaveScene = slot.NextScene;
			
			Loading.LoadFromSlot(state, tapeAnimation);
		}
		
		/// <summary>
		/// Loads a raw SaveState JSON string with the same cleanup as files and without the tape
		/// animation; LastSaveDate is left as it was.
		/// </summary>
		public void LoadJson(string json)
		{
			var state = Newtonsoft.Json.JsonConvert.DeserializeObject<SaveState>(json);
			SanitizeState(state);
			
			LastSaveScene = state.NextScene;
			Loading.LoadFromSlot(state, false);
		}

		/// <summary>
		/// True on the first match: an autosave with a scene, packaged saves when allowed and
		/// DebugMenu.BUILTIN_SAVES is on, or any non-packaged slot whose file name does not contain
		/// autosave.
		/// </summary>
		public bool HasAnySave()
		{
			if (HasAutoSave()) return true;
			if (BuiltinSaves != null && AllowBuiltinSaves() && DebugMenu.BUILTIN_SAVES && BuiltinSaves.Slots.Count > 0) 
				return true;
			
			if (Slots != null)
			{
				if (Slots.Exists(x => !x.Builtin && !x.FileName.Contains("autosave")))
					return true;
			}
			return false;
		}

		public bool HasAutoSave()
		{
			// NextScene is null for the in-memory autosave made in Awake and after DeleteSave, and
			// both count as no autosave.
			return Autosave != null && !string.IsNullOrEmpty(Autosave.NextScene);
		}

		public void InitLastSaveInfo()
		{
			// Fills only when empty, so values set by a save or load in this session win over the
			// autosave.
			if (string.IsNullOrEmpty(LastSaveDate))
			{
				if (HasAutoSave())
				{
					LastSaveDate = Autosave.Date;
					LastSaveScene = Autosave.NextScene;
				}
			}
		}

		/// <summary>
		/// Parses a SaveDateFormat string and compares it with UtcNow, picking one unit. Ten days
		/// gives Days 10, above 7, so weeks with 10/7 = 1; exactly 7 days stays in days; under an
		/// hour uses minutes, which can be 0. ParseExact throws on a string in any other form.
		/// </summary>
		public static string GetAgoString(string saveDateString)
		{
			DateTime savedDate = DateTime.ParseExact(saveDateString,
				SaveDateFormat,
				CultureInfo.InvariantCulture);
		
			var ago = DateTime.UtcNow.Subtract(savedDate);
			string agoString = "";

			if (ago.Days > 7)
			{
				agoString = GetCountable("ui_saveload_ago_weeks", Mathf.FloorToInt(ago.Days / 7));
			}
			else if (ago.Days > 0)
			{
				agoString = GetCountable("ui_saveload_ago_days", ago.Days);
			}
			else if (ago.Hours > 0)
			{
				agoString = GetCountable("ui_saveload_ago_hours", ago.Hours);
			}
			else
			{
				agoString = GetCountable("ui_saveload_ago_minutes", ago.Minutes);
			}

			return T.UI("ui_saveload_ago") + " " + agoString;
		}

		/// <summary>
		/// Looks up localized text and replaces its _VALUE_ placeholder with the number.
		/// </summary>
		static string GetCountable(string key, int value)
		{
			return T.UI(key).Replace("_VALUE_", value.ToString());
		}
		
		/// <summary>
		/// Only the autosave is removed: its file is deleted and NextScene cleared, while the entry
		/// stays in Slots for the next SaveAuto to reuse.
		/// </summary>
		public void DeleteSave()
		{
			if (HasAutoSave())
			{
				File.Delete(Path.Combine(Game.SavePath, "autosave.sav"));
				Autosave.NextScene = null;
			}
		}

		/// <summary>
		/// Writes the slot as a new zip with meta.json then savedata.json, and returns the
		/// savedata.json text. Create mode cannot open an existing file, hence the delete first.
		/// </summary>
		public static string SaveToFile(SaveSlotData slot, SaveState data, string slotFilename)
		{
			string filePath = Path.Combine(Game.SavePath, slotFilename);
			string dataOut = null;
			if (File.Exists(filePath))
			{
				File.Delete(filePath);
			}
			using (ZipArchive archive = ZipFile.Open(filePath, ZipArchiveMode.Create))
			{
				var entry = archive.CreateEntry("meta.json", System.IO.Compression.CompressionLevel.Fastest);
				dataOut = Newtonsoft.Json.JsonConvert.SerializeObject(slot, Newtonsoft.Json.Formatting.Indented);
				// Each writer is disposed before the next entry is created, since an archive in
				// Create mode allows only one entry open for writing at a time.
				using (StreamWriter writer = new StreamWriter(entry.Open()))
				{
					writer.Write(dataOut);
				}
				
				var saveEntry = archive.CreateEntry("savedata.json", System.IO.Compression.CompressionLevel.Fastest);
				dataOut = Newtonsoft.Json.JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.Indented);
				using (StreamWriter writer = new StreamWriter(saveEntry.Open()))
				{
					writer.Write(dataOut);
				}

				Debug.Log("Saved " + slot.FileName);
			}
			
			return dataOut;
		}
		
		/// <summary>
		/// Packaged slots are found again in BuiltinSaves by asset name and read from memory;
		/// others open FileName under Game.SavePath. Errors are not caught here.
		/// </summary>
		public SaveState LoadStateFromSlotData(SaveSlotData slot)
		{
			SaveState data = null;
			
			if (slot.Builtin)
			{
				using (MemoryStream stream = new MemoryStream(BuiltinSaves.Slots.Find(x=>x.file.name == slot.FileName).file.bytes))
				using (ZipArchive archive = new ZipArchive(stream))
				{
					data = LoadStateFromZipArchive(archive);
				}
			}
			else
			{
				using (ZipArchive archive = ZipFile.Open(Path.Combine(Game.SavePath, slot.FileName), ZipArchiveMode.Read))
				{
					data = LoadStateFromZipArchive(archive);
				}
			}
			
			Debug.Log("Loaded " + slot.FileName);
			return data;
		}

		SaveState LoadStateFromZipArchive(ZipArchive archive)
		{
			string dataIn = null;
			using (StreamReader reader = new StreamReader(archive.GetEntry("savedata.json").Open()))
			{
				dataIn = reader.ReadToEnd();
			}
			Debug.Log(string.Format("loading json {0}", dataIn.Length));
			SaveState data = Newtonsoft.Json.JsonConvert.DeserializeObject<SaveState>(dataIn);
			
			// Both file loads and LoadJson go through SanitizeState.
			SanitizeState(data);
			
			return data;
		}

		/// <summary>
		/// Cleans loaded state in order: drop items with empty ids, grant taxi when either pullbot
		/// token is set, rename pancakeFlipper items to spatula, then drop items whose id is not in
		/// the Game.Data item list. The rename comes before the last filter, so renamed items stay
		/// only if spatula is a known item.
		/// </summary>
		void SanitizeState(SaveState state)
		{
			state.inventory.RemoveAll(x => string.IsNullOrEmpty(x.id));
			if (!state.HasToken("taxi"))
			{
				if (state.HasToken("storedPullbotPart2") || state.HasToken("storedPullbot"))
				{
					state.SetToken("taxi");
				}
			}	
			
			state.inventory.FindAll(x=>x.id == "pancakeFlipper").ForEach(x=> x.SetID("spatula"));
			
			state.inventory.RemoveAll(x => !Game.Data.Data.Items.Exists(i => i.id == x.id));
		}
		
		/// <summary>
		/// Saves the player transform before serializing Game.State so the attachment holds the
		/// current position, then copies Player.log to Player-copy.log, overwriting any earlier
		/// copy, and attaches that copy gzipped.
		/// </summary>
		void OnReportCreated(UserReport br)
		{
			// Current state
			Game.Player.SaveTransform(true);
			string dataOut = Newtonsoft.Json.JsonConvert.SerializeObject(Game.State, Newtonsoft.Json.Formatting.Indented);
			br.Attachments.Add(new UserReportAttachment("Current Save State", "savedata.json", 
				"text/plain", System.Text.Encoding.UTF8.GetBytes(dataOut)));
			// Log
			string pathLog = null;
			pathLog = Path.Combine(Application.persistentDataPath, "Player.log");
			Debug.Log("Fetching " + pathLog);
			string pathLogCopy = pathLog.Replace("Player.log", "Player-copy.log");
			if (File.Exists(pathLog))
			{
				File.Copy(pathLog, pathLogCopy, true);
				if (File.Exists(pathLogCopy))
				{
					string textLog = File.ReadAllText(pathLogCopy);
					byte[] bytesLog = System.Text.Encoding.UTF8.GetBytes(textLog);
					MemoryStream stream = new MemoryStream();
					using (GZipStream writeGzipStream = new GZipStream(stream, System.IO.Compression.CompressionLevel.Fastest))
					{
						writeGzipStream.Write(bytesLog, 0, bytesLog.Length);
						// Closing flushes the gzip data and trailer into the memory stream before
						// ToArray reads it.
						writeGzipStream.Close();
						bytesLog = stream.ToArray();
					}
					br.Attachments.Add(new UserReportAttachment("Player Log", "Player.zip", "application/zip", bytesLog));
					
					Debug.Log("Sent log length: " + bytesLog.Length);
				}
			}		
			
		}

		/// <summary>
		/// Returns the localized reason for the first blocking check, or null when saving is
		/// allowed. The order sets which message shows: while camping with a panel open, the camp
		/// message wins.
		/// </summary>
		public string GetSaveBlocker()
		{
			if (!Game.Player.ControlsMovementEnabled
			    || Game.State.HasToken(this.TokenManualSaveOff))
				
				return T.UI("ui_nosave_controls");
			if (Game.State.HasToken("camping")) return T.UI("ui_nosave_camp");
			if (!Game.CurrentRoom.SaveEnabled) return T.UI("ui_nosave_room");
			if (Game.Player.IsAnyPanelShown) return T.UI("ui_nosave_panel");
			Debug.Log($"controllable {Game.Player.Controllable} is player {Game.Player.Controllable is Player}");
			// Saving needs the player character itself in control; any other controllable gives
			// the driving message.
			if (!(Game.Player.Controllable is Player)) return T.UI("ui_nosave_driving");

			return null;
		}
	}
}
