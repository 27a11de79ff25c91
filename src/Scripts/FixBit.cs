/*
 * Drives one interactive element of a repair puzzle: it keeps a list of named states, each with
 * conditions for switching automatically and with interactions that depend on the held item, and
 * it shows, saves and restores the active state. The starting state comes from the first active
 * child whose name does not start with '_', or from loadState, and setState rebuilds the parsed
 * interaction table that getInteraction, getCaption and Interact read. A click, or a cursor hold
 * that Update sees finish, runs the matched interaction's semicolon-separated commands through
 * doCommand. Those commands change state, move the element, handle held items or fire game
 * triggers. Each frame, Update also re-checks state conditions, animates the position and, for an
 * element named "handle", keeps its own state in step with its child bits.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.UI;
using System.Text.RegularExpressions;


namespace Melnelin
{
    public class FixBit : MonoBehaviour
    {
        /// <summary>
        /// Serialized description of one state. conditions is a semicolon-separated list read by
        /// isValid. Each interactions entry has the form "itemCondition:caption:commands" and is
        /// split on ':' by setState. working set to false makes the element count as broken.
        /// </summary>
        [Serializable]
        public class State
        {
            public string name;
            public string conditions;
            public string[] interactions;
            public bool working = true;
        }

        /// <summary>
        /// Order matters: automatic switching picks the first state whose conditions pass. Names
        /// may end in '_'; lookups trim that suffix, and a current state with such a name blocks
        /// automatic switching.
        /// </summary>
        public List<State> m_States;
        public bool m_AutoSwitch = true;
        public List<string> m_Breakables;
        public bool RequireItem = true;
        private State m_CurrentState;
        protected bool m_Inited;
        /// <summary>
        /// Parsed interactions of the current state: index 0 is the item condition, 1 the caption
        /// and 2 the command list. Interact reads index 2, so an entry used there needs all three
        /// ':'-separated parts.
        /// </summary>
        List<string[]> m_Interactions = new List<string[]>();
        /// <summary>
        /// Matches commands of the form name(args). For example, "move(10,-20)" gives group 1
        /// "move" and group 2 "10,-20"; args cannot contain ')'.
        /// </summary>
        Regex commandRE = new Regex(@"^([a-zA-Z]+)\(([^)]*)\)$");
        private Vector2 m_OriginPosition;
        private Vector2 m_Position = Vector2.zero;
        private RectTransform m_RectTransform;
        /// <summary>
        /// Offset from the authored origin that Update animates toward; zero means the element
        /// rests at its origin.
        /// </summary>
        Vector2 m_TargetPosition = Vector2.zero;
        /// <summary>
        /// Filled only for an element named "handle": its descendant FixBits, excluding itself and
        /// those whose names start with "_sticky". Their states drive the handle's locked/closed
        /// state.
        /// </summary>
        private List<FixBit> m_LockingBits;
        /// <summary>
        /// Set by moveTo's buckle flag. While true, reaching the target sends the element back to
        /// its origin.
        /// </summary>
        private bool m_Buckling;
        private bool m_IsPassive;
        private bool _stateLoaded;
        private FixBitItemPad m_ItemPad;
        
        public FixPart parentPart
        {
            get;
            set;
        }

        public bool PreviousStateLoaded
        {
            get { return _stateLoaded; }
        }

        void Awake()
        {
            m_RectTransform = GetComponent<RectTransform>();
            m_OriginPosition = m_RectTransform.anchoredPosition;
            m_Position = m_OriginPosition;
            m_TargetPosition = Vector2.zero;
            m_ItemPad = GetComponent<FixBitItemPad>();

            // The element is passive when any state's conditions are exactly "all_works"; a state
            // that combines that token with other conditions does not count.
            m_IsPassive = m_States.Exists(x => x.conditions == "all_works");
        }

        public bool isPassive
        {
            get { return m_IsPassive; }
        }

        public bool isAutoOff
        {
            get { return currentState.conditions.Contains("auto_off"); }
        }

        /// <summary>
        /// The sensor and item pad are initialised before checkInited because either can change the
        /// bit. The sensor rewrites state 0's interactions before setState parses them. A sticker
        /// pad calls setState("item"), after which checkInited finds m_Inited set and keeps that
        /// state.
        /// </summary>
        protected virtual void Start()
        {
            var scentBit = GetComponent<FixBitSensor>();
            if (scentBit != null)
            {
                scentBit.Init();
            }

            var itemPad = GetComponent<FixBitItemPad>();
            if (itemPad != null)
            {
                itemPad.Init();
            }


            var selectable = GetComponent<GuiSelectable>();
            if (selectable)
            {
                selectable.onClicked = OnClicked;
                selectable.getCaption = getCaption;
            }
            checkInited();

            // An object named "handle" collects its locking bits once. It also writes the owning
            // part's label into a direct child named "_label" when both the child and the label
            // exist.
            if (name == "handle")
            {
                m_LockingBits = new List<FixBit>(GetComponentsInChildren<FixBit>());
                m_LockingBits.Remove(this);
                m_LockingBits.RemoveAll(x => x.name.StartsWith("_sticky"));

                if (parentPart != null)
                {
                    Transform label = FixPart.FindDirectChild(transform, "_label");
                    string lbl = parentPart.label;
                    if (label != null && !string.IsNullOrEmpty(lbl))
                    {
                        label.GetComponentInChildren<Text>().text = lbl;
                    }
                }
            }
        }


        // check if at least 1 state is not working
        public bool HasAnyNonWorkingState()
        {
            return m_States.Exists(state => state.working == false);
        }


        /// <summary>
        /// Runs once. It enters the state named after the first active child whose name does not
        /// start with '_', without saving. If no child qualifies, or the name matches no state, the
        /// current state stays null.
        /// </summary>
        protected virtual void checkInited()
        {
            if (m_Inited) return;
            m_Inited = true;
            for (int i = 0; i < transform.childCount; i++)
            {
                if (transform.GetChild(i).gameObject.activeSelf &&
                    !transform.GetChild(i).name.StartsWith("_"))
                {
                    setState(transform.GetChild(i).name, false);
                    break;
                }
            }
        }

        public State currentState
        {
            get
            {
                checkInited();
                return m_CurrentState;
            }
        }

        public string currentStateName
        {
            get
            {
                var state = currentState;
                return state != null ? state.name : string.Empty;
            }
        }


        public int currentStateIndex
        {
            get
            {
                var state = currentState;
                // A null current state also yields 0, the same value as the first state.
                return state != null ? m_States.IndexOf(state) : 0;
            }
        }

        protected bool isValid(State state)
        {
            if (string.IsNullOrEmpty(state.conditions)) return true;
            return isValid(state.conditions);
        }

        /// <summary>
        /// Every semicolon-separated condition must pass, and unknown or empty tokens are ignored;
        /// for example, "power_on;foo" depends only on power. "auto_off" always fails, which keeps
        /// such states out of automatic switching. "sibling_works" returns true straight away when
        /// there is no sibling, skipping any later conditions.
        /// </summary>
        public bool isValid(string conditions)
        {
            string[] items = conditions.Split(';');
            foreach (var item in items)
            {
                if (item == null)
                    continue;

                switch (item)
                {

                    // puzzle state is valid unless this part's sibling has something broken
                    case "sibling_works":
                        {
                            // Looks up the sibling of this bit's part under that part's own parent
                            // part, then fails only if the sibling reports broken bits.
                            var siblingPart = parentPart.parentPart.getSibling(parentPart);
                            if (siblingPart == null)
                            {
                                return true;
                            }
                            if (siblingPart.GetBrokenCount(false) > 0)
                            {
                                return false;
                            }
                            break;
                        }

                    case "all_works":
                        if (!Game.UI.Fix.AllWorks()) return false;
                        break;

                    case "power_on":
                        if (!Fix.IsPowerOn()) return false;
                        break;

                    case "auto_off":
                        return false;
                }


            }
            return true;
        }

        /// <summary>
        /// In the "item" state, an element with an item pad delegates to the pad, which reports 1
        /// only for a placed item that fails the pad's condition. Otherwise a non-working current
        /// state counts as one break.
        /// </summary>
        public int GetBrokenCount()
        {
            if (m_ItemPad != null && currentState.name=="item")
            {
                return m_ItemPad.GetBrokenCount();
            }

            if (!currentState.working) return 1;
            return 0;
        }

        /// <summary>
        /// Locking bits are checked before the element itself, so a handle points at its first
        /// broken child. Returns null when nothing is broken.
        /// </summary>
        public Transform GetBroken()
        {
            if (m_LockingBits != null)
            {
                for (var i = 0; i < m_LockingBits.Count; i++)
                {
                    if (m_LockingBits[i].currentState.working == false)
                    {
                        return m_LockingBits[i].transform;
                    }
                }
            }

            if (!currentState.working) return transform;
            return null;
        }

        /// <summary>
        /// Scans states in list order and switches to the first whose conditions pass, saving the
        /// change. Nothing happens when no state passes, when the first passing state is already
        /// current, or when the current state's name ends in '_'.
        /// </summary>
        void checkStateConditions()
        {
            State valid = null;
            if (currentStateName.EndsWith("_")) return;
            for (int i = 0; i < m_States.Count; i++)
            {
                if (isValid(m_States[i]))
                {
                    valid = m_States[i];
                    break;
                }
            }
            if (valid != null && valid != m_CurrentState)
            {
                Debug.Log("element " + name + " autoswitched to " + valid.name);
                string state = valid.name;
                setState(state);
            }
        }

        protected virtual void Update()
        {
            // A hold primed by getCaption finishes here rather than in OnClicked. When the cursor
            // reports the hold on this element as done, the flag is consumed so the interaction
            // runs only once.
            if (Game.UI.Cursor.DisplayedHoldingCircle == transform && Game.UI.Cursor.PendingHoldDone)
            {
                Game.UI.Cursor.PendingHoldDone = false;
                Interact();
            }

            if (m_AutoSwitch && parentPart != null)
            {
                // A current state whose conditions contain "auto_off" suspends automatic
                // switching.
                if (m_CurrentState == null || !m_CurrentState.conditions.Contains("auto_off"))
                {
                    checkStateConditions();
                }
            }

            // Moves toward origin plus target at 1000 units per second and stops once within 1
            // unit. For example, a 250-unit move takes about a quarter of a second.
            if (Vector2.Distance(m_Position, m_OriginPosition + m_TargetPosition) >= 1f)
            {
                m_Position = Vector2.MoveTowards(
                    m_Position, 
                    m_OriginPosition + m_TargetPosition,
                    Time.deltaTime * 1000f);

                m_RectTransform.anchoredPosition = m_Position;
                // For a buckle, arriving resets the target to zero, so the following frames carry
                // the element back to its origin.
                if (Vector2.Distance(m_Position, m_OriginPosition + m_TargetPosition) < 1f &&
                    m_Buckling)
                {
                    m_TargetPosition = Vector2.zero;

                }
            }

            if (m_LockingBits != null)
            {
                // If the handle is "locked" and every locking bit is "none", it becomes "closed".
                // If it is in any other state and some bit is not "none", it becomes "locked".
                // With an empty bit list allOff is true, so a "locked" handle closes.
                bool anyBitOn = currentStateName == "locked";
                bool allOff = !m_LockingBits.Exists(b => b.currentStateName != "none");
                if (anyBitOn && allOff)
                {
                    setState("closed");
                }
                else if (!anyBitOn && !allOff)
                {
                    setState("locked");
                }
            }

        }


        /// <summary>
        /// Ignored while Fix input is inactive. Also ignored while the hold circle is on this
        /// element, so hold interactions fire only from Update.
        /// </summary>
        protected virtual void OnClicked(GuiSelectable selectable)
        {
            if (!Fix.IsInputActive) return;
            // Are we currently holding the cursor?
            if (Game.UI.Cursor.DisplayedHoldingCircle == transform)
            {
                return;
            }
            Interact();

        }

        /// <summary>
        /// The held item's id is captured before the commands run, for the comparison below. An
        /// interaction with an empty caption never marks the item as used.
        /// </summary>
        void Interact()
        {
            Debug.Log("CLICKED " + name);

            string[] interaction = getInteraction();
            string itemId = Fix.HoldingItem?.id;
            if (interaction != null)
            {
                DoCommands(interaction[2]);
                if (!string.IsNullOrEmpty(interaction[1]))
                {
                    // The commands may have removed or replaced the held item,
                    // so only mark it as used if it is still the same item.
                    if (Fix.HoldingItem != null && Fix.HoldingItem.id == itemId)
                    {
                        Fix.HoldingItem.OnItemUsed();
                    }
                }
            }
        }

        private void DoCommands(string commands)
        {
            // Empty segments, such as those left by a trailing ';', are skipped.
            var cmds = commands.Split(';');
            for (int i = 0; i < cmds.Length; i++)
            {
                if (!string.IsNullOrEmpty(cmds[i]))
                {
                    doCommand(cmds[i]);
                }
            }
        }


        UIFix Fix
        {
            get { return Game.UI.Fix; }
        }





        /// <summary>
        /// Text shaped like name(args) is dispatched by name, and unknown names are ignored. Any
        /// other text is a bare word handled in the else branch.
        /// </summary>
        protected virtual void doCommand(string command)
        {
            var m = commandRE.Match(command);
            if (m.Success)
            {
                string strCommand = m.Groups[2].Value;
                switch (m.Groups[1].Value)
                {
                    case "setState":
                        setState(strCommand);
                        break;

                    case "audio":
                        // Quotes around the argument are stripped, so audio('click') plays
                        // "click".
                        Game.Audio.PlaySound(strCommand.Trim('\''));
                        break;

                    case "effect":
                        Fix.ShowParticles(this, strCommand);
                        break;


                    case "holdItem":
                        // With an item pad, the pad's current item is picked up; otherwise args is
                        // used as an item id.
                        if (m_ItemPad != null)
                        {
                            Fix.HoldItem(m_ItemPad.currentItem);
                        }
                        else
                        {
                            Fix.HoldItem(strCommand);
                        }
                        break;

                    case "addSticker":
                        if (m_ItemPad != null)
                        {
                            // Gives the pad's item to the player and hides the pad object.
                            Game.Player.AddItem(m_ItemPad.currentItem, true, true);
                            m_ItemPad.gameObject.SetActive(false);
                        }
                        break;

                    case "removeItem":
                        // With an item pad, or with args "*", the currently held item is removed;
                        // otherwise args names the item to remove.
                        if (m_ItemPad != null || strCommand == "*")
                        {
                            Fix.RemoveItem(Fix.HoldingItem);
                        }
                        else
                        {
                            Fix.RemoveItem(strCommand);
                        }
                        break;

                    case "move":
                        {
                            // Args must be two integers, for example "0,-40"; int.Parse throws on
                            // anything else. buckle takes the same args but springs back after
                            // arriving.
                            string[] coords = strCommand.Split(',');
                            moveTo(int.Parse(coords[0]), int.Parse(coords[1]));
                            break;
                        }

                    case "buckle":
                        {
                            string[] coords = strCommand.Split(',');
                            moveTo(int.Parse(coords[0]), int.Parse(coords[1]), true);
                            break;
                        }

                    case "children":
                        // children(on) enables the locking bits' selectables, and any other args
                        // disables them. This relies on m_LockingBits, which only a "handle"
                        // fills.
                        setChildrenBitsEnabled(strCommand == "on");
                        break;
                    case "updateTuner":
                        GetComponentInParent<FixScreenTuner>().UpdateTuner();
                        break;

                    default:
                        break;
                }

            }
            else
            {
                // A bare "item" places the held item onto the pad. The word then also goes through
                // the state check below, so it switches to an "item" state if one exists.
                if (command == "item" && m_ItemPad != null)
                {
                    m_ItemPad.OnItemPlaced(Fix.HoldingItem);
                }
                // A bare word naming a state, ignoring trailing '_', switches to that state; any
                // other word becomes a game trigger.
                if (m_States.Exists(x => x.name.TrimEnd('_') == command))
                {
                    setState(command);
                }
                else
                {
                    bool requiredFixtag = false;
                    // A "hint_<tag>" word records a job requirement when the tag equals a known
                    // tag minus its first character (ignoring case), or starts with glow, dip or
                    // scent. If that call returns true, the trigger is delayed by half a second.
                    if (!string.IsNullOrEmpty(command) && command.StartsWith("hint_"))
                    {
                        var fixtag = command.Substring("hint_".Length);
                        if (Game.Data.Data.Tags.Find(x => x.tag.Substring(1).Equals(fixtag, StringComparison.InvariantCultureIgnoreCase)) != null ||
                            fixtag.StartsWith("glow") || fixtag.StartsWith("dip") || fixtag.StartsWith("scent"))
                        {
                            requiredFixtag = Game.State.AddJobRequirement(Fix.Fixable, fixtag);
                        }
                    }
                    

                    float d = requiredFixtag ? 0.5f : 0f;
                    StartCoroutine(DelayedTrigger(command, d));
                }
            }
        }

        private IEnumerator DelayedTrigger(string trigger, float delay)
        {
            // With a positive delay, player controls and Fix input are blocked for that time
            // before firing. The word fires both as itself and with an "added_" prefix, so
            // "hint_x" also fires "added_hint_x".
            if (delay > 0f)
            {
                Game.Player.ControlsEnabled = false;
                Fix.BlockInput(delay);
                yield return new WaitForSeconds(delay);
                Game.Player.ControlsEnabled = true;

            }
            Game.Trigger(trigger);
            Game.Trigger("added_" + trigger, null, true);
        }

        private void setChildrenBitsEnabled(bool enable)
        {
            for (int i = 0; i < m_LockingBits.Count; i++)
            {
                m_LockingBits[i].GetComponent<GuiSelectable>().enabled = enable;
            }
        }

        /// <summary>
        /// Returns the first interaction whose item condition matches the held item, testing each
        /// entry in this order: exact id (an empty condition matches an empty hand), "#tag" against
        /// the held item's tags, "*" for any held item, and then IsItemValid. Returns null if none
        /// match.
        /// </summary>
        string[] getInteraction()
        {
            var itemName = string.Empty;
            var currentItem = Fix.HoldingItem;
            if (currentItem != null)
            {
                itemName = currentItem.id;
            }
            return m_Interactions.Find(x => {
                if (x[0] == itemName) return true;
                if (x[0].StartsWith("#") &&
                    currentItem != null &&
                    currentItem.HasTag(x[0].Substring(1)))
                    return true;
                if (x[0] == "*" && !string.IsNullOrEmpty(itemName)) return true;

                return IsItemValid(x[0], itemName);
            });
        }


        /// <summary>
        /// The new offset is animated in Update and saved straight away, so loadState can restore
        /// the position.
        /// </summary>
        public void moveTo(int x, int y, bool buckle = false)
        {
            m_TargetPosition = new Vector2(x, y);
            m_Buckling = buckle;
            saveState();
        }


        /// <summary>
        /// Builds the hover caption from the matched interaction's caption field. A leading '_'
        /// marks a hold interaction: calling this sets the cursor's hold target to this element,
        /// "_SPIN_" also selects the spin animation, and the prefix is removed. For example,
        /// "_SPIN_turn_knob" becomes "turn_knob".
        /// </summary>
        protected string getCaption()
        {
            string[] interaction = getInteraction();
            if (interaction != null)
            {
                var itemName = interaction[1];
                if (itemName.StartsWith("_"))
                {
                    // spinner
                    Game.UI.Cursor.HoldCircle = transform;
                    if (itemName.StartsWith("_SPIN_"))
                    {
                        Game.UI.Cursor.HoldAnim = "spin";
                        itemName = itemName.Substring("_SPIN_".Length);
                    }
                    else
                    {
                        itemName = itemName.Substring(1);
                    }

                }
                // A caption containing '_' is treated as a text key and replaced by its localized
                // text when an entry is found; otherwise it is shown as written.
                if (itemName.Contains("_"))
                {
                    var entry = Game.Text.Get(itemName, TextStrings.Category.UNDEFINED, false);
                    if (entry != null)
                    {
                        itemName = entry.Get(TextStrings.Language.UNDEFINED, false);
                    }
                }
                return itemName;
            }
            return string.Empty;
        }


        /// <summary>
        /// Reads the format written by saveState: a state name, optionally followed by '|' and a
        /// dictionary holding an x/y offset and a placed item. The offset is applied instantly
        /// rather than animated, an "item" entry needs an item pad on this object, and the state is
        /// set without saving again.
        /// </summary>
        public virtual void loadState(string state)
        {
            _stateLoaded = true;
            checkInited();
            if (state.Contains("|"))
            {
                var items = state.Split('|');
                var dict = Utils.StringToDict(items[1]);

                if (dict.ContainsKey("x"))
                {
                    m_TargetPosition = new Vector2(
                        Game.FloatParse(dict["x"]),
                        Game.FloatParse(dict["y"]));
                    Debug.Log(name + " LOAD MOVE TO " + m_TargetPosition);
                    m_Position = m_OriginPosition + m_TargetPosition;
                    m_RectTransform.anchoredPosition = m_Position;
                }
                if (dict.ContainsKey("item"))
                {
                    m_ItemPad.OnItemPlaced(dict["item"]);
                }
                state = items[0];
            }
            setState(state, false);
        }

        /// <summary>
        /// Names are matched with trailing '_' trimmed, so "open" selects a state named "open_". An
        /// unknown name only logs a warning and keeps the previous state. m_Inited is set first so
        /// that checkInited never overrides an explicit state, and the sensor and pad Init calls do
        /// nothing after their first run.
        /// </summary>
        public void setState(string state, bool saveChange = true)
        {
            m_Inited = true;
            var scentBit = GetComponent<FixBitSensor>();
            if (scentBit != null)
            {
                scentBit.Init();
            }

            var itemPad = GetComponent<FixBitItemPad>();
            if (itemPad != null)
            {
                itemPad.Init();
            }

            if (!m_States.Exists(x => x.name.TrimEnd('_') == state)) { Debug.LogWarning("State " + state + " not found on " + name); return; }
            Fix.SetState(transform, state);
            m_CurrentState = m_States.Find(x => x.name.TrimEnd('_') == state);
            m_Interactions.Clear();
            for(int i = 0; i < m_CurrentState.interactions.Length; i++)
            {
                var parts = m_CurrentState.interactions[i].Split(':');
                m_Interactions.Add(parts);
            }
            if (saveChange) saveState();
        }


        /// <summary>
        /// Saves the state name with trailing '_' trimmed, adding '|' and a dictionary only when
        /// the element is offset or holds a pad item. For example, an unmoved bit in state "open_"
        /// saves just "open". x and y are always written together, only for a non-zero offset.
        /// </summary>
        void saveState()
        {
            string state = currentStateName.TrimEnd('_');
            Dictionary<string, string> dict = new Dictionary<string, string>();
            if (m_TargetPosition.magnitude > 0)
            {
                dict.Add("x", m_TargetPosition.x.ToString());
                dict.Add("y", m_TargetPosition.y.ToString());
            }
            if (m_ItemPad != null && m_ItemPad.currentItem != null)
            {
                dict.Add("item", m_ItemPad.currentItem.GetVariantId());
            }
            if (dict.Count > 0)
            {
                state += "|" + Utils.DictToString(dict); 
            }

            Fix.SaveBitState(gameObject, state);
        }

        /// <summary>
        /// The condition is a comma-separated list of alternatives, and any one of them suffices:
        /// an exact item id, or '#' tags joined by '+' that the item must all carry. For example,
        /// "wrench,#metal+#small" accepts "wrench" or any item tagged both metal and small. Tag
        /// alternatives are checked only when the item's data is found.
        /// </summary>
        public static bool IsItemValid(string conditionString, string itemID)
        {
            var items = conditionString.Split(',');
            var itemData = Game.Data.GetItemData(itemID);
            for (int i = 0; i < items.Length; i++)
            {
                if (items[i] == itemID) return true;

                // check for tags
                if (itemData != null && items[i].StartsWith("#"))
                {
                    var tags = items[i].Split('+');
                    bool hasAllTags = true;
                    for (int j = 0; j < tags.Length; j++)
                    {
                        string tag = tags[j].Trim('#');
                        if (!itemData.TagList.Contains(tag))
                        {
                            hasAllTags = false;
                            break;
                        }
                    }
                    if (hasAllTags) return true;
                }
            }

            return false;
        }
    }
}
