/*
 * Builds and inspects a tree of repair parts. Generate fills each slot in m_PartSlots with a copy
 * of a database part whose size fits the slot. The copy takes either the next name in a predefined
 * queue or one picked after level and tag filters, preferring names not used yet. Each copy gets a
 * seed and generates its own children one level deeper. Start collects the direct FixBit children.
 * GetBrokenCount and GetBroken then walk the child parts and those bits, and Update drives an
 * optional status light from the broken count.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

namespace Melnelin
{
    public class FixPart : MonoBehaviour
    {
        /// <summary>
        /// Each slot's sizeDelta bounds the size of the part Generate picks for it, and the slot's
        /// transform becomes the parent of the copy.
        /// </summary>
        public List<RectTransform> m_PartSlots;
        RectTransform m_RectTransform;
        public List<string> m_Breakables;
        /// <summary>
        /// When set, all of this part's own bits add at most 1 to GetBrokenCount, however many of
        /// them are broken.
        /// </summary>
        public bool SingleBroken;
        public string m_Tags;
        public int m_Level;

        /// <summary>
        /// Set by InitSize from the RectTransform sizeDelta, and compared by Generate against slot
        /// sizes when filtering database parts.
        /// </summary>
        public Vector2 size { get; set; }

        public FixPart parentPart { get; set; }

        /// <summary>
        /// Either a value in 0..999 or a seed read from the predefined queue; FixRandomImage,
        /// FixScreenTuner and FixShuffleBits read it so that their random choices repeat for the
        /// same seed.
        /// </summary>
        public int randomSeed { get; set; }

        public string label { get; set; }

        List<FixPart> m_Parts;
        List<FixBit> m_Bits;
        FixTurningSlots _turningSlots;
        Animator m_WorkStatusLight;

        List<string> m_TagsParsed;
        public List<string> tags { get { return m_TagsParsed; } }

        /// <summary>
        /// Creates m_Parts here rather than in Start, so Clear and Generate can run on a freshly
        /// duplicated part before its Start.
        /// </summary>
        void Awake()
        {
            m_Parts = new List<FixPart>();
            m_TagsParsed = new List<string>();
            if (!string.IsNullOrEmpty(m_Tags))
            {
                // The string is split on commas as written, so "metal,!wood" gives the tags
                // "metal" and "!wood".
                m_TagsParsed = new List<string>(m_Tags.Split(','));
            }
            _turningSlots = GetComponent<FixTurningSlots>();
            InitSize();
        }

        /// <summary>
        /// Registers itself as parentPart on every direct child FixBit; deeper descendants are not
        /// collected.
        /// </summary>
        void Start()
        {
            m_Bits = new List<FixBit>();
            for (int i = 0; i < transform.childCount; i++)
            {
                FixBit bit = transform.GetChild(i).GetComponent<FixBit>();
                if (bit != null)
                {
                    m_Bits.Add(bit);
                    bit.parentPart = this;
                }
            }
        }

        /// <summary>
        /// Deactivates each child before Destroy, because Destroy only takes effect at the end of
        /// the frame and the child would otherwise stay visible until then.
        /// </summary>
        public void Clear()
        {
            if (m_Parts != null)
            {
                for (int i = 0; i < m_Parts.Count; i++)
                {
                    m_Parts[i].gameObject.SetActive(false);
                    Destroy(m_Parts[i].gameObject);
                }
                m_Parts.Clear();
            }
        }

        /// <summary>
        /// Replaces all child parts, then searches for an Animator on a "_workStatus" child for the
        /// status light.
        /// </summary>
        public void Generate(int level, int siblingIndex = 0)
        {
            // Parts at level 6 are still created by their parent, but this early return stops them
            // from generating children of their own.
            if (level > 5) return;

            Clear();
            Debug.Log("GENERATE " + name + " L " + level);

            for (int i = 0; i < m_PartSlots.Count; i++)
            {
                RectTransform slot = m_PartSlots[i];
                Debug.Log(name + " > filling slot " + i + " " + slot.name);
                Debug.Log("FILTER size: " + slot.sizeDelta);
                // A part fits when each side is above 60% of the slot and at most the slot: for a
                // 100x50 slot, width must be in (60,100] and height in (30,50].
                List<FixPart> found = Game.UI.Fix.PartsDatabase.FindAll(p => p.size.x <= slot.sizeDelta.x && p.size.y <= slot.sizeDelta.y &&
                 p.size.x > slot.sizeDelta.x * 0.6f && p.size.y > slot.sizeDelta.y * 0.6f);
                // While predefined names are queued, only the size filter applies, so a queued
                // part can be chosen regardless of level or tags.
                if (Game.UI.Fix.PredefinedParts.Count <= 0)
                {
                    found = filterPartsByLevel(found);
                    found = filterPartsByTags(found);
                }

                if (found.Count > 0)
                {
                    FixPart chosenPart = null;
                    int randomSeed = -1;
                    if (Game.UI.Fix.PredefinedParts.Count > 0)
                    {
                        // An entry such as "Knob:42" selects the part named Knob and seed 42;
                        // without a ":" the seed stays -1 and a random one is drawn below.
                        string[] predefParameters = Game.UI.Fix.PredefinedParts[0].Split(':');
                        if (predefParameters.Length > 1) randomSeed = int.Parse(predefParameters[1]);
                        chosenPart = found.Find(x => x.name == predefParameters[0]);
                        if (chosenPart == null) { Debug.LogError("Missing fixpart " + predefParameters[0]); chosenPart = Utils.randomItem(found); }
                        Game.UI.Fix.PredefinedParts.RemoveAt(0);
                        Debug.Log("pick PREDEFINED " + chosenPart.name);
                    }
                    else
                    {
                        // Names already placed in this fix are avoided unless that would leave no
                        // candidates, in which case repeats are allowed.
                        List<FixPart> avoidNames = found.FindAll(x => !Game.UI.Fix.currentPartNames.Contains(x.name));
                        if (avoidNames.Count > 0) found = avoidNames;

                        chosenPart = Utils.randomItem(found);
                    }

                    Game.UI.Fix.currentPartNames.Add(chosenPart.name);
                    Debug.Log("pick " + chosenPart.name);

                    // The copy is reset to zero rotation and centred in its slot before its seed
                    // is set and it generates its own children.
                    FixPart fixPart = Utils.duplicate(chosenPart.gameObject, slot.transform, false).GetComponent<FixPart>();
                    fixPart.transform.localEulerAngles = Vector3.zero;
                    fixPart.m_RectTransform.anchoredPosition = Vector2.zero;
                    fixPart.parentPart = this;
                    m_Parts.Add(fixPart);
                    // Random.Range with int bounds excludes the upper bound, so generated seeds
                    // are 0..999.
                    if (randomSeed < 0)
                    {
                        fixPart.randomSeed = UnityEngine.Random.Range(0, 1000);
                    }
                    else
                    {
                        fixPart.randomSeed = randomSeed;

                    }

                    // Recurses depth first, so a slot's whole subtree is built before the next
                    // slot is filled.
                    fixPart.Generate(level + 1, i);
                }
                else
                {
                    Debug.LogError("NO PART FOUND! ============");
                }
            }
            // The parent transform (the slot, for generated parts) is searched before this part's
            // own children.
            Transform lightSlot = FindDirectChild(transform.parent, "_workStatus");
            if (lightSlot == null)
            {
                lightSlot = FindDirectChild(transform, "_workStatus");
            }
            if (lightSlot != null)
            {
                m_WorkStatusLight = lightSlot.GetComponent<Animator>();
            }
        }

        public bool RequireItem = true;

        /// <summary>
        /// A part counts as a leaf before Awake has run and when it has no generated children.
        /// </summary>
        public bool IsLeaf()
        {
            return m_Parts == null || m_Parts.Count == 0;
        }

        /// <summary>
        /// Parses commands and puts the named bits into the given states, or hands tuner commands
        /// to a FixScreenTuner.
        /// </summary>
        public void ApplyBreakable(UIFix.Breakable breakable)
        {
            string str = breakable.commands;
            // Only the text after the first '#' is used, so "x#a=on;b=off" becomes "a=on;b=off".
            if (str.Contains("#"))
                str = str.Split('#')[1];

            if (str == "tuner")
            {
                breakable.part.GetComponent<FixScreenTuner>().SetBroken();
                return;
            }

            string[] elements = str.Split(';');
            foreach (string element in elements)
            {
                string[] pair = element.Split('=');

                FixBit target;

                // When the breakable names a bit, every pair applies to that bit and the name
                // before '=' is ignored; otherwise that name is looked up among direct children.
                if (breakable.bit != null)
                {
                    target = breakable.bit;
                }
                else
                {
                    target = FindDirectChild(transform, pair[0]).GetComponent<FixBit>();
                }

                target.setState(pair[1], false);
            }
        }

        /// <summary>
        /// Narrows parts by Game.UI.Fix.partTags. For tags [metal, red] and parts A[metal], B[],
        /// C[wood]: "metal" is carried by A, so A and B remain; "red" is carried by none, so
        /// nothing changes. Afterwards any part carrying "!metal" or "!red" is dropped.
        /// </summary>
        public static List<FixPart> filterPartsByTags(List<FixPart> parts)
        {
            // 1. select parts containing common tags
            List<string> tags = Game.UI.Fix.partTags;
            for (int tagIdx = 0; tagIdx < tags.Count; tagIdx++)
            {
                string tag = tags[tagIdx];
                if (parts.Exists(x => x.tags.Contains(tag)))
                {
                    // found someone contains,keep only the ones included (or has no tags, means common fits everywhere)
                    parts = parts.FindAll(x => x.tags.Contains(tag) || x.tags.Count == 0);
                }
            }

            // 2. filter parts having negative tags
            parts = parts.FindAll(p => p.tags.FindAll(t => t.StartsWith("!")).TrueForAll(pt => !tags.Contains(pt.Substring(1))));
            return parts;
        }

        /// <summary>
        /// Keeps untagged parts (level 0) and parts up to two levels below the current one: at
        /// Level 5, levels 0, 3, 4 and 5 pass.
        /// </summary>
        public static List<FixPart> filterPartsByLevel(List<FixPart> parts)
        {
            return parts.FindAll(x => x.m_Level == 0 || (x.m_Level >= (Game.UI.Fix.Level - 2) && x.m_Level <= Game.UI.Fix.Level));
        }

        /// <summary>
        /// Checks only immediate children and returns the first child with that exact name, or
        /// null.
        /// </summary>
        public static Transform FindDirectChild(Transform parent, string name)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                if (parent.GetChild(i).name == name) return parent.GetChild(i);
            }

            return null;
        }

        /// <summary>
        /// Returns the first child part that is not the given one, or null when there is none.
        /// </summary>
        public FixPart getSibling(FixPart child)
        {
            for (int i = 0; i < m_Parts.Count; i++)
            {
                if (m_Parts[i] != child) return m_Parts[i];
            }
            return null;
        }

        /// <summary>
        /// Sums broken counts over the child part subtree and this part's own bits. For bits
        /// reporting 2, 1 and 0 the bits add 3, or 1 when SingleBroken is set.
        /// </summary>
        public int GetBrokenCount(bool ignorePassives = false)
        {
            int broken = 0;

            // count all sub parts recursively
            for (int i = 0; i < m_Parts.Count; i++)
            {
                broken += m_Parts[i].GetBrokenCount(ignorePassives);
            }

            // Until Start has built m_Bits the result is 0, even if child parts reported broken
            // bits.
            if (m_Bits == null)
                return 0;

            // count all bits
            bool hasAnyBroken = false;
            for (int i = 0; i < m_Bits.Count; i++)
            {
                // With ignorePassives, passive bits are skipped unless they are also auto-off.
                if (ignorePassives && m_Bits[i].isPassive && !m_Bits[i].isAutoOff) continue;

                int bitBroken = m_Bits[i].GetBrokenCount();
                if (SingleBroken)
                {
                    if (bitBroken > 0) hasAnyBroken = true;
                }
                else
                {
                    broken += bitBroken;
                }
            }

            if (SingleBroken && hasAnyBroken) broken++;

            return broken;
        }

        /// <summary>
        /// Depth-first search: the child parts are searched before this part's own bits, and the
        /// first broken transform found is returned.
        /// </summary>
        public Transform GetBroken()
        {
            Transform found;
            for (int i = 0; i < m_Parts.Count; i++)
            {
                found = m_Parts[i].GetBroken();
                if (found != null) return found;
            }

            for (int i = 0; i < m_Bits.Count; i++)
            {
                found = m_Bits[i].GetBroken();
                if (found != null) return found;
            }

            return null;
        }

        public void InitSize()
        {
            m_RectTransform = GetComponent<RectTransform>();
            size = m_RectTransform.sizeDelta;
        }

        /// <summary>
        /// Recounts the whole subtree every frame while the light is active, passives included, and
        /// plays "on" only at zero broken.
        /// </summary>
        void Update()
        {
            if (m_WorkStatusLight != null && m_WorkStatusLight.gameObject.activeSelf)
            {
                bool isPlaying = GetBrokenCount(false) == 0;
                m_WorkStatusLight.Play(isPlaying ? "on" : "off");
            }
        }
    }
}
