/*
 * Drives the drone pager, drone deliveries, pickups, the taxi and the ambush scheduler through the
 * game's own input and frame loop. Assertions check the newest status line, the option texts of
 * the message panel, tokens, counters and which story knots ran. Small helpers wrap the input (In,
 * MoveArea), read the log and the menu (Status, Options, Plain) and spawn deliverable prefabs
 * (Cargo), so each test acts as a player would. Tests set tokens and counters on Game.State before
 * acting, which picks the branch they aim at. Several tests page again after waiting, to see the
 * state the earlier step left.
 */
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static Example.GameScene;

namespace Melnelin.Tests
{
	/// <summary>A12: drones and ambushes, run on the engine loop.</summary>
	public class A12DroneTests : GameTest
	{
		/// <summary>
		/// Runs one frame before each test body, so every test starts from a scene that has been
		/// through a frame.
		/// </summary>
		public A12DroneTests() => Frames();

		/// <summary>
		/// Rewired's player 0; the tests set its axes directly instead of simulating a device.
		/// </summary>
		private static Rewired.Player In => Rewired.ReInput.players.GetPlayer(0);

		/// <summary>
		/// Tests read index 0 of the log as the most recent line, and they mostly compare it with
		/// Contains, so only a substring has to match.
		/// </summary>
		private static string Status => Game.State.log[0].Text;

		/// <summary>
		/// Texts of every TextMeshProUGUI under the options panel, in hierarchy order, with any
		/// rich-text tags left in (see Plain and the taxi test, which strip them).
		/// </summary>
		private static List<string> Options => Game.UI.Message.OptionsPanel.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Select(x => x.text).ToList();

		/// <summary>Moves the selection area right for <paramref name="frames"/> frames.</summary>
		private static void MoveArea(int frames)
		{
			// Holds the axis fully right for the given frames, then zeroes it and runs one more
			// frame, so the area has stopped before the next press; MoveArea(60) is what carries
			// the crate drop to x 18.5.
			In.SetAxis(GameInput.MoveHorizontal, 1f);
			Frames(frames);
			In.SetAxis(GameInput.MoveHorizontal, 0f);
			Frames();
		}

		/// <summary>Calls the drones as the player does: with the pager's button outdoors, else by using the pager from the bag.</summary>
		private static void Page()
		{
			// The pager is added only when it is missing, so repeated Page calls never stack
			// copies.
			if (!Game.Player.HasItem("dronePager"))
				Game.Player.AddItem("dronePager", false);
			// When the button is not allowed, the call falls back to using the pager from the bag,
			// which is how the indoor and space refusals in the first test are reached.
			if (Game.Player.IsDronePagerAllowed)
			{
				Press(GameInput.CallDrones);
				return;
			}
			FromBag("dronePager");
		}

		private static Deliverable Cargo(string id, Vector2 position)
		{
			// Instantiates the deliverable's prefab under the current room, names it after its id,
			// puts it at the given world position and returns its Deliverable component.
			GameObject cargo = Object.Instantiate(Game.Assets.DroneData.Deliverables.Find(x => x.Id == id).Prefab, Game.CurrentRoom.transform);
			cargo.name = id;
			cargo.transform.position = position;
			return cargo.GetComponent<Deliverable>();
		}

		[Fact]
		public void DroneCallIsRefusedIndoorsInSpaceAndWithoutSignal()
		{
			// Checks three refusals in turn: an indoor room, then a room flagged as space, then
			// the NoDroneSignal token, where the knot runs and no message is shown.
			Knots("drone_no_signal");
			Page();
			Assert.Contains("Call the drones from outside", Status);
			Game.CurrentRoom.Space = true;
			Page();
			Assert.Contains("No drone signal here", Status);
			Game.State.SetToken("NoDroneSignal");
			Page();
			Frames(2);
			Assert.True(Ran("drone_no_signal") && !Game.UI.Message.Visible);
		}

		[Fact]
		public void PagerButtonCallsTheDroneMenu()
		{
			Outdoors();
			Game.Player.AddItem("dronePager", false);
			// storedcrate adds "Deliver crate" and taxi adds "Taxi"; "Pick up" and "Bye" appear
			// with no token at all.
			Game.State.SetToken("storedcrate");
			Game.State.SetToken("taxi");
			Press(GameInput.CallDrones);
			Frames(2);
			Assert.Equal(new[] { "Deliver crate", "Pick up", "Taxi", "Bye" }, Options);
			// These tokens are set while the menu is already open, so they only show after paging
			// again; the Deliver submenu then lists crate, pump and barrel in that order, then
			// "Never mind".
			Game.State.SetToken("storedpump");
			Game.State.SetToken("storedbarrel");
			Choose("Bye");
			Page();
			Choose("Deliver");
			Assert.True(Game.UI.Message.Visible);
			Assert.Equal(new[] { "Deliver crate", "Deliver pump", "Deliver barrel", "Never mind" }, Options);
		}

		[Fact]
		public void CrateIsDeliveredWhereTheAreaIsFree()
		{
			Knots("drone_delivered_crate");
			Outdoors();
			// A rock of radius 0.5 under the player makes the first drop, at the starting spot,
			// fail.
			Place<CircleCollider2D>("rock", Game.Player.transform.position, c => c.radius = 0.5f);
			Game.State.SetToken("storedcrate");
			Page();
			Choose("Deliver crate");
			// While the area is being chosen, the selector is visible and the player's controls
			// are off.
			Assert.True(Game.UI.AreaSelector.Visible && !Game.Player.ControlsEnabled);
			Press("Action");
			Assert.Contains("You can't drop it there", Status);
			MoveArea(60);
			Press("Action");
			Frames(48);
			// Paging while the crate is still on its way is refused with a status message.
			Page();
			Assert.Contains("A delivery is on its way", Status);
			Deliverable crate = Game.CurrentRoom.GetComponentsInChildren<Deliverable>().Single();
			Assert.True(Ran("drone_delivered_crate") && crate.transform.parent == Game.CurrentRoom.transform);
			// 18.5 is the x where the area stopped after 60 frames of moving right; compared to
			// two decimals.
			Assert.Equal(18.5f, crate.transform.position.x, 2);
			Assert.True(crate.GetComponent<Animation>()["delivered"].enabled);
			Frames(30);
			// After the drop, storedcrate is used up, so the menu falls back to "Pick up" and
			// "Bye".
			Page();
			Frames();
			Assert.Equal(new[] { "Pick up", "Bye" }, Options);
		}

		/// <summary>
		/// Reads the area selector's member named by field through Get, for UI parts it does not
		/// expose.
		/// </summary>
		private static T Part<T>(string field) => Get<T>(Game.UI.AreaSelector, field);

		[Fact]
		public void PumpGoesToItsSocketOnceThePathIsClear()
		{
			// The pump needs a PumpSocket under the location: without one, "drone_no_drop_point"
			// runs; away from it, "drone_drop_point_invalid" runs; on it without pumpPathClear,
			// the drop is blocked; with that token, the pump lands exactly on the socket.
			Knots("drone_no_drop_point", "drone_drop_point_invalid", "drone_delivered_pump", "drone_delivered_to_32_Camp");
			Location camp = OutdoorsNamed("32_Camp").RandomLocations[0];
			Frames();
			Game.Player.transform.position = camp.transform.position;
			Game.State.SetToken("storedpump");
			Page();
			Choose("Deliver pump");
			Assert.True(Ran("drone_no_drop_point"));
			// The socket is placed 6 units right of the camp and parented to it, so MoveArea(15)
			// brings the area onto it.
			RadarPoint socket = Place<RadarPoint>("PumpSocket", camp.transform.position + Vector3.right * 6f, null, camp.transform);
			Frames();
			Page();
			Choose("Deliver pump");
			Press("Action");
			Frames(2);
			Assert.True(Ran("drone_drop_point_invalid"));
			MoveArea(15);
			Press("Action");
			Assert.Contains("The drop point is blocked", Status);
			// A blocked drop keeps the selector open, shows its AreaBlocked part and plays the
			// warning sound; 95 frames later the selector has closed by itself.
			Assert.True(Game.UI.AreaSelector.Visible && Part<GameObject>("AreaBlocked").activeSelf);
			Assert.Contains(RuntimeManager.Played, x => x.Path == "event:/ui/status_warning");
			Frames(95);
			Assert.False(Game.UI.AreaSelector.Visible);
			Game.State.SetToken("pumpPathClear");
			Page();
			Choose("Deliver pump");
			MoveArea(15);
			Press("Action");
			Frames(60);
			Deliverable pump = camp.GetComponentInChildren<Deliverable>();
			Assert.Equal(socket.transform.position, pump.transform.position);
			Assert.True(Ran("drone_delivered_pump") && Ran("drone_delivered_to_32_Camp"));
		}

		[Fact]
		public void PickupStoresTheSelectedCargoAndMarksIt()
		{
			Knots("drone_stored_crate", "stored_crate");
			Outdoors();
			// Statue at (0,4), crate at (12,0) and a Digbot vehicle at (-12,0); markers label the
			// first two cargoes, and the marker after the crate's follows the vehicle.
			Deliverable statue = Cargo("statue", new Vector2(0f, 4f)), crate = Cargo("crate", new Vector2(12f, 0f));
			Drivable digbot = Vehicle("Digbot", new Vector2(-12f, 0f), typeof(Steering), typeof(Digging));
			Frames();
			Page();
			var markers = Game.UI.SceneHUD.GetComponentsInChildren<UIDeliverableMarker>();
			Assert.Equal(new[] { "statue", "crate" }, markers.Take(2).Select(x => x.Label.text));
			Assert.Equal(new[] { crate.transform.position, digbot.transform.position }, markers.Skip(1).Select(x => x.Fixture.WorldPosition));
			Choose("Pick up");
			// Cancelling closes the selector, gives back control and removes every deliverable
			// marker.
			Press("Cancel");
			Assert.True(!Game.UI.AreaSelector.Visible && Game.Player.ControlsEnabled);
			Assert.Empty(Game.UI.SceneHUD.GetComponentsInChildren<UIDeliverableMarker>());
			Page();
			Choose("Pick up");
			// At the starting spot the area holds nothing pickable, so the press only logs a
			// status.
			Press("Action");
			Assert.Contains("Nothing to pick up there", Status);
			// Twenty frames to the right put the crate under the area; it becomes the selected
			// pickable and only its marker shows Focused.
			MoveArea(20);
			Assert.Same(crate, Game.UI.AreaSelector.SelectedPickable);
			Assert.True(markers[1].Focused.activeSelf && !markers[0].Focused.activeSelf);
			Press("Action");
			Frames(70);
			Assert.True(Game.State.HasToken("storedcrate") && Ran("drone_stored_crate") && Ran("stored_crate"));
			// crate == null uses Unity's equality, which is true once the object is destroyed; the
			// statue only becomes pickable after statueLoose is set.
			Assert.True(crate == null && !statue.IsPickable());
			Game.State.SetToken("statueLoose");
			Assert.True(statue.IsPickable());
		}

		[Fact]
		public void StoredCargoLeftOffScreenGoesBackToStorage()
		{
			Outdoors();
			Game.State.SetToken("storedcrate");
			// With the crate stored and checked out, a crate that was not just dropped is removed
			// within 40 frames, while the dropped one is kept by its JustDropped flag and
			// cooldown.
			Game.Drones.SetCheckedOut("crate", true);
			Deliverable stored = Cargo("crate", Vector2.zero), dropped = Cargo("crate", Vector2.one);
			dropped.JustDropped = true;
			dropped.DespawnCooldown = 1f;
			Frames(40);
			Assert.True(stored == null && dropped != null);
			// Moving the dropped crate 5000 units off sends it back to storage within two frames,
			// and "Deliver crate" returns to the menu.
			dropped.transform.position = new Vector2(5000f, 0f);
			Frames(2);
			Assert.True(dropped == null);
			Assert.Contains("The crate went back to storage", Status);
			Page();
			Frames();
			Assert.Contains("Deliver crate", Options);
			Game.State.SetToken("storedstatue");
			// A statue saved while storedstatue is set is removed on the next frame when spawned
			// again, and no OnBeforeRoomChanged handler is left behind.
			Game.State.Save(Cargo("statue", Vector2.up));
			Deliverable statue = Cargo("statue", Vector2.up);
			Frames();
			Assert.True(statue == null && Game.RoomList.OnBeforeRoomChanged == null);
		}

		[Fact]
		public void CircleAreaCheckShowsWhatBlocksIt()
		{
			// Rock at the origin, radius 0.5: a circle of radius 2 at (10,0) is 10 away and misses
			// (10 > 2.5), so the check returns false and the selector stays hidden; at (2,0) it
			// overlaps (2 < 2.5).
			Place<CircleCollider2D>("rock", Vector2.zero, c => c.radius = 0.5f);
			Assert.False(Game.UI.AreaSelector.CheckCircleAreaCollisions(new Vector2(10f, 0f), 2f));
			Assert.False(Game.UI.AreaSelector.Visible);
			Assert.True(Game.UI.AreaSelector.CheckCircleAreaCollisions(new Vector2(2f, 0f), 2f));
			Assert.True(Game.UI.AreaSelector.Visible && Part<GameObject>("AreaBlocked").activeSelf && Part<WorldFixtureUI>("CollisionMarker").gameObject.activeSelf);
			// The collision marker sits at (0.5,0,0), the rock's edge on the side facing the
			// circle.
			Assert.Equal(new Vector3(0.5f, 0f, 0f), Part<WorldFixtureUI>("CollisionMarker").WorldPosition);
			Frames(95);
			Assert.False(Game.UI.AreaSelector.Visible);
		}

		[Fact]
		public void TaxiFliesToAVisitedPlaceOnceEnoughAreVisited()
		{
			Knots("drone_taxi_locked", "after_taxi", "drone_taxi_interior");
			MapGrid grid = OutdoorsNamed("31_Yard", "32_Camp", "33_Well");
			// The ship gets a door and a nav interactive, which its "My ship" taxi entry appears
			// to need.
			Place<MelnelinShip>("Ship", new Vector2(5f, 5f), s => { s.Door = Place<Door>("shipDoor", Vector2.zero); s.NavInteractive = Place<Interactive>("nav", Vector2.zero); });
			Game.State.SetToken("taxi");
			Game.State.SetToken("visitedloc31");
			Frames();
			Page();
			Choose("Taxi");
			// With one place visited the taxi menu has three entries, and choosing the second runs
			// the locked knot.
			Assert.Equal(3, Options.Count);
			Choose(Options[1]);
			Assert.True(Ran("drone_taxi_locked"));
			Game.State.SetToken("visitedloc32");
			Page();
			Choose("Taxi");
			// Colour tags are stripped before comparing; "Scrap Yard" is Options[2], so the flight
			// ends at location 31's TaxiDrop.
			Assert.Equal(new[] { "My ship", "Dune Camp", "Scrap Yard", "Never mind" }, Options.Select(x => x.Replace("<color=#ff9900ff>", "").Replace("</color>", "")));
			Choose(Options[2]);
			Frames(200);
			Assert.Equal((Vector2)grid.Locations.Find(x => x.ID == 31).TaxiDrop.position, (Vector2)Game.Player.transform.position);
			Assert.True(Ran("after_taxi") && Game.Player.ControlsEnabled);
			// A trigger floor scaled to 10 units under the player makes the next taxi call run the
			// interior knot.
			Place<Floor>("deck", Game.Player.transform.position, f => f.gameObject.AddComponent<BoxCollider2D>().isTrigger = true).transform.localScale = Vector3.one * 10f;
			Frames(90);
			Page();
			Choose("Taxi");
			Assert.True(Ran("drone_taxi_interior"));
		}

		private static void Give(params string[] ids)
		{
			foreach (string id in ids)
				Game.Player.AddItem(id, false);
		}

		/// <summary>
		/// Instantiated prefabs carry the "(Clone)" suffix, so this finds a crew spawned directly
		/// under the room by prefab name.
		/// </summary>
		private static bool Crew(string name) => Game.CurrentRoom.transform.Find(name + "(Clone)") != null;

		[Fact]
		public void FixesAndLootsAreCountedOutdoorsWhileAmbushesAreOn()
		{
			SteamManager.Initialized = true;
			Game.Stats.SteamInit();
			// Indoors the fix is not counted; outdoors only the first of the two calls counts,
			// giving 1 and "5 fixes left".
			Game.Ambushes.AddFix(true, true);
			Assert.Equal(0, Game.State.DailyFixCount);
			Outdoors();
			Game.Ambushes.AddFix(true, true);
			Game.Ambushes.AddFix(false, false);
			Assert.Equal(1, Game.State.DailyFixCount);
			Assert.Contains("5 fixes left", Status);
			Assert.Contains(RuntimeManager.Played, x => x.Path == "event:/vehicles/radio/radio_crackle");
			Assert.NotNull(GameObject.Find("RadioOutAnimation(Clone)"));
			ActOn(Reachable<ResourceContainer>(Game.CurrentRoom.transform, "stash", Vector2.one));
			Frames(70);
			Assert.Equal(1, Game.State.DailyLootCount);
			Assert.Contains("9 stashes left", Status);
			// With ambushesOff the second stash does not raise the daily loot count, yet the Steam
			// stat still counts both stashes (2) and the one fix (1).
			Game.State.SetToken("ambushesOff");
			ActOn(Reachable<ResourceContainer>(Game.CurrentRoom.transform, "stash2", Vector2.one * 3f));
			Frames(70);
			Assert.Equal(1, Game.State.DailyLootCount);
			Assert.Equal((1, 2), (Steamworks.SteamUserStats.Stats["STAT_WILD_JOBS"], Steamworks.SteamUserStats.Stats["STAT_STASHES_LOOTED"]));
		}

		[Theory]
		[InlineData(6, 0, "", true, "order")]
		[InlineData(5, 10, "", true, "pirates")]
		[InlineData(6, 10, "ambushesOff", true, "")]
		[InlineData(6, 10, "", false, "")]
		public void SchedulerStartsAnAmbushAtTheDailyLimit(int fixes, int loots, string token, bool outdoors, string crew)
		{
			Knots("ambush_start_order", "ambush_start_pirates");
			if (outdoors)
				Outdoors();
			if (token != "")
				Game.State.SetToken(token);
			Game.State.DailyFixCount = fixes;
			Game.State.DailyLootCount = loots;
			// Thirty-five frames give the scheduler time to check the counters.
			Frames(35);
			Assert.Equal((crew == "order", crew == "pirates"), (Ran("ambush_start_order"), Ran("ambush_start_pirates")));
		}

		[Fact]
		public void DailyCountersResetOnANewDay()
		{
			Game.State.DailyFixCount = 3;
			Game.State.DailyLootCount = 4;
			Frames(35);
			// Within the same day the counters survive; after jumping to morning both reset and
			// the check day becomes 1.
			Assert.Equal((3, 4), (Game.State.DailyFixCount, Game.State.DailyLootCount));
			Game.Time.jumpToPeriod(GameTime.Period.MORNING);
			Frames(35);
			Assert.Equal((0, 0, 1), (Game.State.DailyFixCount, Game.State.DailyLootCount, Game.State.LastDayAmbushesChecked));
		}

		[Fact]
		public void PiratesTakeTheBribeAndLeave()
		{
			Knots("ambush_bribe_pirates", "ambush_bribe_depart_pirates", "after_ambush_pirates");
			// A one-knot story, "raid", starts the pirate ambush the way the story does, through
			// play("ambush", "pirates").
			Story("=== raid ===\n~ play(\"ambush\", \"pirates\")\n-> END", "raid");
			Outdoors();
			Give("sticker", "spring", "dronePager");
			Game.Trigger("raid");
			Frames(60);
			Assert.True(Crew("PirateAmbush") && !Game.Player.ControlsEnabled);
			Frames(700);
			// The bribe takes the sticker but leaves the spring and the pager.
			Assert.False(Game.Player.HasItem("sticker"));
			Assert.True(Game.Player.HasItem("spring") && Game.Player.HasItem("dronePager"));
			Assert.True(Ran("ambush_bribe_pirates") && Ran("ambush_bribe_depart_pirates") && Ran("after_ambush_pirates"));
			Assert.True(!Crew("PirateAmbush") && Game.Player.ControlsEnabled && !Game.Ambushes.IsAmbushInProgress);
			Assert.Equal(1, Game.State.PirateAmbushes);
		}

		[Fact]
		public void OrderConfiscatesOneToThreeItemsButNoQuestItem()
		{
			Knots("ambush_depart_order", "after_ambush_order");
			Outdoors();
			Give("spring", "battery", "magnet", "bolt", "dronePager");
			Game.Ambushes.StartAmbush(false);
			Frames(1500);
			Assert.True(Ran("ambush_depart_order") && Ran("after_ambush_order"));
			// Five items are given; 2 to 4 left means one to three were taken, and the pager is
			// always among those kept.
			Assert.InRange(Game.State.inventory.Count, 2, 4);
			Assert.True(Game.Player.HasItem("dronePager"));
		}

		[Fact]
		public void AmbushWithNothingToTakeOrWithTheScenesOwnKnot()
		{
			Knots("ambush_nothing_taken_order", "ambush_pirates_" + Game.RoomList.SceneName);
			Outdoors();
			Give("dronePager");
			// When a scene-specific pirate knot exists it runs in place of the ambush: no crew
			// spawns and control stays with the player.
			Game.Ambushes.StartAmbush(true);
			Frames(2);
			Assert.True(Ran("ambush_pirates_" + Game.RoomList.SceneName) && !Crew("PirateAmbush") && Game.Player.ControlsEnabled);
			Game.Ambushes.StartAmbush(false);
			Frames(900);
			Assert.True(Ran("ambush_nothing_taken_order") && Game.Player.HasItem("dronePager"));
		}

		[Fact]
		public void PiratesArriveWithTheSuppliedItem()
		{
			// The two supply knots copy their argument A into tokens, so the test can see which
			// knot ran and with which item.
			Story("VAR A = \"\"\n=== get_supply_item ===\n>>> SET ran_supply={A}\n-> END\n=== get_supply_item_joined ===\n>>> SET ran_joined={A}\n-> END");
			Knots("got_supplied_bolt", "got_supplied_cube");
			Outdoors();
			Game.Ambushes.SupplyItem("bolt");
			Frames(30);
			Assert.True(Crew("PirateAmbush") && !Game.Player.ControlsEnabled);
			Frames(90);
			Assert.Equal("bolt", Game.State.GetToken("ran_supply"));
			Frames(150);
			Assert.True(!Crew("PirateAmbush") && Ran("got_supplied_bolt") && Game.Player.ControlsEnabled);
			// Once factions are joined and the arrival is skipped, no crew appears and the joined
			// knot receives the item.
			Game.State.SetToken("factionsJoined");
			Game.State.SetToken("piratesHelpSkipArrival");
			Game.Ambushes.SupplyItem("cube");
			Frames(30);
			Assert.True(!Crew("PirateAmbush") && Ran("got_supplied_cube"));
			Assert.Equal("cube", Game.State.GetToken("ran_joined"));
		}

		/// <summary>
		/// Option texts with every tag, of any kind, removed.
		/// </summary>
		private static IEnumerable<string> Plain => Options.Select(x => System.Text.RegularExpressions.Regex.Replace(x, "<[^>]+>", ""));

		[Fact]
		public void RadioResetsTheChosenDailyCounter()
		{
			Knots("radio_ambush_off_order");
			Game.State.DailyLootCount = 4;
			Game.State.DailyFixCount = 2;
			ActOn(Reachable<Radio>(Game.CurrentRoom.transform, "radio", Vector2.zero));
			Assert.Equal(new[] { "Pirate Wave (reset)", "Order FM (reset)", "Never mind" }, Plain);
			// The first entry resets the pirates' loot counter only: 4 becomes 0 and the fix
			// counter stays 2.
			Choose(Options[0]);
			Assert.Equal((0, 2), (Game.State.DailyLootCount, Game.State.DailyFixCount));
			Assert.Contains("10 stashes remain", Status);
			Frames(50);
			Assert.Contains("Counter back at 10", Game.State.log[0].Text);
			// Four Action presses, ten frames apart, step through the radio's dialogue before the
			// menu is read again.
			for (int i = 0; i < 4; i++)
			{
				Frames(10);
				Press("Action");
			}
			// A counter at zero loses its "(reset)" tag, while the Order counter, still at 2,
			// keeps it.
			Assert.Equal(new[] { "Pirate Wave", "Order FM (reset)", "Never mind" }, Plain);
			// With ambushesOff, picking the Order only runs its off knot and leaves the fix
			// counter at 2.
			Game.State.SetToken("ambushesOff");
			Choose(Options[1]);
			Assert.True(Ran("radio_ambush_off_order"));
			Assert.Equal(2, Game.State.DailyFixCount);
		}

		[Theory]
		[InlineData(true, 1, "1 stash remains")]
		[InlineData(true, 0, "0 stash remains")]
		[InlineData(false, 3, "3 fixes remain")]
		public void RemainsAreCountedInWords(bool pirates, int count, string text) => Assert.Equal(text, Radio.GetRemains(pirates, count));
	}
}
