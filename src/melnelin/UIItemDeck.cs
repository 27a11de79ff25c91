/*
 * Shows one inventory page and moves items between pages through a single held item. ShowItems
 * builds entries for the state's items on this deck. A click or PickupItem hands one entry to the
 * cursor and to Game.UI.Inventory.HoldingItem, and OnItemDropped writes this page's index and the
 * cursor position back into the item. IsItemUntouchableCallback is called without a check, so it
 * must be set first.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melnelin
{
	/// <summary>
	/// One page of the inventory: lays out the items kept on it, lets one be picked up onto the
	/// cursor and puts the held item down on it where the cursor is.
	/// </summary>
	public class UIItemDeck : MonoBehaviour
	{
		public delegate bool IsItemUntouchableDelegate(Item item);

		public IsItemUntouchableDelegate IsItemUntouchableCallback;

		public List<ItemUI> Items = new List<ItemUI>();

		private int _deckIndex;

		public void ShowItems(int deckIndex)
		{
			_deckIndex = deckIndex;
			foreach (Item item in Game.State.inventory)
			{
				if (item.deck != deckIndex)
					continue;
				ItemUI itemUI = Game.UI.Inventory.CreateItem(item, transform);
				if (IsItemUntouchableCallback(item))
					itemUI.SetDisabled();
				Items.Add(itemUI);
			}
		}

		public void OnItemClicked(GuiSelectable selectable)
		{
			// While an item is held, any click on the page puts it down here instead of picking
			// another up.
			if (Game.UI.Inventory.HoldingItem != null)
			{
				OnItemDropped();
				return;
			}
			ItemUI itemUI = selectable.GetComponent<ItemUI>();
			if (itemUI != null && !IsItemUntouchableCallback(itemUI.Data))
				Pickup(itemUI);
		}

		public void PickupItem(string id)
		{
			// Only active entries match, and the first one with the id is taken.
			ItemUI itemUI = Items.Find(x => x.gameObject.activeSelf && x.Data.id == id);
			if (itemUI != null)
				Pickup(itemUI);
		}

		private void Pickup(ItemUI itemUI)
		{
			Game.UI.Inventory.HoldingItem = itemUI.Data;
			Game.UI.Cursor.SetHoldingItem(itemUI.gameObject, true);
			itemUI.SetSpriteOffset();
			Game.UI.Inventory.SetAllItemsInteractive(false, true);
			Game.Audio.PlaySound("items/pick_up");
		}

		/// <summary>Puts the held item on this page under the cursor.</summary>
		public void OnItemDropped()
		{
			Item item = Game.UI.Inventory.HoldingItem;
			ItemUI itemUI = Game.UI.Cursor.HoldingItemUI;
			if (item == null || itemUI == null)
				return;
			Vector2 position = Utils.screenToLocalUI((RectTransform)transform, Game.UI.Cursor.ScreenPosition);
			// The deck and local position go into the state's item, so the placement is kept with
			// it.
			item.deck = _deckIndex;
			item.x = position.x;
			item.y = position.y;
			itemUI.transform.SetParent(transform, false);
			itemUI.RectTransform.anchoredPosition = position;
			itemUI.SetDefaultOffset();
			// An item picked up and dropped on the same page is already listed.
			if (!Items.Contains(itemUI))
				Items.Add(itemUI);
			Game.UI.Cursor.SetHoldingItem(null, true);
			Game.UI.Inventory.HoldingItem = null;
			Game.UI.Inventory.SetAllItemsInteractive(true, false);
			Game.Audio.PlaySound("items/put_down");
		}

		public void SetAllItemsInteractive(bool interactive)
		{
			foreach (ItemUI itemUI in Items)
				if (itemUI != null && itemUI.transform.parent == transform)
					itemUI.SetInteractive(interactive && !IsItemUntouchableCallback(itemUI.Data));
		}
	}
}
