/*
 * Tests of NPC bots run on the engine loop. They cover setup and randomized looks, backer bots,
 * talk triggers, the dialog menu (topics, Where is, Help, rumours), topic knowledge rules, crowd
 * generation, path walking and following, the oracle and trader services, and fidgeting. Helpers
 * build bots and locations through Example.GameScene, set tokens, press input buttons and read
 * dialog back. Said reads log[0], which the tests treat as the latest line, and Options reads the
 * visible option buttons. Timing depends on the frame counts the helpers step, so changing a
 * helper's waits shifts every test that uses it.
 */
using System.Collections.Generic;
using System.Linq;
using Example;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Melnelin.Tests
{
	/// <summary>A15: NPCs, run on the engine loop.</summary>
	public class A15NpcTests : GameTest
	{
		/// <summary>
		/// Without a parent, the bot is placed under the current room; the randomized flag is
		/// passed through as given.
		/// </summary>
		private static Bot B(string name, float x = 0f, float y = 0f, Component parent = null, bool randomized = false) =>
			GameScene.Bot((parent ?? Game.CurrentRoom).transform, name, new Vector2(x, y), randomized);

		private static Location L(int id, string name) => GameScene.Location(id, name);

		/// <summary>
		/// Sets each token with no value, as a plain flag.
		/// </summary>
		private static void Tokens(params string[] tokens)
		{
			foreach (string t in tokens)
				Game.State.SetToken(t);
		}

		private static string Said => Game.State.log[0].Name + ": " + Game.State.log[0].Text;

		/// <summary>
		/// Collects the active clones of the options template in sibling order. The template itself
		/// is left out because its name lacks the "(Clone)" suffix.
		/// </summary>
		private static List<GameObject> Items()
		{
			GameObject template = Game.UI.Message.OptionsItem;
			return template.transform.parent.Cast<Transform>().Select(t => t.gameObject).Where(g => g.name == template.name + "(Clone)" && g.activeInHierarchy).ToList();
		}

		/// <summary>
		/// Strips rich-text tags, so "&lt;b&gt;Bye&lt;/b&gt;" becomes "Bye".
		/// </summary>
		private static string Label(GameObject item) => System.Text.RegularExpressions.Regex.Replace(item.GetComponentInChildren<TMPro.TextMeshProUGUI>().text, "<[^>]+>", "");

		private static string[] Options() => Items().Select(Label).ToArray();

		/// <summary>
		/// Replaces the base Press: holds the button for one frame, releases it, then waits three
		/// frames for the UI to react.
		/// </summary>
		private new static void Press(string button = GameInput.Action)
		{
			Rewired.Player p = Rewired.ReInput.players.GetPlayer(0);
			p.SetButton(button, true);
			Frames(1);
			p.SetButton(button, false);
			Frames(3);
		}

		/// <summary>Reads the line shown once it is all typed.</summary>
		private static void Next()
		{
			Frames(7);
			Press();
			Press();
		}

		/// <summary>Reads the lines of the running sequence to its end.</summary>
		private static void Read()
		{
			// Advances while a sequence is running, at most 20 rounds of 10 frames and a press, so
			// a sequence that never ends cannot hang the test.
			for (int i = 0; i < 20 && Game.Director.IsSequenceRunning; i++)
			{
				Frames(10);
				Press();
			}
			Frames(2);
		}

		[Fact]
		public void BotSetsUpFromItsPositionAndShowsItsMarkerUntilTalkedTo()
		{
			Location loc = L(13, "Meadow");
			// a and b are randomized at nearby positions and c far from them; bob is not
			// randomized.
			Bot a = B("a", 3.2f, 4.4f, loc, true), b = B("b", 2.8f, 3.6f, null, true), c = B("c", 10f, 4f, null, true);
			Bot bob = B("Bob", 0f, 0f, loc);
			Frames(1);
			// The randomized bots at nearby positions share name, colour and head sprite, while
			// the distant one gets a different name.
			Assert.Equal(a.name, b.name);
			Assert.Equal(a.ScreenColor, b.ScreenColor);
			Assert.Equal(a.m_SpriteHead.sprite, b.m_SpriteHead.sprite);
			Assert.NotEqual(a.name, c.name);
			// Only bots under the location join its Bots list; b and c sit under the room.
			Assert.Equal(new[] { a, bob }, loc.Bots);
			Assert.Null(a.transform.Find("TalkMarker(Clone)"));
			Assert.NotNull(bob.transform.Find("TalkMarker(Clone)"));

			// After twelve seconds at 30 frames per second the idle animation has moved to one of
			// its idle gestures.
			Frames(12 * 30);
			AnimatorStateInfo idle = bob.HandFeetAnimator.GetCurrentAnimatorStateInfo(0);
			Assert.True(idle.IsName("wave") || idle.IsName("scratch"));
			ActOn(bob);
			Assert.Null(bob.transform.Find("TalkMarker(Clone)"));
		}

		private static Bot Backer(string name)
		{
			// Created inactive so Backer and Label are set before the bot's activation runs.
			Bot fan = GameScene.Bot(Game.CurrentRoom.transform, name, Vector2.one, active: false);
			Set(fan, "Backer", true);
			fan.Label = "Fan";
			fan.gameObject.SetActive(true);
			Frames(1);
			return fan;
		}

		[Fact]
		public void BackerBotThanksRewardsAndLeavesForGood()
		{
			Story("VAR A = \"\"\n=== talk_backer_bot ===\n{A}: Thank you!");
			Bot fan = Backer("Backer1");
			// The bot's name is replaced by its Label.
			Assert.Equal("Fan", fan.name);
			Assert.NotNull(fan.transform.Find("TalkMarkerBacker(Clone)"));
			ActOn(fan);
			Assert.Equal("Fan: Thank you!", Said);
			Read();
			Assert.False(fan.gameObject.activeSelf);
			Assert.True(Game.State.HasToken("met_Backer1"));
			Assert.Equal(2, Game.State.inventory.Single().data.DropTier);
			// A second backer with the same name stays inactive because met_Backer1 is already
			// set.
			Assert.False(Backer("Backer1").gameObject.activeSelf);
		}

		[Fact]
		public void BotWithItsOwnTriggerTalksThroughItFacingThePlayer()
		{
			Story("VAR A = \"\"\nVAR VARIANT = 0\n=== bob_talk ===\n{A}: I am number {VARIANT}.");
			Location loc = L(13, "Meadow");
			B("Ann", -3f, 0f, loc);
			Bot bob = B("Bob", 0f, 0f, loc);
			bob.Trigger = "bob_talk";
			// Standing at (0.8, 0) puts the player close to Bob and on his +x side.
			Game.Player.Teleport(new Vector3(0.8f, 0f, 0f));
			Frames(1);
			Press();
			Frames(40);
			Assert.Equal("Bob: I am number 1.", Said);
			Assert.True(bob.IsTalking);
			// Bob turns to face the player on +x, which is a z rotation of 270°.
			Assert.Equal(270f, bob.transform.eulerAngles.z, 1);
			// Talking through a custom trigger does not set the talked token that the default menu
			// sets.
			Assert.False(Game.State.HasToken("talkedBob"));
		}

		[Fact]
		public void BotMenuOffersTopicsDirectionsHelpRumoursAndBye()
		{
			Story("VAR A = \"\"\n=== tip_night ===\n{A}: Sleep at night.");
			Location loc = L(13, "Meadow");
			GameScene.Outdoors(loc);
			Bot bob = B("Bob", 0f, 0f, loc);
			Set(bob, "Help", true);
			Game.State.SetToken("topicfood", "food");
			Frames(1);
			ActOn(bob);
			Assert.True(Game.State.HasToken("talkedBob"));
			Assert.StartsWith("Bob: ", Said);
			// A known topic appears as its value followed by " ?"; Help is offered because the
			// bot's Help flag is set.
			Assert.Equal(new[] { "Food ?", "Where is...?", "Help me", "Heard anything?", "Bye" }, Options());
			Choose("Heard anything?");
			Assert.Equal("Bob: The lake is cold.", Said);
			Next();
			Assert.Equal("Bob: Storms come at night.", Said);
			Next();
			Choose("Help me");
			// The Night help entry runs the tip_night knot from the story.
			Choose("Night");
			Frames(2);
			Assert.Equal("Bob: Sleep at night.", Said);
		}

		private static T Npc<T>(string name, Component parent) where T : Component
		{
			// The bot is built inactive and the part is added before activation, so it exists when
			// the bot activates.
			Bot bot = GameScene.Bot(parent.transform, name, parent.transform.position, active: false);
			T part = bot.gameObject.AddComponent<T>();
			bot.gameObject.SetActive(true);
			return part;
		}

		[Fact]
		public void WhereIsListsUnvisitedPlacesEffectsAndServicesAndPointsTheWay()
		{
			Location meadow = L(13, "Meadow"), lake = L(15, "Lake"), hill = L(16, "Hill");
			GameScene.Outdoors(meadow, lake, hill);
			Oracle oracle = Npc<Oracle>("Oracle", hill);
			ItemEffectSource glow = Npc<ItemEffectSource>("Hive", lake);
			glow.ItemEffectTag = "glowblue";
			Bot bob = B("Bob", 0f, 0f, meadow);
			B("Ann", -3f, 0f, meadow);
			// Lake and Hill are known, but Hill is already visited, so only Lake is listed as a
			// place.
			Tokens("loc15", "loc16", "visitedloc16", "glowFix");
			Frames(1);
			// The locations are moved after the first frame to lay out fixed directions: Lake 100
			// units east and Hill 100 units south of the meadow.
			lake.transform.position = meadow.transform.position + new Vector3(100f, 0f, 0f);
			hill.transform.position = meadow.transform.position + new Vector3(0f, -100f, 0f);
			ActOn(bob);
			Choose("Where is...?");
			Assert.Equal(new[] { "Lake", "glow", "Job board", "Oracle", "Radio", "More", "Back" }, Options());
			Choose("Radio");
			Assert.Equal("Bob: I know of no radio.", Said);
			Next();
			Choose("Oracle");
			Assert.Equal("Bob: The oracle is south, in Hill.", Said);
			Next();
			Assert.True(Game.UI.Pointer.gameObject.activeSelf);
			// Asking for a service also aims the world pointer at it.
			Assert.Same(oracle.transform, GameScene.Get<Transform>(Game.UI.Pointer, "_target"));

			ActOn(bob);
			Choose("Where is...?");
			Choose("Lake");
			Assert.Equal("Bob: *Lake* is *east* of here.", Said);
			Next();
			ActOn(bob);
			Choose("Where is...?");
			Choose("glow");
			Choose("Blue");
			Assert.Equal("Bob: The blue glow is east, in Lake.", Said);
		}

		[Theory]
		[InlineData(0, new[] { "Lake", "Dunes", "Job board", "Oracle", "Radio", "More", "Back" }, new[] { "Trader", "Back" })]
		[InlineData(2, new[] { "Lake", "Dunes", "Job board", "More", "Back" }, new[] { "Oracle", "Radio", "Trader", "Back" })]
		public void DirectionsMenuPagesByTextSize(int size, string[] first, string[] second)
		{
			Location meadow = L(13, "Meadow");
			GameScene.Outdoors(meadow, L(15, "Lake"), L(17, "Dunes"));
			Bot bob = B("Bob", 0f, 0f, meadow);
			Tokens("loc15", "loc17");
			Game.Settings.SetSettingInt(Settings.Id.TextSize, size);
			Frames(1);
			ActOn(bob);
			Choose("Where is...?");
			Assert.Equal(first, Options());
			Choose("More");
			Assert.Equal(second, Options());
		}

		/// <summary>
		/// Opens the bot's menu and picks the topic by its " ?" label.
		/// </summary>
		private static void Ask(Bot bot, string topic)
		{
			ActOn(bot);
			Choose(topic + " ?");
			Frames(2);
		}

		[Fact]
		public void TopicIsAnsweredByTheBotThatKnowsItOthersReferToIt()
		{
			Story("VAR A = \"\"\n=== topic_storm ===\n{A}: Storms come from the west.\n=== topic_refer_none ===\n{A}: No idea.");
			Location loc = L(13, "Meadow");
			Bot[] r = { B("r0", 0f, 0f, loc, true), B("r1", 5f, 0f, loc, true), B("r2", 10f, 0f, loc, true) };
			// The r0 to r2 bots are randomized; each topic's token value is the label shown in the
			// menu.
			Game.State.SetToken("topicstorm_q3_g1", "storm");
			Game.State.SetToken("topicsun_q3_g0", "sun");
			Game.State.SetToken("topicfog_q3_g5", "fog");
			Frames(1);
			Ask(r[0], "storm");
			// A bot that does not know the topic names one that does, and the pointer is aimed at
			// that bot.
			Assert.Equal(r[0].name + ": Ask " + r[1].name + " about it.", Said);
			Next();
			Assert.Same(r[1].transform, GameScene.Get<Transform>(Game.UI.Pointer, "_target"));
			Ask(r[1], "storm");
			Assert.Equal(r[1].name + ": Storms come from the west.", Said);
			Read();
			Ask(r[1], "sun");
			Assert.Equal(r[1].name + ": Ask " + r[0].name + " about it.", Said);
			Next();
			Ask(r[2], "fog");
			// When no bot knows the topic, the refer_none knot answers instead.
			Assert.Equal(r[2].name + ": No idea.", Said);
		}

		[Theory]
		[InlineData("storm_q3_g1", null, "01001")]
		[InlineData("storm_g1", null, "01010")]
		[InlineData("sun_keyMine", "mine", "10101")]
		[InlineData("sun_keyMine", "ore", "00000")]
		public void BotKnowsATopicByItsIndexQuantityAndGroup(string topic, string key, string knows)
		{
			Location loc = L(13, "Meadow");
			Bot[] bots = Enumerable.Range(0, 5).Select(i => B("b" + i, i, 0f, loc)).ToArray();
			Frames(1);
			foreach (Bot b in bots)
				b.TopicKey = key;
			Assert.Equal(knows, string.Concat(bots.Select(b => b.KnowsTopic(topic) ? "1" : "0")));
		}

		[Fact]
		public void TopicsTiedToALocationOrKeyAreOfferedThereOnly()
		{
			Location meadow = L(13, "Meadow"), lake = L(15, "Lake");
			Bot miner = B("Miner", 0f, 0f, meadow), fisher = B("Fisher", 5f, 0f, lake);
			miner.TopicKey = "Mine";
			Game.State.SetToken("topicwell_loc13", "well");
			// The key in the token is lower case but still matches the miner's "Mine".
			Game.State.SetToken("topicgem_keymine", "gem");
			Frames(1);
			ActOn(miner);
			Assert.Equal(new[] { "well ?", "gem ?", "Heard anything?", "Bye" }, Options());
			Choose("Bye");
			ActOn(fisher);
			// The fisher at location 15 without that key gets neither tied topic.
			Assert.Equal(new[] { "Heard anything?", "Bye" }, Options());
		}

		private static BotGenerator Crowd(bool walking, System.Action<BotGenerator> setup)
		{
			// The object stays inactive until the prefab and settings are in place, so the
			// generator sees them when it activates.
			var go = new GameObject("Crowd");
			go.SetActive(false);
			go.transform.SetParent(Game.CurrentRoom.transform, false);
			var gen = go.AddComponent<BotGenerator>();
			gen.m_BotPrefab = GameScene.BotPrefab(walking);
			setup(gen);
			go.SetActive(true);
			Frames(1);
			return gen;
		}

		private static List<Bot> Bots(Component c) => c.GetComponentsInChildren<Bot>().ToList();

		[Theory]
		[InlineData(0, 1f, 1)]
		[InlineData(1, 1f, 3)]
		[InlineData(2, 0.2f, 2)]
		[InlineData(2, 1f, 8)]
		public void BotGeneratorPlacesBotsOnSpotsOrAGridTimesItsDensity(int mode, float density, int count)
		{
			BotGenerator gen = Crowd(false, g =>
			{
				g.m_Density = density;
				Set(g, "TopicKey", "mine");
				Set(g, "TalkTrigger", "crowd_talk");
				if (mode == 1)
					g.m_Spots = Enumerable.Range(0, 3).Select(i => Wiring.Child(g.transform, "spot" + i).transform).ToArray();
				if (mode == 2)
					g.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(10f, 5f);
			});
			List<Bot> bots = Bots(gen);
			Assert.Equal(count, bots.Count);
			Assert.All(bots, b => Assert.True(b.m_Randomized && b.TopicKey == "mine" && b.Trigger == "crowd_talk"));
			// Bots stay within the box's ±5 half-width, with some slack allowed on the left.
			Assert.All(bots, b => Assert.InRange(b.transform.localPosition.x, -5.6f, 5f));
		}

		/// <summary>
		/// Links hold indexes into the path's node list; every node built here is marked as a
		/// target.
		/// </summary>
		private static WalkPath.PathNode Node(float x, float y, float r, params int[] links) =>
			new WalkPath.PathNode { Position = new Vector2(x, y), Radius = r, Target = true, Links = links.ToList() };

		[Fact]
		public void CrowdOnAPathFormsGroupsThatFollowTheirLeaders()
		{
			// Fixing the random seed makes the crowd's grouping repeatable.
			Random.InitState(3);
			BotGenerator gen = Crowd(true, g =>
			{
				g.m_Density = 1f;
				g.gameObject.AddComponent<WalkPath>().Nodes = new List<WalkPath.PathNode> { Node(0f, 0f, 8f, 1), Node(30f, 0f, 8f, 0) };
			});
			List<Bot> bots = Bots(gen);
			List<Bot> followers = bots.FindAll(b => b.Walk.Following != null);
			Assert.NotEmpty(followers);
			// The number of distinct leaders is between 1 and a fifth of the crowd, rounded.
			Assert.InRange(followers.Select(f => f.Walk.Following).Distinct().Count(), 1, Mathf.RoundToInt(bots.Count * 0.2f));
			foreach (Bot f in followers)
			{
				Bot leader = f.Walk.Following.GetComponent<Bot>();
				Assert.Contains(leader, bots);
				Assert.Null(leader.Walk.Following);
				Assert.True(Vector2.Distance(f.transform.position, leader.transform.position) < 3f);
				Assert.True(f.Walk.FollowOffset.magnitude <= 1.5f + 1e-4f);
			}
			// Walking crowds have their fidget disabled.
			Assert.All(bots, b => Assert.False(b.m_SpriteBody.GetComponent<NPCFidget>().enabled));
		}

		/// <summary>
		/// Steps one frame at a time until the condition holds or the frame limit runs out, then
		/// asserts the condition.
		/// </summary>
		private static void Until(System.Func<bool> done, int frames = 900)
		{
			for (int i = 0; i < frames && !done(); i++)
				Frames(1);
			Assert.True(done());
		}

		[Fact]
		public void BotWalksItsPathIdlesFollowsItsLeaderAndStopsToTalk()
		{
			Story("=== walk_talk ===\nLead: Hello.");
			var path = Make<WalkPath>(Game.CurrentRoom.transform);
			path.Nodes = new List<WalkPath.PathNode> { Node(0f, 0f, 1f, 1), Node(20f, 0f, 1f, 0) };
			Bot[] b = new Bot[2];
			for (int i = 0; i < 2; i++)
			{
				b[i] = Object.Instantiate(GameScene.BotPrefab(true).gameObject, path.transform).GetComponent<Bot>();
				b[i].transform.position = new Vector3(i, 0f, 0f);
				b[i].gameObject.SetActive(true);
			}
			Bot lead = b[0];
			BotWalk follower = b[1].Walk;
			// The follower is tied to the lead and keeps one unit to its left.
			follower.Following = lead.Walk;
			follower.FollowOffset = Vector2.left;
			Frames(1);
			Assert.Equal(BotWalk.State.Idle, lead.Walk.CurrentState);
			Until(() => lead.Walk.CurrentState == BotWalk.State.Walk);
			Frames(1);
			// The follower starts walking one frame after the lead.
			Assert.Equal(BotWalk.State.Walk, follower.CurrentState);
			Assert.True(lead.HandFeetAnimator.GetCurrentAnimatorStateInfo(0).IsName("walk"));
			Until(() => lead.Walk.CurrentState == BotWalk.State.Idle);
			// The lead stops near the second node at x = 20.
			Assert.True(lead.transform.position.x > 18f);
			Until(() => follower.CurrentState == BotWalk.State.Idle);
			Assert.True(Vector2.Distance(follower.transform.position, lead.Walk.TargetPosition + Vector3.left) < 1f);

			lead.Trigger = "walk_talk";
			ActOn(lead);
			// Acting on a walking bot switches it to Talking and its animation to idle until the
			// sequence ends.
			Assert.Equal(BotWalk.State.Talking, lead.Walk.CurrentState);
			Assert.True(lead.HandFeetAnimator.GetCurrentAnimatorStateInfo(0).IsName("idle"));
			Read();
			Frames(2);
			Assert.Equal(BotWalk.State.Idle, lead.Walk.CurrentState);
		}

		[Fact]
		public void WalkPathFindsTheShortestLinkedRoute()
		{
			var path = Make<WalkPath>();
			path.Nodes = new List<WalkPath.PathNode> { Node(0f, 0f, 1f, 1, 3), Node(10f, 0f, 1f, 0, 2), Node(20f, 0f, 1f, 1, 3), Node(0f, 30f, 1f, 0, 2), Node(50f, 50f, 1f) };
			Frames(1);
			// FindPath returns the nodes after the start, up to and including the end. Going from
			// 0 to 2 through 1 costs 20, while going through 3 costs 30 + 36, so node 1 is used.
			Assert.Equal(new[] { path.Nodes[1], path.Nodes[2] }, path.FindPath(path.Nodes[0], path.Nodes[2]));
			Assert.Equal(new[] { path.Nodes[3] }, path.FindPath(path.Nodes[0], path.Nodes[3]));
			// Node 4 has no links, so no route reaches it and the result is empty.
			Assert.Empty(path.FindPath(path.Nodes[0], path.Nodes[4]));
		}

		private static Bot Oracle(params string[] items)
		{
			// Items are added before the oracle exists, so its first talk already sees them.
			foreach (string id in items)
				Game.State.inventory.Add(new Item(id));
			Bot oracle = Npc<Oracle>("Oracle", Game.CurrentRoom).GetComponent<Bot>();
			Frames(1);
			return oracle;
		}

		[Fact]
		public void OracleIntroducesItselfNamesTheRewardsAndIdentifiesItems()
		{
			Story("=== interact_oracle_introduce ===\nOracle: I see all.\n=== oracle_after_identify ===\nOracle: Done.");
			Bot oracle = Oracle("spring", "lamp", "spring");
			ActOn(oracle);
			Assert.True(Game.State.HasToken("metOracle"));
			Assert.Equal("Oracle: I see all.", Said);
			Read();
			Assert.Equal("Oracle: Region one rewards: *Bolt*, *Battery*, *lamp*, *Gear*, *tape* and *glue*", Said);
			Next();
			Assert.True(Game.State.HasToken("rewardsRegion1"));
			// Identify counts two distinct items even though the bag holds three, because spring
			// appears twice.
			Assert.Equal(new[] { "Identify (2)", "Rewards of Region one", "About", "Bye" }, Options());
			Choose("Identify (2)");
			Frames(2);
			Assert.Equal("Oracle: Spring... COMMON... *METAL*...", Said);
			Next();
			// Each identification takes up to 60 frames before the next line appears.
			Frames(60);
			Assert.Equal("Oracle: Lamp... RARE... *GLOW*...", Said);
			Next();
			Frames(60);
			Assert.Equal("Oracle: Done.", Said);
			Assert.True(new[] { "idefspring", "ideflamp", "*itemspring", "*itemlamp" }.All(Game.State.HasToken));
			Assert.True(Game.Player.ControlsEnabled);
		}

		[Fact]
		public void OracleTakesDonationsAndThanksWhenTheBagCloses()
		{
			Story("=== oracle_donate_thanks ===\nOracle: Bless you.");
			Tokens("metOracle", "rewardsRegion1", "data2b484486");
			Bot oracle = Oracle("spring", "bolt");
			ActOn(oracle);
			Assert.Equal(new[] { "Identify (2)", "Donate", "Rewards of Region one", "About", "Bye" }, Options());
			Choose("Donate");
			Frames(30);
			Assert.True(Game.UI.Inventory.Visible);
			// Handing over an item leaves the bag open; the thanks comes only when the bag is
			// closed.
			FromBag("spring");
			Frames(30);
			Assert.Equal(new[] { "bolt" }, Game.State.inventory.Select(i => i.id));
			Assert.True(Game.UI.Inventory.Visible);
			Press(GameInput.UIScreenClose);
			Assert.Equal("Oracle: Bless you.", Said);
		}

		[Fact]
		public void OracleWaitsOutARunningSequenceAndSaysWhenNothingIsLeftToIdentify()
		{
			Story("=== busy ===\nTin: Wait.\n=== oracle_all_identified ===\nOracle: All known.");
			Game.State.SetToken("rewardsRegion1");
			Bot oracle = Oracle("bolt");
			Game.State.SetToken("idefbolt");
			Game.Player.Teleport(oracle.transform.position);
			Frames(1);
			// The press and the busy sequence start together; the oracle does not introduce itself
			// while busy runs.
			Press();
			Game.Trigger("busy");
			Frames(20);
			Assert.False(Game.State.HasToken("metOracle"));
			Read();
			Game.State.SetToken("metOracle");
			ActOn(oracle);
			// Bolt is already identified, so the count is 0 and the all-identified knot answers.
			Choose("Identify (0)");
			Frames(2);
			Assert.Equal("Oracle: All known.", Said);
		}

		/// <summary>
		/// The _ITEM_ and _LOCATION_ placeholders are left in the knots' text to be filled in when
		/// the line is shown; REWARD is a story variable.
		/// </summary>
		private const string TradeInk = "VAR REWARD = \"\"\n=== interact_trader_introduce ===\nTrader: Let's trade.\n=== interact_trader_trade ===\nTrader: Here is your {REWARD}.\n"
			+ "=== interact_trader_deny ===\nTrader: No _ITEM_ here.\n=== interact_trader_deny_refer ===\nTrader: Ask in _LOCATION_ for _ITEM_.\n=== special_trade ===\nTrader: Take this instead.";

		private static Bot Trader(int id, string place)
		{
			// Each trader comes with a cube in the bag to offer in trade.
			Game.State.inventory.Add(new Item("cube"));
			return Npc<Trader>("Trader", L(id, place)).GetComponent<Bot>();
		}

		[Fact]
		public void TraderIntroducesItselfTellsOfStashesAndTradesASameTierItem()
		{
			Story(TradeInk);
			Bot trader = Trader(4, "Camp");
			Frames(1);
			ActOn(trader);
			Assert.Equal("Trader: Let's trade.", Said);
			Read();
			Assert.Equal("Trader: Region one stashes hold: *Spring*, *Sticker*, *Cube*, *cog*, *screwdriver* and *spare coil*", Said);
			Next();
			Assert.True(Game.State.HasToken("stashesRegion1"));
			Assert.Equal(new[] { "Trade an item", "Stashes of Region one ", "About", "Bye" }, Options());
			Choose("Trade an item");
			Frames(30);
			FromBag("cube");
			// The offer list is the region's stash items, followed by Bye.
			Assert.Equal(new[] { "Spring", "Sticker", "Cube", "cog", "screwdriver", "spare coil", "Bye" }, Options());
			Choose("Spring");
			Frames(2);
			Assert.Equal("Trader: Here is your spring.", Said);
			Assert.Empty(Game.State.inventory);
		}

		[Theory]
		[InlineData(5, 0, "Sticker", false, false, "Trader: Here is your sticker.")]
		[InlineData(4, 1, "Sticker", false, false, "Trader: Here is your sticker.")]
		[InlineData(4, 0, "Sticker", false, false, "Trader: No Sticker here.")]
		[InlineData(4, 0, "Sticker", true, false, "Trader: Ask in Lake for Sticker.")]
		[InlineData(4, 0, "Sticker", false, true, "Trader: Here is your sticker.")]
		public void TraderStocksItemsWhoseIndexMatchesLocationAndDayElseRefers(int location, int day, string wanted, bool other, bool fullStock, string said)
		{
			Story(TradeInk);
			Tokens("metTrader", "stashesRegion1");
			if (fullStock)
				Game.State.SetToken(Melnelin.Trader.TokenFullStock);
			Bot trader = Trader(location, "Camp");
			if (other)
				Npc<Trader>("Trader", L(15, "Lake")).transform.position = Vector3.right * 50f;
			// Adds 24 hours per day so Game.Time.Day reaches the requested day.
			Game.Time.addTime(24 * day);
			Frames(1);
			Assert.Equal(day, Game.Time.Day);
			ActOn(trader);
			Choose("Trade an item");
			Frames(30);
			FromBag("cube");
			Choose(wanted);
			Frames(2);
			Assert.Equal(said, Said);
		}

		[Fact]
		public void TradeItemTriggerTokenOverridesTheTrade()
		{
			Story(TradeInk);
			Tokens("metTrader", "stashesRegion1");
			// With this token set, choosing to trade runs the named knot instead and never opens
			// the bag.
			Game.State.SetToken("tradeItemTrigger", "special_trade");
			Bot trader = Trader(4, "Camp");
			Frames(1);
			ActOn(trader);
			Choose("Trade an item");
			Frames(2);
			Assert.Equal("Trader: Take this instead.", Said);
			Assert.False(Game.UI.Inventory.Visible);
		}

		[Fact]
		public void NpcFidgetsAroundItsOrigin()
		{
			var fidget = Make<NPCFidget>();
			fidget.transform.localPosition = new Vector3(4f, 2f, 0f);
			bool moved = false;
			// Two hundred frames of 0.05 seconds (ten seconds) must keep the NPC within 0.1 of its
			// starting position on each axis while moving it at least once.
			for (int i = 0; i < 200; i++)
			{
				EngineLoop.Frame(0.05f);
				Vector3 p = fidget.transform.localPosition;
				Assert.InRange(p.x, 3.9f, 4.1f);
				Assert.InRange(p.y, 1.9f, 2.1f);
				moved |= p != new Vector3(4f, 2f, 0f);
			}
			Assert.True(moved);
		}
	}
}
