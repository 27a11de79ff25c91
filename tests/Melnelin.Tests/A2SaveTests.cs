using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using Xunit;
using Id = Melnelin.Settings.Id;
using Object = UnityEngine.Object;

namespace Melnelin.Tests
{
	/// <summary>A2: save state, save slots, the save/load menu and the settings, run on the engine loop.</summary>
	public class A2SaveTests : GameTest
	{
		/// <summary>
		/// The list is captured once so Dispose can restore it after a test empties it.
		/// </summary>
		private static readonly Resolution[] Resolutions = Screen.resolutions;

		/// <summary>
		/// Ten frames let the scene start before each test.
		/// </summary>
		public A2SaveTests() => Frames(10);

		public override void Dispose()
		{
			// Settings tests change the screen, so it is put back to 1920×1080 windowed.
			Screen.SetResolution(1920, 1080, FullScreenMode.Windowed, 60);
			Screen.resolutions = Resolutions;
			base.Dispose();
		}

		private static SaveState S => Game.State;

		private static SaveGame G => Game.SaveGame;

		private static int Value(Id id) => Game.Settings.GetSettingInt(id);

		private static T Get<T>(object target, string field) => Example.GameScene.Get<T>(target, field);

		private static void Run(string knot, string lines, int frames = 10)
		{
			Story("=== " + knot + " ===\n" + lines);
			Assert.True(Game.Trigger(knot));
			Frames(frames);
		}

		private static string LastStatus => S.log[0].Text;

		private static string SavePath(string file) => Path.Combine(Game.SavePath, file);

		// A2.1
		[Fact]
		public void TokensByPrefixAndKeyCase()
		{
			S.rooms.Clear();
			// With no room data, GetToken gives null and HasToken gives false.
			Assert.False(S.GetToken("_lamp") != null || S.HasToken("_lamp"));
			S.SetToken("Door");
			S.SetToken("*news", "hi");
			S.SetToken("_lamp", "on");
			// A value left out is stored as 1, and lookups ignore key case. A * token lands in
			// notifications, and a _ token in the current room's entry, Camp/Room.
			Assert.Equal(("1", "hi", "on"), (S.GetToken("DOOR"), S.notifications["NEWS"], S.rooms["Camp/Room"]["Lamp"]));
			Assert.True(S.HasToken("_LAMP") && !S.HasToken("news"));
			// A ! token removes a token, and so does an empty value. ClearTokens drops every token
			// starting with the prefix.
			S.SetToken("!door");
			S.SetToken("*news", "");
			S.SetToken("key1");
			S.ClearTokens("key");
			Assert.False(S.HasToken("door") || S.HasToken("*news") || S.HasToken("key1"));
		}

		// A2.2
		[Fact]
		public void StoryTasksAndRegionParent()
		{
			// A task is stored as title|id, with a leading _ once done. North is done at once
			// through its done_ tag, and South, as the last subtask added, gives the status line.
			Run("tasks", "TASK: Valley # task_exploreRegion1\nTASK: North # task_exploreRegion1_n\nTASK: South # task_exploreRegion1_s\n>>> SET x # done_exploreRegion1_n");
			Assert.Equal(new[] { "Valley|exploreRegion1", "_North|exploreRegion1_n", "South|exploreRegion1_s" }, S.tasks);
			Assert.Equal("New subtask: <color=#ff9900ff>South</color>", LastStatus);
			S.CompleteTask("exploreRegion1_s");
			S.CompleteTask("nothing");
			// Completing the last open subtask also completes the parent Valley. An unknown id
			// changes nothing.
			S.CompleteTask("exploreRegion1_n");
			Assert.Equal(new[] { "_Valley|exploreRegion1", "_North|exploreRegion1_n", "_South|exploreRegion1_s" }, S.tasks);
			S.AddTask("Eat");
			// With no id, the most recently added task is completed.
			S.CompleteTask();
			Assert.Equal("_Eat", S.tasks[3]);
		}

		// A2.3
		[Fact]
		public void LogKeeps40AndSkipsRepeat()
		{
			// 45 status lines plus one message, with the repeat skipped, make 46. Only the newest
			// 40 stay, newest first: hi, then s44 down to s6.
			for (int i = 0; i < 45; i++)
				S.AddLogStatus("s" + i);
			S.AddLogMessage("Vix", "hi");
			S.AddLogMessage("Vix", "hi");
			Assert.Equal((40, "hi", SaveState.LogLineKind.Spoken, "s44", "s6"), (S.log.Count, S.log[0].Text, S.log[0].Kind, S.log[1].Text, S.log[39].Text));
		}

		private static T Place<T>(string name, Vector3 at, Transform parent = null) where T : Component
		{
			var go = new GameObject(name);
			go.transform.SetParent(parent ?? Game.CurrentRoom.transform, false);
			go.transform.localPosition = at;
			return go.AddComponent<T>();
		}

		// A2.4
		[Fact]
		public void FixJobAddedThenRemovedOnline()
		{
			// The Fixable sits in location 24_Ridge at local 3,2. Both go into the job id, and the
			// location gives the name Ridge.
			var f = Place<Fixable>("Pump", new Vector3(3, 2), Place<Location>("24_Ridge", Vector3.zero).transform);
			f.Category = Fixable.JobCategory.Generic;
			Frames(1);
			S.AddJob(f);
			SaveState.FixJob job = Assert.Single(S.fixjobs);
			Assert.Equal(("0_Pump_24_Ridge_3_2", "Pump", "Ridge", 1, 1), (job.id, job.DisplayName, job.LocationName, job.ExpireDay, job.ToolGrade));
			Assert.True(S.HasJob(f) && LastStatus == "New side job Pump");
			// A requirement is added once, so the second add returns false.
			Assert.True(S.AddJobRequirement(f, "fire"));
			Assert.False(S.AddJobRequirement(f, "fire"));
			Assert.Equal(new[] { "fire" }, job.Requirements);
			int lines = S.log.Count;
			// An unknown id and a change to Broken add no log line.
			S.SetJobState("nothing", Fixable.FixableState.Online);
			S.SetJobState(job.id, Fixable.FixableState.Broken);
			Assert.Equal(lines, S.log.Count);
			f.SwitchState(Fixable.FixableState.MissingCart);
			Assert.Equal(Fixable.FixableState.MissingCart, job.State);
			Assert.Equal("Pump needs its mindcart", LastStatus);
			// Going online removes the job.
			f.SwitchState(Fixable.FixableState.Online);
			Assert.True(S.fixjobs.Count == 0 && LastStatus == "Pump is online");
		}

		// A2.5
		[Fact]
		public void PersistentSavedByNameAndPlaceAndLoaded()
		{
			// The key is the name plus the position at start, Crate_3_2. The value is x,y,z
			// followed by an empty scene field.
			var crate = Place<Persistent>("Crate", new Vector3(3, 2));
			Frames(1);
			crate.transform.localPosition = new Vector3(5, 1);
			crate.Save();
			Assert.Equal("5,1,0,", S.rooms["Camp/Room"]["Crate_3_2"]);
			// A new crate at the old start spot gets the same key, so it loads the moved position.
			var again = Place<Persistent>("Crate", new Vector3(3, 2));
			Frames(1);
			Assert.Equal(new Vector3(5, 1), again.transform.localPosition);
		}

		[Fact]
		public void SaveKeysOfLocationGlobalDreamAndNoRoom()
		{
			// Outside any room, the key is the bare name.
			Assert.Equal("Loose", S.GetItemID(new GameObject("Loose").AddComponent<Persistent>()));
			// A child of a location saves under the room path plus the location name.
			var box = Place<Persistent>("Box", new Vector3(1, 1), Place<Location>("4_Cave", new Vector3(10, 0)).transform);
			S.Save(box);
			Assert.Equal("1,1,0,", S.rooms["Camp/Room/4_Cave"]["Box_1_1"]);
			var ship = Place<Persistent>("Ship", new Vector3(2, 0));
			// A global object is kept under its name, with the room path as the fourth field.
			ship.Global = true;
			ship.Save();
			Assert.Equal("2,0,0,Camp/Room", S.GetPersistentData("Ship"));
			// In a dream tape, the room key gains a dream_ prefix, and the second argument
			// replaces the object key.
			Set(Game.RoomList, "_isDreamTape", true);
			S.Save(box, "tape");
			Assert.Equal("1,1,0,", S.rooms["dream_Camp/Room/4_Cave"]["tape"]);
		}

		[Fact]
		public void NoDataNoLoadAndBadDataLogged()
		{
			var crate = Place<Persistent>("Crate", new Vector3(3, 2));
			Frames(1);
			S.TryLoad(crate, "Crate_3_2");
			Assert.Equal(new Vector3(3, 2), crate.transform.localPosition);
			// The _ token writes into the same room entry that Persistent reads. Bad data
			// therefore reaches TryLoad and is logged, and the crate does not move.
			S.SetToken("_Crate_3_2", "bad");
			Assert.Contains("Failed LOAD DATA id Crate_3_2 data bad", Log(() => S.TryLoad(crate, "Crate_3_2")));
		}

		// A2.6
		[Fact]
		public void StoryStashesInventoryAndBack()
		{
			S.inventory.Add(new Item("wrench"));
			S.EquippedItem = "wrench";
			// STASH moves the inventory as JSON into the token and unequips. UNSTASH puts it back
			// and removes the token.
			Run("stash", ">>> STASH bag");
			Assert.True(S.inventory.Count == 0 && S.EquippedItem == null);
			Assert.Contains("\"id\":\"wrench\"", S.GetToken("bag"));
			Run("unstash", ">>> UNSTASH bag");
			Assert.Equal("wrench", Assert.Single(S.inventory).id);
			Assert.False(S.HasToken("bag"));
		}

		// A2.7
		[Fact]
		public void StoryDataNotifiesItsParentOnce()
		{
			// The part before the first _ is the parent. It gets a * notification and its name in
			// the status line.
			Run("data", ">>> DATA pioneers_camp");
			Assert.True(S.HasToken("datapioneers_camp") && S.HasToken("*datapioneers"));
			Assert.Equal("New data: <color=#ff9900ff>Pioneers</color> +replay", LastStatus);
			int lines = S.log.Count;
			// Adding known data again adds no log line.
			S.AddData("pioneers_camp");
			Assert.Equal(lines, S.log.Count);
			S.AddDataToken("tokenData", "pioneers");
			S.AddItemData("wrench");
			Assert.True(S.HasToken("tokenData") && S.HasToken("*itemwrench"));
			Assert.Equal("New data: <color=#ff9900ff>wrench</color>", LastStatus);
			// An idef token marks the item identified. Each drop counts one, and an unknown item
			// counts 0.
			S.SetToken("idefwrench");
			S.AddItemDrop("wrench");
			S.AddItemDrop("wrench");
			Assert.Equal((true, 2, 0), (S.IsItemIdentified("wrench"), S.GetItemDrop("wrench"), S.GetItemDrop("spatula")));
		}

		// A2.8
		[Fact]
		public void StoryWorldSeedAndRoomHooks()
		{
			S.WorldSeed = 7;
			// The old seed is kept in previousWorldSeed, and the new one falls in 1 to 99.
			Run("seed", ">>> WORLDSEED 1");
			Assert.Equal("7", S.GetToken("previousWorldSeed"));
			Assert.InRange(S.WorldSeed, 1, 99);
			bool exited = false;
			Game.CurrentRoom.OnBeforeExitCallback = () => exited = true;
			// Saving room data runs the room's exit callback. The next scene and portal come from
			// the current room.
			S.SaveRoomData();
			S.SaveNextRoom();
			Assert.Equal((true, "Camp", "Room"), (exited, S.NextScene, S.NextScenePortal));
			// With no room, SaveNextRoom leaves NextScene null.
			Game.RoomList.CurrentRoom = null;
			S.NextScene = null;
			S.SaveRoomData();
			S.SaveNextRoom();
			Assert.Null(S.NextScene);
		}

		// A2.9
		[Fact]
		public void StoryAutosaveWaitsThenSavesMarkedSlot()
		{
			// Autosave waits while the player has no control. On the first frame after, it writes
			// both autosave.sav and the marked slot.
			Game.Player.ControlsEnabled = false;
			Run("save", ">>> AUTOSAVE chapter1,Chapter 1");
			Assert.False(File.Exists(SavePath("autosave.sav")));
			Game.Player.ControlsEnabled = true;
			Frames(1);
			Assert.True(File.Exists(SavePath("autosave.sav")) && File.Exists(SavePath("chapter1.sav")));
			Assert.Equal("Chapter 1", SaveGame.Slots.Last().Title);
			Assert.Equal("Game saved as <color=#ff9900ff>Chapter 1</color>", LastStatus);
		}

		// A2.10
		[Fact]
		public void SlotListOnceSkippingOthers()
		{
			SaveSlotData saved = G.SaveToNewSlot();
			// A slot with save version 2, a junk file and settings.sav are not listed.
			SaveGame.SaveToFile(new SaveSlotData { SaveVersion = "2", Date = "20200101000000" }, S, "old.sav");
			File.WriteAllText(SavePath("bad.sav"), "junk");
			Game.Settings.Save();
			// A builtin save is listed right after the autosave, with its caption.
			var builtin = new TextAsset(File.ReadAllBytes(SavePath(saved.FileName))) { name = "intro.sav" };
			G.BuiltinSaves.Slots.Add(new BuiltinSaveSO.Slot { file = builtin, caption = "Intro" });
			// Slots are cleared and SavePath is moved, so the new SaveGame has to build the list
			// again. The saved slot's file is then found under the new path.
			Game.SavePath = Path.Combine(DataPath, "moved");
			Directory.CreateDirectory(Game.SavePath);
			SaveGame.Slots = null;
			Object.Instantiate(Game.SaveGame);
			Assert.True(File.Exists(SavePath(saved.FileName)));
			Assert.Equal(new[] { "autosave.sav", "intro.sav", saved.FileName }, SaveGame.Slots.Select(x => x.FileName));
			Assert.Equal((true, "Intro"), (SaveGame.Slots[1].Builtin, SaveGame.Slots[1].Caption));
			Assert.Same(SaveGame.Slots[0], SaveGame.Autosave);
			var slots = SaveGame.Slots;
			// A second SaveGame reuses the list already built.
			Object.Instantiate(Game.SaveGame);
			Assert.Same(slots, SaveGame.Slots);
		}

		// A2.11
		[Fact]
		public void SaveReadBackGivesSameStateAndMeta()
		{
			S.SetToken("door");
			S.AddTask("Cave");
			S.Playtime = 3725.4f;
			S.inventory.Add(new Item("wrench"));
			SaveSlotData slot = G.SaveToNewSlot();
			// The name is save_ plus a 14-digit timestamp.
			Assert.Matches(@"^save_\d{14}\.sav$", slot.FileName);
			using (ZipArchive zip = ZipFile.OpenRead(SavePath(slot.FileName)))
				Assert.Equal(new[] { "meta.json", "savedata.json" }, zip.Entries.Select(e => e.Name));
			SaveSlotData read = SaveGame.LoadSlots(null).Single(x => x.FileName == slot.FileName);
			Assert.Equal(JsonConvert.SerializeObject(slot), JsonConvert.SerializeObject(read));
			// 3725.4 s of play read back as 3725. The description is the last task added.
			Assert.Equal(("Camp", "Room", 3725f, "Cave", "3"), (read.NextScene, read.NextScenePortal, read.Playtime, read.Description, read.SaveVersion));
			Assert.Equal(JsonConvert.SerializeObject(S), JsonConvert.SerializeObject(G.LoadStateFromSlotData(read)));
		}

		// A2.12
		[Fact]
		public void LoadAutoHandsStateToLoadingScene()
		{
			S.SetToken("door");
			G.SaveAuto();
			// The loaded state waits in Loading.PendingStateLoad while the Loading scene runs.
			G.LoadAuto(false);
			Frames(1);
			Assert.Equal("1", Loading.PendingStateLoad.GetToken("door"));
			Assert.Equal("Loading", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		}

		[Fact]
		public void LoadSanitisesItemsAndAddsTaxi()
		{
			// Empty and unknown ids are dropped, and pancakeFlipper becomes spatula. A
			// storedPullbot token adds taxi.
			S.inventory.AddRange(new[] { new Item(""), new Item("ghost"), new Item("pancakeFlipper"), new Item("wrench") });
			S.SetToken("storedPullbot");
			G.LoadJson(JsonConvert.SerializeObject(S));
			Frames(1);
			Assert.Equal(new[] { "spatula", "wrench" }, Loading.PendingStateLoad.inventory.Select(x => x.id));
			Assert.True(Loading.PendingStateLoad.HasToken("taxi"));
		}

		// A2.13
		[Fact]
		public void SaveQueriesFollowAutosave()
		{
			SaveGame g = Game.SaveGame;
			Assert.False(G.HasAnySave() || G.HasAutoSave());
			G.SaveAuto();
			Assert.True(G.HasAnySave() && G.HasAutoSave());
			Assert.Equal("Saved 0 min ago", SaveGame.GetAgoString(SaveGame.Autosave.Date));
			G.DeleteSave();
			Assert.False(File.Exists(SavePath("autosave.sav")));
			Assert.False(G.HasAnySave() || G.HasAutoSave());
		}

		[Theory]
		[InlineData(3, "Saved 3 min ago")]
		[InlineData(5 * 60, "Saved 5 h ago")]
		[InlineData(2 * 24 * 60, "Saved 2 days ago")]
		[InlineData(15 * 24 * 60, "Saved 2 weeks ago")]
		public void AgoStringTakesLargestUnit(int minutes, string text)
		{
			// The extra 5 s keeps each case just over its whole minutes. 300 min are 5 h, 2880 min
			// are 2 days, and 15 days count as 2 whole weeks.
			string date = DateTime.UtcNow.AddMinutes(-minutes).AddSeconds(-5).ToString("yyyyMMddHHmmss");
			Assert.Equal(text, SaveGame.GetAgoString(date));
		}

		[Theory]
		[InlineData("controls", "You can't save now")]
		[InlineData("manualSaveOff", "You can't save now")]
		[InlineData("camping", "You can't save while camping")]
		[InlineData("room", "You can't save here")]
		[InlineData("driving", "You can't save while driving")]
		[InlineData("", null)]
		public void SaveBlockerReason(string cause, string reason)
		{
			// Each case sets one blocker, and any other cause is a story token. With none set,
			// there is no reason.
			if (cause == "controls")
				Game.Player.ControlsEnabled = false;
			else if (cause == "room")
				Game.CurrentRoom.SaveEnabled = false;
			else if (cause == "driving")
			{
				// Driving needs a Rigidbody2D and a collider with the Drivable.
				GameObject car = Place<Rigidbody2D>("Speeder", Vector3.zero).gameObject;
				car.AddComponent<BoxCollider2D>();
				Game.Player.StartControl(car.AddComponent<Drivable>(), false);
			}
			else if (cause != "")
				S.SetToken(cause);
			Assert.Equal(reason, G.GetSaveBlocker());
		}

		private static Rewired.Player Pad => Rewired.ReInput.players.GetPlayer(0);

		private static Cassette[] Tapes => Game.UI.SaveLoad.GetComponentsInChildren<Cassette>();

		private static GameObject Case(Cassette tape) => Get<UnityEngine.UI.Button>(tape, "CaseButton").gameObject;

		/// <summary>Opens the load menu as the player does: Continue in the main menu.</summary>
		private static void Continue()
		{
			UnityEngine.SceneManagement.SceneManager.Load(Loading.Menu);
			Frames(1);
			Click(Button(Object.FindObjectOfType<MainMenu>(), 0));
		}

		/// <summary>Clicks the tape, drags it to the top of the screen and back.</summary>
		private static void Insert(Cassette tape, int frames)
		{
			// Dragging the tape to the top edge and back inserts it. The frames let the insert
			// finish.
			Click(Case(tape));
			Game.UI.Cursor.SetScreenPosition(new Vector2(960, 1080));
			Frames(2);
			Game.UI.Cursor.SetScreenPosition(new Vector2(960, 540));
			Frames(frames);
		}

		// A2.14
		[Fact]
		public void NewTapeInsertedSaves()
		{
			G.SaveAuto();
			G.SaveToMarkedSlot("chapter1.sav", "Chapter 1");
			SaveLoadMenu m = Game.UI.SaveLoad;
			Press(GameInput.Pause);
			Click(Button(Game.UI.PauseMenu, 1));
			Cassette[] tapes = Tapes;
			// The three tapes are the autosave, the Chapter 1 slot and one empty tape.
			Assert.Equal(3, tapes.Length);
			Assert.Equal("Saved 0 min ago\nRead only", m.AutoSaveSlot.GetComponent<GuiSelectable>().m_Caption);
			// Clicking the two saved tapes must not leave the click blocker on.
			Click(Case(tapes[0]));
			Click(Case(tapes[1]));
			Assert.False(m.ClickBlocker.activeSelf);
			Insert(tapes[2], 70);
			Assert.Equal(3, SaveGame.Slots.Count);
			Assert.True(File.Exists(SavePath(SaveGame.Slots[2].FileName)));
			Assert.Equal("Game saved", LastStatus);
			Press(GameInput.UICancel);
			Click(Button(Game.UI.PauseMenu, 1));
			// There are now three slots plus the empty tape.
			Assert.Equal(4, Tapes.Length);
		}

		[Fact]
		public void TapeInsertedLoads()
		{
			S.SetToken("door");
			G.SaveToNewSlot();
			S.RemoveToken("door");
			Continue();
			Insert(Assert.Single(Tapes), 40);
			// Within 40 frames the load may already have passed the Loading scene, so either state
			// is checked.
			Assert.True((Loading.PendingStateLoad ?? Game.State).HasToken("door"));
		}

		[Fact]
		public void MissingFileTapeWarnsAndUnfades()
		{
			SaveSlotData slot = G.SaveToNewSlot();
			File.Delete(SavePath(slot.FileName));
			Continue();
			Insert(Tapes[0], 40);
			Assert.Equal("Couldn't load " + slot.FileName, LastStatus);
			// The black screen fades back and no load is pending.
			Assert.Equal(0f, Game.UI.BlackScreen.alpha);
			Assert.Null(Loading.PendingStateLoad);
		}

		[Fact]
		public void MenuPagesAndCancelHides()
		{
			for (int i = 0; i < 20; i++)
				SaveGame.Slots.Add(new SaveSlotData { NextScene = "Camp", Date = "20240101000000", FileName = i + ".sav" });
			Continue();
			SaveLoadMenu m = Game.UI.SaveLoad;
			// Twenty slots give a rack 1560 wide. Two TabNext presses end on the last page at
			// -780, with only PageLeft shown.
			Assert.Equal(1560f, Get<RectTransform>(m, "RackScalable").sizeDelta.x);
			Press(GameInput.TabNext);
			Press(GameInput.TabNext);
			Frames(10);
			Assert.Equal(-780f, Get<RectTransform>(m, "PageScroll").anchoredPosition.x);
			Assert.True(Get<GameObject>(m, "PageLeft").activeSelf && !Get<GameObject>(m, "PageRight").activeSelf);
			Press(GameInput.UICancel);
			Assert.False(m.Visible);
		}

		// A2.15
		[Fact]
		public void CassetteTitleCoverPlaytimeHover()
		{
			var c = Object.Instantiate(Game.UI.SaveLoad.CassetteDefaultPrefab, Game.UI.transform).GetComponent<Cassette>();
			CassetteCaseData camp = Game.Assets.CassetteData.Data[0];
			string Text(string field) => Get<TMP_Text>(c, field).text;
			c.SetData(camp, new SaveSlotData { Playtime = 3725 });
			// 3725 s are 1 h 2 min 5 s, so hours show 01 and minutes show 02.
			Assert.Equal(("Camp", "01", "02"), (Text("TopTitle"), Text("LabelHours"), Text("LabelMinutes")));
			Assert.StartsWith("cover", Get<UnityEngine.UI.Image>(c, "Cover").sprite.name);
			// A title wins over the caption on the front.
			c.SetData(camp, new SaveSlotData { Caption = "Intro", Title = "Chapter 1" });
			Assert.Equal("Chapter 1", Text("FrontTitle"));
			Assert.Contains("Missing CassetteData data for scene Moon", Log(() => c.SetData(null, new SaveSlotData { NextScene = "Moon" })));
			Hover(Case(c));
			Frames(4);
			Assert.True(c.transform.localScale == Vector3.one && Get<GameObject>(c, "Focus").activeSelf);
			Assert.True(Played("items/cassette/tape_hover"));
			// A disabled tape keeps its focus when the pointer leaves.
			c.SetDisabled();
			Hover(null);
			Assert.True(Get<GameObject>(c, "Focus").activeSelf);
			G.SaveAuto();
			G.SaveToNewSlot();
			Press(GameInput.Pause);
			Click(Button(Game.UI.PauseMenu, 1));
			Cassette auto = Tapes[0], plain = Tapes[1];
			bool Shown(Cassette tape, string part) => Get<GameObject>(tape, part).activeSelf;
			// The autosave shows as read only, and hovering it clears focus from both tapes.
			Assert.Equal((false, true, false, false), (Shown(auto, "Focus"), Shown(auto, "ReadOnly"), Shown(plain, "Focus"), Shown(plain, "ReadOnly")));
			Hover(Case(plain));
			Assert.True(Shown(plain, "Focus"));
			Hover(Case(auto));
			Assert.False(Shown(plain, "Focus") || Shown(auto, "Focus"));
		}

		// A2.16
		[Fact]
		public void SettingsReadBackAndMissingTakeDefaults()
		{
			Game.Settings.SetSettingInt(Id.MusicVolume, 40);
			Game.Settings.KeyboardMapJson = "{}";
			Game.Settings.Save();
			using (ZipArchive zip = ZipFile.OpenRead(SavePath("settings.sav")))
				Assert.Equal(new[] { "settings.json", "keyboard.json" }, zip.Entries.Select(e => e.Name));
			Settings read = Settings.Load();
			// A missing gamepad map reads back as null.
			Assert.Equal((40, "{}", null), (read.GetSettingInt(Id.MusicVolume), read.KeyboardMapJson, read.GamepadMapJson));
			File.Delete(SavePath("settings.sav"));
			// A file holding only MusicVolume gives defaults for the rest: sound 80, pronoun 2 and
			// resolution 1.
			using (ZipArchive zip = ZipFile.Open(SavePath("settings.sav"), ZipArchiveMode.Create))
			using (var w = new StreamWriter(zip.CreateEntry("settings.json").Open()))
				w.Write("{\"Values\":{\"MusicVolume\":40}}");
			read = Settings.Load();
			Assert.Equal((40, 80, 2, 1), (read.GetSettingInt(Id.MusicVolume), read.GetSettingInt(Id.SoundVolume), read.GetSettingInt(Id.Pronoun), read.GetSettingInt(Id.ScreenResolution)));
			// An unreadable file is logged and gives all defaults, including music 70.
			File.WriteAllText(SavePath("settings.sav"), "junk");
			Assert.Contains("Settings load error", Log(() => read = Settings.Load()));
			Assert.Equal(70, read.GetSettingInt(Id.MusicVolume));
		}

		// A2.17
		[Fact]
		public void SettingsApplyAudioScreenFrameRate()
		{
			Settings s = Game.Settings;
			s.SetSettingInt(Id.SoundVolume, 30);
			s.SetSettingInt(Id.Fullscreen, 0);
			s.SetSettingInt(Id.ScreenResolution, 0);
			s.SetSettingInt(Id.Vsync, 0);
			s.SetSettingInt(Id.Framerate, 1);
			s.Save(true);
			// Sound 30 sets the SFX bus to 0.3, resolution 0 is 1280×720, and frame rate 1 turns
			// HiFrameRate on.
			Assert.Equal((0.3f, 1280, 720, FullScreenMode.Windowed, false, true), (FMODUnity.RuntimeManager.GetBus("bus:/SFX").Volume, Screen.width, Screen.height, Screen.fullScreenMode, Game.Vsync, Game.HiFrameRate));
			// Resolution 9 leaves the width at 1280, while fullscreen 1 still gives
			// FullScreenWindow.
			s.SetSettingInt(Id.ScreenResolution, 9);
			s.SetSettingInt(Id.Fullscreen, 1);
			s.UpdateGameFromSetings(true);
			Assert.Equal((1280, FullScreenMode.FullScreenWindow), (Screen.width, Screen.fullScreenMode));
		}

		private static UISettings Ui => Game.UI.Settings;

		private static string[] Texts<T>(Func<T, TMP_Text> text) where T : Component =>
			Ui.GetComponentsInChildren<T>().Select(x => text(x).text).ToArray();

		private static UISettingsItem Row(Settings.Id id) =>
			Ui.GetComponentsInChildren<UISettingsItem>().Single(x => Get<SettingsPanelSO.SettingsItem>(x, "_itemData").id == id);

		private static GameObject Button(Component panel, int index) => Get<ButtonGroup>(panel, "Buttons").Buttons[index].buttonRoot;

		/// <summary>Opens the settings as the player does: Settings in the pause menu.</summary>
		private static void OpenSettings()
		{
			Press(GameInput.Pause);
			Click(Button(Game.UI.PauseMenu, 2));
		}

		// A2.18
		[Fact]
		public void ScreenShowsTabsRowsControlsAndCloses()
		{
			OpenSettings();
			Assert.Equal(new[] { "General", "Audio", "Graphics", "Controls" }, Texts<UITabHeader>(x => x.label));
			Assert.Equal(new[] { "Language", "Dominant hand", "Pronoun", "Text speed" }, Texts<UISettingsItem>(x => x.Label).Take(4));
			Assert.Equal("THEY", Row(Id.Pronoun).EnumLabel.text);
			Hover(Row(Id.Pronoun).gameObject);
			Assert.True(Row(Id.Pronoun).Focus.activeSelf && !Row(Id.Language).Focus.activeSelf);
			Click(Ui.GetComponentsInChildren<UITabHeader>()[3].Button);
			Assert.Equal(new[] { "Input", "Cursor sensitivity", "Scroll sensitivity" }, Texts<UISettingsItem>(x => x.Label));
			Assert.Equal(new[] { "Move right", "Move left", "Move up", "Move down", "Interact", "Run", "Cancel", "Inventory", "Honk", "Click", "Pause" }, Texts<UIInputItem>(x => Get<TMP_Text>(x, "Label")));
			// UIScreenClose and Back both close the settings, and the pause menu stays up.
			Press(GameInput.UIScreenClose);
			Assert.False(Ui.Visible);
			Click(Button(Game.UI.PauseMenu, 2));
			Click(Ui.transform.Find("Back"));
			Assert.False(Ui.Visible);
			Assert.True(Game.UI.PauseMenu.Visible);
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void ControlsResetAsksThenDropsMaps(bool mouse)
		{
			Game.Settings.KeyboardMapJson = "{\"map\":1}";
			OpenSettings();
			for (int i = 0; i < 3; i++)
				Press(GameInput.TabNext);
			// ResetDefaults asks first. Clicking the second modal button and moving down to it
			// then submitting both confirm.
			Press(GameInput.ResetDefaults);
			Assert.True(Game.UI.ModalWindow.Visible);
			if (mouse)
				Click(Button(Game.UI.ModalWindow, 1));
			else
			{
				Tilt(GameInput.UIVertical, -1f);
				Press(GameInput.UISubmit);
			}
			Assert.False(Game.UI.ModalWindow.Visible);
			// Confirming drops the keyboard map and saves a settings file without keyboard.json.
			Assert.Null(Game.Settings.KeyboardMapJson);
			using ZipArchive zip = ZipFile.OpenRead(SavePath("settings.sav"));
			Assert.Null(zip.GetEntry("keyboard.json"));
		}

		[Fact]
		public void UnusableRowsHiddenFailingRowSkipped()
		{
			// No resolutions and no localization hide their rows. An extra pronoun value x is
			// shown in upper case, and a missing DominantHand value makes its row be skipped.
			Screen.resolutions = new Resolution[0];
			DebugMenu.LOCALIZATION_ENABLED = false;
			Ui.SettingsData.Items.Find(x => x.id == Id.Pronoun).values += "|x";
			Game.Settings.SetSettingInt(Id.Pronoun, 3);
			Game.Settings.Values.Remove(Id.DominantHand);
			Assert.Contains("UI Setting item skipped", Log(OpenSettings));
			Assert.Equal(new[] { "Pronoun", "Text speed", "Auto-progress text" }, Texts<UISettingsItem>(x => x.Label).Take(3));
			Assert.Equal("X", Row(Id.Pronoun).EnumLabel.text);
			Press(GameInput.TabNext);
			Press(GameInput.TabNext);
			// With no resolutions, the Graphics tab keeps only these three rows.
			Assert.Equal(new[] { "Fullscreen", "V-sync", "Frame rate" }, Texts<UISettingsItem>(x => x.Label));
		}

		// A2.19
		[Fact]
		public void RowStepSavesSetting()
		{
			OpenSettings();
			Frames(1);
			// Each axis is set back to 0 so one tilt moves one step: down to Dominant hand, then
			// left to 0.
			Pad.SetAxis(GameInput.UIVertical, -1f);
			Frames(1);
			Pad.SetAxis(GameInput.UIVertical, 0f);
			Pad.SetAxis(GameInput.UIHorizontal, -1f);
			Frames(1);
			Pad.SetAxis(GameInput.UIHorizontal, 0f);
			Frames(1);
			// The step is saved to disk at once, as Settings.Load shows.
			Assert.Equal((0, "LEFT", 0), (Value(Id.DominantHand), Row(Id.DominantHand).EnumLabel.text, Settings.Load().GetSettingInt(Id.DominantHand)));
		}

		[Fact]
		public void RowsClampOrWrap()
		{
			OpenSettings();
			UISettingsItem pronoun = Row(Id.Pronoun);
			// Two right tilts on the first row leave Language at 0. Pronoun stops at 2 and hides
			// its right arrow.
			Tilt(GameInput.UIHorizontal, 1f);
			Tilt(GameInput.UIHorizontal, 1f);
			Click(pronoun.StepRight);
			Assert.Equal((2, 0), (Value(Id.Pronoun), Value(Id.Language)));
			Assert.False(pronoun.StepRight.activeSelf);
			Press(GameInput.TabNext);
			UISettingsItem sound = Row(Id.SoundVolume);
			// From the default 80, five steps stop at 100. Setting the slider writes the value.
			for (int i = 0; i < 5; i++)
				Click(sound.StepRight);
			Assert.Equal(("100", 100), (sound.SliderLabel.text, Value(Id.SoundVolume)));
			sound.SliderVolume.value = 42;
			Assert.Equal(42, Value(Id.SoundVolume));
			Press(GameInput.TabNext);
			Press(GameInput.TabNext);
			UISettingsItem cursor = Row(Id.CursorSensitivity);
			// Eleven steps left stop at -10.
			for (int i = 0; i < 11; i++)
				Click(cursor.StepLeft);
			Assert.Equal(-10, Value(Id.CursorSensitivity));
			// A pad must be present to pick it as preferred input. Removing it makes the warning
			// show on the next step.
			Rewired.Controller pad = Rewired.ReInput.controllers.AddJoystick("Pad");
			Click(Row(Id.PreferredInput).StepRight);
			Press(GameInput.TabPrevious);
			Press(GameInput.TabNext);
			for (int i = 0; i < 8; i++)
				Tilt(GameInput.UIVertical, -1f);
			Rewired.ReInput.controllers.RemoveJoystick(pad);
			Tilt(GameInput.UIHorizontal, 1f);
			Assert.True(Ui.ControllerWarning.gameObject.activeSelf);
		}

		[Fact]
		public void ResolutionSavedOnSubmit()
		{
			OpenSettings();
			Press(GameInput.TabNext);
			Press(GameInput.TabNext);
			UISettingsItem res = Row(Id.ScreenResolution);
			Assert.Equal("1920 X 1080 @60", res.EnumLabel.text);
			Click(res.StepLeft);
			Assert.True(Value(Id.ScreenResolution) == 1 && res.ApplyPopup.activeSelf);
			Press(GameInput.UISubmit);
			Assert.Equal((0, 1280), (Value(Id.ScreenResolution), Screen.width));
			Assert.False(res.ApplyPopup.activeSelf);
		}
	}
}
