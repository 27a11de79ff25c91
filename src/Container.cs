/*
 * Gives the player every item listed in the container when it is interacted with, then disables
 * the container. A first entry such as "#tag" is replaced by up to two items carrying that tag.
 * Controls stay off while items are handed out one by one.
 */
using System.Collections;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

namespace Melnelin
{
	public class Container : Interactive
	{
		public List<string> Items;

        [EventRef]
		public string AudioInteract;

        public override void Interact()
        {
            base.Interact();
			StartCoroutine(PickUpItems());
        }
        
        protected virtual IEnumerator PickUpItems()
        {
			// Fill with items tagged
            if (Items.Count > 0 && Items[0].StartsWith("#"))
            {
                FillWithTag(Items[0].Substring(1));
            }
            
			Game.Player.ControlsEnabled = false;
			// Captured before clearing, so OnEmptied runs only for a container that actually gave
			// items.
			bool hadItems = Items.Count > 0;
			Game.Audio.PlaySound(AudioInteract);
			if (Items.Count == 0)
			{
				Game.Trigger("container_empty");
			}
			else
			{
				// Controls stay off for 0.5 s plus 2 s per item: three items take 6.5 s.
				yield return new WaitForSeconds(0.5f);
				for (int i = 0; i < Items.Count; i++)
				{
					Debug.Log("GOT ITEM " + Items[i]);
					Game.Player.AddItem(Items[i], true);
					yield return new WaitForSeconds(2f);
				}
			}

			Items.Clear();
            Disable();

			if (hadItems)
			{
				OnEmptied();
			}
            
            Game.Player.ControlsEnabled = true;
        }

		private void FillWithTag(string tag)
		{
			var possible = Game.Data.Data.Items.FindAll(x => x.TagList.Contains(tag));
			int count = 2;
			Utils.Shuffle(possible);
			possible = possible.GetRange(0, Mathf.Min(count, possible.Count));

			Items = possible.ConvertAll(x => x.id);
        }

        /// <summary>
        /// Subclasses can override this to react to the container being emptied. It does nothing
        /// here.
        /// </summary>
        protected virtual void OnEmptied()
        {
        }
    }
}
