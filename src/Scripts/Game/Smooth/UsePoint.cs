/*
 * Lets the player use an inventory item on this point. Interact opens the inventory with UseItem.
 * The chosen item fires use_<item>_on_<name>, then a generic trigger only if no sequence started,
 * then OnItemUsed, then optional removal.
 */
using UnityEngine;

namespace Melnelin
{
	public class UsePoint : Interactive
	{
		[Localized(true, true)] public string UseItem;
		public bool RemoveItemAfterUse;
		
		public System.Action<string> OnItemUsed;
		
		private void Start() {
			InteractAnimation = AnimationType.Touch;
			Label = GetLabel();
		}
		
		public override bool ShowPrompt() {
			return true;
		}

		public override void Interact() {
			base.Interact();
			if (Game.Director.IsSequenceRunning)
				return;
			
			Game.UI.Inventory.Show(UseItem, OnItemSelected);
		}
		
		private void OnItemSelected(Item item) {
			Game.UI.Cursor.ClearHoldingItem();
			// UseItem must contain a colon; the part after it is only logged.
			var wantedItem = UseItem.Split(':')[1];
			Debug.Log("SELECTED " + item.id + " wanted " + wantedItem);
			
			// Trigger actions
			Game.Trigger("use_" + item.id + "_on_" + name);
			if (!Game.Director.IsSequenceRunning)
				Game.Trigger("use_item_on_" + name);
			
			// Call callback event
			if (OnItemUsed != null)
				OnItemUsed(item.id);
			
			// Remove item
			if (RemoveItemAfterUse)
				Game.Player.RemoveItem(item);
		}
	}
}
