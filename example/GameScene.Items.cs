// The host's part for items: the art and prefabs that item data and item icons use (the item icon base with
// its parts, the tag effects, the pickup sparkle), given to the data assets as the editor would; the parts of the
// panels that item jobs reach (drop area, equip dock); and builders of level objects placed in the current room,
// and of a region's outdoors.
using System.Collections.Generic;
using Melnelin;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
	public static partial class GameScene
	{
		/// <summary>Names of the item effect prefabs: the glow, dip and scent tags, rust particles, the fresh-tape sparkle.</summary>
		private static readonly string[] ItemEffectNames =
		{
			"glowpurple", "glowgreen", "glowblue", "diphoney", "dipchocolate", "dipketchup",
			"scentrose", "scentviolet", "scentjasmine", "brokenParticles", "freshParticles"
		};

		/// <summary>Item sprites, the item icon prefabs (Game.Assets.ItemBase, the locator's), the effects and the sparkle,
		/// the player's speeder beeper, and the panel parts.</summary>
		private static void Items(Game game, GameObject player)
		{
			foreach (GameData.Item item in game.m_Data.Data.Items)
				item.SpriteVariants ??= new List<Sprite> { Sprite.Placeholder(item.id), Sprite.Placeholder(item.id + "_1") };
			game.m_Assets.ItemBase = ItemIcon("ItemBase");
			game.m_Assets.ItemEffects = new List<GameObject>();
			foreach (string effect in ItemEffectNames)
				game.m_Assets.ItemEffects.Add(new GameObject(effect, typeof(RectTransform)).AsPrefab());
			game.ui.Inventory.DropArea.onClick.AddPersistentListener(game.ui.Inventory.OnDropClicked);
			player.GetComponent<Melnelin.Player>().Beeper ??= Wiring.Child(player.transform, "Beeper").AddComponent<SpeederBeeper>();
			// The equipped item's icon sits on the dock itself: the slots hide while a panel is open, when an item gets equipped.
			UIEquipSlots slots = Get<UIEquipSlots>(game.ui.EquipDock, "SlotsKeyboard");
			Set(slots, "EquipItemContainer", Wiring.Child(game.ui.EquipDock.transform, "EquipItemContainer"));
			game.m_IconData.m_ItemSparklePrefab = new GameObject("ItemSparkle").AsPrefab();
			GameData.Item locator = game.m_Data.Data.Items.Find(x => x.id == "locator");
			locator.Prefab = ItemIcon("Locator");
			locator.Prefab.AddComponent<LocatorItem>();
			Set(locator.Prefab.GetComponent<LocatorItem>(), "PointFilter", "Beacon");
			Set(locator.Prefab.GetComponent<LocatorItem>(), "Conditions", new List<LocatorItem.SceneCondition>
			{
				new LocatorItem.SceneCondition { Token = "regionTwoHint", RegionID = 2 },
				new LocatorItem.SceneCondition { RegionID = 0 }
			});
			Food(game.ui);
			Drones(game);
		}

		/// <summary>A level object in the current room, as a scene holds it (an interactive one with the trigger the player
		/// reaches it by): <paramref name="setup"/> sets its serialized fields, the references it leaves empty are wired, then it is activated.</summary>
		public static T Place<T>(string name, Vector2 position, System.Action<T> setup = null, Transform parent = null) where T : Component
		{
			GameObject go = Wiring.Child(parent ?? Game.CurrentRoom.transform, name);
			go.SetActive(false);
			go.transform.position = position;
			T component = go.AddComponent<T>();
			if (component is Interactive)
				go.AddComponent<BoxCollider2D>().isTrigger = true;
			setup?.Invoke(component);
			Wiring.Fill(go);
			go.SetActive(true);
			return component;
		}

		/// <summary>Makes the current room a region's outdoors: a map grid placing the named locations ("id_Name"),
		/// each with its zone (a trigger area 200 wide) and taxi drop point.</summary>
		public static MapGrid OutdoorsNamed(params string[] locations)
		{
			return Place<MapGrid>("Grid", Vector2.zero, grid =>
			{
				foreach (string name in locations)
				{
					Location location = Place<Location>(name, Vector2.zero);
					Place<Zone>("Zone", Vector2.zero, z => z.gameObject.AddComponent<BoxCollider2D>().isTrigger = true, location.transform).transform.localScale = Vector3.one * 200f;
					grid.RandomLocations.Add(location);
				}
				Game.CurrentRoom.Grid = grid;
			});
		}



		/// <summary>An item icon prefab: a button with its skin image, rust, outline, grayscale effect and effect containers;
		/// pointing at it outlines it, with the selectable's hover and click sounds.</summary>
		private static GameObject ItemIcon(string name)
		{
			var icon = new GameObject(name, typeof(RectTransform)).AsPrefab();
			Button button = icon.AddComponent<Button>();
			GuiSelectable selectable = icon.AddComponent<GuiSelectable>();
			ItemUI ui = icon.AddComponent<ItemUI>();
			button.onClick.AddPersistentListener(selectable.OnSoundClick);
			EventTrigger.TriggerEvent enter = On(icon, EventTriggerType.PointerEnter);
			enter.AddPersistentListener<bool>(ui.OnHovered, true);
			enter.AddPersistentListener(selectable.OnSoundHover);
			On(icon, EventTriggerType.PointerExit).AddPersistentListener<bool>(ui.OnHovered, false);
			Image skin = Wiring.Child(icon.transform, "face").AddComponent<Image>();
			Set(ui, "skin", skin);
			Set(ui, "skins", new List<Image> { skin });
			Set(ui, "brokenEffects", new List<GameObject> { Wiring.Child(icon.transform, "rust") });
			Wiring.Fill(icon);
			ui.GrayscaleEffect.enabled = false;
			return icon;
		}
	}
}
