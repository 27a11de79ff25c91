/*
 * Tests of vehicles and the world objects they work on, run on the engine loop with pad input.
 * Place builds a collider object in the current room, Drive spawns a vehicle and mounts the
 * player, and Outdoors gives the room an inactive MapGrid. Saved reads back, through Probe, what
 * SaveState holds for a savable. A typical test builds a scene, presses buttons or sets axes, and
 * steps a counted number of frames. It then asserts on position, state, the knots run, the sounds
 * played and the saved strings.
 */
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using Rewired;
using UnityEngine;
using Xunit;
using static Example.GameScene;

namespace Melnelin.Tests
{
	/// <summary>A11: vehicles and their abilities, run on the engine loop.</summary>
	public class A11VehicleTests : GameTest
	{
		/// <summary>
		/// Short names for the player, pad 0, the save state and the current room, used by every
		/// test below.
		/// </summary>
		private static Player P => Game.Player;
		private static Rewired.Player Pad => ReInput.players.GetPlayer(0);
		private static SaveState S => Game.State;
		private static Transform Room => Game.CurrentRoom.transform;

		private static Vector2 V(float x, float y) => new Vector2(x, y);

		private static Rigidbody2D Body(Component c) => c.GetComponent<Rigidbody2D>();

		/// <summary>
		/// Matches a log line by exact text, so a warning with any other wording does not count.
		/// </summary>
		private static bool Warned(string text) => S.log.Exists(l => l.Text == text);

		/// <summary>
		/// A wall is a solid square body set kinematic, so it blocks vehicles without being pushed.
		/// </summary>
		private static void Wall(Vector2 at, float size) => Place<Rigidbody2D>("Wall", at, size, true).isKinematic = true;

		/// <summary>
		/// Parents the new object to the room without keeping world position, then sets its world
		/// position. The square box collider is a trigger unless solid is set.
		/// </summary>
		private static T Place<T>(string name, Vector2 at, float size = 1f, bool solid = false) where T : Component
		{
			var go = new GameObject(name);
			go.transform.SetParent(Room, false);
			go.transform.position = at;
			var box = go.AddComponent<BoxCollider2D>();
			box.isTrigger = !solid;
			box.size = Vector2.one * size;
			return go.AddComponent<T>();
		}

		/// <summary>
		/// Spawns the vehicle and acts on it at once, so the player is seated before the test
		/// continues.
		/// </summary>
		private static Drivable Drive(Vector2 at, params System.Type[] parts)
		{
			Drivable car = Vehicle("Car", at, parts);
			ActOn(car);
			return car;
		}

		/// <summary>
		/// The probe answers with the wrapped object's gameObject and transform, so TryLoad looks
		/// the data up for that object. The id and global flag are passed through. Data stays null
		/// when nothing was saved, which several tests assert.
		/// </summary>
		private static string Saved(ISavable of, string id = null, bool global = false)
		{
			var probe = new Probe { Of = of };
			S.TryLoad(probe, id, global);
			return probe.Data;
		}

		/// <summary>
		/// A Persistent saves under its private _id, so that id is read and used as the key.
		/// </summary>
		private static string Saved(Persistent p) => Saved(p, Get<string>(p, "_id"));

		/// <summary>
		/// The grid object is made inactive before MapGrid is added; having a grid is what these
		/// tests use to mean the room is outdoors.
		/// </summary>
		private static void Outdoors()
		{
			var grid = new GameObject("Grid");
			grid.SetActive(false);
			Game.CurrentRoom.Grid = grid.AddComponent<MapGrid>();
		}

		/// <summary>
		/// Used only for loading: GetSaveData returns null and LoadData just records the string it
		/// is given.
		/// </summary>
		private class Probe : ISavable
		{
			public ISavable Of;
			public string Data;
			public GameObject gameObject => Of.gameObject;
			public Transform transform => Of.transform;
			public string GetSaveData(Transform parent) => null;
			public void LoadData(string data, Transform parent) => Data = data;
		}

		/// <summary>
		/// Columns are room is space, planet allowed, space allowed, and the knot expected on
		/// refusal. For example, a planet room with PlanetAllowed false runs
		/// drivable_planet_not_allowed and leaves the player in control of himself.
		/// </summary>
		[Theory]
		[InlineData(false, true, true, "")]
		[InlineData(false, false, true, "drivable_planet_not_allowed")]
		[InlineData(true, true, false, "drivable_space_not_allowed")]
		[InlineData(true, false, true, "")]
		public void MountSeatsThePlayerUnlessTheRoomKindIsRefused(bool space, bool planetOk, bool spaceOk, string refusal)
		{
			Knots("drivable_planet_not_allowed", "drivable_space_not_allowed");
			Game.CurrentRoom.Space = space;
			Drivable car = Vehicle("Car", V(3f, 0f), typeof(Steering));
			car.PopupAnimationOn = "carOn";
			car.GetComponent<Steering>().PlanetAllowed = planetOk;
			car.GetComponent<Steering>().SpaceAllowed = spaceOk;
			ActOn(car);
			Assert.Equal(refusal == "", P.Controlled == car.gameObject);
			if (refusal != "")
			{
				Assert.True(Ran(refusal));
				return;
			}
			Assert.Equal(Player.State.DRIVE, P.CurrentState);
			Assert.Same(car.DriverContainer, P.transform.parent);
			Assert.Equal(Vector3.zero, P.transform.localPosition);
			// A vehicle with Steering drives at lens size 14; one without it drives at 36 (see
			// VehicleWithoutSteeringDrivesZoomedOut).
			Assert.Equal(14f, Game.Camera.DriveCamera.m_Lens.OrthographicSize);
			// Mounting makes the body dynamic and its collider solid.
			Assert.False(Body(car).isKinematic || car.GetComponent<Collider2D>().isTrigger);
			Assert.True(car.DriveActiveContents.activeSelf);
			Assert.True(Get<Animator>(Game.UI.SceneHUD, "PopupPortrait").GetCurrentAnimatorStateInfo(0).IsName("carOn"));
		}

		/// <summary>
		/// "space" is a space room with no floor, so the player would be afloat. "spaceFloor" adds
		/// a 20-unit deck under the car, so dismounting works. "carrying" and "dismountTrigger"
		/// test the two other holds.
		/// </summary>
		[Theory]
		[InlineData("", true)]
		[InlineData("carrying", false)]
		[InlineData("dismountTrigger", false)]
		[InlineData("space", false)]
		[InlineData("spaceFloor", true)]
		public void CancelDismountsUnlessCarryingOrTokenOrAfloat(string c, bool off)
		{
			Knots("get_off");
			Game.CurrentRoom.Space = c.StartsWith("space");
			Floor deck = c == "spaceFloor" ? Deck("Deck", Vector2.zero, 20f) : null;
			var box = Place<Carriable>("Box", V(1f, 0f));
			if (c == "dismountTrigger")
				S.SetToken("dismountTrigger", "get_off");
			Drivable car = Drive(Vector2.zero, typeof(Steering), typeof(Carrying), typeof(Persistent));
			// With Carrying, Action lifts the box at (1, 0); Cancel then drops it instead of
			// dismounting, which is why the box is back in the room in every case.
			if (c == "carrying")
				Press("Action");
			Frames(5);
			Assert.Equal(c == "carrying", box.transform.parent == car.GetComponent<Carrying>().m_CarryPosition);
			Press("Cancel");
			Frames(1);
			Assert.Equal(off, P.Controlled == P.gameObject);
			// With the dismountTrigger token set, Cancel runs its knot get_off instead of letting
			// the player off.
			Assert.Equal(c == "dismountTrigger", Ran("get_off"));
			Assert.Same(Room, box.transform.parent);
			if (!off)
				return;
			Assert.Equal(Player.State.WALK, P.CurrentState);
			// On dismount the player returns to walking, is parented to the deck when there is
			// one, and gets floor attachment back.
			Assert.Same(deck != null ? deck.transform : Room, P.transform.parent);
			Assert.True(P.GetComponent<FloorAttachable>().enabled);
			// Dismounting saves the car's Persistent, and its string starts with the car's
			// position at the origin.
			Assert.StartsWith("0,0,0", Saved(car.GetComponent<Persistent>()));
		}

		[Fact]
		public void BoostZoomsOutAfterASecondAndBackAfterFour()
		{
			Game.CurrentRoom.Space = true;
			Drive(Vector2.zero, typeof(Steering));
			var lens = Game.Camera.DriveCamera;
			// Full forward in a space room: the lens stays at 14 for 25 frames and is between 24
			// and 26 by frame 90. After the input is released it widens past 30, then narrows
			// again.
			Pad.SetAxis("Move Vertical", 1f);
			Frames(25);
			Assert.Equal(14f, lens.m_Lens.OrthographicSize);
			Frames(65);
			Assert.InRange(lens.m_Lens.OrthographicSize, 24f, 26f);
			Pad.SetAxis("Move Vertical", 0f);
			Frames(110);
			float widest = lens.m_Lens.OrthographicSize;
			Assert.True(widest > 30f);
			Frames(30);
			Assert.True(lens.m_Lens.OrthographicSize < widest);
		}

		[Fact]
		public void VehicleWithoutSteeringDrivesZoomedOut()
		{
			Game.CurrentRoom.Space = true;
			Drive(Vector2.zero);
			Frames(90);
			Assert.Equal(Player.State.DRIVE, P.CurrentState);
			Assert.Equal(36f, Game.Camera.DriveCamera.m_Lens.OrthographicSize);
		}

		[Theory]
		[InlineData(true, false, true)]
		[InlineData(true, true, false)]
		[InlineData(false, false, false)]
		public void InventoryOpensTheMapInAVehicleWithAMinimap(bool minimap, bool mapDisabled, bool opened)
		{
			if (mapDisabled)
				S.SetToken("mapDisabled");
			Drive(Vector2.zero, typeof(Steering)).AllowMinimap = minimap;
			Press("Inventory");
			Frames(1);
			Assert.Equal(opened, Game.UI.Menu.Visible);
			Assert.False(Game.UI.Inventory.Visible);
		}

		/// <summary>
		/// A wall 6 units ahead is hit within 14 frames at speed 20 but not at 12. Only the harder
		/// bump vibrates the added joystick and sets bumpCooldown above 0.5.
		/// </summary>
		[Theory]
		[InlineData(20f, true)]
		[InlineData(12f, false)]
		public void HardBumpRumblesThenCoolsDown(float speed, bool rumbles)
		{
			Game.Settings.SetSettingInt(Settings.Id.Vibration, 1);
			ReInput.controllers.AddJoystick("Xbox Controller");
			Wall(V(0f, 6f), 2f);
			Drivable car = Drive(Vector2.zero, typeof(Steering));
			car.GetComponent<Steering>().Speed = speed;
			Pad.SetAxis("Move Vertical", 1f, ControllerType.Joystick);
			Frames(14);
			// Vibration must be switched on in the settings and a joystick must be present;
			// otherwise no vibration is recorded.
			Assert.Equal(rumbles ? (0, 0.2f, 0.15f) : default, Pad.lastVibration);
			Assert.Equal(rumbles, Get<float>(car, "bumpCooldown") > 0.5f);
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void HonkReachesHonkablesWithinTheirDistance(bool honk)
		{
			// The honk token gates the honk: without it no sound plays and controls stay enabled.
			// With it the honk disables controls while it runs.
			Knots("honked_near", "honked_far");
			if (honk)
				S.SetToken("honk");
			// near is 5 units away, inside its MaxDistance of 8, and answers after its 0.5 s
			// delay. far is 10 away, outside its 8, and never runs its knot.
			var near = Place<Honkable>("near", V(5f, 0f));
			near.HonkedTrigger = "honked_near";
			near.MaxDistance = 8f;
			near.Delay = 0.5f;
			near.SpawnHonked = new GameObject("Note").AsPrefab();
			bool called = false;
			near.HonkedCallback = () => called = true;
			var far = Place<Honkable>("far", V(10f, 0f));
			far.HonkedTrigger = "honked_far";
			far.MaxDistance = 8f;
			Drivable car = Honker("Car", Vector2.zero);
			car.AudioHonk = "vehicles/honk";
			ActOn(car);
			Press("Honk");
			Assert.Equal(honk, Played("vehicles/honk"));
			Assert.Equal(!honk, P.ControlsEnabled);
			Frames(20);
			Assert.Equal(honk, Ran("honked_near") && called);
			Assert.Equal(honk, Room.Find("Note(Clone)") != null);
			Assert.False(Ran("honked_far"));
		}

		/// <summary>
		/// Columns are the case, the velocity x and y after 20 frames with Run held, and the speed
		/// 15 frames after all input is released. For example, "boost" reaches 39.88 ahead where
		/// plain "ahead" reaches 19.88. "slippery" keeps 18.79 of 19.95 after release. "menu" opens
		/// the map and the car stays still.
		/// </summary>
		[Theory]
		[InlineData("ahead", 0f, 19.88f, 16.88f)]
		[InlineData("side", 19.88f, 0f, 16.88f)]
		[InlineData("boost", 0f, 39.88f, 36.88f)]
		[InlineData("auto", 49.88f, 0f, 49.88f)]
		[InlineData("slippery", 0f, 19.95f, 18.79f)]
		[InlineData("menu", 0f, 0f, 0f)]
		public void SteeringTurnsToTheInputAndDrivesWithinTheBoostAngle(string c, float vx, float vy, float released)
		{
			if (c == "slippery")
				Place<SlipperyArea>("Ice", Vector2.zero, 200f, true);
			Drivable car = Drive(Vector2.zero, typeof(Steering));
			var steering = car.GetComponent<Steering>();
			steering.CanBoost = c == "boost";
			// The auto target lies far along +x, so the car turns to 270° with no stick input, as
			// the side case does.
			if (c == "auto")
				(steering.AutoTarget = new GameObject("Target").transform).position = new Vector3(1000f, 0f, 0f);
			else
				Pad.SetAxis(c == "side" ? "Move Horizontal" : "Move Vertical", 1f);
			Pad.SetButton("Run", true);
			if (c == "menu")
			{
				car.AllowMinimap = true;
				Press("Inventory");
			}
			Frames(20);
			var body = Body(car);
			Assert.Equal(vx, body.velocity.x, 1);
			Assert.Equal(vy, body.velocity.y, 1);
			// Rotation 0 means facing +y; facing +x reads as 270.
			Assert.Equal(c == "side" || c == "auto" ? 270f : 0f, body.rotation, 0);
			Pad.SetAxis("Move Horizontal", 0f);
			Pad.SetAxis("Move Vertical", 0f);
			Frames(15);
			Assert.Equal(released, body.velocity.magnitude, 1);
		}

		[Fact]
		public void RoughPatchLimitsTheDrivenVehicleWhileInside()
		{
			// The mud is a 4-unit trigger at (0, 10). Inside it the driven car's maxSpeedLimit is
			// 8, and two frames after leaving it reads 0.
			Place<RoughPatch>("Mud", V(0f, 10f), 4f);
			Drivable car = Drive(Vector2.zero, typeof(Steering));
			car.transform.position = V(0f, 10f);
			Frames(2);
			Assert.Equal(8f, car.GetComponent<Steering>().maxSpeedLimit);
			car.transform.position = Vector2.zero;
			Frames(2);
			Assert.Equal(0f, car.GetComponent<Steering>().maxSpeedLimit);
		}

		[Fact]
		public void DrillAlignsAndDrillsTheRockAwayStepByStep()
		{
			Knots("drilled_Rock");
			var rock = Place<Drillable>("Rock", V(0f, 2f), 20f);
			// The rock is 20 units across, two units ahead, and one unit deep in z.
			rock.transform.position = new Vector3(0f, 2f, 1f);
			// Two drill steps with three step contents. After the first Action the car has aligned
			// at y -9 facing 180°, step content 1 shows and controls are back. The second Action
			// removes the rock and saves "off".
			Set(rock, "_steps", 2);
			Set(rock, "_stepContents", new[] { new GameObject("s0"), new GameObject("s1"), new GameObject("s2") });
			Drivable car = Drive(Vector2.zero, typeof(Steering), typeof(Drilling));
			Press("Action");
			Frames(160);
			Assert.Equal(-9f, car.transform.position.y, 3);
			Assert.Equal(180f, car.transform.eulerAngles.z, 1);
			Assert.True(Get<GameObject[]>(rock, "_stepContents")[1].activeSelf && P.ControlsEnabled);
			Assert.True(rock.gameObject.activeSelf);
			Press("Action");
			Frames(60);
			Assert.False(rock.gameObject.activeSelf);
			Assert.True(Ran("drilled_Rock"));
			Assert.Equal("off", Saved(rock));
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void DigAbortsOnItsLocationTriggerElseDigsOut(bool abort)
		{
			// The location object's name "7_Oasis" makes the spot belong to location 7. Only the
			// knot registered here decides the outcome: with dig_day_loc7 the dig aborts on it,
			// and with dig_night_loc7 registered instead it digs out.
			Knots("dug_up", abort ? "dig_day_loc7" : "dig_night_loc7");
			var loc = new GameObject("7_Oasis").AddComponent<Location>();
			loc.transform.SetParent(Room, false);
			var spot = Place<Diggable>("Spot", V(2f, 0f), 2f);
			spot.transform.SetParent(loc.transform, true);
			Set(spot, "steps", 1);
			Set(spot, "FinishedTrigger", "dug_up");
			Drivable car = Drive(Vector2.zero, typeof(Steering), typeof(Digging));
			Press("Action");
			Frames(120);
			// The car turns to 270° to face the spot at (2, 0) in both cases.
			Assert.Equal(270f, car.transform.eulerAngles.z, 1);
			Assert.Equal(abort, Ran("dig_day_loc7"));
			Assert.Equal(!abort, Ran("dug_up"));
			Assert.Equal(abort, spot.gameObject.activeSelf);
			Assert.Equal(abort ? null : "off", Saved(spot));
			Assert.True(P.ControlsEnabled);
		}

		/// <summary>
		/// "" pulls, "blocked" puts a wall in the car's way, "once" marks a once-only gate as
		/// already pulled, and "disabled" disables the gate.
		/// </summary>
		[Theory]
		[InlineData("")]
		[InlineData("blocked")]
		[InlineData("once")]
		[InlineData("disabled")]
		public void PullDragsThePullableUnlessBlockedOrSpent(string c)
		{
			Knots("Gate_pulled");
			var gate = Place<Pullable>("Gate", V(3f, 0f), 2f);
			gate.root = gate.transform;
			Set(gate, "AfterPulledToken", "gateOpen");
			Set(gate, "SaveID", "gate");
			Set(gate, "PullOnceOnly", c == "once");
			var after = new GameObject("after");
			Set(gate, "AfterPulledContent", after);
			gate.Disabled = c == "disabled";
			if (c == "blocked")
				Wall(V(14f, 0f), 2f);
			Drivable car = Drive(Vector2.zero, typeof(Steering), typeof(Pulling));
			if (c == "once")
				Set(gate, "_pulled", 1);
			Press("Action");
			Frames(130);
			bool pulled = c == "";
			// A pull moves the gate from x 3 to 7 and the car from 0 to 15. A blocked pull stops
			// the car at 11, short of the wall at 14, and leaves the gate at 3. The other cases
			// leave both where they were.
			Assert.Equal(pulled ? 7f : 3f, gate.transform.position.x, 2);
			Assert.Equal(pulled ? 15f : c == "blocked" ? 11f : 0f, car.transform.position.x, 2);
			Assert.Equal(pulled, Ran("Gate_pulled") && S.HasToken("gateOpen") && after.activeSelf);
			// The pull count is saved as "1" under the gate's SaveID.
			Assert.Equal(pulled ? "1" : null, Saved(gate, "gate"));
			Assert.Equal(c == "blocked", Warned("Something blocks the pull") && Game.UI.AreaSelector.gameObject.activeSelf);
			Assert.True(P.ControlsEnabled);
		}

		[Fact]
		public void SortTurnsToTheHeapAndSortsItAway()
		{
			Knots("sorted_Heap");
			// The heap is a solid box at (-2, 0), so the car turns to 90° to face it. Its
			// SortingActive objects show while sorting and are hidden with the heap when it is
			// done.
			var heap = Place<Sortable>("Heap", V(-2f, 0f), 2f, true);
			var busy = new GameObject("busy");
			heap.SortingActive = new List<GameObject> { busy };
			Drivable car = Drive(Vector2.zero, typeof(Steering), typeof(Sorting));
			Press("Action");
			Frames(60);
			Assert.Equal(90f, car.transform.eulerAngles.z, 1);
			Assert.True(busy.activeSelf && heap.gameObject.activeSelf);
			Frames(110);
			Assert.False(heap.gameObject.activeSelf || busy.activeSelf);
			Assert.True(Ran("sorted_Heap") && P.ControlsEnabled);
			Assert.Equal("off", Saved(heap));
		}

		/// <summary>
		/// Columns are the kind, the random seed, outdoors or not, and whether a reward is
		/// expected. The seed fixes the chance roll; for instance, drilling outdoors rewards with
		/// seed 7 but not with seed 0.
		/// </summary>
		[Theory]
		[InlineData("drill", 7, true, true)]
		[InlineData("drill", 0, true, false)]
		[InlineData("drill", 6, false, false)]
		[InlineData("dig", 7, true, true)]
		[InlineData("dig", 6, false, false)]
		[InlineData("sort", 7, true, false)]
		[InlineData("sort", 6, true, true)]
		[InlineData("wreck", 0, false, true)]
		[InlineData("wreck", 6, false, false)]
		public void FinishingRewardsByChanceOutdoors(string kind, int seed, bool outdoors, bool reward)
		{
			Knots("receive_drillable_reward", "receive_diggable_reward", "receive_sortable_reward");
			if (outdoors)
				Outdoors();
			var thing = new GameObject("Thing");
			thing.transform.SetParent(Room, false);
			var drill = kind == "drill" ? thing.AddComponent<Drillable>() : null;
			var dig = kind == "dig" ? thing.AddComponent<Diggable>() : null;
			var sort = kind == "sort" ? thing.AddComponent<Sortable>() : null;
			var wreck = kind == "wreck" ? thing.AddComponent<Wreckable>() : null;
			if (drill != null || dig != null)
				Set(drill ?? (object)dig, drill != null ? "_steps" : "steps", 1);
			Frames(1);
			Random.InitState(seed);
			drill?.Drill();
			dig?.Dig();
			sort?.Sort();
			wreck?.Hit();
			Frames(1);
			Assert.Equal(reward, Game.State.inventory.Count > 0 || Ran("receive_sortable_reward"));
			// The knot name is built from the kind. "drill" and "sort" give
			// receive_drillable_reward and receive_sortable_reward. "dig" matches only through the
			// "gable" form, receive_diggable_reward. Both names built for "wreck" are
			// unregistered, so a wreck reward shows only in the inventory.
			Assert.Equal(reward && kind != "wreck", Ran("receive_" + kind + "able_reward") || Ran("receive_" + kind + "gable_reward"));
		}

		[Theory]
		[InlineData(false, false)]
		[InlineData(true, false)]
		[InlineData(true, true)]
		public void CarryLiftsTheNearestAndDropsItSkippingOtherFloorsInSpace(bool space, bool otherFloor)
		{
			// The car picks the nearest carriable: the box at 2.5 over Far at -2.9. In a space
			// room, a box parented to another floor's deck is not lifted.
			Knots("Box_lifted");
			Game.CurrentRoom.Space = space;
			var box = Place<Carriable>("Box", V(2.5f, 0f));
			if (otherFloor)
				box.transform.SetParent(Deck("Deck", V(3f, 0f), 3f).transform);
			box.PickupSound = "items/box";
			var saver = box.gameObject.AddComponent<Persistent>();
			Place<Carriable>("Far", V(-2.9f, 0f));
			Drivable car = Drive(Vector2.zero, typeof(Steering), typeof(Carrying));
			Press("Action");
			Frames(1);
			var carry = car.GetComponent<Carrying>();
			Assert.Equal(!otherFloor, box.transform.parent == carry.m_CarryPosition);
			Assert.Equal(!otherFloor, Ran("Box_lifted") && Played("items/box") && carry.m_SkinCarry.activeSelf);
			if (otherFloor)
				return;
			// Moving the car to (0, 5) before the second Action drops the box there, and its
			// Persistent save starts with that position.
			car.transform.position = V(0f, 5f);
			Press("Action");
			Frames(1);
			Assert.Same(Room, box.transform.parent);
			Assert.StartsWith("0,5,0", Saved(saver));
		}

		/// <summary>
		/// With the stash's loot token set, the beam does not fire, the car keeps moving, and the
		/// token's knot stash_story runs instead. Without it the beam stops the car, takes the bolt
		/// and empties the stash.
		/// </summary>
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void LootBeamEmptiesTheNearestFullStash(bool lootToken)
		{
			Knots("after_Stash_lootbeamed", "stash_story");
			S.SetToken("lootBeam");
			var stash = Place<ResourceContainer>("Stash", V(4f, 0f), 2f);
			stash.Items = new List<string> { "bolt" };
			Drivable car = Drive(Vector2.zero, typeof(Steering), typeof(LootBeam));
			if (lootToken)
				S.SetToken(stash.LootToken, "stash_story");
			Pad.SetAxis("Move Vertical", 1f);
			Press("Action");
			Frames(10);
			Assert.Equal(!lootToken, Get<TargetingBeam>(car.LootBeam, "_beam").gameObject.activeSelf);
			Assert.Equal(lootToken, Body(car).velocity.magnitude > 1f);
			Frames(90);
			Assert.Equal(lootToken, Ran("stash_story"));
			Assert.Equal(!lootToken, Ran("after_Stash_lootbeamed") && P.HasItem("bolt") && !stash.IsFull);
		}

		[Theory]
		[InlineData("")]
		[InlineData("NoBeeperSignal")]
		[InlineData("floor")]
		[InlineData("blocked")]
		[InlineData("de-DE")]
		public void BeeperCallsTheSpeederBesideThePlayer(string c)
		{
			// The de-DE case runs the "" case under a comma-decimal locale, so the saved position
			// must still read "0,0.5,".
			if (c == "de-DE")
			{
				CommaDecimalLocale(); // otherwise as ""
				c = "";
			}
			// Each refusal has its own knot: the NoBeeperSignal token, standing on a deck floor,
			// and a wall one unit away each stop the call.
			Knots("beeper_no_signal", "beeper_not_outside", "beeper_more_space", "speeder_here");
			Outdoors();
			P.AddItem("scooterBeeper", false);
			S.SetToken("triggerCallSpeeder", "speeder_here");
			if (c == "NoBeeperSignal")
				S.SetToken(c);
			if (c == "floor")
				Deck("Deck", Vector2.zero, 4f);
			if (c == "blocked")
				Wall(V(0f, 1f), 1f);
			Frames(2);
			Press("CallSpeeder");
			Frames(60);
			Transform speeder = Room.Find("Speeder");
			Assert.Equal(c == "", speeder != null && speeder.gameObject.activeSelf);
			Assert.Equal(c == "", Ran("speeder_here"));
			Assert.Equal(c == "NoBeeperSignal", Ran("beeper_no_signal"));
			Assert.Equal(c == "floor", Ran("beeper_not_outside"));
			Assert.Equal(c == "blocked", Ran("beeper_more_space"));
			if (c != "")
				return;
			// The speeder arrives at (0, 0.5) and is saved globally under the id "Speeder".
			Assert.Equal(V(0f, 0.5f), (Vector2)speeder.position);
			Assert.StartsWith("0,0.5,", Saved(speeder.GetComponent<Persistent>(), "Speeder", true));
		}

		/// <summary>
		/// An auto ladder starts a climb when the player is teleported onto it, even with controls
		/// off. A manual ladder at 0.6 needs Action and enabled controls. After the climb, controls
		/// go back to how they were.
		/// </summary>
		[Theory]
		[InlineData(true, true, true)]
		[InlineData(true, false, false)]
		[InlineData(false, true, true)]
		public void ClimbCarriesThePlayerToItsTarget(bool auto, bool controls, bool climbs)
		{
			var ladder = Place<Climbable>("Ladder", V(0f, auto ? 3f : 0.6f));
			ladder.Auto = auto;
			(ladder.Target = new GameObject("Top").transform).position = new Vector3(0f, 10f, 0f);
			Frames(2);
			P.ControlsEnabled = controls;
			if (auto)
				P.Teleport(V(0f, 3f));
			else
				Press("Action");
			Frames(10);
			Assert.Equal(climbs ? Player.State.CLIMB : Player.State.WALK, P.CurrentState);
			Assert.Equal(climbs, !P.ControlsEnabled && !P.GetComponent<Collider2D>().enabled);
			Frames(30);
			// A climb ends at the target's y of 10; without one the player stays at 3 after the
			// teleport or at 0.
			Assert.Equal(climbs ? 10f : auto ? 3f : 0f, P.transform.position.y, 0);
			Assert.Equal(Player.State.WALK, P.CurrentState);
			Assert.Equal(controls, P.ControlsEnabled);
			// Only a manual ladder carries the "Climb" label.
			Assert.Equal(auto ? "" : "Climb", ladder.Label);
		}

		[Theory]
		[InlineData(false, false)]
		[InlineData(true, false)]
		[InlineData(false, true)]
		public void SelectiveColliderIsOnWhileDrivingListedVehicles(bool inverted, bool spaceOnly)
		{
			// The gate lists the vehicle named "Car". Before driving, its collider is on only if
			// the gate is inverted or SpaceOnly, and a SpaceOnly gate in a planet room is
			// inactive. Driving Car sets the collider to the opposite of Inverted.
			var gate = Place<SelectiveCollider>("Gate", V(0f, 9f), 2f, true);
			Set(gate, "PlayerDriving", new[] { "Car" });
			Set(gate, "Inverted", inverted);
			Set(gate, "SpaceOnly", spaceOnly);
			Frames(2);
			var box = gate.GetComponent<Collider2D>();
			Assert.Equal(!spaceOnly, gate.gameObject.activeSelf);
			Assert.Equal(inverted || spaceOnly, box.enabled);
			Drive(Vector2.zero, typeof(Steering));
			Frames(1);
			Assert.Equal(!inverted, box.enabled);
		}

		[Fact]
		public void CurrentPushesTheControlledBodyAlongItsUp()
		{
			// The stream is scaled 10 by 20 and turned -90° about z, so its up points along +x.
			// The car is pushed along +x with no y speed, and the bubbles' start lifetime reads
			// 20, equal to the y scale.
			var stream = Place<Current>("Stream", V(0f, 0f), 1f);
			stream.transform.localScale = new Vector3(10f, 20f, 1f);
			stream.transform.eulerAngles = new Vector3(0f, 0f, -90f);
			var particles = Example.Wiring.Child(stream.transform, "Bubbles").AddComponent<ParticleSystem>();
			Drivable car = Drive(Vector2.zero, typeof(Steering));
			Frames(3);
			Assert.Equal(20f, particles.main.startLifetime.constant);
			Assert.True(Body(car).velocity.x > 1f);
			Assert.Equal(0f, Body(car).velocity.y, 3);
		}

		/// <summary>
		/// The wheel turns toward AngleMax 90 from its counter-clockwise handle. It is at 46.5°
		/// after 23 frames and at 90 after 32 more. While it turns, the moving set shows, the still
		/// set hides and controls are off.
		/// </summary>
		[Fact]
		public void TurnableTurnsOneStepSwapsSetsAndNudgesAtItsLimit()
		{
			var wheel = new GameObject("Wheel");
			wheel.transform.SetParent(Room, false);
			var saver = wheel.AddComponent<Persistent>();
			var turn = wheel.AddComponent<Turnable>();
			turn.AngleMax = 90f;
			turn.HandleCCW = Reachable<Handle>(Room, "Lever", V(5f, 5f));
			var moving = new GameObject("moving");
			var still = new GameObject("still");
			turn.ActiveTurning.Add(moving);
			turn.InactiveTurning.Add(still);
			Frames(1);
			Assert.False(moving.activeSelf);
			ActOn(turn.HandleCCW);
			Frames(23);
			Assert.Equal(46.5f, wheel.transform.eulerAngles.z, 1);
			Assert.True(moving.activeSelf && !still.activeSelf && !P.ControlsEnabled);
			Frames(32);
			Assert.Equal(90f, wheel.transform.eulerAngles.z, 0);
			Assert.True(still.activeSelf && P.ControlsEnabled);
			// The third comma field of the saved string is parsed with the invariant culture and
			// must be the 90° angle.
			Assert.Equal(90f, float.Parse(Saved(saver).Split(',')[2], System.Globalization.CultureInfo.InvariantCulture), 2);
			// Acting at the limit nudges the wheel past 90, to somewhere up to 100, and it settles
			// back to 90 within 10 frames.
			ActOn(turn.HandleCCW);
			Assert.InRange(wheel.transform.eulerAngles.z, 90.5f, 100f);
			Frames(10);
			Assert.Equal(90f, wheel.transform.eulerAngles.z, 0);
			// TurnInstant(true) sets the wheel straight to 0 without stepping frames.
			turn.TurnInstant(true);
			Assert.Equal(0f, wheel.transform.eulerAngles.z, 0);
		}

		/// <summary>
		/// Any one rule holds the ground hatch shut and runs its knot: the room's DockingTrigger,
		/// the clamp token, or the launchNoCoords token. launchNoCoords also hides the panel's
		/// ShowPanelActive.
		/// </summary>
		[Theory]
		[InlineData("")]
		[InlineData("room")]
		[InlineData("clamp")]
		[InlineData("launchNoCoords")]
		public void GroundHatchTogglesUnlessARuleHoldsIt(string c)
		{
			Knots("room_docking", "dock_clamped_ShipDock", "dock_disabled_ground");
			Docking hatch = Dock("Ship", Vector2.zero, Vector2.up * 2f, false);
			hatch.ClampToken = "clamped";
			if (c == "room")
				Game.CurrentRoom.DockingTrigger = "room_docking";
			if (c == "clamp")
				S.SetToken("clamped");
			if (c == "launchNoCoords")
				S.SetToken(c);
			ActOn(hatch.Panel);
			// Only an unheld hatch opens, plays GroundDockOpen and saves "groundOpen" under its
			// DockID; a second use always leaves it closed.
			Assert.Equal(c == "", hatch.GroundOpen);
			Assert.Equal(c == "", hatch.Animation["GroundDockOpen"].enabled);
			Assert.Equal(c == "" ? "groundOpen" : null, Saved(hatch, hatch.DockID));
			Assert.Equal(c != "", Ran("room_docking") || Ran("dock_clamped_ShipDock") || Ran("dock_disabled_ground"));
			Assert.Equal(c != "launchNoCoords", hatch.ShowPanelActive.activeSelf);
			ActOn(hatch.Panel);
			Assert.False(hatch.GroundOpen);
		}

		[Fact]
		public void SpaceDockPilotsTheShipDocksUndocksAndSaves()
		{
			Knots("control_ShipDock", "ShipDock_docked_to_StationDock");
			Game.CurrentRoom.Space = true;
			Docking ship = Dock("Ship", Vector2.zero, Vector2.up * 2f, false);
			Docking station = Dock("Station", V(0f, 10f), Vector2.down * 2f, true);
			// Using the ship's panel gives the player control of the ship in the DOCK state,
			// parented to the ship's body, and runs control_ShipDock.
			ActOn(ship.Panel);
			Assert.Same(ship.gameObject, P.Controlled);
			Assert.Equal(Player.State.DOCK, P.CurrentState);
			Assert.Same(ship.ParentRigidBody.transform, P.transform.parent);
			Assert.True(Ran("control_ShipDock"));
			Pad.SetAxis("Move Vertical", 1f);
			Frames(20);
			Assert.True(ship.transform.position.y > 3f);
			Pad.SetAxis("Move Vertical", 0f);
			// After moving up past y 3, Action docks the ship to the station at y 10. Both sides
			// point at each other, the ship's body sits at y 6 parented to the station's body,
			// control returns to the player, and the station's DockID is saved.
			Press("Action");
			Frames(1);
			Assert.True(Ran("ShipDock_docked_to_StationDock"));
			Assert.Same(station, ship.DockedTo);
			Assert.Same(ship, station.DockedTo);
			Assert.Equal(6f, ship.ParentRigidBody.transform.position.y, 3);
			Assert.Same(station.ParentRigidBody.transform, ship.ParentRigidBody.transform.parent);
			Assert.Same(P.gameObject, P.Controlled);
			Assert.Equal(station.DockID, Saved(ship, ship.DockID));
			ActOn(ship.Panel);
			Assert.True(ship.IsDocked());
			var car = Vehicle("Car", V(0f, 6f), typeof(Steering));
			Frames(25);
			ActOn(ship.Panel);
			// With a car parked at (0, 6) the ship stays docked and the hatch warning is logged.
			// Once the car is inactive the panel undocks both sides and puts the ship's body back
			// in the room.
			Assert.True(ship.IsDocked() && Warned("Something blocks the hatch"));
			car.gameObject.SetActive(false);
			ActOn(ship.Panel);
			Assert.False(ship.IsDocked() || station.IsDocked());
			Assert.Same(Room, ship.ParentRigidBody.transform.parent);
			Press("Cancel");
			Assert.Equal(Player.State.WALK, P.CurrentState);
			// After undocking, the save holds the ship's position as "x,y" instead of a DockID.
			Assert.Equal("0,6", Saved(ship, ship.DockID));
		}

		[Fact]
		public void DockStateLoadsAPositionOrADock()
		{
			Game.CurrentRoom.Space = true;
			Docking ship = Dock("Ship", Vector2.zero, Vector2.up * 2f, false);
			Docking station = Dock("Station", V(0f, 10f), Vector2.down * 2f, true);
			// LoadData takes either an "x,y" position, which places the ship's body, or a DockID,
			// which docks it to that station. The station made with offset (0, -2) has the id
			// "Station_0_-2".
			ship.LoadData("3.5,-2", null);
			Assert.Equal(V(3.5f, -2f), (Vector2)ship.ParentRigidBody.transform.position);
			ship.LoadData(station.DockID, null);
			Assert.Same(station, ship.DockedTo);
			Assert.Equal("Station_0_-2", station.DockID);
		}

		/// <summary>
		/// "offline" never activates station a, "gear" lacks the coathanger, and "target" sets
		/// anyZipActivated before activation. In each refused case its own knot runs and no message
		/// shows.
		/// </summary>
		[Theory]
		[InlineData("")]
		[InlineData("offline")]
		[InlineData("gear")]
		[InlineData("target")]
		public void ZipPostRidesToTheOtherStopUnlessRefused(string c)
		{
			Knots("zip_offline", "zip_gear_missing", "zip_target_inactive", "zip_station_after_ride", "zip_station_activated");
			ZipPost a = ZipStop(7, "Oasis", V(0f, 1f)), b = ZipStop(8, "Mesa", V(40f, 1f));
			ZipLink(a, b);
			if (c != "gear")
				P.AddItem("coathanger", false);
			if (c == "target")
				S.SetToken("anyZipActivated");
			Frames(1);
			if (c != "offline")
			{
				P.AddItem("battery", false);
				// Handing the battery to a's activation panel activates it, runs
				// zip_station_activated and saves "1" for the station.
				ActOn(Get<UsePoint>(a.Station, "_activationPanel"));
				FromBag("battery");
			}
			Frames(1);
			Assert.Equal(c != "offline", Ran("zip_station_activated") && Saved(a.Station) == "1");
			// b counts as working, with a's beam shown, except when a is offline or in the target
			// case.
			Assert.Equal(c != "offline" && c != "target", b.IsWorking() && Get<Transform>(a, "_beam").gameObject.activeSelf);
			ActOn(a);
			Frames(30);
			Assert.True(Ran("zip_offline") == (c == "offline") && Ran("zip_gear_missing") == (c == "gear") && Ran("zip_target_inactive") == (c == "target"));
			// A refused ride to an inactive target sets the token for its location, loc8.
			Assert.Equal(c == "target", S.HasToken("loc8"));
			Assert.Equal(c == "", Game.UI.Message.Visible);
			if (c != "")
				return;
			// Confirming the message starts the ride: the player is in ZIP with controls off, then
			// walks again at b's position (40, 1) and zip_station_after_ride runs.
			Press("Action");
			Frames(60);
			Assert.Equal(Player.State.ZIP, P.CurrentState);
			Assert.False(P.ControlsEnabled);
			Frames(120);
			Assert.Equal(Player.State.WALK, P.CurrentState);
			Assert.Equal(V(40f, 1f), (Vector2)P.transform.position);
			Assert.True(P.ControlsEnabled && Ran("zip_station_after_ride"));
		}

		/// <summary>
		/// Columns are the offset from the grid centre at (100, 100), the expected z angle and the
		/// quadrant index. For example, (+5, +5) faces 180° with index 0, and (-5, -5) faces 0°
		/// with index 2.
		/// </summary>
		[Theory]
		[InlineData(5f, 5f, 180f, 0)]
		[InlineData(5f, -5f, 90f, 1)]
		[InlineData(-5f, -5f, 0f, 2)]
		[InlineData(-5f, 5f, 270f, 3)]
		public void ZipStationTurnsToItsQuadrant(float x, float y, float angle, int index)
		{
			Outdoors();
			(Game.CurrentRoom.Grid.Center = new GameObject("Center").transform).position = new Vector3(100f, 100f, 0f);
			ZipStation station = ZipStop(7, "Oasis", new Vector2(100f + x, 100f + y)).Station;
			station.UpdateOrientation();
			Assert.Equal(angle, station.transform.eulerAngles.z, 1);
			Assert.Equal(index, station.Index);
		}

		/// <summary>
		/// The junk is solid, moves under the emitter's parent, and gets a trigger child named
		/// "Hit".
		/// </summary>
		private static Wreckable Junk(WreckingEmitter emitter, Vector2 at)
		{
			var junk = Place<Wreckable>("Junk", at, 1f, true);
			junk.transform.SetParent(emitter.transform.parent, true);
			Example.Wiring.Child(junk.transform, "Hit").AddComponent<BoxCollider2D>().isTrigger = true;
			return junk;
		}

		/// <summary>Drives a puller beside the emitter's spring and pulls it, until the spring has sprung back and shot the ball.</summary>
		private static void Pull(WreckingEmitter emitter)
		{
			Drive(emitter.transform.position + Vector3.right * 2f, typeof(Steering), typeof(Pulling));
			Press("Action");
			Frames(108);
		}

		[Fact]
		public void WreckingBallShootsAxisLockedSmashesJunkAndCancels()
		{
			Knots("after_junkball");
			WreckingEmitter emitter = Wrecker(V(20f, 0f));
			Pullable spring = Get<Pullable>(emitter, "Pullable");
			// The spawn point is turned -30°, yet the ball leaves at exactly (0, 5): its motion is
			// locked to one axis.
			Get<Transform>(emitter, "SpawnPosition").eulerAngles = new Vector3(0f, 0f, -30f);
			Wreckable junk = Junk(emitter, V(20f, 4f));
			Pull(emitter);
			Assert.True(Get<CinemachineVirtualCamera>(emitter, "CMCamera").gameObject.activeSelf && Played("scenes/Junkyard/spring_load"));
			Assert.True(spring.Disabled && !P.ControlsEnabled);
			// After the pull the spring's root is back near its rest position, the spring is
			// disabled and the player's controls are off.
			Assert.True(spring.root.localPosition.magnitude < 0.01f);
			Wrecking ball = Get<Wrecking>(emitter, "_ball");
			Assert.Equal(V(0f, 5f), Body(ball).velocity);
			Frames(30);
			Assert.True(junk == null);
			// The junk is destroyed within 30 frames, and new junk built at the same place loads
			// the saved "1".
			Assert.Equal("1", Saved(Junk(emitter, V(20f, 4f))));
			Assert.False(Ran("after_junkball"));
			// Cancel hides the ball. after_junkball runs only after that, and 40 frames later
			// controls and the spring are back.
			Press("Cancel");
			Frames(2);
			Assert.False(ball.gameObject.activeSelf);
			Frames(40);
			Assert.True(Ran("after_junkball") && P.ControlsEnabled && !spring.Disabled);
		}

		/// <summary>
		/// Columns are the rule and two frame counts after the pull. The ball must still be active
		/// at the second count and gone or inactive by the first. For example, by age it lives 290
		/// frames and is gone by 310.
		/// </summary>
		[Theory]
		[InlineData("age", 310, 290)]
		[InlineData("slow", 40, 25)]
		[InlineData("bounces", 40, 20)]
		public void WreckingBallDiesOnAgeLowSpeedOrBounces(string rule, int dead, int alive)
		{
			WreckingEmitter emitter = Wrecker(V(20f, 0f));
			GameObject prefab = Get<GameObject>(emitter, "BallPrefab");
			if (rule == "slow")
				Set(prefab.GetComponent<Wrecking>(), "MinSpeed", 6f);
			if (rule == "bounces")
			{
				// Two touches are allowed, and walls at y 2 and y 5 give the ball something to
				// bounce between.
				Set(prefab.GetComponent<Wrecking>(), "MaxTouches", 2);
				Wall(V(20f, 2f), 1f);
				Wall(V(20f, 5f), 1f);
			}
			Pull(emitter);
			Frames(alive);
			Wrecking ball = Get<Wrecking>(emitter, "_ball");
			Assert.True(ball.gameObject.activeSelf);
			Frames(dead - alive);
			// A ball that was destroyed compares equal to null, so either ending passes.
			Assert.True(ball == null || !ball.gameObject.activeSelf);
		}

		/// <summary>
		/// Sets up the player's ship as an inactive object with a ground dock hatch at (-40, 0).
		/// The docked variant pairs it with a station hatch at (-40, 5).
		/// </summary>
		private static void Ship(bool docked)
		{
			var ship = new GameObject("Melnelin");
			ship.SetActive(false);
			Game.Ship = ship.AddComponent<MelnelinShip>();
			Game.Ship.DockHatch = Dock("Ship", V(-40f, 0f), Vector2.up, false);
			if (docked)
				Game.Ship.DockHatch.DockedTo = Dock("Station", V(-40f, 5f), Vector2.down, true);
		}

		/// <summary>
		/// These read a turnable's z angle, use a handle, or read a door's state from the
		/// satellite's fields by name.
		/// </summary>
		private static float Z(Component c, string part) => Get<Turnable>(c, part).transform.eulerAngles.z;

		private static float Arm(Sat2 sat, int i) => Get<List<Turnable>>(sat, "ArmTurnables")[i].transform.eulerAngles.z;

		private static void Use(Sat2 sat, string handle) => ActOn(Get<Interactive>(sat, handle));

		private static bool Open(Sat2 sat, string door) => Get<Door>(sat, door).Open;

		[Fact]
		public void SatelliteHandlesRunTheElevatorTurnTheHubAndArmsAndSave()
		{
			Knots("arms_turned");
			Ship(false);
			Sat2 sat = Satellite(V(50f, 0f));
			Set(sat, "TriggerAfterTurnedArms", "arms_turned");
			Frames(1);
			Transform movable = Get<Transform>(sat, "Movable");
			// The elevator starts at local y 20 with its outer door open and the hub door shut.
			// Using its controls shuts the outer door and disables controls until it reaches y 0,
			// where both hub doors open.
			Assert.Equal(20f, movable.localPosition.y);
			Assert.True(Open(sat, "MovableDoorOuter") && !Open(sat, "DoorHub"));
			Use(sat, "MovableControls");
			Assert.False(P.ControlsEnabled || Open(sat, "MovableDoorOuter"));
			Frames(30);
			Assert.Equal(0f, movable.localPosition.y, 1);
			Assert.True(Open(sat, "DoorHub") && Open(sat, "MovableDoorHub") && P.ControlsEnabled);
			Use(sat, "HubTurnControls");
			Frames(60);
			Use(sat, "ArmTurnControls");
			Frames(90);
			// The hub turns to 90°, and turning the arms runs the TriggerAfterTurnedArms knot.
			Assert.Equal(90f, Z(sat, "HubTurnable"), 0);
			Assert.True(Ran("arms_turned") && P.ControlsEnabled);
			// The satellite saves its state as this JSON string. A new satellite at the same spot
			// loads it back: elevator at the hub, hub at 90 and arm 1 at 270.
			Assert.Equal("{\"atHub\":\"True\",\"trackIndex\":\"1\",\"armsTurned\":\"True\"}", Saved(sat));
			Object.DestroyImmediate(sat.gameObject);
			Sat2 again = Satellite(V(50f, 0f));
			Frames(1);
			Assert.Equal(0f, Get<Transform>(again, "Movable").localPosition.y, 1);
			Assert.Equal(90f, Z(again, "HubTurnable"), 0);
			Assert.Equal(270f, Arm(again, 1), 0);
		}

		[Theory]
		[InlineData(true, false)]
		[InlineData(false, true)]
		public void ArmTurnIsRefusedWhileDockedOrByItsToken(bool docked, bool token)
		{
			Knots("sat_turn_arm_blocked", "arm_story");
			// The arm turn is refused while the player's ship is docked, which runs
			// sat_turn_arm_blocked. The TurnArmToken also refuses it and runs the knot it points
			// to. In both cases arm 0 stays at 0.
			Ship(docked);
			Sat2 sat = Satellite(V(50f, 0f));
			Set(sat, "TurnArmToken", "armStory");
			if (token)
				S.SetToken("armStory", "arm_story");
			Frames(1);
			Use(sat, "ArmTurnControls");
			Frames(90);
			Assert.Equal(docked, Ran("sat_turn_arm_blocked"));
			Assert.Equal(token, Ran("arm_story"));
			Assert.Equal(0f, Arm(sat, 0));
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void SatRotateTokenSpinsTheStationOrItsPivotWithThePlayerAboard(bool aboard)
		{
			Sat2 sat = Satellite(V(50f, 0f));
			Frames(1);
			Use(sat, "MovableControls");
			Frames(30);
			// Parenting the player to the satellite counts as being aboard.
			if (aboard)
				P.transform.SetParent(sat.transform, true);
			// While _satRotate is set the rotation objects and camera show. With the player aboard
			// only the pivot turns and the body's angular velocity is 0; otherwise the body spins
			// at 35. In both cases the elevator is back at y 20.
			S.SetToken("_satRotate");
			Frames(30);
			var pivot = Get<Transform>(sat, "RotatePivot");
			Assert.True(Get<GameObject[]>(sat, "ActiveWhenRotating")[0].activeSelf && Get<CinemachineVirtualCamera>(sat, "RotateCam").gameObject.activeSelf);
			Assert.Equal(aboard ? 0f : 35f, Body(sat).angularVelocity);
			Assert.Equal(aboard, pivot.localEulerAngles.z > 10f);
			Assert.Equal(!aboard, sat.transform.eulerAngles.z > 10f);
			Assert.Equal(20f, Get<Transform>(sat, "Movable").localPosition.y, 1);
			// Clearing the token resets the pivot to 0 and hides the rotation objects within a
			// frame.
			S.SetToken("_satRotate", null);
			Frames(1);
			Assert.Equal(0f, pivot.localEulerAngles.z);
			Assert.False(Get<GameObject[]>(sat, "ActiveWhenRotating")[0].activeSelf);
		}
	}
}
