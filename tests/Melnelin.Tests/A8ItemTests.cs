/*
 * Exercises items on the running game: how an Item wears and breaks, GameData's item, tag and drop
 * tables, the inventory screen's filters and decks, equipping, and the world objects that give,
 * take or react to items. Most tests set tokens on Game.State, place objects with Place, act on
 * them or drag an item out of the bag, and run frames. They then assert on the bag, tokens, story
 * knots that ran, sounds that played or UI objects. The static helpers read the shared Game state
 * directly, so they see whatever the current test has set up.
 */
using System.Collections.Generic;
using System.Linq;
using static Example.GameScene;
using FMODUnity;
using Rewired.Integration.UnityUI;
using UnityEngine;
using Xunit;

namespace Melnelin.Tests
{
	/// <summary>A8: items and inventory, run on the engine loop.</summary>
	public class A8ItemTests : GameTest
	{
		/// <summary>
		/// Runs Frames once in the constructor, and xUnit builds a new instance for each test, so
		/// this happens before every test body.
		/// </summary>
		public A8ItemTests() => Frames();

		private static Rewired.Player In => Rewired.ReInput.players.GetPlayer(0);

		/// <summary>
		/// Reads entry 0 of the game log; the tests read it right after an action and expect that
		/// action's message there.
		/// </summary>
		private static string Status => Game.State.log[0].Text;

		private static UIInventory Inv => Game.UI.Inventory;

		private static List<Item> Bag => Game.State.inventory;

		/// <summary>
		/// Sets the player's position directly on the x axis at y 0, then runs two frames so that
		/// objects watching the player can react before the caller asserts.
		/// </summary>
		private static void Walk(float x)
		{
			Game.Player.transform.position = new Vector2(x, 0f);
			Frames(2);
		}

		private static bool Has(string id) => Game.Player.HasItem(id);

		private static Item Mine(string id) => Game.Player.GetItem(id);

		/// <summary>
		/// First throws if no icon in the inventory's children has this item id, so the inventory
		/// must already be built when this is called.
		/// </summary>
		private static ItemUI Icon(string id) => Inv.GetComponentsInChildren<ItemUI>().First(x => x.Data.id == id);

		/// <summary>
		/// Passes false as AddItem's second argument, unlike the one-argument call in
		/// GivenItemIsAnnouncedMarkedAndTriggered, which is checked for its log message and tokens.
		/// </summary>
		private static void Give(params string[] ids)
		{
			foreach (string id in ids)
				Game.Player.AddItem(id, false);
		}

		[Fact]
		public void NewTieredItemWearsOutWithUse()
		{
			// The expected use count is 6 times a draw in [1, 1.5), rounded, so 6 to 9. Reseeding
			// with 7 before the constructor is expected to make the Item draw that same value.
			Random.InitState(7);
			int uses = Mathf.RoundToInt(6 * Random.Range(1f, 1.5f));
			Random.InitState(7);
			var bolt = new Item("bolt", true);
			Assert.Equal(uses, bolt.uses);
			// With uses forced to 3, one use must break the bolt (callback, break sound, IsBroken)
			// without finishing it. Three more uses then make it completely broken, with uses held
			// at 0 rather than going to -1.
			bolt.uses = 3;
			bool broke = false;
			bolt.OnItemBrokenCallback = () => broke = true;
			bolt.OnItemUsed();
			Assert.True(broke && bolt.IsBroken && !bolt.IsCompletelyBroken);
			Assert.True(Played("items/item_break"));
			for (int i = 0; i < 3; i++)
				bolt.OnItemUsed();
			Assert.True(bolt.IsCompletelyBroken);
			Assert.Equal(0, bolt.uses);
		}

		[Fact]
		public void QuestUnlimitedAndBreakingOffItemsNeverWear()
		{
			// The drone pager keeps uses at -1 after a use, and a locator with one use left is not
			// broken. Once breakingOff is set, using a bolt leaves its count at 3.
			var pager = new Item("dronePager", true);
			pager.OnItemUsed();
			Assert.Equal(-1, pager.uses);
			Assert.False(new Item("locator") { uses = 1 }.IsBroken);
			Game.State.SetToken("breakingOff");
			var bolt = new Item("bolt") { uses = 3 };
			bolt.OnItemUsed();
			Assert.Equal(3, bolt.uses);
		}

		[Fact]
		public void EffectTagsNameTheItem()
		{
			// The glowpurple tag is expected to prefix the caption with Glowing, give a purple
			// glow and count in HasTag next to the item's own metal tag, while power is absent.
			var spring = new Item("spring");
			spring.tags.Add("glowpurple");
			Assert.Equal("Glowing Spring", spring.GetCaption());
			Assert.Equal("purple", spring.GetGlow());
			Assert.True(spring.HasTag("metal") && spring.HasTag("glowpurple") && !spring.HasTag("power"));
		}

		[Fact]
		public void GameDataIndexesItemsAndTagTiers()
		{
			GameData data = Game.Data;
			GameData.Item magnet = data.GetItemData("magnet");
			// A bedroll has no drop tier, and this is reported as -1.
			Assert.Equal(("Magnet", 3), (magnet.Caption, magnet.DropTier));
			Assert.Equal(new[] { "metal", "power" }, magnet.TagList);
			Assert.Contains("T3", magnet.FullCaption);
			Assert.Equal(-1, data.GetItemData("bedroll").DropTier);
			// Tag tiers traced pairwise: sticker 1, power 2, crystal 4, wood 0, metal 1 and bolt
			// 2. The tier-2 tags are expected in alphabetical order.
			Assert.Equal(new[] { 1, 2, 4, 0, 1, 2 }, new[] { "sticker", "power", "crystal", "wood", "metal", "bolt" }.Select(data.GetTagTier));
			Assert.Equal(new[] { "bolt", "glow", "metal", "patch", "power" }, data.GetItemsTags(2));
			Assert.Equal(("Crystal", "Power"), (data.GetTagCaption("crystal"), data.GetTagCaption("power")));
		}

		[Fact]
		public void DropsPreferTheLeastDroppedItemAndAreCounted()
		{
			GameData data = Game.Data;
			// Records 1000 drops for every tier-2 item except battery, so battery is the least
			// dropped. With seed 3, GetDropByTier(2) must pick it and raise its count to 1.
			foreach (GameData.Item item in data.GetItemsByTier(2).Where(x => x.id != "battery"))
				for (int i = 0; i < 1000; i++)
					Game.State.AddItemDrop(item.id);
			Random.InitState(3);
			Assert.Equal("battery", data.GetDropByTier(2).id);
			Assert.Equal(1, Game.State.GetItemDrop("battery"));
			// With bolt excluded and false as the third argument, the pick must not be bolt, and
			// battery's count staying at 1 shows this call recorded no drop for it. Tier 9 yields
			// null.
			Assert.NotEqual("bolt", data.GetDropByTier(2, "bolt", false).id);
			Assert.Equal(1, Game.State.GetItemDrop("battery"));
			Assert.Null(data.GetDropByTier(9));
			// Groups 0 and 1 of size 3 are disjoint and together cover six items. Asking for group
			// 0 again returns the same list instance, so any change a caller makes to it persists
			// in later calls.
			List<string> first = data.GetRewardGroup(1, 3, 0), second = data.GetRewardGroup(1, 3, 1);
			Assert.Equal((3, 3), (first.Count, second.Count));
			Assert.Equal(new[] { "cog", "cube", "screwdriver", "sparecoil", "spring", "sticker" }, first.Concat(second).OrderBy(x => x));
			Assert.Same(first, data.GetRewardGroup(1, 3, 0));
			// The stash tier is 1 for region 1 and 2 for region 3; the reward tier for region 2 is
			// 3.
			Assert.Equal((1, 2, 3), (GameData.GetRegionStashTier(1), GameData.GetRegionStashTier(3), GameData.GetRegionRewardTier(2)));
		}

		[Fact]
		public void GivenItemIsAnnouncedMarkedAndTriggered()
		{
			// drop2 is expected to resolve to a tier-2 item. Its knot is registered under the
			// resolved id before the second AddItem, which must log the caption, set the got and
			// *item tokens and run got_<id>.
			Item item = Game.Player.AddItem("drop2");
			Knots("got_" + item.id);
			Game.Player.AddItem(item.id);
			Frames(2);
			Assert.Equal(2, item.data.DropTier);
			Assert.Contains(item.GetCaption(), Status);
			Assert.True(Game.State.HasToken("got" + item.id) && Game.State.HasToken("*item" + item.id));
			Assert.True(Ran("got_" + item.id));
			Assert.Equal(2, Game.Player.AddItem("dropReward").data.DropTier);
		}

		[Fact]
		public void InventoryPicksAnItemDraggedToTheTop()
		{
			Give("lamp", "cube");
			Item picked = null;
			// Shows the inventory with a filter string and a callback; dragging the lamp out must
			// hand that exact Item to the callback and close the screen.
			Inv.Show("Insert:#glow", x => picked = x);
			FromBag("lamp");
			Assert.Same(Mine("lamp"), picked);
			Assert.False(Inv.Visible);
		}

		[Fact]
		public void UnidentifiedItemIsRefusedOverTheFoodScreen()
		{
			Knots("try_use_unidentified");
			Give("spring");
			// No idefspring token is set here, unlike in the filter test. Dragging spring while
			// the food screen is up must run try_use_unidentified and leave the inventory open.
			Game.UI.Food.Show("noodles");
			Frames(30);
			Inv.Show();
			FromBag("spring");
			Assert.True(Ran("try_use_unidentified") && Inv.Visible);
		}

		[Fact]
		public void EdibleNeedsABedrollAndIsEaten()
		{
			// Without a bedroll the cookie is refused and kept. Once a bedroll is in the bag, the
			// same drag runs use_cookie, removes the cookie and plays the chew sound.
			Knots("edibles_not_allowed", "use_cookie");
			Give("cookie");
			FromBag("cookie");
			Assert.True(Ran("edibles_not_allowed") && Has("cookie"));
			Give("bedroll");
			FromBag("cookie");
			Assert.True(Ran("use_cookie") && !Has("cookie"));
			Assert.True(Played("food/chewGulp"));
		}

		[Fact]
		public void EquipDraggedItemFillsTheDockUntilRemoved()
		{
			Knots("equipped");
			// The value of the triggerEquippedItem token names the knot that runs on equip. The
			// dock shows the item only after two frames, and RemoveItem must clear the equipped
			// item in both the state and the dock.
			Game.State.SetToken("triggerEquippedItem", "equipped");
			Give("locator");
			FromBag("locator");
			Assert.Equal("locator", Game.State.EquippedItem);
			Assert.True(Ran("equipped"));
			Frames(2);
			Assert.Same(Mine("locator"), Game.UI.EquipDock.EquippedItem);
			Game.Player.RemoveItem("locator");
			Assert.True(Game.State.EquippedItem == null && Game.UI.EquipDock.EquippedItem == null);
		}

		[Theory]
		[InlineData("bedroll", "campDisabled", "camp_disabled")]
		[InlineData("scooterBeeper", "", "beeper_not_outside")]
		public void SpecialItemsCallTheirService(string id, string token, string knot)
		{
			// Each row pairs an item with an optional token and the knot its use must reach. The
			// bedroll with campDisabled set must run camp_disabled, and the scooter beeper with no
			// token must run beeper_not_outside; both also run use_<id>.
			Knots("use_" + id, knot);
			if (token != "")
				Game.State.SetToken(token);
			Give(id);
			Game.Player.UseItem(Mine(id));
			Frames(3);
			Assert.True(Ran("use_" + id) && Ran(knot));
		}

		[Theory]
		[InlineData("Give:spring", "", "spring")]
		[InlineData("Give:*", "", "cookie,cube,dronePager,magnet,spring")]
		[InlineData("Give:TX", "", "cube,magnet,spring")]
		[InlineData("Give:TRADE", "", "cube,magnet,spring")]
		[InlineData("Give:TRADE", "tradeBasicsOnly", "cube,spring")]
		[InlineData("Give:NONIDENTIFIED", "", "cube,magnet")]
		[InlineData("Give:#metal", "", "magnet,spring")]
		[InlineData("Give:#metal,#power", "", "magnet")]
		public void InventoryFilterLeavesOnlyMatchingItemsTouchable(string filter, string token, string touchable)
		{
			// Five items are given, and only spring is marked identified. Traced rows: * leaves
			// all five; TX and TRADE leave out cookie and dronePager; tradeBasicsOnly also drops
			// magnet; NONIDENTIFIED leaves cube and magnet. Comma-joined tags must all match, so
			// #metal,#power leaves only magnet.
			Give("spring", "cube", "magnet", "dronePager", "cookie");
			Game.State.SetToken("idefspring");
			if (token != "")
				Game.State.SetToken(token);
			Inv.Show(filter);
			Frames(15);
			var icons = Inv.GetComponentsInChildren<ItemUI>();
			Assert.Equal(touchable, string.Join(",", icons.Where(x => x.Selectable.enabled).Select(x => x.Data.id).OrderBy(x => x)));
			// Each icon is grayed out exactly when its selectable is disabled.
			Assert.All(icons, x => Assert.Equal(!x.Selectable.enabled, x.GrayscaleEffect.enabled));
		}

		[Fact]
		public void DecksPageByTabAndEdgeAndTheHeldItemIsDroppedOnTheShownDeck()
		{
			// The inventoryDecks value 2 gives two deck objects, and after two TabNext presses the
			// right scroll tooltip must be hidden. The held spring is moved to (0, 540) and
			// dropped on the drop area; it must land in deck -1 both in its data and under the
			// Deck_-1 parent.
			Game.State.SetToken("inventoryDecks", "2");
			Give("spring");
			Press(GameInput.Inventory);
			Frames(15);
			Assert.Equal(2, Inv.GetComponentsInChildren<UIItemDeck>().Length);
			Press("TabNext");
			Press("TabNext");
			Assert.False(Get<GameObject>(Inv, "scrollTooltipRight").activeSelf);
			Hover(Icon("spring").gameObject);
			Frames();
			Assert.True(Get<Coffee.UIEffects.UIShadow>(Icon("spring"), "outline").enabled);
			Click(Icon("spring").gameObject);
			Point(0, 540);
			Frames(30);
			Click(Inv.DropArea);
			Assert.Equal(-1, Mine("spring").deck);
			Assert.Equal("Deck_-1", Icon("spring").transform.parent.name);
		}

		[Fact]
		public void PirateSupplyOffersNextTierItemsUnlessAnItemIsHeld()
		{
			// With piratesHelp set, pressing Supply while spring is held shows no message. Once
			// spring is dropped back, Supply offers Take Battery, and taking it closes the
			// inventory and runs got_supplied_battery.
			Knots("got_supplied_battery");
			Game.State.SetToken("piratesHelp");
			Give("spring");
			Press(GameInput.Inventory);
			Frames(15);
			Click(Icon("spring").gameObject);
			Press("Supply");
			Assert.False(Game.UI.Message.Visible);
			Click(Inv.DropArea);
			Press("Supply");
			Choose("Take Battery");
			Frames(90);
			Assert.False(Inv.Visible);
			Assert.True(Ran("got_supplied_battery"));
		}

		[Fact]
		public void ItemIconShowsVariantEffectRustAndUnidentifiedLook()
		{
			// A sticker with variant 1, two uses and glowpurple, and no idefsticker token, must
			// show the sticker_1 sprite, one glow effect child, the rust overlay and the
			// unidentified material.
			var sticker = new Item("sticker") { variant = 1, uses = 2 };
			sticker.tags.Add("glowpurple");
			Game.Player.AddItem(sticker);
			Press(GameInput.Inventory);
			Frames(15);
			ItemUI icon = Icon("sticker");
			var skin = Get<UnityEngine.UI.Image>(icon, "skin");
			Assert.Equal("sticker_1", skin.sprite.name);
			Assert.Equal(1, Get<GameObject>(icon, "EffectContainerGlow").transform.childCount);
			Assert.True(icon.transform.Find("rust").gameObject.activeSelf);
			Assert.Same(Get<Material>(icon, "MaterialUnidentified"), skin.material);
		}

		[Fact]
		public void EquipDockShowsAllowedSlotsAndShakesTheUsedItem()
		{
			// Reads the keyboard slot set of the equip dock. Right after UseEquip, the icon's x
			// offset is expected to be positive for the spring and negative for the locator, whose
			// use fails with the only-outside message.
			var slots = Get<UIEquipSlots>(Game.UI.EquipDock, "SlotsKeyboard");
			Give("spring", "locator");
			Game.Player.EquipItem(Mine("spring"));
			Frames(2);
			Assert.True(slots.gameObject.activeSelf && slots.SlotEquip.activeSelf && !slots.SlotDrones.activeSelf);
			Assert.Equal("spring", slots.ItemUI.Data.id);
			Press("UseEquip");
			Assert.True(slots.ItemUI.RectTransform.localPosition.x > 0);
			Game.Player.EquipItem(Mine("locator"));
			Frames(2);
			Press("UseEquip");
			Assert.True(slots.ItemUI.RectTransform.localPosition.x < 0);
			Assert.Contains("The locator only works outside", Status);
		}

		[Fact]
		public void ContainerGivesTwoTaggedItemsTwoSecondsApart()
		{
			Knots("container_empty");
			// The container lists one #metal entry, yet two metal items are expected. One arrives
			// after 15 frames with controls off, and the second within 120 more; then controls
			// return and the container is disabled. An empty list runs container_empty.
			var box = Place<Container>("box", Vector2.zero, c => c.Items = new List<string> { "#metal" });
			ActOn(box);
			Frames(15);
			Assert.Single(Bag);
			Assert.False(Game.Player.ControlsEnabled);
			Frames(120);
			Assert.Equal(2, Bag.Count);
			Assert.All(Bag, x => Assert.True(x.HasTag("metal")));
			Assert.True(Game.Player.ControlsEnabled && !box.enabled);
			ActOn(Place<Container>("crate", Vector2.one * 3f, c => c.Items = new List<string>()));
			Assert.True(Ran("container_empty"));
		}

		[Fact]
		public void LootStashGivesRegionTierItemsAndStaysTouched()
		{
			// A SpriteRenderer is added so that the touched look can be read as alpha 0.3. A
			// Despawner child is expected with ShowSparkle on. Acting with TierBonus 1 yields one
			// or two tier-2 items, and a stash placed again with the same name and spot starts
			// disabled.
			System.Action<ResourceContainer> setup = r =>
			{
				r.m_Size = 2;
				r.TierBonus = 1;
				r.Refill = false;
				r.ShowSparkle = true;
				r.gameObject.AddComponent<SpriteRenderer>();
			};
			var stash = Place("stash", new Vector2(3f, 0f), setup);
			Frames();
			Assert.NotNull(stash.GetComponentInChildren<Despawner>());
			ActOn(stash);
			Frames(130);
			Assert.InRange(Bag.Count, 1, 2);
			Assert.All(Bag, x => Assert.Equal(2, x.data.DropTier));
			Assert.Equal(0.3f, stash.GetComponent<SpriteRenderer>().color.a, 3);
			stash = Place("stash", new Vector2(3f, 0f), setup);
			Frames();
			Assert.False(stash.enabled);
		}

		[Fact]
		public void LootStashTokenOverridesAndBeamOnlyStashNeedsDriving()
		{
			// The beam-only stash gives nothing when acted on. The other stash's LootToken is set
			// to a knot name, so acting on it runs loot_knot instead of giving items. Afterwards
			// the bag is empty and both stashes are full.
			var beam = Place<ResourceContainer>("beam", Vector2.zero, r => Set(r, "_lootBeamOnly", true));
			var stash = Place<ResourceContainer>("stash", Vector2.one);
			Frames();
			ActOn(beam);
			Knots("loot_knot");
			Game.State.SetToken(stash.LootToken, "loot_knot");
			ActOn(stash);
			Frames(70);
			Assert.True(Ran("loot_knot"));
			Assert.Empty(Bag);
			Assert.True(beam.IsFull && stash.IsFull);
		}

		[Fact]
		public void VendingTradesAMetalItemForAnotherOfItsTier()
		{
			Knots("interact_vending_introduce", "interact_vending_empty");
			// With stock 1, the first act only introduces the machine. The second opens the
			// inventory, where spring is traded for one tier-1 item, and a third act, with the
			// stock used up, runs interact_vending_empty.
			var vending = Place<VendingMachine>("vending", Vector2.zero, v => v.Stock = 1);
			Give("spring");
			ActOn(vending);
			Assert.True(Ran("interact_vending_introduce"));
			ActOn(vending);
			FromBag("spring");
			Frames(60);
			Assert.False(Has("spring"));
			Assert.Equal(1, Bag.Single().data.DropTier);
			ActOn(vending);
			Assert.True(Ran("interact_vending_empty"));
		}

		[Fact]
		public void PickableSparklesOnTheMapAndIsTaken()
		{
			// On setup the pickable gets an ItemSparkle clone as its first child and a MapPoint;
			// acting gives its item and deactivates the object.
			var pickable = Place<Pickable>("pickable", Vector2.zero, p => p.m_ItemID = "cube");
			Frames();
			Assert.Equal("ItemSparkle(Clone)", pickable.transform.GetChild(0).name);
			Assert.NotNull(pickable.GetComponent<MapPoint>());
			ActOn(pickable);
			Assert.True(Has("cube") && !pickable.gameObject.activeSelf);
		}

		[Fact]
		public void EffectSourceTagsTheChosenItemOnceFixed()
		{
			Knots("interact_dip_source");
			// Before the dipFix token is set, the source only runs its interact knot. Afterwards,
			// dipping spring must leave dipketchup as its only tag, return controls within 31
			// frames, rename the item and name the map point Ketchup dip.
			var source = Place<ItemEffectSource>("dip", Vector2.zero, s => { s.ItemEffectTag = "dipketchup"; s.UseItem = "Dip:*"; });
			Give("spring");
			ActOn(source);
			Assert.True(Ran("interact_dip_source"));
			Game.State.SetToken("dipFix");
			ActOn(source);
			FromBag("spring");
			Frames(31);
			Assert.Equal(new[] { "dipketchup" }, Mine("spring").tags);
			Assert.True(Game.Player.ControlsEnabled);
			Assert.Equal(("Ketchup-dipped Spring", "Ketchup dip"), (Mine("spring").GetCaption(), source.GetComponent<MapPoint>().Data.Name));
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void UsePointRunsTheItemsTriggerAndTakesTheItem(bool specific)
		{
			// When specific is true, use_spring_on_socket exists and must run instead of the
			// generic use_item_on_socket; otherwise the generic knot runs. In both cases the
			// callback receives the id and RemoveItemAfterUse takes the spring.
			Knots("use_item_on_socket");
			if (specific)
				Knots("use_spring_on_socket");
			string used = null;
			var socket = Place<UsePoint>("socket", Vector2.zero, u => { u.UseItem = "Insert:spring"; u.RemoveItemAfterUse = true; });
			socket.OnItemUsed = x => used = x;
			Give("spring");
			ActOn(socket);
			FromBag("spring");
			Assert.Equal("spring", used);
			Assert.Equal((specific, !specific), (Ran("use_spring_on_socket"), Ran("use_item_on_socket")));
			Assert.False(Has("spring"));
		}

		[Fact]
		public void LockedDoorOpensWithItsItemAndStaysOpen()
		{
			// Inserting spring opens the door, hides its prompt and shrinks the collider's x scale
			// to 0.01; a door placed again with the same name and spot starts open.
			System.Action<Door> setup = d => d.m_LockedItem = "Insert:spring";
			var door = Place("hatch", Vector2.zero, setup);
			Give("spring");
			Frames();
			ActOn(door);
			FromBag("spring");
			Assert.True(door.Open);
			Assert.False(door.ShowPrompt());
			Assert.Equal(0.01f, door.m_DoorCollider.transform.localScale.x);
			door = Place("hatch", Vector2.zero, setup);
			Frames();
			Assert.True(door.Open && !door.ShowPrompt());
		}

		[Fact]
		public void TierLockedDoorAsksForAnItemOfTheTierSeededByItsPlace()
		{
			// The story defines locked_require_item, which copies the REWARD variable into the
			// ran_lock token. The expected id is drawn after seeding with vault21, and the door
			// named vault at (2, 1) is expected to draw the same id for #T2.
			Story("VAR REWARD = \"\"\n=== locked_require_item ===\n>>> SET ran_lock={REWARD}\n-> END");
			Utils.setRandomSeed("vault21");
			string id = Game.Data.GetDropByTier(2).id;
			// Drawing the expected id counted a drop for it, and GetDropByTier prefers the least
			// dropped item. The counts are cleared so that the door's own draw is not steered away
			// from that id.
			Game.State.itemDrops.Clear();
			var door = Place<Door>("vault", new Vector2(2f, 1f), d => d.m_LockedItem = "x:#T2");
			Frames();
			Assert.EndsWith(":" + id, door.m_LockedItem);
			// Acting must run locked_require_item with REWARD set to the item's caption and leave
			// the inventory open.
			ActOn(door);
			Assert.Equal(Game.Data.GetItemData(id).Caption, Game.State.GetToken("ran_lock"));
			Assert.True(Inv.Visible);
		}

		[Fact]
		public void AnyItemDoorOnlyRunsTheUseTrigger()
		{
			// A door asking for any item (*) runs use_item_on_shed but stays shut and keeps the
			// cube. A #glowpurple door with RemoveItemAfterUse set also stays shut and keeps the
			// tagged cube.
			Knots("use_item_on_shed");
			var door = Place<Door>("shed", Vector2.zero, d => d.m_LockedItem = "Insert:*");
			Give("cube");
			Frames();
			ActOn(door);
			FromBag("cube");
			Assert.True(Ran("use_item_on_shed") && !door.Open && Has("cube"));
			door = Place<Door>("crate", new Vector2(4f, 0f), d => { d.m_LockedItem = "Insert:#glowpurple"; Set(d, "RemoveItemAfterUse", true); });
			Mine("cube").tags.Add("glowpurple");
			Frames();
			ActOn(door);
			FromBag("cube");
			Assert.True(!door.Open && Has("cube"));
		}

		[Fact]
		public void AutomaticDoorFollowsThePlayerUntilTheDirectorOpensIt()
		{
			// open_auto plays door_open on the auto door. Before it runs, the automatic door opens
			// with the player at x 10 and closes at x 0. After it runs, the door stays open when
			// the player leaves and is no longer Automatic.
			Story("=== open_auto ===\n~ play(\"auto\", \"door_open\")\n-> END");
			var door = Place<Door>("auto", new Vector2(10f, 0f), d => d.Automatic = true);
			Frames();
			Walk(10f);
			Assert.True(door.Open);
			Walk(0f);
			Assert.False(door.Open);
			Game.Trigger("open_auto");
			Frames(2);
			Walk(10f);
			Walk(0f);
			Assert.True(door.Open && !door.Automatic);
		}

		[Fact]
		public void LeverUnlocksItsDoorAndStaysOn()
		{
			// The lamp is a loose object in ShowToggled. The locked gate first logs its message
			// and plays the error sound. The lever shows its switch camera within 10 frames, but
			// only by 60 frames does it become active, set leverOn, run its knot and show the
			// lamp; the door opens after 60 more.
			Knots("lever_pulled");
			var lamp = new GameObject("lamp");
			var door = Place<Door>("gate", new Vector2(5f, 0f));
			var lever = Place<Handle>("lever", Vector2.zero, h => { h.Door = door; h.TokenActivated = "leverOn"; h.triggerInteractActivated = "lever_pulled"; h.ShowToggled.Add(lamp); });
			Frames();
			ActOn(door);
			Assert.Contains("The gate is locked", Status);
			Assert.True(Played("vehicles/error") && !door.Open && !lamp.activeSelf);
			ActOn(lever);
			Frames(10);
			Assert.True(lever.SwitchCamera.activeSelf && !lever.Active);
			Frames(50);
			Assert.True(Ran("lever_pulled") && Game.State.HasToken("leverOn") && lever.Active && lamp.activeSelf);
			Assert.Contains("The gate is unlocked", Status);
			Frames(60);
			ActOn(door);
			Assert.True(door.Open);
			// A lever placed again under the same name starts active without any setup.
			lever = Place<Handle>("lever", Vector2.zero);
			Frames();
			Assert.True(lever.Active);
		}

		[Fact]
		public void LeverTogglesOnlyIfAllowedAndDefersToItsCallback()
		{
			// A lever without AllowToggle must stop taking interaction once pulled. A toggling
			// lever stays interactive and turns off on its next pull, and with OnInteractCallback
			// set, a pull leaves it off.
			var fixedLever = Place<Handle>("fixed", Vector2.zero);
			var lever = Place<Handle>("lever", Vector2.one, h => h.AllowToggle = true);
			Frames();
			ActOn(fixedLever);
			Frames(50);
			ActOn(lever);
			Frames(50);
			Assert.True(fixedLever.NoInteraction && !lever.NoInteraction);
			ActOn(lever);
			Frames(50);
			Assert.False(lever.Active);
			lever.OnInteractCallback = () => { };
			ActOn(lever);
			Frames(50);
			Assert.False(lever.Active);
		}

		[Theory]
		[InlineData("!a", "", true)]
		[InlineData("!a", "a", false)]
		[InlineData("a|b", "b", true)]
		[InlineData("a|b", "c", false)]
		[InlineData("k=v", "k=v", true)]
		[InlineData("k=v", "k=w", false)]
		[InlineData("*note", "*note", true)]
		[InlineData("_here", "_here", true)]
		[InlineData("_here", "here", false)]
		public void SwitchShowsItsChildrenWhileItsTokensHold(string expression, string token, bool on)
		{
			// A token written k=v is set with name k and value v, and a bare name gets value 1.
			// The rows expect ! to negate, | to accept either token and = to compare values. *note
			// and _here are met by tokens of exactly those names, and _here is not met by here.
			if (token != "")
				Game.State.SetToken(token.Split('=')[0], token.Contains('=') ? token.Split('=')[1] : "1");
			var show = Place<Switch>("switch", Vector2.zero, x => { x.Tokens.Add(expression); new GameObject("shown").transform.SetParent(x.transform); });
			Frames(2);
			Assert.Equal(on, show.transform.GetChild(0).gameObject.activeSelf);
		}

		[Fact]
		public void DaytimeSwitchWaitsWhileOnScreen()
		{
			// SwitchInteractive links the switch to the Interactive. It starts disabled outside
			// the night period. Jumping to night still leaves it disabled until the black screen's
			// alpha is 1, so the change waits while the scene is visible.
			var show = Place<Switch>("nightStall", Vector2.zero, x =>
			{
				x.Periods.Add(GameTime.Period.NIGHT);
				x.gameObject.AddComponent<SwitchInteractive>().interactive = x.gameObject.AddComponent<Interactive>();
			});
			Frames(45);
			Interactive stall = show.GetComponent<Interactive>();
			Assert.False(stall.enabled);
			Game.Time.jumpToPeriod(GameTime.Period.NIGHT);
			Frames(2);
			Assert.False(stall.enabled);
			Game.UI.BlackScreen.alpha = 1f;
			Frames(1);
			Assert.True(stall.enabled);
		}

		[Fact]
		public void CoverRevealsItsContentsForGood()
		{
			GameObject contents = null;
			// The contents object is created in the setup so that the test keeps a reference to
			// it. Acting reveals the contents and hides the cover, and a cover placed again with
			// the same name and spot starts hidden.
			System.Action<Cover> setup = c => Set(c, "Contents", contents = new GameObject("contents"));
			var cover = Place("lid", Vector2.zero, setup);
			Frames();
			Assert.False(contents.activeSelf);
			ActOn(cover);
			Assert.True(contents.activeSelf && !cover.gameObject.activeSelf);
			cover = Place("lid", Vector2.zero, setup);
			Frames();
			Assert.False(cover.gameObject.activeSelf);
		}

		[Fact]
		public void LocatorPointsAtTheNearestBeaconOrNamesItsRegion()
		{
			// With no beacon the locator logs Nothing left to find here. With regionTwoHint set it
			// names Red Hills and runs Beacon_not_this_region. A beacon at x 900 runs the generic
			// used_locator_locator knot, and one at x 3 runs located_Beacon.
			Knots("located_Beacon", "used_locator_locator", "Beacon_not_this_region");
			OutdoorsNamed();
			Give("locator");
			Game.Player.EquipItem(Mine("locator"));
			Frames(2);
			Press("UseEquip");
			Assert.Contains("Nothing left to find here", Status);
			Game.State.SetToken("regionTwoHint");
			Press("UseEquip");
			Assert.Contains("Red Hills", Status);
			Assert.True(Ran("Beacon_not_this_region"));
			Place<RadarPoint>("Beacon", new Vector2(900f, 0f));
			Frames();
			Press("UseEquip");
			Assert.True(Ran("used_locator_locator"));
			Place<RadarPoint>("Beacon", new Vector2(3f, 0f));
			Frames();
			Press("UseEquip");
			Assert.True(Ran("located_Beacon"));
		}

		[Fact]
		public void MindcartOpensTheJunkyardGate()
		{
			Knots("open_junkyard_gate");
			OutdoorsNamed("1_Junkyard");
			// The fence sits under the yard location and is wired to one use point, one gate
			// switch and one ladder switch. Both switches need the unset token x, yet the gate is
			// expected shown and the ladder hidden. After the pullbot is used, _junkyard1unlocked
			// is set and the two swap.
			Location yard = Game.CurrentRoom.Grid.RandomLocations[0];
			var point = Place<UsePoint>("gatePoint", Vector2.zero);
			var gate = Place<Switch>("gateDoor", Vector2.zero, x => { x.Tokens.Add("x"); new GameObject("door").transform.SetParent(x.transform); });
			var ladder = Place<Switch>("ladder", Vector2.zero, x => { x.Tokens.Add("x"); new GameObject("ladder").transform.SetParent(x.transform); });
			Place<JunkyardFence>("fence", Vector2.zero, f =>
			{
				Set(f, "GateUsepoints", new[] { point });
				Set(f, "GateDoorSwitches", new[] { gate });
				Set(f, "GateLadders", new[] { ladder });
			}, yard.transform);
			Give("mindcartPullbot");
			Frames();
			Assert.True(gate.transform.GetChild(0).gameObject.activeSelf && !ladder.transform.GetChild(0).gameObject.activeSelf);
			ActOn(point);
			FromBag("mindcartPullbot");
			Assert.True(Game.State.HasToken("_junkyard1unlocked") && Ran("open_junkyard_gate"));
			Assert.True(!gate.transform.GetChild(0).gameObject.activeSelf && ladder.transform.GetChild(0).gameObject.activeSelf);
			// Moving the player into the yard and waiting 70 frames must leave the music emitter's
			// jumbot parameter at 0.
			Game.Player.transform.position = yard.transform.position;
			Frames(70);
			Assert.Equal(0f, Game.Audio.MusicEmitter.Parameters["jumbot"]);
		}
	}
}
