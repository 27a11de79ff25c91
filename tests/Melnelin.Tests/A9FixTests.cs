/*
 * Drives the fix puzzle and the job board on the running game. Machine places a Fixable with its
 * fields set in the setup, Open acts on it to show the fix screen, and Bit, State and Click reach
 * the screen's bits by path under PartsContainer. Tests hold bag items, click bits and check bit
 * state names, saved tokens, machine states, knots that ran and played events. The job board tests
 * place a NoticeBoard in the Desert region and compare its options with the room's landmark
 * Fixables, sorted by distance.
 */
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using Rewired.Integration.UnityUI;
using UnityEngine;
using Xunit;

namespace Melnelin.Tests
{
	/// <summary>A9: the fix puzzle (Fixable, UIFix and its parts and bits) and the job board, on the engine loop.</summary>
	public class A9FixTests : GameTest
	{
		/// <summary>
		/// Predefined parts separated by |; this layout is the one the Fuse and Switch paths point
		/// into.
		/// </summary>
		private const string P = "power|casing|gauge|fuse";
		/// <summary>
		/// Paths are relative to PartsContainer, and instantiated parts carry a (Clone) suffix in
		/// their names.
		/// </summary>
		private const string Fuse = "right/casing(Clone)/socketB/fuse(Clone)/fuse";
		private const string Switch = "left/power(Clone)/switch";

		private static UIFix Fix => Game.UI.Fix;

		/// <summary>
		/// Sets every field inside Place's setup so that the Fixable starts with them. A cart id
		/// puts the machine in MissingCart, and an owner adds an inactive bot beside it.
		/// </summary>
		private static Fixable Machine(string name, int level = 1, string parts = null, string tags = null, string cart = null, string owner = null, Transform parent = null, bool ticket = true)
		{
			Fixable machine = Example.GameScene.Place<Fixable>(name, Vector2.zero, f =>
			{
				f.Level = level;
				f.PredefinedParts = parts;
				f.Tags = tags;
				f.MindcartID = cart;
				f.RewardTicket = ticket;
				if (cart != null)
					f.State = Fixable.FixableState.MissingCart;
				if (owner != null)
					f.Owner = Example.GameScene.Bot(f.transform.parent, owner, Vector2.zero, active: false);
			}, parent);
			Frames();
			return machine;
		}

		private static Fixable Open(string name, int level = 1, string parts = null, string tags = null, string owner = null)
		{
			// Passes no cart, so the machine is not put in MissingCart here; the 15 frames let the
			// fix screen open before the caller asserts.
			Fixable f = Machine(name, level, parts, tags, owner: owner);
			ActOn(f);
			Frames(15);
			return f;
		}

		/// <summary>Clicks the fix screen's button named <paramref name="name"/>.</summary>
		private static void Button(string name) => Click(Fix.Content.transform.Find(name).gameObject);

		/// <summary>
		/// Leaves through the Exit button and acts on the machine again, so the screen must be
		/// rebuilt from whatever the machine saved.
		/// </summary>
		private static void Reopen(Fixable f)
		{
			Button("Exit");
			Frames(15);
			ActOn(f);
			Frames(15);
		}

		/// <summary>
		/// Throws if nothing exists at the path or it has no FixBit.
		/// </summary>
		private static FixBit Bit(string path) => Fix.PartsContainer.transform.Find(path).GetComponent<FixBit>();

		private static string State(string path) => Bit(path).currentStateName;

		/// <summary>
		/// Part names in Fix.parts order, with the clone suffix removed.
		/// </summary>
		private static List<string> Tree() => Fix.parts.Select(p => p.name.Replace("(Clone)", "")).ToList();

		/// <summary>
		/// Looks up the machine's item id as a token in every room and returns the first value
		/// found; First throws if no room has one.
		/// </summary>
		private static string Saved(Fixable f) => Game.State.rooms.Values.Select(r => r.GetToken(Game.State.GetItemID(f))).First(t => t != null);

		/// <summary>Points the cursor at the bit and clicks.</summary>
		private static void Click(string path) => Click(Bit(path).gameObject);

		/// <summary>Gives the player the item, known (identified), opens the bag with the Inventory key, picks the item up and drags it to the top.</summary>
		private static void Hold(string item)
		{
			Game.State.SetToken("idef" + item);
			Game.Player.AddItem(item, false);
			FromBag(item);
		}
		[Fact]
		public void ABrokenFixableOpensItsJobAndTheFixScreen()
		{
			Knots("fix_kettle_open");
			Fixable f = Machine("kettle");
			// Seed is expected to equal the machine's name, and Variant a number from 0 to 999.
			// The level-1 kettle must register its job and show heater and pump, grade T1 and its
			// face.
			f.Category = Fixable.JobCategory.Generic;
			Assert.Equal("kettle", f.Seed);
			Assert.InRange(int.Parse(f.Variant), 0, 999);
			ActOn(f);
			Frames(15);
			Assert.True(Game.State.HasJob(f));
			Assert.True(Fix.IsVisibleFullscreen);
			Assert.Same(f, Fix.Fixable);
			Assert.Equal(new[] { "heater", "pump" }, Tree());
			Assert.Equal("T1", Fix.ToolGradeLabel.text);
			Assert.True(Fix.FixableFace.gameObject.activeSelf);
			Assert.True(Ran("fix_kettle_open"));
		}

		[Fact]
		public void AMachineMissingItsMindcartTakesItAndTalksOnceOnline()
		{
			Knots("after_nocart_online", "after_radio_online", "talk_radio");
			// Feeding the mindcart removes it from the bag and runs after_nocart_online at once.
			// after_radio_online runs only within 140 frames, when the machine is Online; acting
			// after that runs talk_radio.
			Fixable f = Machine("radio", cart: "mindcart");
			Item cart = Game.Player.AddItem("mindcart", false);
			ActOn(f);
			Assert.True(Game.UI.Inventory.Visible);
			FromBag("mindcart");
			Assert.False(Game.Player.HasItem(cart));
			Assert.True(Ran("after_nocart_online"));
			Assert.False(Ran("after_radio_online"));
			Frames(140);
			Assert.True(Ran("after_radio_online"));
			Assert.Equal(Fixable.FixableState.Online, f.State);
			ActOn(f);
			Assert.True(Ran("talk_radio"));
		}

		[Fact]
		public void FixedWithoutItsMindcartItWaitsForOneAndKeepsThatState()
		{
			Knots("fixed_but_missingcart");
			Fixable f = Machine("radio", cart: "mindcart");
			// Fixing a machine that still lacks its cart puts it back in MissingCart, in its job
			// too, and saves state 1; Online saves state 2. A new radio placed without a cart
			// argument reads MissingCart back from that save.
			f.State = Fixable.FixableState.Broken;
			Game.State.AddJob(f);
			f.OnJustFixed();
			Frames(20);
			Assert.Equal(Fixable.FixableState.MissingCart, f.State);
			Assert.True(Ran("fixed_but_missingcart"));
			Assert.Equal(Fixable.FixableState.MissingCart, Game.State.fixjobs.Single().State);
			Assert.Equal("{\"state\":\"1\"}", Saved(f));
			Assert.Equal("Mindless bot", f.GetNick());
			Object.DestroyImmediate(f.gameObject);
			Assert.Equal(Fixable.FixableState.MissingCart, Machine("radio").State);
		}

		[Theory]
		[InlineData(true, "manual")]
		[InlineData(false, "help")]
		public void AFixedMachineGoesOnlineFiresItsTriggersAndSavesItsState(bool manual, string how)
		{
			Knots("fixable_online", "after_kettle_online", "kettle_" + how + "_fixed");
			// Owner Abbot with the default RewardTicket gives mealticketR1 as the only reward. In
			// both rows the machine goes Online, the screen closes, the job is dropped and state 2
			// is saved.
			Fixable f = Open("kettle", owner: "Abbot");
			Assert.Equal(new[] { "mealticketR1" }, f.Rewards);
			f.OnJustFixed(manual);
			Frames(20);
			Assert.Equal(Fixable.FixableState.Online, f.State);
			Assert.False(Fix.Visible);
			Assert.False(Game.State.HasJob(f));
			Assert.True(Ran("fixable_online") && Ran("after_kettle_online") && Ran("kettle_" + how + "_fixed"));
			Assert.Equal("{\"state\":\"2\"}", Saved(f));
		}

		[Fact]
		public void ItemRewardsAreASeededHalfOfTheNextTierByLocation()
		{
			// Each kettle sits in its own new Location with RewardTicket off. Each is expected to
			// get 3 rewards, and the two sets together make six distinct items.
			var rewards = new List<List<string>>();
			for (int i = 0; i < 2; i++)
			{
				Transform location = Make<Location>(Game.RoomList.Rooms[0].transform).transform;
				rewards.Add(Machine("kettle", owner: "Abbot", parent: location, ticket: false).Rewards);
			}
			Assert.Equal(new[] { 3, 3 }, rewards.Select(r => r.Count));
			Assert.Equal(new[] { "battery", "bolt", "gear", "glue", "lamp", "tape" }, rewards.SelectMany(r => r).OrderBy(x => x));
		}

		[Fact]
		public void TheFixScreenSavesItsBitsOnExitAndLoadsThemAgain()
		{
			// After the switch, the screwdriver on the fuse saves state ok at x 0, y 10. With
			// closingFixTrigger set to leave_fix, Exit runs that knot and the screen stays open.
			// After the token is removed, reopening restores both bit states and the (0, 10)
			// position from the saved fixbits.
			Fixable f = Open("kettle", parts: P);
			Click(Switch);
			Hold("screwdriver");
			Click(Fuse);
			Frames(5);
			Assert.Equal("ok|x=0;y=10", f.SaveDataDict[Fuse]);
			Knots("leave_fix");
			Story("=== busy ===\n>>> WAIT 1\n-> END");
			Game.Trigger("busy");
			Button("Exit");
			Frames(30);
			Game.State.SetToken("closingFixTrigger", "leave_fix");
			Button("Exit");
			Assert.True(Fix.Visible && Ran("leave_fix"));
			Game.State.RemoveToken("closingFixTrigger");
			Reopen(f);
			Assert.Contains("fixbits", Saved(f));
			Assert.Equal("on", State(Switch));
			Assert.Equal("ok", State(Fuse));
			Assert.Equal(new Vector2(0, 10), ((RectTransform)Bit(Fuse).transform).anchoredPosition);
		}

		[Fact]
		public void TheStatusAndToolgradeButtonsTellAboutTheMachine()
		{
			// For a level-3 kettle, Status and Toolgrade are expected to run mindstatus_broken and
			// toolgrade_mark_3, and region_not_yet_visited runs too.
			Knots("mindstatus_broken", "toolgrade_mark_3", "region_not_yet_visited");
			Open("kettle", 3);
			Button("Status");
			Button("Toolgrade");
			Frames(2);
			Assert.True(Ran("mindstatus_broken") && Ran("toolgrade_mark_3") && Ran("region_not_yet_visited"));
		}

		[Fact]
		public void BreakingIsSeededAndAtLeastOneBrokenBitNeedsAnItem()
		{
			// Broken bits, meaning not working and not passive, are recorded by path for two
			// kettles and a toaster at level 2. The kettles must match and the toaster differ.
			// Each must have a broken bit whose interaction names an item before its first colon.
			var broken = new List<string>();
			foreach (string name in new[] { "kettle", "kettle", "toaster" })
			{
				Open(name, 2);
				FixBit[] bits = Fix.PartsContainer.GetComponentsInChildren<FixBit>().Where(b => !b.currentState.working && !b.isPassive).ToArray();
				broken.Add(string.Join(",", bits.Select(b => Utils.GetPath(b.transform, Fix.PartsContainer.transform))));
				Assert.Contains(bits, b => b.RequireItem && b.currentState.interactions.Any(i => i.Split(':')[0] != ""));
				Button("Exit");
				Frames(15);
				Object.Destroy(Fix.Fixable.gameObject);
			}
			Assert.Equal(broken[0], broken[1]);
			Assert.NotEqual(broken[0], broken[2]);
		}

		[Theory]
		[InlineData(1, "open")]
		[InlineData(2, "stuck")]
		public void PredefinedPartsBreakAllBitsButTaggedBreakablesWaitForTheirTier(int level, string valve)
		{
			// TrimEnd lets the valve read open at level 1 and stuck at level 2, with or without a
			// trailing _. A held bolt opens it at either level, while the heater's coil and screw
			// and the pump's screw keep their _ states.
			Open("kettle", level, "pump|heater");
			Assert.Equal(valve, State("left/pump(Clone)/valve").TrimEnd('_'));
			Hold("bolt");
			Click("left/pump(Clone)/valve");
			Assert.Equal("open", State("left/pump(Clone)/valve"));
			Assert.Equal("burnt_", State("right/heater(Clone)/coil"));
			Assert.Equal("loose_", State("right/heater(Clone)/screw"));
			Assert.Equal("loose_", State("left/pump(Clone)/screw"));
		}

		[Fact]
		public void GenerationRepeatsUntilAPartOfTheMachinesLevelBreaks()
		{
			// At level 3, some part of level 3 or higher must have a broken bit.
			Open("kettle", 3);
			Assert.Contains(Fix.parts, p => p.m_Level >= 3 && p.GetBrokenCount() > 0);
		}

		[Theory]
		[InlineData(1, "", "power,casing,pump,heater,fuse,gauge")]
		[InlineData(3, "", "power,casing,pump,heater,relay,fuse,gauge")]
		[InlineData(1, "water", "power,casing,pump,fuse,gauge")]
		public void PartsAreChosenByLevelAndTags(int level, string tags, string parts)
		{
			// Expected filtered lists: level 1 gives six parts, level 3 adds relay, and the water
			// tag removes heater. Subset checks that every part shown comes from the filtered
			// list.
			Open("kettle", level, tags: tags);
			Assert.Equal(parts, string.Join(",", FixPart.filterPartsByTags(FixPart.filterPartsByLevel(Fix.PartsDatabase)).Select(p => p.name)));
			Assert.Subset(parts.Split(',').ToHashSet(), Tree().ToHashSet());
		}

		[Fact]
		public void PredefinedPartsFillTheSlotsInOrderAndAMissingOneIsReplaced()
		{
			// casing:5 takes slot 0 with random seed 5 and fuse takes slot 2. ghost is no known
			// part, yet the machine still has four parts.
			Open("kettle", parts: "casing:5|ghost|fuse");
			Assert.Equal(5, Fix.parts[0].randomSeed);
			Assert.Equal("casing", Tree()[0]);
			Assert.Equal("fuse", Tree()[2]);
			Assert.Equal(4, Tree().Count);
		}

		[Fact]
		public void FixingTheLastBrokenBitFinishesTheJob()
		{
			Knots("fix_kettle_finished");
			// Two screwdriver clicks tighten both screws: the fix_part event reports 1 part left,
			// PartsFixed reads 2 and one FixDot animation appears. After Cancel, the spare coil on
			// the burnt coil is consumed, smoke spawns, and within 20 frames the job finishes and
			// the screen closes.
			Fixable f = Open("kettle", parts: "pump|heater");
			Hold("screwdriver");
			Click("left/pump(Clone)/screw");
			Click("right/heater(Clone)/screw");
			Assert.Equal("tight", State("right/heater(Clone)/screw"));
			Assert.Contains(RuntimeManager.Played, e => e.Path == "event:/ui/fix_part" && e.Parameters["parts_left"] == 1f);
			Assert.Equal(2, f.PartsFixed);
			Assert.Single(Fix.FixDotTemplate.transform.parent.GetComponentsInChildren<Animation>(), a => a.name == "FixDot(Clone)");
			Press("Cancel");
			Hold("sparecoil");
			Click("right/heater(Clone)/coil");
			Assert.False(Game.Player.HasItem("sparecoil"));
			Assert.NotNull(Fix.transform.Find("smoke(Clone)"));
			Frames(20);
			Assert.True(Ran("fix_kettle_finished"));
			Assert.Equal(Fixable.FixableState.Online, f.State);
			Assert.False(Fix.Visible);
		}

		[Fact]
		public void AHeldItemWornOutByTheFixIsDestroyed()
		{
			Knots("item_destroyed");
			Open("kettle", parts: "pump|heater");
			Hold("screwdriver");
			// With uses set to 1 on the held screwdriver, one click wears it out: the hold is
			// cleared, the item leaves the bag, the destroyed sound plays and item_destroyed runs.
			Fix.HoldingItem.uses = 1;
			Click("right/heater(Clone)/screw");
			Frames();
			Assert.Null(Fix.HoldingItem);
			Assert.False(Game.Player.HasItem("screwdriver"));
			Assert.Contains(RuntimeManager.Played, e => e.Path == "event:/items/item_destroyed");
			Assert.True(Ran("item_destroyed"));
		}

		[Fact]
		public void TheRepairButtonCallsHelpThatFixesTheMachine()
		{
			Knots("kettle_help_fixed");
			// orderHelp lets the Repair key set the order cutscene music and show a message. After
			// Action and 120 frames, the machine is Online, kettle_help_fixed has run and the
			// music is cleared.
			Game.State.SetToken("orderHelp");
			Fixable f = Open("kettle");
			Press(GameInput.Repair);
			Assert.Equal("music/order", Game.State.CutsceneMusic);
			Assert.True(Game.UI.Message.Visible);
			Frames(30);
			Press("Action");
			Frames(120);
			Assert.Equal(Fixable.FixableState.Online, f.State);
			Assert.True(Ran("kettle_help_fixed"));
			Assert.Null(Game.State.CutsceneMusic);
		}

		[Fact]
		public void BitsSwitchStatesByTheirConditions()
		{
			Open("kettle", parts: P);
			// Clones the lamp bit under the same parent and hides its dark child. After a frame
			// its state is still dark, so the state does not come from which child is active.
			FixBit lamp = Object.Instantiate(Bit("left/power(Clone)/lamp").gameObject, Bit("left/power(Clone)/lamp").transform.parent).GetComponent<FixBit>();
			lamp.parentPart = Bit("left/power(Clone)/lamp").parentPart;
			lamp.transform.Find("dark").gameObject.SetActive(false);
			Frames();
			Assert.Equal("dark", lamp.currentStateName);
			Assert.Equal(new[] { "dark", "down", "red", "ringing" }, new[] { "left/power(Clone)/lamp", "right/casing(Clone)/socketA/gauge(Clone)/needle", "right/casing(Clone)/status", "right/casing(Clone)/alarm" }.Select(State));
			// Traced sequence: the switch and the power screw light the lamp, and the fuse, casing
			// screw and cover raise the needle. Tape on the glass turns the status green while the
			// alarm rings with one broken bit left, and clicking the alarm puts the machine
			// Online.
			Click(Switch);
			Hold("screwdriver");
			Click("left/power(Clone)/screw");
			Assert.Equal("lit", State("left/power(Clone)/lamp"));
			Click(Fuse);
			Click("right/casing(Clone)/screw");
			Press("Cancel");
			Click("right/casing(Clone)/socketB/fuse(Clone)/cover");
			Assert.Equal("up", State("right/casing(Clone)/socketA/gauge(Clone)/needle"));
			Hold("tape");
			Click("right/casing(Clone)/socketA/gauge(Clone)/glass");
			Assert.Equal("green", State("right/casing(Clone)/status"));
			Assert.Equal("ringing", State("right/casing(Clone)/alarm"));
			Assert.Equal(1, Fix.PartsContainer.GetBrokenCount(true));
			Press("Cancel");
			Click("right/casing(Clone)/alarm");
			Frames(20);
			Assert.Equal(Fixable.FixableState.Online, Fix.Fixable.State);
		}

		[Fact]
		public void BitCommandsPlayHoldAndAskForTheToolTheJobNeeds()
		{
			Knots("hint_screw", "added_hint_screw");
			// Clicking the toolbox empties it and puts the screwdriver in hand. The wrench leaves
			// the power screw loose_, adds screw as the job's requirement and takes controls until
			// the hint knots have run. setState with jammed must leave the switch on.
			Fixable f = Open("kettle", parts: P);
			Click(Switch);
			Assert.Contains(RuntimeManager.Played, e => e.Path == "event:/fix/switch");
			Click("left/power(Clone)/toolbox");
			Assert.Equal("empty_", State("left/power(Clone)/toolbox"));
			Assert.Equal("screwdriver", Fix.HoldingItem.id);
			Press("Cancel");
			Hold("wrench");
			Click("left/power(Clone)/screw");
			Assert.Equal("loose_", State("left/power(Clone)/screw"));
			Assert.Equal(new[] { "screw" }, Game.State.fixjobs.Single(j => j.id == f.GetJobID()).Requirements);
			Assert.False(Game.Player.ControlsEnabled);
			Frames(20);
			Assert.True(Game.Player.ControlsEnabled && Ran("hint_screw") && Ran("added_hint_screw"));
			Bit(Switch).setState("jammed");
			Assert.Equal("on", State(Switch));
		}

		[Theory]
		[InlineData("tape,glue", "glue", true)]
		[InlineData("tape,glue", "wrench", false)]
		[InlineData("#bolt", "bolt", true)]
		[InlineData("#spare+coil", "sparecoil", true)]
		[InlineData("#spare+bolt", "sparecoil", false)]
		[InlineData("#spare+coil", null, false)]
		public void ItemsMatchByIdListOrAllTags(string condition, string item, bool valid)
		{
			// Rows: a comma list matches any listed id, and # with +-joined tags needs all of
			// those tags on the item; a null item is rejected.
			Assert.Equal(valid, FixBit.IsItemValid(condition, item));
		}

		[Fact]
		public void TheTunerScreenTurningSlotsAndShuffledBitsFollowTheirPartsSeeds()
		{
			// The seeded values below are expected to come out the same after CommaDecimalLocale.
			CommaDecimalLocale();
			// screen:6 sets the knobs to b, c, c and the shader floats to 0.5, 1, 1, and turning
			// knob0 raises _Blur to 1. panel:4 places buttons at x 20, 0, 10 with decal1. Turning
			// the slots takes controls for up to 20 frames, and the plate's 180-degree turn
			// survives a reopen.
			Fixable f = Open("fridge", parts: "screen:6|casing|slots|panel:4");
			Assert.Equal(new[] { "b", "c", "c" }, Enumerable.Range(0, 3).Select(i => State("left/screen(Clone)/knob" + i)));
			Material screen = Fix.PartsContainer.GetComponentInChildren<UnityEngine.UI.Image>().material;
			Assert.Equal(new[] { 0.5f, 1f, 1f }, new[] { "_Blur", "_Noise", "_Shift" }.Select(screen.GetFloat));
			Click("left/screen(Clone)/knob0");
			Assert.Equal(1f, screen.GetFloat("_Blur"));
			Transform panel = Fix.PartsContainer.transform.Find("right/casing(Clone)/socketB/panel(Clone)");
			Assert.Equal(new[] { 20f, 0f, 10f }, Enumerable.Range(0, 3).Select(i => ((RectTransform)panel.Find("_b" + i)).anchoredPosition.x));
			Assert.Equal("decal1", panel.Find("_decal").GetComponent<UnityEngine.UI.Image>().sprite.name);
			Click(Fix.PartsContainer.GetComponentInChildren<FixTurningSlots>());
			Assert.False(Game.Player.ControlsEnabled);
			Frames(20);
			Assert.True(Game.Player.ControlsEnabled);
			Reopen(f);
			Assert.Equal(180f, Fix.PartsContainer.GetComponentInChildren<FixTurningSlots>().transform.Find("_plate").localEulerAngles.z, 1);
		}

		[Fact]
		public void StickerPadsAndSensorsFollowTheirPartsSeeds()
		{
			// pad:100 in the left casing shows state item, and pad:300 in the right is hidden.
			// sensor:301 gets a magenta lens and needs #glowpurple, and sensor:2 has a second
			// interaction for any item that hints glowblue. Clicking the shown pad gives a
			// sticker.
			Open("fridge", parts: "casing|pad:100|sensor:301|casing|pad:300|sensor:2");
			Assert.Equal("item", State("left/casing(Clone)/socketA/pad(Clone)/pad"));
			Assert.False(Fix.PartsContainer.transform.Find("right/casing(Clone)/socketA/pad(Clone)/pad").gameObject.activeSelf);
			Assert.Equal(Color.magenta, Fix.PartsContainer.transform.Find("left/casing(Clone)/socketB/sensor(Clone)/sensor/_lens").GetComponent<UnityEngine.UI.Image>().color);
			Assert.Equal("#glowpurple:Sense:ok", Bit("left/casing(Clone)/socketB/sensor(Clone)/sensor").m_States[0].interactions[0]);
			Assert.Equal("*:Sense:hint_glowblue", Bit("right/casing(Clone)/socketB/sensor(Clone)/sensor").m_States[0].interactions[1]);
			Click("left/casing(Clone)/socketA/pad(Clone)/pad");
			Assert.True(Game.Player.HasItem("sticker"));
		}

		[Fact]
		public void ThePartDatabaseRegistersOnceWithAllItsParts()
		{
			// The database must hold 12 parts with its first child inactive, and calling
			// InitPartsDatabase again keeps the same list instance.
			Frames(2);
			FixDatabaseContainer db = Fix.Database;
			Assert.Equal(12, Fix.PartsDatabase.Count);
			Assert.False(db.transform.GetChild(0).gameObject.activeSelf);
			List<FixPart> parts = db.PartsDatabase;
			db.InitPartsDatabase(db.gameObject);
			Assert.Same(parts, db.PartsDatabase);
		}

		private static List<string> Options() => Game.UI.Message.OptionsPanel.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Select(t => t.text).ToList();

		/// <summary>
		/// Collects every Fixable under the landmarks' encounter points, nearest to the board
		/// first.
		/// </summary>
		private static List<Fixable> Posted(NoticeBoard board) => Game.CurrentRoom.Grid.Landmarks.SelectMany(l => l.EncounterPointContainer.GetComponentsInChildren<Fixable>())
			.OrderBy(f => Vector3.Distance(f.transform.position, board.transform.position)).ToList();

		private static NoticeBoard Board()
		{
			// Loads the Desert region and places the board at (1000, 1000), then runs two frames.
			Example.GameScene.Region("Desert");
			NoticeBoard board = Example.GameScene.Place<NoticeBoard>("NoticeBoard", new Vector2(1000, 1000));
			Frames(2);
			return board;
		}

		[Fact]
		public void TheJobBoardListsBrokenMachinesByDistanceAndPostsTheChosenJob()
		{
			// Of seven options, the first five are jobs, each showing its location name and the
			// distance from the player rounded to metres. Accepting the nearest registers it and
			// shows the pointer, and the board then lists the next job first.
			NoticeBoard board = Board();
			List<Fixable> jobs = Posted(board);
			ActOn(board);
			List<string> options = Options();
			Assert.Equal(7, options.Count);
			for (int i = 0; i < 5; i++)
				Assert.Contains(jobs[i].GetComponentInParent<Location>().DisplayName + "</color> (" + Mathf.RoundToInt(Vector3.Distance(Game.Player.transform.position, jobs[i].transform.position)) + " m)", options[i]);
			Choose(options[0]);
			Assert.Equal(new[] { "Accept", "Back" }, Options());
			Choose("Accept");
			Assert.True(Game.State.HasJob(jobs[0]));
			Assert.True(Game.UI.Pointer.gameObject.activeSelf);
			ActOn(board);
			Assert.Contains(jobs[1].GetComponentInParent<Location>().DisplayName, Options()[0]);
		}

		[Fact]
		public void TheJobBoardPagesByTextSizeAndSaysWhenThereIsNoJob()
		{
			Knots("noticeboard_no_jobs");
			NoticeBoard board = Board();
			List<Fixable> jobs = Posted(board);
			// At text size 2 a page has five options. Choosing entry 3 leaves five options with
			// jobs[3] first instead of a job's Accept and Back, so that entry turns the page after
			// three jobs. Once every job is insta-fixed, the board runs noticeboard_no_jobs.
			Game.Settings.SetSettingInt(Settings.Id.TextSize, 2);
			ActOn(board);
			Assert.Equal(5, Options().Count);
			Choose(Options()[3]);
			Assert.Contains(jobs[3].GetComponentInParent<Location>().DisplayName, Options()[0]);
			Assert.Equal(5, Options().Count);
			jobs.ForEach(j => j.SetInstaFixed());
			Frames(30);
			Press("Cancel");
			Frames(30);
			ActOn(board);
			Assert.True(Ran("noticeboard_no_jobs"));
		}

		[Fact]
		public void AWildJobFixedOutsideCountsTowardTheAmbushAndOffersItsRewards()
		{
			Knots("generic_reward");
			// Fixing the nearest posted job raises DailyFixCount to 1 and shows a message. After
			// two Action presses the only option is the coloured Meal ticket, and choosing it runs
			// generic_reward.
			Fixable f = Posted(Board())[0];
			Game.State.AddJob(f);
			f.OnJustFixed();
			Frames(30);
			Assert.Equal(1, Game.State.DailyFixCount);
			Assert.True(Game.UI.Message.Visible);
			Press("Action");
			Press("Action");
			Frames(30);
			Assert.Equal(new[] { "<color=#ff9900ff>Meal ticket</color>" }, Options());
			Choose("<color=#ff9900ff>Meal ticket</color>");
			Assert.True(Ran("generic_reward"));
		}
	}
}
