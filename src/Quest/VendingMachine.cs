/*
 * Turns an inserted inventory item into a drop from a fixed tier while stock lasts. The first
 * interaction only records the meeting and plays an introduction. Later ones open the inventory
 * picker, or trigger the empty event once Stock reaches 0. A chosen non-quest item is removed from
 * the player, and a coroutine grants the drop after a short controls lock.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;

namespace Melnelin
{
	public class VendingMachine : Interactive
	{
		[Range(1, 5)]
		public int DropTier = 1;

		public int Stock = 3;
		
		const string TokenMetVending = "metVending";

		private void Start()
		{
			// The second description line substitutes the tier, so DropTier 3 shows as "T3".
			MapPoint.Create(this, T.Fn("fn_map_vending_label")
			, new List<string>() { T.Fn("fn_map_vending_description"), T.Fn("fn_map_vending_description2").Replace("_TIER_", "T"+this.DropTier.ToString()) }
			);
		}

		public override void Interact()
		{
			base.Interact();
			// base.Interact still runs before this early return while a director sequence is
			// playing.
			if (Game.Director.IsSequenceRunning) return;

			if (!Game.State.HasToken(TokenMetVending))
			{
				Game.State.SetToken(TokenMetVending, "1");
				Game.Trigger("interact_vending_introduce");
			}
			else
			{
				if (this.Stock == 0)
				{
					Game.Trigger("interact_vending_empty");
				}
				else
				{
					Game.UI.Inventory.Show(T.Fn("fn_vending_prompt")+":#metal",this.OnItemSelected);
				}
			}
		}

		/// <summary>
		/// No prompt is shown before the introduction has been seen.
		/// </summary>
		public override bool ShowPrompt()
		{
			return Game.State.HasToken(TokenMetVending);
		}

		private void OnItemSelected(Item item)
        {
			// Quest items are refused and stay in the inventory.
			if (item.data.IsQuest)
            {
				Game.Trigger("interact_vending_reject");
				return;
            }

			Game.Player.RemoveItem(item);
			
			StartCoroutine(DropItem(item));
		}

		IEnumerator DropItem(Item insertedItem)
        {
			// Stock is decremented at once, before the delays, and controls are locked for about
			// two seconds in total.
			this.Stock--;

			Game.Player.ControlsEnabled = false;
			yield return new WaitForSeconds(1);
			
			// The drop depends on the machine's tier and on the inserted item's id.
			GameData.Item drop = Game.Data.GetDropByTier(this.DropTier, insertedItem.id);
			
			Game.Player.AddItem(drop.id);
			yield return new WaitForSeconds(1);
			Game.Player.ControlsEnabled = true;

		}
	}
}
