/*
 * Models a repairable machine that moves through Broken, MissingCart and Online states, showing or
 * hiding linked GameObjects and enabling an optional Drivable to match the current state. Awake
 * wires the owner bot's interact callback and, for objects under a Turnable, takes an item ID from
 * Game.State. Start then loads saved data under that ID, draws a variant and builds the reward
 * list. Interact opens the fix UI or the inventory, or fires talk triggers, depending on State.
 * OnJustFixed, OnMindcartSelected and SwitchState drive the transitions, and each SwitchState call
 * records the job state, saves through ISavable and refreshes the linked objects.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Collections;
using UnityEngine.SceneManagement;

namespace Melnelin
{
    public class Fixable : Interactive, ISavable
    {
        /// <summary>
        /// When set, and OwnerLinked is true, this bot's interaction goes to OnOwnerInteract; when
        /// null, Start builds no reward list and SwitchState skips the owner triggers and the
        /// success message.
        /// </summary>
        public Bot Owner;
        public JobCategory Category;
        [Tooltip("Maximum tier level. Limited by region.")]
        public int Level = 1;
        public bool OwnerLinked = true;
        /// <summary>
        /// In Start RewardTicket takes precedence over RewardItem, while GetReward mixes both when
        /// both are set.
        /// </summary>
        public bool RewardTicket = true;
        public bool RewardItem = true;
        /// <summary>
        /// A number from 0 to 999 as text, set in Start; ShowSuccess and GiveReward parse it back
        /// with int.Parse.
        /// </summary>
        public string Variant { get; private set; }
        public string Seed { get; private set; }
        /// <summary>
        /// Invoked on each SwitchState(Online), after the online triggers and the ambush
        /// bookkeeping.
        /// </summary>
        public Action OnAfterOnline;
        public FixableState State;
        public string Tags;
        [TextArea]
        public string PredefinedParts;
        /// <summary>
        /// A non-empty value routes OnJustFixed through MissingCart and switches the owner dialogue
        /// to the nocart variants.
        /// </summary>
        public string MindcartID;
        /// <summary>
        /// Objects in these three lists are shown only in their matching state; UpdateActives turns
        /// off any listed object whose state is not current.
        /// </summary>
        public List<GameObject> BrokenActives;
        public List<GameObject> MissingCartActives;
        public List<GameObject> OnlineActives;
        public Drivable Drivable;

        /// <summary>
        /// Per-part data kept while Broken; it is saved as a nested JSON string under "fixbits" and
        /// replaced wholesale on load.
        /// </summary>
        public SaveState.Dict SaveDataDict { get; set; }

        /// <summary>
        /// Either 0 or 1, taken from the parity of the parent Location's sibling index.
        /// </summary>
        private int _rewardGroupIndex;
        private List<string> _rewards = new List<string>();
        private int _partsFixed;
        /// <summary>
        /// Assigned only when a Turnable is a parent; otherwise it is still null when Start passes
        /// it to TryLoad.
        /// </summary>
        private string _id;
        /// <summary>
        /// Selects the "manual" or "help" trigger suffix in SwitchState and gates the ambush fix
        /// count; it defaults to true, so a switch to Online without OnJustFixed counts as manual.
        /// </summary>
        private bool _fixedManual = true;

        private void Awake()
        {
            SaveDataDict = new SaveState.Dict();

            if (Owner && OwnerLinked)
            {
                // Plain assignment, so any callback already on the owner is replaced rather than
                // added to.
                Owner.OnInteractCallback = OnOwnerInteract;                
            }

            // Items under a Turnable get an ID here so that Start can load their saved data by it.
            if (GetComponentInParent<Turnable>() != null)
            {
                _id = Game.State.GetItemID(this);
            }
        }

        private void Start()
        {
            // Loading runs before rewards are built, so LoadData can restore State and the parts
            // count first, and UpdateActives at the end reflects the loaded state.
            Game.State.TryLoad(this, _id);

            Seed = ProceduralSeed.Fetch(gameObject);
            // Drawn from UnityEngine.Random before the setRandomSeed call later in this method.
            Variant = UnityEngine.Random.Range(0, 1000).ToString();

            if (Owner != null)
            {
                if (RewardTicket)
                {
                    // A single ticket reward, built from the prefix and the current region ID.
                    _rewards = new List<string>() { "mealticketR" + Game.RoomList.RegionID.ToString() };
                }
                else if (RewardItem)
                {
                    string jobID = GetJobID();
                    _rewardGroupIndex = 0;
                    Location location = GetComponentInParent<Location>();
                    if (location != null)
                    {
                        // Alternating locations in the hierarchy get alternating groups: sibling
                        // index 3 gives group 1, and index 4 gives group 0.
                        _rewardGroupIndex = location.transform.GetSiblingIndex() % 2;
                    }

                    int targetLevel = Level + 1;
                    _rewards = Game.Data.GetRewardGroup(targetLevel, Game.Time.Day, _rewardGroupIndex);

                    // Seeding with the job ID, which includes the day, repeats the shuffle order
                    // for the same machine on the same day.
                    Utils.setRandomSeed(jobID);
                    _rewards = Utils.Shuffle(_rewards);
                }
            }

            UpdateActives();
        }
            
        public void SetPartsFixed(int partsFixed)
        {
            // Only stored here; GetSaveData writes it out while the state is Broken.
            _partsFixed = partsFixed;
        }

        public List<string> Rewards { get { return _rewards; } }

        public int PartsFixed { get { return _partsFixed; } }

        public string GetJobID()
        {
            // Quest jobs are keyed by object name alone. Other jobs add the day, location name and
            // rounded position: day 3, name Pump, location Yard at (12.4, -5.6) gives
            // 3_Pump_Yard_12_-6.
            if (Category == JobCategory.Quest)
            {
                return name;
            }
            else
            {
                Location location = GetComponentInParent<Location>();
                int x = Mathf.RoundToInt(transform.position.x);
                int y = Mathf.RoundToInt(transform.position.y);
                return string.Format("{0}_{1}_{2}_{3}_{4}", Game.Time.Day, name, location != null ? location.name : string.Empty, x, y);
            }
        }

        public override void Interact()
        {
            base.Interact();

            // Nothing beyond the base call happens while a director sequence is running.
            if (Game.Director.IsSequenceRunning)
            {
                return;
            }

            switch (State)
            {
                case FixableState.Broken:
                    {
                        string jobId = GetJobID();
                        // The job is registered only once, but the fix UI opens on every Broken
                        // interaction.
                        if (!Game.State.HasJob(this))
                        {
                            Game.State.AddJob(this);
                        }

                        Game.UI.Fix.Show(this);
                        break;
                    }

                case FixableState.MissingCart:
                    {
                        string itemID = MindcartID;
                        GameData.Item item = Game.Data.GetItemData(itemID);
                        string title = T.Fn("fn_fixable_mindcart_insert").Replace("_MINDCART_", item.Caption);
                        // The title and the required item ID are joined by a colon into one string
                        // for the inventory view, and OnMindcartSelected receives the chosen item.
                        Game.UI.Inventory.Show(title + ":" + itemID, OnMindcartSelected, false, null);
                        break;
                    }

                case FixableState.Online:
                    {
                        Game.Trigger("talk_" + name);

                        // Generic jobs fire an extra trigger with the machine name and variant on
                        // each Online interaction.
                        if (Category == JobCategory.Generic)
                        {
                            Game.Trigger("sidejob_machine_fixed", new List<List<string>>()
                            {
                                new List<string>(){ "A", name },
                                new List<string>(){ "i_VARIANT", Variant }
                            });
                        }
                        break;
                    }
            }

        }

        public string GetNick()
        {
            // Any machine with a MindcartID returns the missing-cart text, whatever its current
            // State.
            if (WasMindcartMissing())
            {
                return T.Fn("fn_fixable_mindcart_missing");
            }
            return name;
        }

        private void OnMindcartSelected(Item item)
        {
            // State becomes Online at once, so further interaction takes the Online branch, but
            // the online triggers, save and object refresh wait for SwitchState in the coroutine.
            State = FixableState.Online;
            Game.Player.RemoveItem(item);
            StartCoroutine(OnMindcartInserted());
        }

        private IEnumerator OnMindcartInserted()
        {
            // Fires the after-nocart trigger, waits five seconds, then runs the full Online
            // transition.
            Game.Trigger("after_nocart_online", null, true, null, null);
            yield return new WaitForSeconds(5);
            SwitchState(FixableState.Online);
            yield return null;
        }

        public bool WasMindcartMissing()
        {
            // True whenever a MindcartID is configured, even after the cart has been inserted.
            return !string.IsNullOrEmpty(MindcartID);
        }

        private void OnOwnerInteract()
        {
            bool cart = WasMindcartMissing();
            // Broken and MissingCart share the broken line, filled with the fixable label and the
            // reward list, while Online gives the thanks line with the label only.
            switch (State)
            {
                case FixableState.Broken:
                case FixableState.MissingCart:
                    {
                        // Seeding from the name makes random calls after this point give the same
                        // sequence for the same machine.
                        Utils.setRandomSeed(name + "_sidequest_broken");
                        string id = cart ? "sidequest_nocart_broken" : "sidequest_broken";
                        Game.Trigger(id, new List<List<string>>() 
                        { 
                            new List<string>(){ "A", Owner.name }, 
                            new List<string>(){ "i_VARIANT", Variant } 
                        }, false, null, new List<List<string>>()
                        {
                            new List<string>(){ "_FIXABLE_", GetLabel() },
                            new List<string>(){ "_REWARD_", GetRewardsList() }
                        });
                        break;
                    }
                case FixableState.Online:
                    {
                        string id = cart ? "sidequest_nocart_fixed_thanks" : "sidequest_fixed_thanks";
                        Game.Trigger(id, new List<List<string>>()
                        {
                             new List<string>(){"A", Owner.name },
                             new List<string>(){ "i_VARIANT", Variant },
                        }, false, null, new List<List<string>>()
                        {
                            new List<string>(){ "_FIXABLE_", GetLabel() },
                        });

                        break;
                    }
            }
        }

        public void OnJustFixed(bool manual = true)
        {
            // Closes the fix UI and records whether the repair was manual before the state switch
            // reads that flag.
            Game.UI.Fix.Hide();
            _fixedManual = manual;

            if (WasMindcartMissing())
            {
                SwitchState(FixableState.MissingCart);
            }
            else
            {
                SwitchState(FixableState.Online);
            }            
        }

        public string GetReward()
        {
            // With both flags set, about one call in five gives the region ticket and the rest
            // give "drop" plus Level + 1. With neither flag set, the drop ID is returned.
            string rewardItemID = "mealticketR" + Game.RoomList.RegionID.ToString();
            string dropID = "drop" + (Level + 1).ToString();

            if (RewardItem && RewardTicket)
            {
                return UnityEngine.Random.value < 0.2f ? rewardItemID : dropID;
            } 
            else if (RewardTicket)
            {
                return rewardItemID;
            }
            else
            {
                return dropID;
            }
        }

        public string GetRewardsList()
        {
            return GetFormattedItemList(Rewards);
        }

        public static string GetFormattedItemList(List<string> itemIDs)
        {
            // Each ID is mapped to its item caption before formatting.
            return GetFormattedList(itemIDs.ConvertAll(x => Game.Data.GetItemData(x).Caption));
        }

        public static string GetFormattedList(List<string> names)
        {
            // Each name is wrapped in asterisks and joined with the two UI separators, so A, B, C
            // become *A*, join, *B*, last join, *C*. A single name is returned alone, and an empty
            // list gives an empty string.
            if (names.Count == 0)
            {
                return string.Empty;
            }

            string listJoin = T.UI("ui_list_itemjoin");
            string listJoinLast = T.UI("ui_list_itemjoinlast");
            // ConvertAll builds a new list, so the caller's list is left unchanged.
            names = names.ConvertAll(x => "*" + x + "*");
            string rewardsList = null;
            if (names.Count > 1)
            {
                rewardsList = string.Join(listJoin, names.GetRange(0, names.Count - 1).ToArray()) + listJoinLast + names[names.Count - 1];
            }
            else
            {
                rewardsList = names[0];
            }
            return rewardsList;
        }

        public enum JobCategory
        {
            Quest,
            Generic
        }

        public enum FixableState
        {
            Broken,
            MissingCart,
            Online
        }

        public void SwitchState(FixableState state)
        {
            // MissingCart only fires its trigger. Online notifies the owner, fires name-based
            // triggers, updates ambush counts and calls OnAfterOnline. In every state, including
            // Broken, the job state is then recorded, saved and the objects refreshed.
            State = state;
            switch (state)
            {
                case FixableState.MissingCart:
                    {
                        Game.Trigger("fixed_but_missingcart");                        
                        break;
                    }
                case FixableState.Online:
                    {
                        if (Owner)
                        {
                            // Generic jobs show a message followed by a reward choice; other
                            // categories fire fixable_online with a reward from GetReward.
                            if (Category == JobCategory.Generic)
                            {
                                ShowSuccess();
                            }
                            else
                            {
                                Game.Trigger("fixable_online", new List<List<string>>()
                                {
                                    new List<string>(){ "A", Owner.name },
                                    new List<string>(){ "REWARD", GetReward() },
                                    new List<string>(){ "i_VARIANT", Variant },
                                }, false, null, new List<List<string>>()
                                {
                                    new List<string>(){ "_FIXABLE_", GetLabel() },
                                });
                            }                            
                        }

                        // Spaces are stripped from the name, so "Water Pump" yields
                        // after_WaterPump_online, then WaterPump_manual_fixed or
                        // WaterPump_help_fixed.
                        Game.Trigger("after_" + name.Replace(" ", "") + "_online", null, true, null, null);

                        string type = _fixedManual ? "manual" : "help";
                        Game.Trigger(name.Replace(" ", "") + "_" + type + "_fixed", null, true, null, null);

                        if (_fixedManual)
                        {
                            bool factionJoined = Game.State.HasToken("factionsJoined");
                            bool ambushNow = Game.Ambushes.IsAmbushEnabled();
                            // Only manual repairs count toward ambushes, and they advance only for
                            // Generic jobs with an ambush enabled or the factionsJoined token
                            // held.
                            bool advanceAmbush = Category == JobCategory.Generic && (ambushNow || factionJoined);
                            Game.Ambushes.AddFix(ambushNow, advanceAmbush);
                        }

                        if (OnAfterOnline != null)
                        {
                            OnAfterOnline();
                        }
                        break;
                    }
            }
            Game.State.SetJobState(GetJobID(), State);
            SaveState();
            UpdateActives();
        }

        private void ShowSuccess()
        {
            // Variant is parsed back to the number drawn in Start and passed to T.Fn along with
            // the key.
            string caption = T.Fn("fn_generic_fixable_online", int.Parse(Variant));
            caption = caption.Replace("_FIXABLE_", GetLabel());
            // GiveReward is the message's completion callback, so the reward choice follows the
            // success message.
            Game.UI.Message.Show(Owner.name + ": " + caption, null, new List<string>() { "love" }, GiveReward, false, null, true);
        }

        private void GiveReward()
        {   
            string caption = T.Fn("fn_generic_fixable_reward", int.Parse(Variant));

            List<UIMessage.Option> options = new List<UIMessage.Option>();
            // Adds one option per reward ID, with the caption's first letter upper-cased and the
            // caption wrapped in asterisks.
            foreach (var item in _rewards)
            {
                string itemCaption = Game.Data.GetItemData(item).Caption; 
                // Copied into a local so that each option's lambda captures its own ID.
                string itemID = item;
                options.Add(new UIMessage.Option() { text = "*" + itemCaption.Substring(0 , 1).ToUpper() + itemCaption.Substring(1) + "*", action = () => ReceiveReward(itemID) });
            }

            Game.UI.Message.Show(Owner.name + ": " + caption, null, null, null, false, options, false);
        }

        private void ReceiveReward(string itemId)
        {
            // Fires the generic_reward trigger with the owner, the chosen item ID and the variant.
            Game.Trigger("generic_reward", new List<List<string>>
            {
                new List<string>(){ "A", Owner.name },
                new List<string>(){ "REWARD", itemId },
                new List<string>(){ "i_VARIANT", Variant.ToString() },
            });
        }

        public void SaveState()
        {
            Game.State.Save(this);
        }

        public void SetInstaFixed()
        {
            // Sets Online and refreshes the objects without the triggers, job state or save that
            // SwitchState performs.
            State = FixableState.Online;
            UpdateActives();
        }

        public void SetInstaBroken()
        {
            // Like SetInstaFixed, but it also saves the state.
            State = FixableState.Broken;
            UpdateActives();
            SaveState();
        }

        private void UpdateActives()
        {
            // An object is active only if it appears in the list for the current State; an object
            // in several lists is active when any of those lists matches. SetActive is called only
            // when the value changes.
            List<GameObject> list = new List<GameObject>();
            if (BrokenActives != null)
            {
                list.AddRange(BrokenActives);
            }
            if (MissingCartActives != null)
            {
                list.AddRange(MissingCartActives);
            }
            if (OnlineActives != null)
            {
                list.AddRange(OnlineActives);
            }
            if (Drivable != null)
            {
                // The Drivable is enabled only while the state is Online.
                Drivable.enabled = State == FixableState.Online;
            }

            foreach (GameObject action in list)
            {
                if (action != null)
                {
                    bool isActive = action.activeSelf;
                    if (BrokenActives != null &&
                        BrokenActives.Contains(action) &&
                        State == FixableState.Broken)
                    {
                        isActive = true;
                    }
                    else
                    if (
                        MissingCartActives != null &&
                        MissingCartActives.Contains(action) &&
                        State == FixableState.MissingCart)
                    {
                        isActive = true;
                    }
                    else if (
                        OnlineActives != null &&
                        OnlineActives.Contains(action) &&
                        State == FixableState.Online)
                    {
                        isActive = true;
                    }
                    else
                    {
                        isActive = false;
                    }

                    if (action.activeSelf != isActive)
                    {
                        action.SetActive(isActive);
                    }
                }
            }
        }

        public string GetSaveData(Transform parent)
        {
            SaveState.Dict dict = new SaveState.Dict();

            // A Broken machine saves its per-part data and fixed count but not State. Any other
            // state saves only the enum as an int.
            if (State == FixableState.Broken)
            {
                dict.Add("fixbits", Utils.DictToJson(SaveDataDict));
                dict.Add("partsFixed", _partsFixed.ToString());
            }
            else
            {
                // The enum's int value: 1 for MissingCart and 2 for Online.
                dict.Add("state", ((int)State).ToString());
            }

            return Utils.DictToJson(dict);
        }

        public void LoadData(string data, Transform parent)
        {
            SaveState.Dict dict = Utils.JsonToDict(data);

            if (dict.ContainsKey("partsFixed"))
            {
                _partsFixed = int.Parse(dict["partsFixed"]);
            }

            // "fixbits" is checked first, so loading a Broken save leaves State at the value it
            // already had.
            if (dict.ContainsKey("fixbits"))
            {
                SaveDataDict = Utils.JsonToDict(dict["fixbits"]);
            }
            else if (dict.ContainsKey("state"))
            {
                State = (FixableState)int.Parse(dict["state"]);
            }
        }
    }
}
