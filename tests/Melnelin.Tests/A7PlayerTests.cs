/*
 * Tests the player, input and camera code by running the real engine loop frame by frame and then
 * checking player, UI, audio, save-state and camera fields. The static helpers build the scene
 * pieces each test needs: trigger-box components in the current room, a zone with its location,
 * remap rows and a hovered cursor target. Each test sets tokens, settings or pad input, steps
 * frames, and asserts on the result. Several tests rely on frame counts, so changing a timing
 * constant in the game code will shift their expected numbers.
 */
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using Rewired;
using Rewired.Integration.UnityUI;
using TMPro;
using UnityEngine;
using Xunit;
using static Example.GameScene;

namespace Melnelin.Tests
{
	/// <summary>A7: player, input and camera, run on the engine loop.</summary>
	public class A7PlayerTests : GameTest
	{
		/// <summary>
		/// Shorthands for the live game objects. Pad is Rewired player 0, which every input test
		/// drives through SetAxis and SetButton.
		/// </summary>
		private static Player P => Game.Player;
		private static Rewired.Player Pad => ReInput.players.GetPlayer(0);
		private static Vector2 Vel => P.GetComponent<Rigidbody2D>().velocity;
		private static SaveState S => Game.State;

		/// <summary>
		/// Creates a named object under the current room with a square trigger collider of side
		/// size. T is added last so that, on an active object, its Awake already sees the collider
		/// and the parent. With active false, Awake waits until the caller activates it.
		/// </summary>
		private static T Place<T>(string name, Vector2 at, float size = 1f, bool active = true) where T : Component
		{
			var go = new GameObject(name);
			go.SetActive(active);
			go.transform.SetParent(Game.CurrentRoom.transform, false);
			go.transform.position = at;
			// Trigger, not solid: the player walks into these boxes, and their components react
			// through overlap rather than through collisions.
			var box = go.AddComponent<BoxCollider2D>();
			box.isTrigger = true;
			box.size = Vector2.one * size;
			return go.AddComponent<T>();
		}

		/// <summary>
		/// Builds a remap row for a keyboard/mouse or pad action with a positive axis range and the
		/// label "action:". First throws if category 0 has no assignable action with that name.
		/// </summary>
		private static UIInputItem.InputRow Row(string action, bool keyboard = true)
		{
			var row = new UIInputItem.InputRow { action = ReInput.mapping.UserAssignableActionsInCategory(0).First(a => a.name == action), keyboardMouse = keyboard, label = action + ":", range = AxisRange.Positive };
			Name(action, !keyboard, row);
			return row;
		}

		private static string Name(string action, bool pad = false, UIInputItem.InputRow row = null) =>
			GameInput.Instance.GetInputDisplayName(action, AxisRange.Positive, pad ? GameInput.ControllerFamily.Gamepad : GameInput.ControllerFamily.KeyboardMouse, row);

		/// <summary>
		/// Opens the settings panel between two frame steps and returns its InputRemapper.
		/// </summary>
		private static InputRemapper Remapper()
		{
			Frames(1);
			Game.UI.Settings.gameObject.SetActive(true);
			Frames(1);
			return Get<InputRemapper>(Game.UI.Settings, "InputRemapper");
		}

		/// <summary>
		/// Makes an "Open" selectable under the UI and makes the input module report it as hovered.
		/// It writes pointer data for player 0 under id -1, Unity's left-mouse pointer id, so the
		/// cursor treats it as under the mouse without any real pointer movement.
		/// </summary>
		private static GuiSelectable Hovered(int frames, bool hold = false)
		{
			var sel = Example.Wiring.Child(Game.UI.transform, "Open").AddComponent<GuiSelectable>();
			sel.m_Caption = "Open";
			sel.holdToClick = hold;
			var module = (RewiredStandaloneInputModule)GameInput.Instance.eventSystem.currentInputModule;
			module.m_PlayerPointerData[0] = new[] { new Dictionary<int, PlayerPointerEventData> { [-1] = new PlayerPointerEventData { pointerEnter = sel.gameObject } } };
			Cursor(frames);
			return sel;
		}

		/// <summary>
		/// Sets HandOrItem before every stepped frame rather than once, so the cursor stays in hand
		/// mode for the whole run.
		/// </summary>
		private static void Cursor(int frames)
		{
			for (int i = 0; i < frames; i++)
			{
				Game.UI.Cursor.HandOrItem = true;
				Frames(1);
			}
		}

		/// <summary>
		/// Builds a Location named "7_Oasis" with a 10-unit zone at the same point. That name
		/// carries the 7 and the "Oasis" that later tests assert as the saved location index and
		/// the zone label. The zone is reparented with worldPositionStays true so it stays at the
		/// given point.
		/// </summary>
		private static Zone ZoneAt(Vector2 at)
		{
			var loc = new GameObject("7_Oasis").AddComponent<Location>();
			loc.transform.SetParent(Game.CurrentRoom.transform, false);
			loc.transform.position = at;
			Zone zone = Place<Zone>("Zone", at, 10f);
			zone.transform.SetParent(loc.transform, true);
			return zone;
		}

		/// <summary>
		/// Each reason has to close the movement gate within one frame. Only inventory, pause and a
		/// story sequence also count as a shown panel. Only the space camera, an ambush and the
		/// debug menu still allow the equip dock.
		/// </summary>
		[Theory]
		[InlineData("debug")]
		[InlineData("inventory")]
		[InlineData("pause")]
		[InlineData("sequence")]
		[InlineData("ambush")]
		[InlineData("loading")]
		[InlineData("spacecam")]
		public void ControlGateClosesForEachReason(string reason)
		{
			// Two frames let the player settle, so the first assert shows the gate was open before
			// the change.
			Frames(2);
			Assert.True(P.ControlsMovementEnabled);
			switch (reason)
			{
				case "debug": DebugMenu.Visible = true; break;
				case "inventory": Press("Inventory"); break;
				case "pause": Press("Pause"); break;
				case "sequence": Story("=== talk ===\nHello.\n"); Game.Trigger("talk"); break;
				case "ambush": Set(Game.Ambushes, "AmbushInProgress", true); break;
				case "loading": Loading.LoadingInProgress = true; break;
				case "spacecam": Game.Camera.SpaceCamera.Active = true; break;
			}
			Frames(1);
			Assert.False(P.ControlsMovementEnabled);
			Assert.Equal(reason == "inventory" || reason == "pause" || reason == "sequence", P.IsAnyPanelShown);
			Assert.Equal(reason == "spacecam" || reason == "ambush" || reason == "debug", P.IsEquipDockAllowed);
		}

		[Fact]
		public void ActionTurnsToTheNearestInteractiveAndInteracts()
		{
			// "off" at 0.2 is the closest, but NoInteraction removes it. That leaves box at 0.6
			// ahead of far at 0.9. The HUD must mark box and show its name in upper case.
			Knots("interact_box", "interact_far");
			Place<Interactive>("off", new Vector2(0.2f, 0f)).NoInteraction = true;
			Place<Interactive>("box", new Vector2(0.6f, 0f));
			Place<Interactive>("far", new Vector2(-0.9f, 0f));
			Frames(2);
			Assert.Equal("box", P.NearInteractive.name);
			Assert.Equal("box", Get<GameObject>(Game.UI.SceneHUD, "_lastMarkedObject").name);
			Assert.Equal("BOX", Get<TMP_Text>(Game.UI.SceneHUD, "InteractiveLabel").text);
			Press("Action");
			// Pressing Action takes control away at once. Thirty frames later the player has
			// turned toward box on +x (270°, the same angle the walking test expects when moving
			// right), run its knot and got control back.
			Assert.False(P.ControlsEnabled);
			Frames(30);
			Assert.True(Ran("interact_box"));
			Assert.False(Ran("interact_far"));
			Assert.Equal(270f, P.transform.eulerAngles.z, 0);
			Assert.True(P.ControlsEnabled);
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void WalkButtonsOpenTheBagUnlessInventoryOffAndAskToQuitADream(bool off)
		{
			// With the inventoryOff token, the Inventory press must not open the bag. The dream
			// flags are set either way, so QuitDream must always bring up a message.
			if (off)
				S.SetToken("inventoryOff");
			Set(Game.RoomList, "_isDreamTape", true);
			Set(Game.RoomList, "_isDreamExitable", true);
			Frames(2);
			Press("Inventory");
			Assert.Equal(!off, Game.UI.Inventory.Visible);
			// Twelve frames let the bag's open animation finish, so the second press closes it
			// before QuitDream is pressed.
			Frames(12);
			Press("Inventory");
			Frames(12);
			Press("QuitDream");
			Assert.True(Game.UI.Message.Visible);
		}

		/// <summary>
		/// Cases: an "obj_" prefix is dropped from the shown label; an explicit trigger runs its
		/// own knot; an empty label falls back to the object name; and an empty trigger runs
		/// interact_box, that is, interact_ followed by the name.
		/// </summary>
		[Theory]
		[InlineData("obj_barrel", "", "barrel", "interact_box")]
		[InlineData("Lever", "pull_it", "Lever", "pull_it")]
		[InlineData("", "", "box", "interact_box")]
		public void InteractiveRunsItsTriggerAndNamesItsLabel(string label, string trigger, string shown, string knot)
		{
			Knots(knot);
			var box = Reachable<Interactive>(Game.CurrentRoom.transform, "box", Vector2.one * 5f);
			box.Label = label;
			box.Trigger = trigger;
			bool called = false;
			box.OnInteractCallback = () => called = true;
			ActOn(box);
			Assert.Equal(shown, box.GetLabel());
			Assert.True(Ran(knot) && called);
		}

		[Theory]
		[InlineData(Player.State.DRIVE, "Drive", false)]
		[InlineData(Player.State.DOCK, "Dock", false)]
		[InlineData(Player.State.ZIP, "Zip", false)]
		[InlineData(Player.State.CLIMB, "Walk", false)]
		[InlineData(Player.State.WALK, "Walk", true)]
		public void StateSwitchSetsCameraAndSolidity(Player.State state, string camera, bool solid)
		{
			// Switching to CLIMB first makes every case a real state change, WALK included. The
			// camera state must then match, and only WALK keeps the collider and the physics body
			// active.
			Frames(1);
			P.SwitchState(Player.State.CLIMB);
			P.SwitchState(state);
			Assert.True(Game.Camera.CameraStateAnimator.GetCurrentAnimatorStateInfo(0).IsName(camera));
			Assert.Equal(solid, P.GetComponent<CircleCollider2D>().enabled);
			Assert.Equal(solid, P.GetComponent<Rigidbody2D>().simulated);
		}

		[Theory]
		[InlineData("datavix", 1, false)]
		[InlineData("dreamspace", 0, true)]
		[InlineData(null, 0, true)]
		public void DressTokenPicksTheSkinAndHandFlipsIt(string dress, int hand, bool flipped)
		{
			Game.Settings.SetSettingInt(Settings.Id.DominantHand, hand);
			// Datavix is set first so that each case, the null one included, changes the dress. A
			// null dress reads back as "normal". Exactly the skin child with that name stays
			// active.
			S.SetToken("dress", "datavix");
			Frames(1);
			S.SetToken("dress", dress);
			Frames(1);
			string shown = dress ?? "normal";
			Assert.Equal(shown, P.GetDressName());
			foreach (Transform skin in P.SkinContainer)
				Assert.Equal(skin.name == shown, skin.gameObject.activeSelf);
			// Flip follows the hand setting: hand 1 leaves the sprite unflipped, hand 0 flips it.
			Assert.Equal(flipped, P.SkinTransform.GetComponent<SpriteRenderer>().flipX);
		}

		[Fact]
		public void MountingHandsControlToTheVehicleAndCancelBack()
		{
			Knots("control_Car");
			// Mounting must hand both Controlled and Controllable to the car and run control_Car.
			// Cancel must hand both back to the player.
			Drivable car = Vehicle("Car", new Vector2(3f, 0f), typeof(Steering));
			ActOn(car);
			Assert.Same(car.gameObject, P.Controlled);
			Assert.Same(car, P.Controllable);
			Assert.True(P.IsDriving && Ran("control_Car"));
			Press("Cancel");
			Assert.Same(P.gameObject, P.Controlled);
			Assert.Same(P, P.Controllable);
		}

		[Theory]
		[InlineData(true, false, true)]
		[InlineData(true, true, false)]
		[InlineData(false, false, false)]
		public void OffFloorInSpaceWarnsOfLowOxygen(bool space, bool floor, bool warned)
		{
			// The warning needs a space room with no deck under the player. It must show up in
			// three places after 15 frames: the log line, the player's bubble field and the UI
			// panel.
			Game.CurrentRoom.Space = space;
			if (floor)
				Deck("Deck", Vector2.zero, 10f);
			Frames(15);
			Assert.Equal(warned, S.log.Exists(l => l.Text == "Low oxygen!"));
			Assert.Equal(warned, Get<GameObject>(P, "BubbleField").activeSelf);
			Assert.Equal(warned, Get<GameObject>(Game.UI, "LowOxygen").activeSelf);
		}

		[Fact]
		public void StaminaAndDrivingTokens()
		{
			// Stamina checks: forceStaminaLow pins stamina at about 1 within 3 frames. After the
			// token is removed, 30 frames raise it to 31, about one point per frame.
			S.SetToken("staminaLimit");
			Frames(1);
			Assert.True(P.StaminaLimit);
			S.SetToken("forceStaminaLow");
			Frames(3);
			Assert.InRange(P.Stamina, 0f, 1.01f);
			S.RemoveToken("forceStaminaLow");
			Frames(30);
			Assert.Equal(31f, P.Stamina, 0);
			// The datavix dress turns the stamina limit off even though the staminaLimit token is
			// still set.
			S.SetToken("dress", "datavix");
			Frames(2);
			Assert.False(P.StaminaLimit);
			// The playerDriving token holds "1" only while in DRIVE and is removed on the way back
			// to WALK.
			P.SwitchState(Player.State.DRIVE);
			Frames(1);
			Assert.Equal("1", S.GetToken("playerDriving"));
			P.SwitchState(Player.State.WALK);
			Frames(1);
			Assert.False(S.HasToken("playerDriving"));
		}

		/// <summary>
		/// 130 frames after load the zone name shows with its stinger, but 100 frames is too early.
		/// A zone in cooldown still becomes CurrentZone but is not shown. An open inventory or
		/// climbing keeps the zone from being entered at all.
		/// </summary>
		[Theory]
		[InlineData("", 130, true)]
		[InlineData("cooldown", 130, false)]
		[InlineData("inventory", 130, false)]
		[InlineData("climb", 130, false)]
		[InlineData("", 100, false)]
		public void EnteringAZoneShowsItsNameWithAStinger(string hold, int frames, bool shown)
		{
			Zone zone = ZoneAt(new Vector2(50f, 0f));
			Frames(frames);
			if (hold == "cooldown")
				zone.StartCooldown();
			if (hold == "inventory")
				Press("Inventory");
			if (hold == "climb")
				P.SwitchState(Player.State.CLIMB);
			P.Teleport(new Vector2(50f, 0f));
			Frames(2);
			Assert.Equal(shown ? "Oasis" : "", Get<TMP_Text>(Game.UI.SceneHUD, "ZoneLabel").text);
			Assert.Equal(shown, Played("music/Location stingers/enter_location_desert"));
			Assert.Equal(hold == "" || hold == "cooldown", P.CurrentZone == zone);
			// CanBeDisplayed stays true only where nothing was shown and no cooldown was started,
			// so a display or a cooldown uses it up.
			Assert.Equal(!shown && hold != "cooldown", zone.CanBeDisplayed());
		}

		[Theory]
		[InlineData("room", AudioManager.FloorType.Sand)]
		[InlineData("trigger", AudioManager.FloorType.Grass)]
		[InlineData("floor", AudioManager.FloorType.Metal)]
		public void MusicTriggerAndFloorTypeFollowThePlayer(string source, AudioManager.FloorType type)
		{
			// The room default is Sand. A FloorMaterial trigger or a deck under the player must
			// override it. In each case the music trigger's path gains the "event:/" prefix when
			// it plays.
			Game.CurrentRoom.FloorMaterial = AudioManager.FloorType.Sand;
			if (source == "trigger")
				Place<FloorMaterial>("Grass", Vector2.zero, 4f).Material = type;
			if (source == "floor")
				Deck("Deck", Vector2.zero, 10f).Material = type;
			MusicTrigger music = Place<MusicTrigger>("Music", Vector2.zero, 4f);
			music.Music = "music/oasis";
			music.OnPlayerEnter = true;
			Frames(10);
			Assert.Equal("event:/music/oasis", Game.Audio.MusicEmitter.Event);
			Assert.Equal(type, Get<AudioManager.FloorType>(Game.Audio, "_playerFloor"));
		}

		[Fact]
		public void CastHonksTheHonkablesWithinReach()
		{
			Knots("honk_near", "honk_far");
			Place<Honkable>("near", new Vector2(2f, 0f)).HonkedTrigger = "honk_near";
			Place<Honkable>("far", new Vector2(6f, 0f)).HonkedTrigger = "honk_far";
			// A reach of 4.5 puts near (2 units) inside and far (6 units) outside. The
			// comma-decimal locale shows that "4.5" must still parse as four and a half.
			S.SetToken("cast");
			S.SetToken("castReach", "4.5");
			CommaDecimalLocale();
			Frames(1);
			Assert.True(Get<Collider2D>(P, "CastTrigger").gameObject.activeSelf);
			Press("Action");
			Frames(3);
			Assert.True(Played("scenes/MainMenu/star") && Ran("honk_near"));
			Assert.False(Ran("honk_far"));
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void PositionIsSavedRelativeToTheZoneLocationOfAGridRoom(bool grid)
		{
			// In a grid room the saved position is relative to the zone's location: (102, 51) −
			// (100, 50) = (2, 1), with location index 7. Without a grid the save keeps world
			// coordinates and location −1. Loading must restore world (102, 51) either way.
			Zone zone = ZoneAt(new Vector2(100f, 50f));
			if (grid)
			{
				var g = new GameObject("Grid");
				// The grid object stays inactive so that only its locations list, set next,
				// matters here.
				g.SetActive(false);
				Game.CurrentRoom.Grid = g.AddComponent<MapGrid>();
				Set(Game.CurrentRoom.Grid, "locations", new List<Location> { zone.GetComponentInParent<Location>() });
			}
			Frames(1);
			P.Teleport(new Vector2(102f, 51f));
			P.SetAngle(90f);
			// Seventy frames pass between the teleport and the save, so the player has settled in
			// the zone before the position is saved.
			Frames(70);
			P.SaveTransform(true);
			SaveState.CharacterPosition pos = S.PlayerPosition;
			Assert.Equal(90f, S.PlayerAngle, 3);
			Assert.Equal(grid ? new Vector2(2f, 1f) : new Vector2(102f, 51f), new Vector2(pos.X, pos.Y));
			Assert.Equal(grid ? 7 : -1, pos.Location);
			P.Teleport(Vector2.zero);
			P.LoadPosition(pos);
			Assert.Equal(new Vector2(102f, 51f), (Vector2)P.transform.position);
		}

		/// <summary>
		/// Expected speeds: walk 4, run 8, walkSlow caps a run at 3.6, the datavix dress runs at 8
		/// with the walk animation, space floats at 0.4, and the fast-walk lane pushes upward
		/// movement to 12. Moving right faces 270°; every other case faces 0°.
		/// </summary>
		[Theory]
		[InlineData("", false, 0f, 0f, 0f, 0f, "idle")]
		[InlineData("", false, 1f, 0f, 4f, 0f, "walk")]
		[InlineData("", true, 1f, 0f, 8f, 0f, "run")]
		[InlineData("walkSlow", true, 1f, 0f, 3.6f, 0f, "walk")]
		[InlineData("datavix", true, 1f, 0f, 8f, 0f, "walk")]
		[InlineData("space", false, 1f, 0f, 0.4f, 0f, "float")]
		[InlineData("lane", false, 0f, 1f, 0f, 12f, "walk")]
		public void WalkingSetsSpeedTurnAndAnimation(string where, bool run, float x, float y, float vx, float vy, string anim)
		{
			if (where == "walkSlow")
				S.SetToken("walkSlow");
			if (where == "datavix")
				S.SetToken("dress", "datavix");
			Game.CurrentRoom.Space = where == "space";
			if (where == "lane")
				Place<FastWalk>("lane", Vector2.zero, 40f);
			Pad.SetAxis("Move Horizontal", x);
			Pad.SetAxis("Move Vertical", y);
			Pad.SetButton("Run", run);
			Frames(10);
			Assert.Equal(new Vector2(vx, vy), Vel);
			Assert.Equal(anim, P.AnimationName);
			Assert.Equal(x > 0f ? 270f : 0f, P.transform.eulerAngles.z, 1);
		}

		[Fact]
		public void RunningUnderTheStaminaLimitHuffsAndDrainsWhereItCharges()
		{
			// Runs right under the stamina limit. 121 frames still give full run speed 8; two
			// frames later speed drops to walk speed 4 and the huff sound plays.
			S.SetToken("staminaLimit");
			Pad.SetAxis("Move Horizontal", 1f);
			Pad.SetButton("Run", true);
			Frames(121);
			Assert.Equal(8f, Vel.x, 3);
			Frames(2);
			Assert.Equal(4f, Vel.x, 3);
			Assert.True(Played("player/huffpuff"));
			// After the scene name is set to Moon, stamina must read 75 after 76 frames at speed
			// 5.6. Twelve frames later it must read 65.
			Game.RoomList.SceneName = "Moon";
			Frames(76);
			Assert.Equal(75f, P.Stamina);
			Assert.Equal(5.6f, Vel.x, 3);
			Frames(12);
			Assert.Equal(65f, P.Stamina, 3);
		}

		[Fact]
		public void FastWalkBoostsAlongItsLaneAndShowsTheRunDirection()
		{
			// The lane is built inactive so its arrows and materials are in place before FastWalk
			// wakes. Its y scale of 4 explains the arrow values below: local y scale 0.25 (1/4)
			// undoes the parent's scale, and sprite height 4 restores the lane length.
			var lane = new GameObject("lane");
			lane.SetActive(false);
			lane.transform.localScale = new Vector3(1f, 4f, 1f);
			var arrows = new SpriteRenderer[3];
			for (int i = 0; i < 3; i++)
			{
				arrows[i] = Make<SpriteRenderer>(lane.transform);
				arrows[i].size = new Vector2(1f, 1f);
			}
			var fastWalk = lane.AddComponent<FastWalk>();
			Material stop = new Material((Shader)null), forward = new Material((Shader)null), back = new Material((Shader)null);
			Set(fastWalk, "ArrowSprites", arrows);
			Set(fastWalk, "LaneStop", stop);
			Set(fastWalk, "LaneForward", forward);
			Set(fastWalk, "LaneBack", back);
			lane.SetActive(true);

			EngineLoop.Frame(0.02f);
			Assert.Equal(new Vector2(1f, 3f), fastWalk.BoostDirections);
			Assert.Equal(0.25f, arrows[0].transform.localScale.y, 4);
			Assert.Equal(4f, arrows[0].size.y, 4);
			Assert.All(arrows, a => Assert.Same(stop, a.material));

			// A strong downward run direction leaves arrow 0 on the stop material and turns the
			// other two forward.
			fastWalk.SetRunDirection(Vector2.down * 10f);
			EngineLoop.Frame(0.02f);
			Assert.Same(stop, arrows[0].material);
			Assert.Same(forward, arrows[1].material);
			Assert.Same(forward, arrows[2].material);
		}

		[Fact]
		public void AxisRepeatsAfterItsDelayThenAtItsInterval()
		{
			Frames(1);
			// Frames are stepped at 0.15 s. Hits at 0, 4, 6 and 8 mean the first check fires at
			// once, the first repeat needs more than 0.45 s and at most 0.6 s, and later repeats
			// need more than 0.15 s and at most 0.3 s.
			Pad.SetAxis("UIHorizontal", 1f);
			float timer = 0f, other = 0f;
			var hits = new List<int>();
			for (int f = 0; f < 10; f++)
			{
				if (GameInput.GetAxisRepeating("UIHorizontal", true, ref timer))
					hits.Add(f);
				// With false as its second argument, the call reports nothing while the axis is
				// held, not even on the first frame.
				Assert.False(GameInput.GetAxisRepeating("UIHorizontal", false, ref other));
				EngineLoop.Run(1, 0.15f);
			}
			Assert.Equal(new[] { 0, 4, 6, 8 }, hits);
			// At 0.2 the axis counts as released: no hit, and the timer resets to zero.
			Pad.SetAxis("UIHorizontal", 0.2f);
			Assert.False(GameInput.GetAxisRepeating("UIHorizontal", true, ref timer));
			Assert.Equal(0f, timer);
		}

		/// <summary>
		/// Scale is 10^(setting/10): 0 gives 1, 10 gives 10, and −5 gives 10^−0.5 ≈ 0.31623. The
		/// same scale multiplies the scroll axis, so 2 becomes 2 × scale.
		/// </summary>
		[Theory]
		[InlineData(0, 1f)]
		[InlineData(10, 10f)]
		[InlineData(-5, 0.31623f)]
		public void SensitivitySettingScalesByPowersOfTen(int setting, float scale)
		{
			Game.Settings.SetSettingInt(Settings.Id.CursorSensitivity, setting);
			Game.Settings.SetSettingInt(Settings.Id.ScrollSensitivity, setting);
			Pad.SetAxis("UI Scroll", 2f);
			Frames(1);
			Assert.Equal(scale, GameInput.Instance.CursorSensitivity, 4);
			Assert.Equal(2f * scale, GameInput.GetScroll(), 4);
		}

		[Fact]
		public void LastPressedDeviceDecidesGamepadUseAndVibrationAndAPadGetsItsSavedMap()
		{
			Frames(1);
			// The saved pad map binds Action to element 7. After a joystick is added, a pad press
			// must load that map, switch to gamepad mode, stop using the hardware pointer and show
			// the pad glyph.
			Game.Settings.GamepadMapJson = "{\"elementMaps\":[{\"actionId\":" + Row("Action").action.id + ",\"elementIdentifierName\":\"X\",\"elementIdentifierId\":7}]}";
			ReInput.controllers.AddJoystick("Xbox Controller");
			Pad.SetButton("Action", true, ControllerType.Joystick);
			Frames(1);
			Assert.True(GameInput.IsUsingGamepad);
			Assert.Equal(ControllerType.Joystick, GameInput.LastActiveControllerType);
			Assert.False(GameInput.Instance.PlayerMouse.useHardwarePointerPosition);
			Assert.Equal("<sprite=5>", GameInput.Instance.GetInputDisplayName("Action"));
			GameInput.Vibrate(0.4f, 0.15f);
			Assert.Equal((0, 0.4f, 0.15f), Pad.lastVibration);
			// With vibration set to 0 the 0.2 request is dropped. After Run is pressed on the
			// keyboard, the 0.3 request is dropped too, because the last device is no longer a
			// pad. The recorded level therefore stays 0.4.
			Game.Settings.SetSettingInt(Settings.Id.Vibration, 0);
			GameInput.Vibrate(0.2f, 0.15f);
			Game.Settings.SetSettingInt(Settings.Id.Vibration, 1);
			Pad.SetButton("Action", false);
			Pad.SetButton("Run", true);
			Frames(1);
			GameInput.Vibrate(0.3f, 0.15f);
			Assert.Equal(0.4f, Pad.lastVibration.motorLevel);
			Assert.False(GameInput.IsUsingGamepad);
			Assert.True(GameInput.Instance.PlayerMouse.useHardwarePointerPosition);
			Assert.Equal("<sprite=13>", GameInput.Instance.GetInputDisplayName("Action"));
		}

		/// <summary>
		/// Without a pad, mouse actions use sprites and keys use keycap markup whose sprite width
		/// grows with the key text. "movement" joins its keys in one string. With a pad, the glyph
		/// depends on the controller family.
		/// </summary>
		[Theory]
		[InlineData("Action", "", "<sprite=13>")]
		[InlineData("CursorClick", "", "<sprite=10>")]
		[InlineData("Honk", "", "<sprite name=\"Key\"><space=0.22em><mspace=0.50em><color=#ffffffff>H<")]
		[InlineData("Run", "", "<sprite name=\"Key_widest\"><space=0.75em><mspace=0.50em><color=#ffffffff>L Shift<")]
		[InlineData("movement", "", ">W</color></mspace></NOBR><space=0.62em><size=0>.</size><NOBR><sprite name=\"Key\"><space=0.22em><mspace=0.50em><color=#ffffffff>A<")]
		[InlineData("Action", "Xbox Controller", "<sprite=1>")]
		[InlineData("Action", "DualShock 4", "<sprite=0>")]
		[InlineData("Pause", "Xbox Controller", "<sprite=9>")]
		public void InputNamesShowPadGlyphsKeySpritesOrKeycaps(string action, string pad, string shown)
		{
			if (pad != "")
				ReInput.controllers.AddJoystick(pad);
			Frames(1);
			Assert.Contains(shown, Name(action, pad != ""));
		}

		[Fact]
		public void RebindReplacesTheConflictSavesTheMapAndResets()
		{
			InputRemapper remapper = Remapper();
			UIInputItem.InputRow row = Row("Action");
			bool remapped = false;
			row.onRemapped = () => remapped = true;
			int version = InputRemapper.MapVersion;
			// The second ShowInputListener call, for Run, happens while the listener is already
			// open. Run must keep L Shift, so that call has no effect.
			remapper.ShowInputListener(row);
			remapper.ShowInputListener(Row("Run"));
			Frames(4);
			Assert.True(remapper.ListeningInput && Get<GameObject>(remapper, "InputListener").activeSelf);
			// Binding H to Action takes H away from Honk, fires onRemapped, closes the listener,
			// raises MapVersion by one and saves a keyboard map that reloads unchanged.
			InputMapper.SupplyElement(ControllerType.Keyboard, null, KeyCode.H);
			Frames(1);
			Assert.True(remapped && !remapper.ListeningInput);
			Assert.Equal(version + 1, InputRemapper.MapVersion);
			Assert.Contains(">H<", Name("Action"));
			Assert.Null(Name("Honk"));
			Assert.Contains(">L Shift<", Name("Run"));
			Assert.Equal(Game.Settings.KeyboardMapJson, Settings.Load().KeyboardMapJson);
			// A reset clears the saved keyboard map and restores the defaults, H on Honk included.
			remapper.ResetControls(true);
			Assert.Null(Game.Settings.KeyboardMapJson);
			Assert.Equal("<sprite=13>", Name("Action"));
			Assert.Contains(">H<", Name("Honk"));
		}

		[Fact]
		public void RebindListenerBlocksPlayAndGivesUpAfterFifteenSeconds()
		{
			InputRemapper remapper = Remapper();
			// While listening, Action presses are held back from play. The listener is still open
			// at 14 s and gone by 17 s, which matches giving up at fifteen seconds; after that the
			// held button reaches the game again.
			remapper.ShowInputListener(Row("Action"));
			Pad.SetButton("Action", true);
			EngineLoop.Run(14, 1f);
			Assert.True(remapper.ListeningInput);
			Assert.False(GameInput.GetButton("Action"));
			EngineLoop.Run(3, 1f);
			Assert.False(remapper.ListeningInput || Get<GameObject>(remapper, "InputListener").activeSelf);
			Assert.True(GameInput.GetButton("Action"));
			InputMapper.Options options = Get<InputMapper>(remapper, "_inputMapper").options;
			// Mouse axes and modifier-key combinations are never offered as bindings.
			Assert.True(options.ignoreMouseXAxis && options.ignoreMouseYAxis && !options.allowKeyboardKeysWithModifiers);
		}

		[Fact]
		public void RemapRowShowsItsBindingAndOpensTheListener()
		{
			Remapper();
			// A pooled settings item is taken and activated by hand so SetBinding can fill both
			// its label and its binding text.
			UIInputItem item = Get<PoolGameObjects<UIInputItem>>(Game.UI.Settings, "_inputItems").GetNextItem();
			item.gameObject.SetActive(true);
			UIInputItem.InputRow row = Row("Run"), shown = null;
			item.SetBinding(row);
			var binding = Get<UIInputBinding>(item, "Binding");
			Assert.Equal("Run:", Get<TMP_Text>(item, "Label").text);
			Assert.Contains(">L Shift<", Get<TMP_Text>(binding, "Label").text);
			bool hovered = false;
			item.OnHoverListener = () => hovered = true;
			item.OnShowListener = r => shown = r;
			// One click on the binding must fire the hover listener and pass the same row object
			// to the show listener.
			Click(binding.gameObject);
			Assert.True(hovered);
			Assert.Same(row, shown);
		}

		[Fact]
		public void CursorShowsTheHandAndCaptionAndClicksTheHovered()
		{
			// Hand 0 mirrors the pointing hand, giving a negative x scale. The hovered
			// selectable's caption must appear as the cursor label.
			Game.Settings.SetSettingInt(Settings.Id.DominantHand, 0);
			GuiSelectable sel = Hovered(2);
			UICursor cursor = Game.UI.Cursor;
			int clicks = 0;
			sel.onClicked = s => clicks++;
			Assert.True(cursor.Cursor.gameObject.activeSelf && cursor.HandPointImage.gameObject.activeSelf);
			Assert.True(cursor.HandPointImage.transform.localScale.x < 0f);
			Assert.Same(sel, cursor.HoveredSelectable);
			Assert.Equal("Open", cursor.Label.text);
			Pad.SetButton("CursorClick", true);
			Cursor(1);
			Assert.Equal(1, clicks);
			Assert.Equal("press", cursor.HandPointAnimation.currentAnimation.m_Name);
			// Holding an item hides the hand on the next cursor frame, then hides the cursor and
			// clears the hover one frame later.
			cursor.SetHoldingItem(new GameObject("item"));
			Cursor(1);
			Assert.False(cursor.HandPointImage.gameObject.activeSelf);
			Frames(1);
			Assert.False(cursor.Cursor.gameObject.activeSelf);
			Assert.Null(cursor.HoveredSelectable);
		}

		[Fact]
		public void HoldToClickSelectableClicksOnceTheCircleFills()
		{
			GuiSelectable sel = Hovered(1, true);
			int clicks = 0;
			bool hovered = false;
			sel.onClicked = s => clicks++;
			sel.onSelected = (s, on) => hovered = on;
			// Holding Action for 20 frames shows the hold circle without clicking. By frame 24 the
			// circle is full and one click fires. Holding on does not click again.
			Pad.SetButton("Action", true);
			Cursor(20);
			Assert.Equal(0, clicks);
			Assert.True(Game.UI.Cursor.ContainerHoldCircle.gameObject.activeSelf);
			Cursor(4);
			Assert.Equal(1, clicks);
			Assert.Equal(1f, Game.UI.Cursor.FillHoldCircle.fillAmount);
			Cursor(10);
			Assert.Equal(1, clicks);
			// A tap clicks without the hold. A touch hover selects without the hover sound, which
			// only plays once a real item is clicked.
			sel.OnTapped();
			sel.OnTouchHover();
			Assert.Equal(2, clicks);
			Assert.True(hovered && !Played("ui/hover"));
			Click(UnityEngine.Object.Instantiate(Game.Assets.ItemBase, Game.UI.transform));
			Assert.True(Played("ui/hover") && Played("ui/click"));
			sel.getCaption = () => "Hold";
			Assert.Equal("Hold", sel.getCaptionString());
		}

		[Fact]
		public void ShakeHoldsThenDeclinesAndMovesTheSceneCamera()
		{
			Frames(1);
			GameCamera cam = Game.Camera;
			// Shake(3, 1, 2) is read as amplitude 3, sustain 1 s and decline 2 s; the numbers fit
			// a 1/30 s frame. After 15 frames half the sustain is left and the offset stays under
			// 3/30 × 1.415, which is about √2 for both axes. The scene camera sits at the walk
			// camera plus the offset.
			cam.Shake(3f, 1f, 2f);
			Frames(15);
			Assert.Equal(0.5f, cam.ShakeSustain, 3);
			Assert.Equal(2f, cam.ShakeDecline);
			Assert.InRange(cam.ShakeOffset.magnitude, 0.0001f, 3f / 30f * 1.415f);
			Assert.Equal((Vector2)cam.WalkCamera.transform.position + cam.ShakeOffset, (Vector2)cam.SceneCamera.transform.position);
			// At frame 60 the sustain is spent and half the decline is gone, so the bound halves
			// to 1.5. Thirty-one more frames end the shake with a zero offset.
			Frames(45);
			Assert.Equal(0f, cam.ShakeSustain);
			Assert.Equal(1f, cam.ShakeDecline, 3);
			Assert.InRange(cam.ShakeOffset.magnitude, 0.0001f, 1.5f / 30f * 1.415f);
			Frames(31);
			Assert.Equal(Vector2.zero, cam.ShakeOffset);
		}

		/// <summary>
		/// With the view centred at the origin, these cases put the half-width between 17 and 18
		/// and the half-height between 9.9 and 10.5. A radius of 1 brings a point at 18 back into
		/// view.
		/// </summary>
		[Theory]
		[InlineData(17f, 0f, 0f, true)]
		[InlineData(18f, 0f, 0f, false)]
		[InlineData(18f, 0f, 1f, true)]
		[InlineData(3f, -9.9f, 0f, true)]
		[InlineData(3f, 10.5f, 0f, false)]
		public void IsOnScreenTestsTheOrthographicView(float x, float y, float radius, bool seen)
		{
			Frames(2);
			Assert.Equal(seen, Game.Camera.IsOnScreen(new Vector3(x, y, 0f), radius));
		}

		[Fact]
		public void RigLooksAheadWarpsAndTurnsOffBehindFullPanels()
		{
			Frames(1);
			GameCamera cam = Game.Camera;
			P.SwitchState(Player.State.DRIVE);
			// While driving, a rightward velocity shifts the framing to ScreenX 0.25 so the camera
			// looks ahead. ScreenY stays centred.
			cam.movementVelocity = new Vector2(5f, 0f);
			Frames(30);
			var body = cam.DriveCamera.GetCinemachineComponent<CinemachineFramingTransposer>();
			Assert.Equal(0.25f, body.m_ScreenX, 2);
			Assert.Equal(0.5f, body.m_ScreenY);
			P.SwitchState(Player.State.WALK);
			P.Teleport(new Vector2(50f, 20f));
			// After a teleport, AfterPlayerTeleported must move every child camera straight to the
			// new point.
			cam.AfterPlayerTeleported();
			Assert.All(cam.StateCamera.ChildCameras, c => Assert.Equal(new Vector2(50f, 20f), (Vector2)c.transform.position));
			// A full panel such as the inventory must turn off the scene and shadow cameras.
			// Closing it turns the scene camera back on.
			Press("Inventory");
			Frames(12);
			Assert.False(cam.SceneCamera.enabled || cam.ShadowsCamera.enabled);
			Press("Inventory");
			Frames(12);
			Assert.True(cam.SceneCamera.enabled);
		}

		[Fact]
		public void CameraExtrasFollowTheirTriggerDebugKeysAndCanvas()
		{
			var vcam = Example.Wiring.Child(Game.CurrentRoom.transform, "ZoneCam").AddComponent<CinemachineVirtualCamera>();
			// The virtual camera starts disabled, and the trigger is placed inactive so CameraCM
			// is set before it wakes. Entering the 4-unit box at x 10 must enable the camera, make
			// it follow the player and make it active. Leaving must disable it again.
			vcam.enabled = false;
			Example.Wiring.Child(vcam.transform, "Body").AddComponent<CinemachineFramingTransposer>();
			CameraTrigger trigger = Place<CameraTrigger>("Trigger", new Vector2(10f, 0f), 4f, false);
			trigger.FollowPlayer = true;
			Set(trigger, "CameraCM", vcam);
			trigger.gameObject.SetActive(true);
			// SetCanvasCamera must point the canvas at the UI camera within one frame.
			var canvas = Example.Wiring.Child(Game.UI.transform, "Canvas").AddComponent<Canvas>();
			canvas.gameObject.AddComponent<SetCanvasCamera>();
			Frames(1);
			Assert.Same(Game.Camera.UICamera, canvas.worldCamera);
			Assert.Equal(0f, vcam.GetCinemachineComponent<CinemachineFramingTransposer>().m_XDamping);
			P.Teleport(new Vector2(10f, 0f));
			Frames(2);
			Assert.True(vcam.enabled);
			Assert.Same(P.transform, vcam.Follow);
			Assert.Same(vcam, Game.Camera.Brain.ActiveVirtualCamera);
			P.Teleport(Vector2.zero);
			Frames(2);
			Assert.False(vcam.enabled);

			ManualCamera manual = Game.Camera.ManualCamera;
			var cm = Get<CinemachineVirtualCamera>(manual, "ManualCM");
			// The debug-camera toggle does nothing until DEBUG_KEYS is on. Then 30 frames of full
			// horizontal axis move the manual camera to about x 10.
			Press("Debug Cam Toggle");
			Assert.False(manual.Active || cm.gameObject.activeSelf);
			DebugMenu.DEBUG_KEYS = true;
			Press("Debug Cam Toggle");
			Pad.SetAxis("Debug Cam Horizontal", 1f);
			Frames(30);
			Assert.True(manual.Active && cm.gameObject.activeSelf);
			Assert.Equal(10f, cm.transform.position.x, 1);
		}
	}
}
