/*
 * Runs the game on its engine loop and checks loading between scenes, rooms and portals, room
 * ticks, persistent objects, menus, the modal window, splash and credits, lifts, floors, the
 * planet map, ship launch and landing, and tunnels. Enter loads a scene and lets one frame pass.
 * The other helpers read menus by private field name and step UI focus through Tilt. Most tests
 * start an action, wait in seconds converted at 30 frames per second, and then assert on the
 * active scene, the current room, the player's position and tokens.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Melnelin.Tests
{
	/// <summary>A6: scenes, rooms and menus, run on the engine loop.</summary>
	public class A6SceneTests : GameTest
	{
		/// <summary>
		/// Rounds up so a wait never falls short. For example 3.2 s gives 96 frames.
		/// </summary>
		private static void Seconds(float s) => Frames((int)Math.Ceiling(s * 30f));

		/// <summary>Starts in the room scene <paramref name="scene"/> (Room, and Hall with HallEntry and HallBack at 5,3).</summary>
		private static void Enter(string scene = "Start")
		{
			SceneManager.Load(scene);
			Frames();
		}

		private static Room Hall => Game.RoomList.Rooms.Find(r => r.name == "Hall");

		private static string Scene => SceneManager.GetActiveScene().name;

		/// <summary>
		/// Only checks that the autosave file exists, not what it holds.
		/// </summary>
		private static bool AutoSaved => File.Exists(Path.Combine(Game.SavePath, "autosave.sav"));

		private static ButtonGroup Buttons(Component panel) => GameScene.Get<ButtonGroup>(panel, "Buttons");

		private static GameObject Button(Component panel, int index) => Buttons(panel).Buttons[index].buttonRoot;

		/// <summary>
		/// Each tilt moves focus down one button. From the first button, Down(3) lands on index 3.
		/// </summary>
		private static void Down(int times = 1)
		{
			for (int i = 0; i < times; i++)
				Tilt(GameInput.UIVertical, -1f);
		}

		[Fact]
		public void RemoteLoadGoesThroughLoadingWithAnAutosaveToTheTargetPortal()
		{
			Enter();
			// Saving starts at once: the icon shows and the previous and next scene and portal are
			// stored before any frame. After 1.1 s the Loading scene is up and the autosave
			// exists. After 2.1 s more, Station is active with the player at HallBack (5,3).
			Loading.LoadRemote("Station", "HallBack");
			LoadingAnimation icon = UnityEngine.Object.FindObjectOfType<LoadingAnimation>();
			Assert.True(icon.SavingIcon.activeSelf);
			Assert.Equal("Start", Game.State.GetToken("previousScene"));
			Assert.Equal("Station", Game.State.NextScene);
			Assert.Equal("HallBack", Game.State.NextScenePortal);
			Seconds(1.1f);
			Assert.Equal("Loading", Scene);
			Assert.True(AutoSaved);
			Seconds(2.1f);
			Assert.Equal("Station", Scene);
			Assert.Equal("Hall", Game.CurrentRoom.name);
			Assert.Equal(new Vector3(5f, 3f, 0f), Game.Player.transform.position);
			Assert.True(Game.State.HasToken("visitedStation"));
			Assert.False(icon.gameObject.activeSelf);
			Press("Pause");
			ButtonGroup group = GameScene.Get<ButtonGroup>(Game.UI.PauseMenu, "Buttons");
			Assert.Equal("Resume,Save,Settings,Quit", string.Join(",", group.Buttons.Select(b => b.buttonRoot.GetComponentInChildren<TMPro.TMP_Text>().text)));
			// Two steps down from Resume and a submit open Settings, which is index 2.
			Tilt("UIVertical", -1f);
			Tilt("UIVertical", -1f);
			Press("UISubmit");
			Assert.Equal("ENGLISH", Game.UI.Settings.GetComponentsInChildren<UISettingsItem>()[0].EnumLabel.text);
		}

		[Fact]
		public void NewGameFromAPointAndLoadFromASlot()
		{
			Enter();
			Game.State.SetToken("old");
			// sceneRoom is "scene/portal". A token "chapter=2" is stored as chapter with value
			// "2", and "started" as a plain token.
			var point = new StorySettings.StoryPoint { sceneRoom = "Station/HallBack", questKnot = "", items = new List<string> { "tape_dream" }, tokens = new List<string> { "chapter=2", "started" } };
			Loading.LoadFromPoint(point);
			Seconds(3.2f);
			Assert.Equal("Station", Scene);
			Assert.Equal("Hall", Game.CurrentRoom.name);
			// Loading from a point starts from fresh state, so the earlier token is gone.
			Assert.False(Game.State.HasToken("old"));
			Assert.Equal("2", Game.State.GetToken("chapter"));
			Assert.True(Game.State.HasToken("started"));
			Assert.Contains(Game.State.inventory, i => i.id == "tape_dream");

			var state = new SaveState { NextScene = "Depot", NextScenePortal = "Hall", PlayerPosition = new SaveState.CharacterPosition { X = 1f, Y = 2f } };
			// The slot's SaveState object itself becomes Game.State, and its stored position wins
			// over the portal.
			Loading.LoadFromSlot(state);
			Seconds(3.2f);
			Assert.Equal("Depot", Scene);
			Assert.Same(state, Game.State);
			Assert.Equal("Hall", Game.CurrentRoom.name);
			Assert.Equal(new Vector3(1f, 2f, 0f), Game.Player.transform.position);
		}

		[Fact]
		public void LocalLoadEntersThePortalAndReloadKeepsTheExactPosition()
		{
			Enter();
			// A local load stays in the scene. Within 0.6 s the old room is inactive and the
			// player is at the portal.
			Loading.LoadLocal(Hall.Portals[1]);
			Seconds(0.6f);
			Assert.Same(Hall, Game.CurrentRoom);
			Assert.False(Game.RoomList.Rooms[0].gameObject.activeSelf);
			Assert.Equal(new Vector3(5f, 3f, 0f), Game.Player.transform.position);

			Game.Player.Teleport(new Vector2(6f, 1f));
			// Unlike a portal load, a reload puts the player back at the exact spot, 6,1.
			Loading.ReloadCurrentRoom();
			Seconds(3.2f);
			Assert.Equal("Start", Scene);
			Assert.Equal("Hall", Game.CurrentRoom.name);
			Assert.Equal(new Vector3(6f, 1f, 0f), Game.Player.transform.position);
		}

		[Fact]
		public void NoAutosaveOnTheWayToTheMenuOrCredits()
		{
			Enter();
			// Loads to the menu or credits skip the autosave.
			Loading.LoadRemote(Loading.Menu);
			Seconds(3.2f);
			Assert.Equal(Loading.Menu, Scene);
			Assert.False(AutoSaved);
			Assert.NotNull(UnityEngine.Object.FindObjectOfType<MainMenu>());

			Enter();
			Loading.LoadRemote(Loading.Credits);
			Seconds(1.1f);
			Assert.Equal("Loading", Scene);
			Assert.False(AutoSaved);
		}

		[Theory]
		[InlineData("Hall", "Hall", 0f)]
		[InlineData("HallBack", "Hall", 5f)]
		[InlineData("Nowhere", "Room", 0f)]
		[InlineData(null, "Room", 0f)]
		public void SceneEntryByRoomNamePortalNameOrTheActiveRoom(string entry, string room, float x)
		{
			// TargetScene and TargetEntry are set before the scene loads. A room name enters that
			// room at x 0. A portal name enters the portal's room at x 5. An unknown or null entry
			// falls back to Room.
			Loading.TargetScene = "Station";
			Loading.TargetEntry = entry;
			Enter("Station");
			Assert.Equal(room, Game.CurrentRoom.name);
			Assert.Equal(x, Game.Player.transform.position.x);
			Assert.True(Game.State.HasToken("visitedStation"));
		}

		[Fact]
		public void RoomSwitchActivatesTheRoomPlacesThePlayerAndTriggersTheEntry()
		{
			Enter();
			Knots("enter_Start_Hall");
			// The switch is synchronous. The room is active, the old one inactive, and the player
			// is placed at the new room's origin and parented to it before any frame.
			Game.RoomList.SwitchRoom(Hall);
			Assert.True(Hall.gameObject.activeSelf);
			Assert.False(Game.RoomList.Rooms[0].gameObject.activeSelf);
			Assert.Equal(Vector3.zero, Game.Player.transform.position);
			Assert.Same(Hall.transform, Game.Player.transform.parent);
			Frames(2);
			// The entry knot is named enter_<scene>_<room>.
			Assert.True(Ran("enter_Start_Hall"));
			Game.RoomList.EnterPortal(Hall.Portals[1]);
			Assert.Equal(new Vector3(5f, 3f, 0f), Game.Player.transform.position);
		}

		[Fact]
		public void RoomTickFiresThePendingTriggerOnceAndDropsExpiredJobsDaily()
		{
			Knots("pending");
			Frames();
			// Job "a" expires on day 1, "b" on day 2, and "c" sets no day.
			Game.State.fixjobs.AddRange(new[] { new SaveState.FixJob { id = "a", ExpireDay = 1 }, new SaveState.FixJob { id = "b", ExpireDay = 2 }, new SaveState.FixJob { id = "c" } });
			Game.RoomList.SetPendingTrigger("pending");
			Frames(2);
			Assert.True(Ran("pending"));
			// Ran reads a ran_ token, so removing it shows whether the pending trigger would run
			// again. It does not, so it fires once.
			Game.State.RemoveToken("ran_pending");
			Frames(2);
			Assert.False(Ran("pending"));
			Assert.Equal(3, Game.State.fixjobs.Count);
			// Hour 25 is day 1. On the daily check only "a" is dropped.
			Game.State.Time = 25f;
			Frames();
			Assert.Equal(new[] { "b", "c" }, Game.State.fixjobs.Select(j => j.id));
			float t = Game.RoomList.RoomTime;
			Frames(3);
			// Three frames add 0.1 to RoomTime, 1/30 per frame.
			Assert.Equal(t + 0.1f, Game.RoomList.RoomTime, 3);
		}

		[Theory]
		[InlineData(2, "Red Hills", 3)]
		[InlineData(0, null, 1)]
		public void RegionNameAndRewardTier(int region, string name, int tier)
		{
			// In the rows, region 2 is named Red Hills with tier 3, and region 0 has no name and
			// tier 1.
			Game.RoomList.RegionID = region;
			Assert.Equal(name, Game.RoomList.GetRegionName());
			Assert.Equal(tier, Game.RoomList.GetRewardTier());
		}

		[Fact]
		public void RoomPicksTheMusicByPriorityAndRemakesSavedPersistents()
		{
			Enter();
			Game.CurrentRoom.Music = "event:/music/room";
			Frames();
			Assert.Equal("event:/music/room", Game.Audio.MusicEmitter.Event);
			// Cutscene music takes priority over the room's music.
			Game.State.CutsceneMusic = "event:/music/cutscene";
			Frames();
			Assert.Equal("event:/music/cutscene", Game.Audio.MusicEmitter.Event);

			GameObject prefab = Game.Assets.PersistentPrefabs.Single();
			Game.RoomList.SwitchRoom(Hall);
			GameObject speeder = UnityEngine.Object.Instantiate(prefab, Hall.transform);
			speeder.name = prefab.name;
			speeder.transform.position = new Vector3(2f, 3f, 0f);
			speeder.SetActive(true);
			Frames();
			Persistent.OnTransformUpdated(speeder.transform);
			// Saved data is keyed by the object's name and holds the position, a third number and
			// "Scene/Room".
			Assert.Equal("2,3,0,Start/Hall", Game.State.GetPersistentData("Speeder"));

			Enter();
			Frames();
			// After re-entering the scene the start room has no persistents. Hall remakes Speeder
			// from the saved data within two frames.
			Assert.Empty(Game.CurrentRoom.Persistents);
			Game.RoomList.SwitchRoom(Hall);
			Frames(2);
			Persistent made = Hall.Persistents.Single();
			Assert.Equal("Speeder", made.name);
			Assert.Equal(new Vector3(2f, 3f, 0f), made.transform.position);
		}

		[Fact]
		public void WalkingIntoARoomTriggerLoadsItsTargetAndAPortalWaitsForInteraction()
		{
			Enter();
			// GameScene.Reachable places the trigger at 8,0. Walking into it disables controls and
			// carries the player to Hall within 0.6 s.
			GameScene.Reachable<RoomTrigger>(Game.CurrentRoom.transform, "Door", new Vector2(8f, 0f)).Target = Hall.Portals[1];
			Portal portal = GameScene.Reachable<Portal>(Hall.transform, "Gate", new Vector2(-8f, 0f));
			portal.GetComponent<RoomTrigger>().Scene = "Station";
			portal.GetComponent<RoomTrigger>().Portal = "HallBack";
			Frames();
			Game.Player.Teleport(new Vector2(8f, 0f));
			Frames();
			Assert.False(Game.Player.ControlsEnabled);
			Seconds(0.6f);
			Assert.Same(Hall, Game.CurrentRoom);

			// A trigger on a Portal does nothing on walk-in: after 1.2 s the scene is unchanged
			// and controls are on. It needs ActOn.
			Game.Player.Teleport(new Vector2(-8f, 0f));
			Seconds(1.2f);
			Assert.Equal("Start", Scene);
			Assert.True(Game.Player.ControlsEnabled);
			ActOn(portal);
			Seconds(3.2f);
			Assert.Equal("Station", Scene);
			Assert.Equal(new Vector3(5f, 3f, 0f), Game.Player.transform.position);
		}

		[Theory]
		[InlineData(true, "OnTapeInserted")]
		[InlineData(false, "OnTapeRemoved")]
		public void TapeAnimationShowsThePlayingTapeAndCallsBack(bool load, string callback)
		{
			Game.State.SetToken("playingTape", "tape_dream");
			var called = new List<string>();
			// The second argument runs on removal and the third on insertion.
			TapeAnimation.Play(load, () => called.Add("OnTapeRemoved"), () => called.Add("OnTapeInserted"));
			Frames();
			TapeAnimation tape = UnityEngine.Object.FindObjectOfType<TapeAnimation>();
			// The animation lives in the DontDestroyOnLoad scene, so it survives scene loads.
			Assert.Equal("DontDestroyOnLoad", tape.gameObject.scene.name);
			// The case sprite is named after the playing tape plus "_case".
			Assert.Equal("tape_dream_case", tape.TapeCase.sprite.name);
			Assert.False(TapeAnimation.Done);
			Seconds(1.1f);
			// About 1.1 s in, only the callback that matches load has run. Done is true after
			// about 3.1 s, and the object is gone after about 4.1 s.
			Assert.Equal(new[] { callback }, called);
			Seconds(2f);
			Assert.True(TapeAnimation.Done);
			Seconds(1f);
			Assert.Null(UnityEngine.Object.FindObjectOfType<TapeAnimation>());
		}

		[Fact]
		public void ModalWindowAnswersYesOrNoAndCancelMeansNo()
		{
			string answer = null;
			Game.UI.ModalWindow.Show("Sure?", "Yes!", "No!", () => answer = "yes", () => answer = "no");
			ButtonGroup buttons = GameScene.Get<ButtonGroup>(Game.UI.ModalWindow, "Buttons");
			Assert.True(Game.UI.ModalWindow.Visible);
			Assert.Equal("Sure?", Game.UI.ModalWindow.QuestionText.text);
			// Buttons are ordered No then Yes, and focus starts on No, so a plain submit answers
			// no.
			Assert.Equal("No!", buttons.Buttons[0].buttonRoot.GetComponentInChildren<TMPro.TMP_Text>().text);
			Assert.Equal("Yes!", buttons.Buttons[1].buttonRoot.GetComponentInChildren<TMPro.TMP_Text>().text);
			Assert.True(buttons.Buttons[0].focus.activeSelf);
			// Cancel answers no and hides the window.
			Press("UICancel");
			Assert.Equal("no", answer);
			Assert.False(Game.UI.ModalWindow.Visible);

			Game.UI.ModalWindow.Show("Sure?", "Yes!", "No!", () => answer = "yes", () => answer = "no");
			Down();
			Press(GameInput.UISubmit);
			Assert.Equal("yes", answer);
			Game.UI.ModalWindow.Show("Sure?", "Yes!", "No!", () => answer = "yes!", () => answer = "no");
			Click(buttons.Buttons[1].buttonRoot);
			Assert.Equal("yes!", answer);
		}

		[Fact]
		public void ButtonListNavigatesAndSubmitsButIdlesUnderTheModal()
		{
			Enter();
			ButtonGroup group = Buttons(Game.UI.PauseMenu);
			// Before the pause menu opens, navigation and submit have no effect and open no modal.
			Down(3);
			Press(GameInput.UISubmit);
			Assert.False(Game.UI.ModalWindow.Visible);
			Press(GameInput.Pause);
			Assert.Equal(4, group.Buttons.Count(b => b.buttonRoot.activeSelf));
			// Three steps down reach Quit at index 3, and submitting it opens the confirm modal.
			Down(3);
			Assert.True(group.Buttons[3].focus.activeSelf);
			Press(GameInput.UISubmit);
			Assert.True(Game.UI.ModalWindow.Visible);
			Down();
			// Under the modal only the modal's focus moves. The pause menu keeps Quit focused.
			Assert.True(group.Buttons[3].focus.activeSelf && Buttons(Game.UI.ModalWindow).Buttons[1].focus.activeSelf);
			Press(GameInput.UICancel);
			Assert.False(Game.UI.ModalWindow.Visible);
			Assert.Equal("Start", Scene);
		}

		[Fact]
		public void PauseMenuOpensWarnsOfTheSaveBlockerAndQuitsToTheMenu()
		{
			Enter();
			Press("Pause");
			Assert.True(Game.UI.PauseMenu.Visible);
			// Pausing sets timeScale to 0.
			Assert.Equal(0f, Time.timeScale);
			// While camping, Save is blocked.
			Game.State.SetToken("camping");
			Seconds(0.5f);
			Press("Pause");
			Assert.False(Game.UI.PauseMenu.Visible);
			Press("Pause");
			Assert.Equal("You can't save while camping", Game.UI.PauseMenu.SaveBlockerMessage.text);
			// Clicking Save shows a notification with the blocker text instead of opening the save
			// screen.
			Click(Button(Game.UI.PauseMenu, 1));
			Assert.False(Game.UI.SaveLoad.Visible);
			Assert.Contains(UnityEngine.Object.FindObjectsOfType<TMPro.TextMeshProUGUI>(), t => t.text == "You can't save while camping" && t.transform.parent.name.StartsWith("Notification"));
			Click(Button(Game.UI.PauseMenu, 0));
			Assert.False(Game.UI.PauseMenu.Visible);

			Press("Pause");
			Click(Button(Game.UI.PauseMenu, 3));
			Assert.True(Game.UI.ModalWindow.Visible);
			// Confirming Quit with Yes (index 1) loads the main menu.
			Click(Button(Game.UI.ModalWindow, 1));
			Seconds(3.5f);
			Assert.Equal(Loading.Menu, Scene);
		}

		[Theory]
		[InlineData(false, "New game,Settings,Quit")]
		[InlineData(true, "Continue,New game,Settings,Quit")]
		public void MainMenuOffersContinueOnlyWithASaveAndStartsANewGame(bool saved, string buttons)
		{
			if (saved)
			{
				Enter();
				// An autosave makes the menu add Continue first, which shifts Settings to index 2.
				Game.SaveGame.SaveAuto();
			}
			Enter(Loading.Menu);
			MainMenu menu = UnityEngine.Object.FindObjectOfType<MainMenu>();
			ButtonGroup group = Buttons(menu);
			Assert.Equal(buttons, string.Join(",", group.Buttons.Select(b => b.buttonRoot.GetComponentInChildren<TMPro.TMP_Text>().text)));
			if (saved)
			{
				// Log captures console output, so opening and closing Settings must log no
				// exception.
				string log = Log(() => { Click(Button(menu, 2)); Click(Game.UI.Settings.transform.Find("Back")); });
				Assert.False(Game.UI.Settings.Visible);
				Assert.DoesNotContain("Exception", log);
				// One step up and a submit open a confirm modal, not the save screen. Its Yes
				// starts the game.
				Tilt(GameInput.UIVertical, 1f);
				Press(GameInput.UISubmit);
				Assert.True(Game.UI.ModalWindow.Visible && !Game.UI.SaveLoad.Visible);
				Click(Button(Game.UI.ModalWindow, 1));
			}
			else
			{
				Click(menu.transform.Find("Start"));
				Click(group.Buttons[0].buttonRoot);
				// The new-game path plays the boot, hover and click sounds.
				Assert.True(Played("fix/computer_boot") && Played("ui/hover") && Played("ui/click"));
			}
			Assert.False(Game.UI.ModalWindow.Visible);
			Seconds(4.3f);
			// Both paths end in the Camp scene's Room, with questIntro set within two frames.
			Assert.Equal("Camp", Scene);
			Assert.Equal("Room", Game.CurrentRoom.name);
			Frames(2);
			Assert.True(Game.State.HasToken("questIntro"));
		}

		[Fact]
		public void CreditsRollThenGoToTheMenuOnce()
		{
			Enter(Loading.Credits);
			Credits credits = UnityEngine.Object.FindObjectOfType<Credits>();
			Assert.StartsWith("MELNELIN\n", GameScene.Get<TMPro.TMP_Text>(credits, "CreditRoll").text);
			// The _roll token starts the roll. After 1 s the container is near y 46.5.
			Game.State.SetToken("_roll");
			Frames();
			RectTransform container = GameScene.Get<RectTransform>(credits, "CreditsContainer");
			Seconds(1f);
			Assert.Equal(46.5f, container.anchoredPosition.y, 1);
			// The first Cancel does not leave the credits. Cancels 1.5 s later go to the menu.
			Press("Cancel");
			Assert.Equal(Loading.Credits, Scene);
			Seconds(1.5f);
			Press("Cancel");
			Press("Cancel");
			Seconds(3.2f);
			Assert.Equal(Loading.Menu, Scene);
		}

		[Fact]
		public void LogoSplashShowsTheLogosThenAddsTheMenuAndAKeySkips()
		{
			SceneManager.Load(Loading.Splash);
			LogoTitleScene logo = UnityEngine.Object.FindObjectOfType<LogoTitleScene>();
			Seconds(1.1f);
			Assert.True(logo.LogoZalvarix.activeSelf);
			// NeedBoot is set while the logos show.
			Assert.True(MainMenu.NeedBoot);
			// A key press skips the splash. The logo hides and the menu is added without leaving
			// the Splash scene.
			Input.SetKey(KeyCode.Space, true);
			Frames();
			Input.SetKey(KeyCode.Space, false);
			Frames();
			Assert.False(logo.gameObject.activeSelf);
			Assert.Equal(Loading.Splash, Scene);
			Assert.NotNull(UnityEngine.Object.FindObjectOfType<MainMenu>());
		}

		[Fact]
		public void FloorOpensWhileThePlayerIsInsideAndTakesWhatStandsOnIt()
		{
			Floor floor = GameScene.Floor(Game.CurrentRoom.transform, new Vector2(10f, 0f), new Vector2(4f, 4f));
			var crate = new GameObject("Crate");
			crate.transform.position = new Vector3(11f, 1f, 0f);
			crate.AddComponent<FloorAttachable>();
			// A FloorAttachable inside the floor's area is parented to it within five frames.
			Frames(5);
			Assert.Same(floor.transform, crate.transform.parent);
			Assert.False(floor.Open);
			Assert.False(floor.ContentOpen[0].activeSelf);
			Game.Player.Teleport(new Vector2(10f, 0f));
			Seconds(1f);
			// The floor opens only while the player stands inside. It swaps closed content for
			// open content and becomes CurrentFloor.
			Assert.True(floor.Open);
			Assert.True(floor.ContentOpen[0].activeSelf);
			Assert.False(floor.ContentClosed[0].activeSelf);
			Assert.Same(floor, Game.Player.CurrentFloor);
			// While docking, the player keeps CurrentFloor after leaving.
			floor.IsDockingNow = true;
			Game.Player.Teleport(Vector2.zero);
			Frames(5);
			Assert.Same(floor, Game.Player.CurrentFloor);
		}

		[Fact]
		public void LiftClosesCarriesThePlayerAndOpensWhereItArrived()
		{
			Enter();
			Lift down = GameScene.Lift(Game.CurrentRoom, new Vector2(8f, 0f)), up = GameScene.Lift(Hall, new Vector2(-4f, 0f));
			down.Target = up.transform;
			up.Target = down.transform;
			Game.Player.Teleport(new Vector2(8f, 0f));
			Frames(2);
			// Being placed on a lift does not start it. The player has to step off and walk on
			// again.
			Assert.True(Game.Player.ControlsEnabled);
			Game.Player.Teleport(Vector2.zero);
			Seconds(1f);
			Game.Player.Teleport(new Vector2(8f, 0f));
			Frames(2);
			Assert.False(Game.Player.ControlsEnabled);
			Assert.True(down.GetComponent<Animation>()["liftClosing"].enabled);
			// The closing animation runs, and after 3.6 s the player is in Hall at the target lift
			// with its opening animation running.
			Seconds(3.6f);
			Assert.Same(Hall, Game.CurrentRoom);
			Assert.Equal(new Vector3(-4f, 0f, 0f), Game.Player.transform.position);
			Assert.True(up.GetComponent<Animation>()["liftOpening"].enabled);
			Seconds(3.1f);
			Assert.True(Game.Player.ControlsEnabled);
			Assert.True(up.Present);
			Assert.False(down.Present);
			// The lift saves the room it now stands in under the persistent key "lift".
			Assert.Equal("Hall", Game.State.GetPersistentData("lift"));
		}

		[Fact]
		public void PersistentGlobalsHideElsewhereAndByTokenAndOnlyOnce()
		{
			Enter();
			Floor floor = GameScene.Floor(Game.CurrentRoom.transform, new Vector2(10f, 0f), new Vector2(4f, 4f));
			Persistent Make(string name)
			{
				var go = new GameObject(name);
				go.transform.SetParent(Game.CurrentRoom.transform);
				var p = go.AddComponent<Persistent>();
				p.Global = true;
				return p;
			}
			Persistent first = Make("Cart"), twin = Make("Cart"), away = Make("Buggy"), flagged = Make("Drone");
			Frames(2);
			Assert.True(first.gameObject.activeSelf);
			// Of two global persistents with the same name, only the first stays active.
			Assert.False(twin.gameObject.activeSelf);
			// Data naming another scene and room hides the object here.
			away.LoadData("1,1,0,Start/Hall", Game.CurrentRoom.transform);
			Assert.False(away.gameObject.activeSelf);
			// "Floor" in the data parents the object to the floor. 1,2 is read relative to the
			// floor at 10,0, giving 11,2.
			first.LoadData("1,2,90,Floor", Game.CurrentRoom.transform);
			Assert.Same(floor.transform, first.transform.parent);
			Assert.Equal(new Vector3(11f, 2f, 0f), first.transform.position);
			// Data without a fourth field gives no floor.
			Assert.Null(Persistent.FetchFloorFromData("1,2,0"));
			// A NO_<name> token hides the matching global.
			Game.State.SetToken("NO_Drone");
			Frames();
			Assert.False(flagged.gameObject.activeSelf);
		}

		[Fact]
		public void PlanetMapLabelsTheRegionsAndTheShipLandsAtAPointUnlessAKnotTakesIt()
		{
			Game.State.SetToken("enabled1");
			Game.State.SetToken("enabled2");
			Game.State.SetToken("visitedRegion1");
			Enter(Loading.Map);
			Knots("map_entering_1");
			PlanetMap map = UnityEngine.Object.FindObjectOfType<PlanetMap>();
			string Label(int i) => map.Points[i].GetComponentInChildren<TMPro.TMP_Text>().text;
			// Region 1 was visited, so it shows its name. Region 2 is only enabled and shows
			// "???". Point 2 is not enabled and stays hidden.
			Assert.Equal(new[] { "Scrap Fields", "???" }, new[] { Label(0), Label(1) });
			Assert.False(map.Points[0].Find("Unknown").gameObject.activeSelf);
			Assert.False(map.Points[2].gameObject.activeSelf);
			Seconds(1.2f);
			Assert.True(Game.UI.PlanetMap.activeSelf);
			// Flies right for 0.6 s, coasts 0.7 s and presses Action to pick the point reached.
			void Fly()
			{
				Rewired.Player input = Rewired.ReInput.players.GetPlayer(0);
				input.SetAxis(GameInput.MoveHorizontal, 1f);
				Seconds(0.6f);
				input.SetAxis(GameInput.MoveHorizontal, 0f);
				Seconds(0.7f);
				Press("Action");
			}
			Fly();
			// The map_entering_1 knot takes over the first landing, so the map scene stays.
			Assert.True(Ran("map_entering_1"));
			Seconds(4f);
			Assert.Equal(Loading.Map, Scene);
			Fly();
			// The second pick sets landing and reaches Region2 after 4.2 s.
			Assert.True(Game.State.HasToken("landing"));
			Seconds(4.2f);
			Assert.Equal("Region2", Scene);
			Press("Pause");
			Rewired.ReInput.players.GetPlayer(0).SetAxis("UIVertical", -1f);
			Frames();
			Rewired.ReInput.players.GetPlayer(0).SetAxis("UIVertical", 0f);
			Press("UISubmit");
			// The autosave slot's title is the region's UI text.
			Assert.Equal(T.UI("ui_case_region_2"), GameScene.Get<TMPro.TMP_Text>(Game.UI.SaveLoad.AutoSaveSlot.GetComponentInChildren<Cassette>(), "TopTitle").text);
		}

		[Fact]
		public void ShipNavConsoleLaunchesTheShipToThePlanetMap()
		{
			Knots("launch_take_off");
			MelnelinShip ship = GameScene.Ship(new Vector2(10f, 0f));
			Frames();
			Game.Player.Teleport(ship.NavInteractive.transform.position);
			Frames();
			Press("Action");
			Seconds(1.5f);
			Assert.Equal(new[] { "Launch", "Never mind" }, Game.UI.Message.OptionsPanel.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Select(x => x.text));
			// Action picks the focused first option, Launch. The take-off knot runs with controls
			// off, and the map loads after 8 s.
			Press("Action");
			Seconds(2.1f);
			Assert.True(Ran("launch_take_off"));
			Assert.False(Game.Player.ControlsEnabled);
			Seconds(8f);
			Assert.Equal(Loading.Map, Scene);
		}

		[Fact]
		public void ShipRefusesToLaunchWithoutCoordinatesWithCargoOrDocked()
		{
			Knots("launch_no_coords", "launch_machinery", "launch_docked");
			MelnelinShip ship = GameScene.Ship(new Vector2(10f, 0f));
			Frames();
			Game.State.SetToken("launchNoCoords");
			// Each setup blocks launch with its own knot in turn: no coordinates, docked, then a
			// vehicle carried aboard. No message window stays open.
			ActOn(ship.NavInteractive);
			Game.State.RemoveToken("launchNoCoords");
			ship.DockHatch.DockedTo = GameScene.Dock("Station", new Vector2(10f, -5f), Vector2.up, true);
			ActOn(ship.NavInteractive);
			GameScene.Vehicle("Cart", new Vector2(10f, 0f), typeof(Carrying)).transform.SetParent(ship.transform);
			ActOn(ship.NavInteractive);
			Assert.True(Ran("launch_no_coords") && Ran("launch_docked") && Ran("launch_machinery"));
			Assert.False(Game.UI.Message.Visible);
		}

		[Fact]
		public void ShipLandsOnTheRegionsSpotWithoutTheSpeeder()
		{
			Knots("launch_land");
			Game.State.SetToken("landing");
			// With landing set, the ship is moved to the object named by shipLanding1.
			Game.State.SetToken("shipLanding1", "Pad");
			new GameObject("Pad").transform.position = new Vector3(20f, 5f, 0f);
			MelnelinShip ship = GameScene.Ship(Vector2.zero);
			Frames();
			Assert.Equal(new Vector3(20f, 5f, 0f), ship.transform.position);
			Vector3 landed = GameScene.Get<Transform>(ship, "PlayerLandingPosition").position;
			Assert.Equal(landed, Game.Player.transform.position);
			// Landing hides the speeder by token and clears landing. The launch_land knot runs
			// after 2.1 s.
			Assert.True(Game.State.HasToken("NO_Speeder") && !Game.State.HasToken("landing"));
			Assert.False(Game.Player.ControlsEnabled);
			Seconds(2.1f);
			Assert.True(Ran("launch_land") && Game.Player.ControlsEnabled);
			new GameObject("Dock").transform.position = new Vector3(-20f, 5f, 0f);
			// Changing the token after landing leaves the player where the landing put them.
			Game.State.SetToken("shipLanding1", "Dock");
			Assert.Equal(landed, Game.Player.transform.position);
		}

		[Fact]
		public void HonkedTunnelOpensTowardsTheNearestTunnelWithin35DegreesAndCarriesThePlayer()
		{
			Enter();
			Tunnel a = GameScene.Tunnel("A", new Vector2(0f, 3f)), b = GameScene.Tunnel("B", new Vector2(0f, 10f)), c = GameScene.Tunnel("C", new Vector2(4f, 3f));
			GameScene.Tunnel("D", new Vector2(3f, 12f));
			// The honk knot sets honkNow to "A", which opens tunnel A.
			Story("=== honk ===\n~ set(\"honkNow\", \"A\")", "honk");
			Frames();
			Game.Trigger("honk");
			Frames(2);
			GameObject way = GameScene.Get<GameObject>(a, "_wayMarker");
			Assert.True(way.activeSelf);
			Assert.True(GameScene.Get<Animator>(a, "_animator").GetBool("open"));
			// From A at 0,3, B is 7 straight up. D is about 18° off but about 9.5 away. C is 90°
			// off. B is the nearest within 35°.
			Assert.Same(b, GameScene.Get<Tunnel>(a, "_targetTunnel"));
			Game.Player.Teleport(new Vector2(0f, 3f));
			Frames(2);
			// Entering A puts the player at 0,15, hidden for about 0.5 s.
			Assert.Equal(new Vector3(0f, 15f, 0f), Game.Player.transform.position, new Vec3(0.01f));
			Assert.False(Game.Player.gameObject.activeSelf);
			Seconds(0.5f);
			Assert.True(Game.Player.gameObject.activeSelf);

			Game.State.SetToken("cast");
			// After a cast with reach 3 from near C, C shows its no-way marker, and entering it
			// shows the no-way-out notice.
			Game.State.SetToken("castReach", "3");
			Game.Player.Teleport(new Vector2(2.4f, 1.8f));
			Frames();
			Press();
			Assert.True(GameScene.Get<GameObject>(c, "_nowayMarker").activeSelf);
			Game.Player.Teleport(new Vector2(4f, 3f));
			Frames(2);
			Assert.Contains(UnityEngine.Object.FindObjectsOfType<TMPro.TextMeshProUGUI>(), t => t.text == "This tunnel has no way out");
		}

		/// <summary>
		/// Compares vectors by distance within the tolerance. GetHashCode returns the same value
		/// for every vector, so only Equals decides.
		/// </summary>
		private class Vec3 : IEqualityComparer<Vector3>
		{
			private readonly float _e;
			public Vec3(float e) => _e = e;
			public bool Equals(Vector3 x, Vector3 y) => (x - y).magnitude < _e;
			public int GetHashCode(Vector3 v) => 0;
		}
	}
}
