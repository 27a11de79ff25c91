/*
 * Station that adds ItemEffectTag, a tag starting with "glow", "dip" or "scent", to an item the
 * player picks. At Start it registers a map point labelled from a bot description key built from
 * the tag. Until the matching fix token exists, interacting only runs an explanatory trigger;
 * after that it opens the inventory. The chosen item gets the tag, then is removed and re-added
 * after a one-second pause.
 */
using System;
using System.Collections;
using NaughtyAttributes;
using UnityEngine;

namespace Melnelin
{
    public class ItemEffectSource : Interactive
    {
        [Localized(true, true)]
        public string UseItem;
        public string ItemEffectTag;

        public const string TokenGlowFix = "glowFix";
        public const string TokenDipFix = "dipFix";
        public const string TokenScentFix = "scentFix";

        private void Start()
        {
            var key = string.Empty;
            // Cannot use _glow (blueberry bots get confused)
            if (ItemEffectTag.StartsWith("glow"))
                key = "fn_bot_" + ItemEffectTag.Substring(4) + "glowdesc";
            if (ItemEffectTag.StartsWith("dip"))
                key = "fn_bot_" + ItemEffectTag.Substring(3) + "dipdesc";
            if (ItemEffectTag.StartsWith("scent"))
                key = "fn_bot_" + ItemEffectTag.Substring(5) + "scentdesc";
            var label = T.Fn(key);
            // Uppercases only the first character of the localized label.
            label = label.Substring(0, 1).ToUpperInvariant() + label.Substring(1);

            MapPoint.Create(this, label, T.Fn("fn_map_effect_description"));
        }

        public override void Interact()
        {
            base.Interact();
            // base.Interact still fires its trigger before this check returns early during a
            // running director sequence.
            if (Game.Director.IsSequenceRunning)
                return;
            if (ItemEffectTag.StartsWith("glow") && !Game.State.HasToken(TokenGlowFix))
                Game.Trigger("interact_glow_source");
            else if (ItemEffectTag.StartsWith("dip") && !Game.State.HasToken(TokenDipFix))
                Game.Trigger("interact_dip_source");
            else if (ItemEffectTag.StartsWith("scent") && !Game.State.HasToken(TokenScentFix))
                Game.Trigger("interact_scent_source");
            else
                Game.UI.Inventory.Show(UseItem, OnItemSelected);
        }

        void OnItemSelected(Item item)
        {
            StartCoroutine(ShowEffectApplied(item));
        }

        IEnumerator ShowEffectApplied(Item item)
        {
            Debug.Log("APPLY EFFECT ============");
            Game.UI.Cursor.ClearHoldingItem();
            // HasTag also checks the static data tags, so a tag already present in the item data
            // is not added to the instance.
            if (!item.HasTag(ItemEffectTag))
                item.tags.Add(ItemEffectTag);

            // Controls stay locked for the one-second pause. The item is then removed and added
            // back, so it shows up again carrying the new tag.
            Game.Player.ControlsEnabled = false;
            yield return new WaitForSeconds(1);
            Game.Player.RemoveItem(item);
            Game.Player.AddItem(item, true, true);
            Game.Player.ControlsEnabled = true;
        }
    }
}
