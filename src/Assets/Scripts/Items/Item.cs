/*
 * Inventory item whose id links it to a GameData.Item. That record is fetched in Init on
 * construction and again on SetID. Each instance stores its placement, sprite variant, remaining
 * uses and extra tags. The uses counter drives durability: -1 means unlimited, and 2 or fewer
 * counts as broken. OnItemUsed decrements it and signals the moment of breaking. Captions are
 * wrapped by glow, dip and scent templates chosen from the instance tags.
 */
using System;
using System.Collections.Generic;
using NaughtyAttributes;
using Newtonsoft.Json;
using UnityEngine;

namespace Melnelin
{
    [Serializable]
    public class Item
    {
        const string TokenBreakingOff = "breakingOff";
        public const string TokenIdentificationOff = "identifyOff";
        public string id;
        [JsonIgnore]
        public GameData.Item data { get { return _data; } }
        [JsonIgnore]
        public Action OnItemBrokenCallback;
        public float x;
        public float y;
        public int deck;
        public int variant;
        /// <summary>
        /// -1 marks an item with unlimited uses; IsBroken treats it as never broken and OnItemUsed
        /// never decrements it.
        /// </summary>
        public int uses = -1;
        public List<string> tags = new();

        private GameData.Item _data;

        public Item(string id, bool newItem = false)
        {
            this.id = id;
            Init();
            // Only new items whose data has a DropTier above 0 get limited uses: (2 + 2 × tier)
            // times a random factor in [1, 1.5], rounded. For example, tier 2 gives 6 to 9 uses.
            if (newItem && _data != null && _data.DropTier > 0)
                uses = Mathf.RoundToInt((2 + _data.DropTier * 2) * UnityEngine.Random.Range(1f, 1.5f));
        }

        void Init()
        {
            _data = Game.Data.GetItemData(id);
        }

        public void SetID(string id)
        {
            this.id = id;
            Init();
        }

        public bool IsUsable()
        {
            return data.IsUsable;
        }

        public void SetRandomVariant()
        {
            // With a single sprite, variant stays as it was.
            if (data.SpriteVariants.Count > 1)
                variant = UnityEngine.Random.Range(0, data.SpriteVariants.Count);
        }

        public string GetVariantId()
        {
            // Variant 0 maps to the plain id, while variant 2 of "x" gives "x_2".
            if (variant > 0)
                return string.Format("{0}_{1}", id, variant);
            else
                return id;
        }

        public Sprite GetVariantSprite()
        {
            // A sprite override from TextStrings takes precedence. An out-of-range variant falls
            // back to the first sprite, and null is returned when the data has no sprites.
            Sprite redefine = TextStrings.Instance.GetItemSprite(id);
            if (redefine != null)
                return redefine;
            if (data.SpriteVariants.Count > variant)
                return data.SpriteVariants[variant];
            else if (data.SpriteVariants.Count > 0)
                return data.SpriteVariants[0];
            return null;
        }

        public bool IsEquipable()
        {
            return data.IsEquippable;
        }

        [JsonIgnore]
        public bool IsBroken { get {
            // Quest items and items with unlimited uses are never broken. Otherwise 2 or fewer
            // uses counts as broken: 3 is intact, and one more use makes it broken.
            if (data.IsQuest || uses == -1)
                return false;
            if (uses <= 2)
                return true;
            return false;
        } }

        [JsonIgnore]
        public bool IsCompletelyBroken { get {
            if (IsBroken && uses == 0)
                return true;
            return false;
        } }

        public string GetCaption()
        {
            // Each modifier wraps the current caption in a FixTags template via _ITEM_, so the
            // wrappers nest in the order glow, dip, scent, with scent outermost.
            var c = data.Caption;
            var glow = GetGlow();
            c = ReplaceTag(c, "tag_item_glow", glow);
            var dip = GetDip();
            c = ReplaceTag(c, "tag_item_dip", dip);
            var scent = GetScent();
            c = ReplaceTag(c, "tag_item_scent", scent);

            return c;
        }

        string ReplaceTag(string caption, string tagPrefix, string tag)
        {
            if (!string.IsNullOrEmpty(tag))
            {
                var fullTag = tagPrefix + tag;
                caption = Game.Text.GetText(fullTag, TextStrings.Category.FixTags).Replace("_ITEM_", caption);
            }
            return caption;
        }

        public bool HasTag(string tag)
        {
            // Checks the static data tags first, then the tags added to this instance.
            if (data.TagList.Contains(tag))
                return true;
            if (tags.Contains(tag))
                return true;
            return false;
        }

        public string GetGlow()
        {
            // Returns the text after the prefix from the first matching tag; e.g. "glowblue"
            // yields "blue". Returns null when no tag matches, which leaves the caption unchanged.
            var modTag = tags.Find(x => x.StartsWith("glow"));
            if (modTag != null)
                return modTag.Substring(4);
            return null;
        }

        public string GetDip()
        {
            var modTag = tags.Find(x => x.StartsWith("dip"));
            if (modTag != null)
                return modTag.Substring(3);
            return null;
        }

        public string GetScent()
        {
            var modTag = tags.Find(x => x.StartsWith("scent"));
            if (modTag != null)
                return modTag.Substring(5);
            return null;
        }

        public void OnItemUsed()
        {
            // Uses drop only while positive and while the breakingOff token is absent. The sound
            // and callback fire only on the transition into broken, e.g. from 3 to 2, and not on
            // later uses.
            if (uses > 0 && !Game.State.HasToken(TokenBreakingOff))
            {
                var wasBroken = IsBroken;
                uses--;
                if (!wasBroken && IsBroken)
                {
                    Game.Audio.PlaySound("items/item_break");
                    if (OnItemBrokenCallback != null)
                        OnItemBrokenCallback();
                }
            }
            Debug.Log(id + " USES " + uses);
        }

        public bool IsMissingIdentification()
        {
            // The identifyOff token overrides the item data and reports identification as never
            // missing.
            if (Game.State.HasToken(TokenIdentificationOff))
                return false;
            return data.IsMissingIdentification();
        }
    }
}
