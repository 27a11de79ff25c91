/*
 * Holds the game's spreadsheet-backed item, tag and data-point tables as a ScriptableObject and
 * answers lookups over them. Init must run first. It initialises every item, which parses its tags
 * and drop tier and binds its text entries. It then builds the tag-to-tier map that GetTagTier
 * reads. The drop and reward helpers filter items by DropTier: GetDropByTier records each weighted
 * pick in Game.State so that later picks favour items seen less, and GetRewardGroup caches its
 * seeded shuffles per tier, day and group. The static region helpers map 1-based region numbers to
 * the stash and reward tiers that Item.GetStashRegions and Item.GetRewardRegions map back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using NaughtyAttributes;
using GoogleSheetsForUnity;

namespace Melnelin {
    public class GameData : ScriptableObject {

        /// <summary>
        /// Matches conditional names of the form flag?text-if-set:text-otherwise, where the flag is
        /// lowercase letters and digits and the first branch can't contain a colon; DisplayName
        /// reads groups 1 to 3.
        /// </summary>
        public static readonly Regex NodeNameConditionalRE = new Regex(@"^([a-z0-9]+)\?([^:]+):(.+)$");

        /// <summary>
        /// Indexed by region minus one in GetRegionPointGuid, so its four entries serve regions 1
        /// to 4.
        /// </summary>
        public static readonly List<string> RegionGuids = new List<string>() { "b5c6fa25", "b22049a9", "6ee92a89", "4565486a" };

        public static readonly List<List<string>> RegionEffectSourceTags = new List<List<string>>() {
            new List<string>() { "glowpurple", "glowgreen", "glowblue" },
            new List<string>() { "diphoney", "dipchocolate", "dipketchup" },
            new List<string>() { "scentrose", "scentviolet", "scentjasmine" }
        };
        

        public DataSpreadsheet Data;
        public ConnectionData ConnectionData;
        public List<GameObject> ItemPrefabs;

        /// <summary>
        /// Lowest drop tier per tag name, stored without the leading '#'; it is null until Init
        /// runs.
        /// </summary>
        private Dictionary<string, int> m_TagTiers;
        /// <summary>
        /// Cache for GetRewardGroup keyed by tier_day_group; nothing here clears it, so a key
        /// returns the same list on every later call.
        /// </summary>
        private Dictionary<string, List<string>> _rewardGroups = new Dictionary<string, List<string>>();

        public void Init() {
            // Items must be initialised first because the tier pass below reads their TagList and
            // DropTier.
            for (int i = 0; i < Data.Items.Count; i++) {
                Data.Items[i].Init();
            }
            m_TagTiers = new Dictionary<string, int>();
            for (int i = 0; i < Data.Items.Count; i++) {
                var item = Data.Items[i];
                for (int j = 0; j < item.TagList.Count; j++) {
                    var tag = item.TagList[j];
                    if (!m_TagTiers.ContainsKey(tag)) {
                        // 1000 is a start value above any tier, so the first Min takes the item's
                        // tier; a tag on items of tier 3 and tier 2 ends at 2. Items with no
                        // droptier have DropTier -1 and pull their tags down to -1.
                        m_TagTiers.Add(tag, 1000);
                    }
                    m_TagTiers[tag] = Mathf.Min(m_TagTiers[tag], item.DropTier);
                }
            }
            // Tags that no item carries fall back to the tier on their tag row; rows store the
            // name with a leading '#' (as GetTagCaption shows), which Substring(1) removes.
            foreach (var tag in Data.Tags) {
                if (!m_TagTiers.ContainsKey(tag.tag.Substring(1))) {
                    m_TagTiers.Add(tag.tag.Substring(1), tag.tier);
                }
            }
        }

        public Item GetItemData(string id) {
            // Linear search that returns null when no item has that id.
            return Data.Items.Find(x => x.id == id);
        }

        public List<Item> GetItemsByTier(int tier) {
            return Data.Items.FindAll(x => x.DropTier == tier);
        }

        /// <summary>
        /// Returns a seeded, shuffled share of the ids at rewardTier: group 0 gets the first
        /// ceil(n/2), group 1 gets the rest, and any other index gets the whole shuffled list. For
        /// example, 5 ids give a halfCount of 3, so group 0 has 3 ids and group 1 has 2.
        /// </summary>
        public List<string> GetRewardGroup(int rewardTier, int day, int groupIndex) {
            string baseKey = string.Format("{0}_{1}", rewardTier, day);
            string key = string.Format("{0}_{1}_{2}", rewardTier, day, groupIndex);
            // The cached instance is returned itself, so a caller that changes it changes later
            // results.
            if (_rewardGroups.ContainsKey(key)) {
                return _rewardGroups[key];
            }
            var list = (from x in Data.Items
                        where x.DropTier == rewardTier
                        select x.id).ToList();
            // The seed key leaves out groupIndex, so groups 0 and 1 of the same tier and day seed
            // identically before shuffling. This keeps their halves from overlapping as long as
            // Shuffle draws from that seed.
            Utils.setRandomSeed(baseKey);
            list = list.Shuffle();
            int halfCount = Mathf.CeilToInt(list.Count / 2f);
            switch (groupIndex) {
                case 0:
                    list = list.GetRange(0, halfCount);
                    break;
                case 1:
                    list = list.GetRange(halfCount, list.Count - halfCount);
                    break;
            }
            _rewardGroups.Add(key, list);
            return list;
        }

        /// <summary>
        /// Picks a random item of dropTier other than skipItem, or returns null if there is none.
        /// With changeDrop it weights each candidate by how often Game.State says it has dropped
        /// and records the pick, so repeats get rarer; without it the pick is unweighted and
        /// nothing is recorded.
        /// </summary>
        public Item GetDropByTier(int dropTier, string skipItem = null, bool changeDrop = true) {
            var relevant = Data.Items.FindAll(x => x.DropTier == dropTier && x.id != skipItem);
            if (relevant.Count > 0) {
                if (changeDrop) {
                    // The first pass finds the smallest drop count, so the weights are relative to
                    // the least-seen item.
                    int minAppears = int.MaxValue;
                    for (int i = 0; i < relevant.Count; i++) {
                        int appears = Game.State.GetItemDrop(relevant[i].id);
                        if (appears < minAppears) {
                            minAppears = appears;
                        }
                    }
                    float[] frequencies = new float[relevant.Count];
                    for (int j = 0; j < relevant.Count; j++) {
                        int appears = Game.State.GetItemDrop(relevant[j].id);
                        // The weight is 1 / (count minus the minimum, plus 1): counts of 3, 3 and
                        // 5 give 1, 1 and 1/3, so the least-dropped items always weigh 1.
                        frequencies[j] = 1f / (appears - minAppears + 1);
                    }
                    var selected = Utils.randomItem(relevant.ToArray(), frequencies);
                    // Recording the drop raises this item's count and lowers its weight on the
                    // next call.
                    Game.State.AddItemDrop(selected.id);
                    return selected;
                } else {
                    return Utils.randomItem(relevant);
                }
                
            }
            return null;
        }

        public int GetTagTier(string tag) {
            // Needs Init to have filled m_TagTiers; an unknown tag logs an error and reads as tier
            // 0.
            if (!m_TagTiers.ContainsKey(tag)) {
                Debug.LogError("Tag " + tag + " missing in tier list!");
                return 0;
            }
            return m_TagTiers[tag];
        }

        public string GetFormattedItemList(int tier) {
            // Reads the items through Game.Data rather than this instance's Data.
            var list = Game.Data.Data.Items.FindAll(x => x.DropTier == tier).ConvertAll(x => x.id);
            return Fixable.GetFormattedItemList(list);
        }

        /// <summary>
        /// Collects the distinct tags of every item at the tier and sorts them; a tier with no
        /// items yields an empty list.
        /// </summary>
        public List<string> GetItemsTags(int tier) {
            var list = Game.Data.Data.Items.FindAll(x => x.DropTier == tier).ConvertAll(x => x.id);
            List<string> tags = new List<string>();
            foreach (var itemID in list) {
                var item = GetItemData(itemID);
                foreach (var tag in item.TagList) {
                    if (!tags.Contains(tag)) {
                        tags.Add(tag);
                    }
                }
            }
            tags.Sort();
            return tags;
        }

        public static int GetRegionStashTier(int region) {
            // Stash tier for a 1-based region: regions 1 and 2 give 1, region 3 gives 2 and region
            // 4 gives 3, matching Item.GetStashRegions.
            return Mathf.Max(1, region - 1);
        }

        public static int GetRegionRewardTier(int region) {
            // The reward tier is one above the region, so region 4 gives 5, which GetRewardRegions
            // maps back to region 4.
            return region + 1;
        }

        public static string GetRegionPointGuid(int region) {
            // Regions are 1-based; only regions 1 to 4 have an entry, and any other value throws.
            return RegionGuids[region - 1];
        }

        public string GetTagCaption(string tag) {
            // Tag rows keep their '#' prefix, so it is added here; tags without a row look up the
            // tag_ text key directly.
            var tagData = Data.Tags.Find(x => x.tag == "#" + tag);
            if (tagData != null) {
                return tagData.GetDisplayCaption();
            } else {
                return Game.Text.GetText("tag_" + tag, TextStrings.Category.FixTags);
            }
        }

        /// <summary>
        /// One spreadsheet row describing an item. Init must run before TagList, DropTier, Caption,
        /// Description or FullCaption are used, since they are filled or bound there.
        /// </summary>
        [Serializable()]
        public class Item {
            public string id;
            public string usable; // eat/drink/equip
            public string quest;
            public string tags;
            public string droptier;
            public List<Sprite> SpriteVariants;
            public GameObject Prefab;

            public List<string> TagList { get; set; }
            public Sprite FirstSprite {
                get {
                    if (SpriteVariants?.Count > 0) {
                        return SpriteVariants[0];
                    } else {
                        return null;
                    }
                }
            }
            /// <summary>
            /// Built by GetFullCaption through the CachedText that Init creates.
            /// </summary>
            public string FullCaption {
                get {
                    return _fullCaption.Get(GetFullCaption);
                }
            }
            public int DropTier { get; set; }
            public bool IsUsable {
                get {
                    // Any non-empty usable value except equip counts, so eat and drink items are
                    // usable but equipment is not.
                    return !string.IsNullOrEmpty(usable) && !usable.Equals("equip");
                }
            }
            public bool IsEdible {
                get {
                    return usable == "eat" || usable == "drink";
                }
            }
            public bool IsEquippable {
                get {
                    return usable == "equip";
                }
            }
            public bool IsQuest {
                get {
                    // Only the exact string 1 marks a quest item.
                    return quest == "1";
                }
            }
            public string Description {
                get {
                    return _description.Get();
                }
            }

            private TextStrings.CachedText _fullCaption;
            private TextStrings.Entry _name;
            private TextStrings.Entry _description;

            public void Init() {
                _name = Game.Text.Get("item_" + id + "_name", TextStrings.Category.Items, false);
                _description = Game.Text.Get("item_" + id + "_description", TextStrings.Category.Items, false);
                // An empty droptier becomes -1; a non-numeric one makes int.Parse throw.
                DropTier = !string.IsNullOrEmpty(droptier) ? int.Parse(droptier) : -1;
                // Splits on '#', trims each part and drops the blanks: " #wood #  metal" gives
                // wood and metal.
                TagList = tags.Split('#').ToList().ConvertAll(x => x.Trim()).FindAll(x => !string.IsNullOrEmpty(x));
                _fullCaption = new TextStrings.CachedText();
            }

            public string Caption {
                get {
                    return _name.Get();
                }
            }

            /// <summary>
            /// Produces a coloured T2-style tier prefix followed by *caption* for each tag, joined
            /// with commas. Items of tier 0 or -1 get no prefix, and the result is passed through
            /// TextType.GetRichText.
            /// </summary>
            private string GetFullCaption() {
                string caption = string.Empty;
                if (DropTier > 0) {
                    string color = TextType.GetTierColor(DropTier);
                    caption += string.Format("<color={0}>T{1}</color> ", color, DropTier);
                }
                var tagCaptions = TagList.ConvertAll(x => "*" + Game.Text.GetText("tag_" + x, TextStrings.Category.FixTags) + "*");
                if (TagList.Count > 0) {
                    caption += string.Join(", ", tagCaptions);
                }
                return TextType.GetRichText(caption);
            }

            /// <summary>
            /// Regions whose stash holds this tier, the reverse of GetRegionStashTier; tiers
            /// outside 1 to 3 give an empty list.
            /// </summary>
            public List<int> GetStashRegions() {
                switch (DropTier) {
                case 1:
                return new List<int>() { 1, 2 };
                case 2:
                    return new List<int>() { 3 };
                case 3:
                    return new List<int>() { 4 };
            }
                return new List<int>();
            }

            /// <summary>
            /// Reverse of GetRegionRewardTier: tiers 2 to 5 map to regions 1 to 4, and any other
            /// tier maps to none.
            /// </summary>
            public List<int> GetRewardRegions() {
                switch (DropTier) {
                    case 2:
                    return new List<int>() { 1 };
                    case 3:
                        return new List<int>() { 2 };
                    case 4:
                        return new List<int>() { 3 };
                    case 5:
                        return new List<int>() { 4 };
                }
                return new List<int>();
            }

            public bool IsMissingIdentification() {
                // When UIData.AllData is set every item reads as identified, and items without a
                // positive tier never need identification.
                if (UIData.AllData) {
                    return false;
                } else {
                    return DropTier > 0 ? !Game.State.IsItemIdentified(id) : false;
                }
            }
        }

        /// <summary>
        /// Tag row: tag includes a leading '#', and tier is the fallback that Init uses for tags no
        /// item carries.
        /// </summary>
        [Serializable()]
        public class Fixtag {
            public string tag;
            public int tier;
            private bool _gotCaption;
            private TextStrings.Entry _caption;

            public string GetDisplayCaption() {
                // Looks up the caption entry once, without the '#', and reuses it on later calls.
                if (!_gotCaption) {
                    string stringName = "tag_" + tag.Substring(1);
                    Debug.Log("get tagname "+ stringName);
                    _caption = Game.Text.Get(stringName, TextStrings.Category.FixTags, false);
                    _gotCaption = true;
                }
                return _caption.Get();
            }
        }

        /// <summary>
        /// Row for a data point; its text entries are bound lazily on first use through
        /// FetchStrings.
        /// </summary>
        [Serializable()]
        public class DataPoint {
            public string guid;
            public string parent;
            public string category;
            public string knot;
            [PreviewSprite]
            public Sprite Icon;

            private TextStrings.Entry _name;
            private TextStrings.Entry _content;
            private bool _fetchedStrings;

            public void AfterImport() {
                // Loads the icon from Resources at Textures/data/<guid>, replacing the serialised
                // one; it is null if no such sprite exists.
                this.Icon = Resources.Load<Sprite>("Textures/data/" + guid);
            }

            private void FetchStrings() {
                if (_fetchedStrings) {
                    return;
                }
                // The flag is set before the lookups, so the fetch is tried only once even if an
                // entry comes back null.
                _fetchedStrings = true;
                _name = Game.Text.Get("data_" + guid + "_name", TextStrings.Category.DataPoints, true);
                _content = Game.Text.Get("data_" + guid, TextStrings.Category.DataPoints, false);
            }

            public string GetContent() {
                FetchStrings();
                return _content.Get();
            }

            /// <summary>
            /// JsonIgnore keeps this computed property, and DisplayName below, out of
            /// Newtonsoft.Json output.
            /// </summary>
            [Newtonsoft.Json.JsonIgnore]
            public bool HasName {
                get {
                    FetchStrings();
                    return _name != null;
                }
            }

            [Newtonsoft.Json.JsonIgnore]
            public string DisplayName {
                get {
                    FetchStrings();
                    string baseString = _name.Get();
                    if (string.IsNullOrEmpty(baseString)) {
                        return string.Empty;
                    }
                    // A name like met1?Old friend:Stranger shows Old friend once Game.State has
                    // data for met1, and Stranger before that; names without that shape are
                    // returned unchanged.
                    if (baseString.Contains("?") && NodeNameConditionalRE.IsMatch(baseString)) {
                        var match = NodeNameConditionalRE.Match(baseString);
                        string conditionFlag = match.Groups[1].Value;
                        if (Game.State.HasData(conditionFlag)) {
                            return match.Groups[2].Value;
                        } else {
                            return match.Groups[3].Value;
                        }
                    }
                    return baseString;
                }
            }
        }

        /// <summary>
        /// Imported spreadsheet contents: the item, tag and data-point rows that GameData reads.
        /// </summary>
        [Serializable()]
        public class DataSpreadsheet {
            public List<Item> Items;
            public List<Fixtag> Tags;
            public List<DataPoint> Points;
        }
    }
}
