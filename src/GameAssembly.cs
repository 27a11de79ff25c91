using UnityEngine;
using System.Collections.Generic;
using System;
using System.Collections;
using UnityEngine.SceneManagement;

namespace Melnelin
{
    public class Fixable : Interactive, ISavable
    {
        public Bot Owner;
        public JobCategory Category;
        [Tooltip("Maximum tier level. Limited by region.")]
        public int Level = 1;
        public bool OwnerLinked = true;
        public bool RewardTicket = true;
        public bool RewardItem = true;
        public string Variant { get; private set; }
        public string Seed { get; private set; }
        public Action OnAfterOnline;
        public FixableState State;
        public string Tags;
        [TextArea]
        public string PredefinedParts;
        public string MindcartID;
        public List<GameObject> BrokenActives;
        public List<GameObject> MissingCartActives;
        public List<GameObject> OnlineActives;
        public Drivable Drivable;

        public SaveState.Dict SaveDataDict { get; set; }

        private int _rewardGroupIndex;
        private List<string> _rewards = new List<string>();
        private int _partsFixed;
        private string _id;
        private bool _fixedManual = true;

        private void Awake()
        {
            SaveDataDict = new SaveState.Dict();

            if (Owner && OwnerLinked)
            {
                Owner.OnInteractCallback = OnOwnerInteract;                
            }

            if (GetComponentInParent<Turnable>() != null)
            {
                _id = Game.State.GetItemID(this);
            }
        }

        private void Start()
        {
            Game.State.TryLoad(this, _id);

            Seed = ProceduralSeed.Fetch(gameObject);
            Variant = UnityEngine.Random.Range(0, 1000).ToString();

            if (Owner != null)
            {
                if (RewardTicket)
                {
                    _rewards = new List<string>() { "mealticketR" + Game.RoomList.RegionID.ToString() };
                }
                else if (RewardItem)
                {
                    string jobID = GetJobID();
                    _rewardGroupIndex = 0;
                    Location location = GetComponentInParent<Location>();
                    if (location != null)
                    {
                        _rewardGroupIndex = location.transform.GetSiblingIndex() % 2;
                    }

                    int targetLevel = Level + 1;
                    _rewards = Game.Data.GetRewardGroup(targetLevel, Game.Time.Day, _rewardGroupIndex);

                    Utils.setRandomSeed(jobID);
                    _rewards = Utils.Shuffle(_rewards);
                }
            }

            UpdateActives();
        }
            
        public void SetPartsFixed(int partsFixed)
        {
            _partsFixed = partsFixed;
        }

        public List<string> Rewards { get { return _rewards; } }

        public int PartsFixed { get { return _partsFixed; } }

        public string GetJobID()
        {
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

            if (Game.Director.IsSequenceRunning)
            {
                return;
            }

            switch (State)
            {
                case FixableState.Broken:
                    {
                        string jobId = GetJobID();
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
                        Game.UI.Inventory.Show(title + ":" + itemID, OnMindcartSelected, false, null);
                        break;
                    }

                case FixableState.Online:
                    {
                        Game.Trigger("talk_" + name);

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
            if (WasMindcartMissing())
            {
                return T.Fn("fn_fixable_mindcart_missing");
            }
            return name;
        }

        private void OnMindcartSelected(Item item)
        {
            State = FixableState.Online;
            Game.Player.RemoveItem(item);
            StartCoroutine(OnMindcartInserted());
        }

        private IEnumerator OnMindcartInserted()
        {
            Game.Trigger("after_nocart_online", null, true, null, null);
            yield return new WaitForSeconds(5);
            SwitchState(FixableState.Online);
            yield return null;
        }

        public bool WasMindcartMissing()
        {
            return !string.IsNullOrEmpty(MindcartID);
        }

        private void OnOwnerInteract()
        {
            bool cart = WasMindcartMissing();
            switch (State)
            {
                case FixableState.Broken:
                case FixableState.MissingCart:
                    {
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
            return GetFormattedList(itemIDs.ConvertAll(x => Game.Data.GetItemData(x).Caption));
        }

        public static string GetFormattedList(List<string> names)
        {
            if (names.Count == 0)
            {
                return string.Empty;
            }

            string listJoin = T.UI("ui_list_itemjoin");
            string listJoinLast = T.UI("ui_list_itemjoinlast");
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

                        Game.Trigger("after_" + name.Replace(" ", "") + "_online", null, true, null, null);

                        string type = _fixedManual ? "manual" : "help";
                        Game.Trigger(name.Replace(" ", "") + "_" + type + "_fixed", null, true, null, null);

                        if (_fixedManual)
                        {
                            bool factionJoined = Game.State.HasToken("factionsJoined");
                            bool ambushNow = Game.Ambushes.IsAmbushEnabled();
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
            string caption = T.Fn("fn_generic_fixable_online", int.Parse(Variant));
            caption = caption.Replace("_FIXABLE_", GetLabel());
            Game.UI.Message.Show(Owner.name + ": " + caption, null, new List<string>() { "love" }, GiveReward, false, null, true);
        }

        private void GiveReward()
        {   
            string caption = T.Fn("fn_generic_fixable_reward", int.Parse(Variant));

            List<UIMessage.Option> options = new List<UIMessage.Option>();
            foreach (var item in _rewards)
            {
                string itemCaption = Game.Data.GetItemData(item).Caption; 
                string itemID = item;
                options.Add(new UIMessage.Option() { text = "*" + itemCaption.Substring(0 , 1).ToUpper() + itemCaption.Substring(1) + "*", action = () => ReceiveReward(itemID) });
            }

            Game.UI.Message.Show(Owner.name + ": " + caption, null, null, null, false, options, false);
        }

        private void ReceiveReward(string itemId)
        {
            string trigger = "generic_reward";
            Game.Trigger(trigger, new List<List<string>>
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
            State = FixableState.Online;
            UpdateActives();
        }

        public void SetInstaBroken()
        {
            State = FixableState.Broken;
            UpdateActives();
            SaveState();
        }

        private void UpdateActives()
        {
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

            if (State == FixableState.Broken)
            {
                dict.Add("fixbits", Utils.DictToJson(SaveDataDict));
                dict.Add("partsFixed", _partsFixed.ToString());
            }
            else
            {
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

            if (dict.ContainsKey("fixbits"))
            {
                SaveDataDict = Utils.JsonToDict(dict["fixbits"]);
            }
            else if (dict.ContainsKey("state"))
            {
                FixableState state = (FixableState)int.Parse(dict["state"]);
                State = state;
            }
        }
    }

    public class Floor : MonoBehaviour
    {
        public class FadingSprite
        {
            public SpriteRenderer sprite;
            public float defaultAlpha;
        }

        [Tooltip("Visible when player outside floor")]
        public List<GameObject> ContentClosed;
        [Tooltip("Visible when player on floor")]
        public List<GameObject> ContentOpen;
        [Tooltip("Show when this is floor is being moved by docking")]
        public List<GameObject> ShowDockControlled;
        [Tooltip("Hide when this is floor is being moved by docking")]
        public List<GameObject> HideDockControlled;

        private List<FadingSprite> ClosedSprites;
        private List<FadingSprite> OpenSprites;
        private List<GameObject> ClosedObjects;
        private List<GameObject> OpenObjects;

        public bool IsDockingNow { get; set; }
        public AudioManager.FloorType Material;
        [FMODUnity.EventRef]
        public string Music;
        public bool MusicRegionsOnly;

        private Rigidbody2D _rigidBody;
        private Collider2D _collider;

        public Collider2D[] UseSelectedCollidersOnly;

        public GameObject ChildDockCollider;
        public List<Docking> dockedChildren { get; set; }

        private float alpha;
        public bool Open;

        public bool UseRootColliderOnly { get; set; }

        private void Awake()
        {
            _rigidBody = GetComponent<Rigidbody2D>();
            _collider = GetComponent<Collider2D>();
            dockedChildren = new List<Docking>();

            Room room = GetComponentInParent<Room>();
            if (room != null)
            {
                room.Floors.Add(this);
            }

            ClosedSprites = new List<FadingSprite>();
            foreach (var content in ContentClosed)
            {
                ClosedSprites.AddRange(new List<SpriteRenderer>(content.GetComponentsInChildren<SpriteRenderer>()).ConvertAll(x => new FadingSprite() { sprite = x, defaultAlpha = x.color.a }));
            }
            ClosedObjects = ContentClosed.FindAll(x => !ClosedSprites.Exists(s => s.sprite.gameObject == x));

            OpenSprites = new List<FadingSprite>();
            foreach (var content in ContentOpen)
            {
                OpenSprites.AddRange(new List<SpriteRenderer>(content.GetComponentsInChildren<SpriteRenderer>()).ConvertAll(x => new FadingSprite() { sprite = x, defaultAlpha = x.color.a }));
            }
            OpenObjects = ContentOpen.FindAll(x => !OpenSprites.Exists(s => s.sprite.gameObject == x));
        }

        private void Start()
        {
            UpdateContent(true);
        }

        private void UpdateContent(bool instant = false)
        {
            float targetAlpha = Open ? 0 : 1;
            float LERPSPEED = 0.5f;

            if (targetAlpha != alpha)
            {
                if (instant)
                {
                    alpha = targetAlpha;
                }
                else
                {
                    alpha = Mathf.MoveTowards(alpha, targetAlpha, Time.deltaTime / LERPSPEED);
                }

                for (int i = 0; i < OpenSprites.Count; i++)
                {
                    SetSpriteAlpha(OpenSprites[i].sprite, Mathf.Lerp(0, OpenSprites[i].defaultAlpha, 1 - alpha));
                }
                for (int i = 0; i < ClosedSprites.Count; i++)
                {
                    SetSpriteAlpha(ClosedSprites[i].sprite, Mathf.Lerp(0, ClosedSprites[i].defaultAlpha, alpha));
                }
            }

            for (int i = 0; i < OpenObjects.Count; i++)
            {
                if (OpenObjects[i].activeSelf != Open)
                {
                    OpenObjects[i].SetActive(Open);
                }
            }

            for (int i = 0; i < ClosedObjects.Count; i++)
            {
                if (ClosedObjects[i].activeSelf == Open)
                {
                    ClosedObjects[i].SetActive(!Open);
                }
            }
        }

        private void UpdateDocking()
        {
            bool showDocking = (Game.Player.Controllable is Docking && (Game.Player.Controlled.transform.IsChildOf(transform) || transform.IsChildOf(((Docking)Game.Player.Controllable).ParentRigidBody.transform)));
            Utils.SetListActive(ShowDockControlled, showDocking);
            Utils.SetListActive(HideDockControlled, !showDocking);
        }

        private void SetSpriteAlpha(SpriteRenderer sprite, float alpha)
        {
            Color color = sprite.color;
            color.a = alpha;
            sprite.color = color;
            if (sprite.gameObject.activeSelf != (alpha > 0))
            {
                sprite.gameObject.SetActive(alpha > 0);
            }
        }

        private void Update()
        {
            if (UseSelectedCollidersOnly != null && UseSelectedCollidersOnly.Length > 0)
            {
                Open = Game.Player.Controlled.transform.IsChildOf(transform);
            }
            else
            {
                if (_rigidBody != null)
                {
                    Open = _rigidBody.OverlapPoint(Game.Player.Controlled.transform.position);
                }
                else
                {
                    Open = _collider.OverlapPoint(Game.Player.Controlled.transform.position);
                }
            }

            UpdateContent();
            UpdateDocking();
        }

        public void setAttached(Transform attachable, bool attached)
        {
            if (attached && !attachable.IsChildOf(transform))
            {
                attachable.SetParent(transform);
            }

            if (!attached && attachable.IsChildOf(transform))
            {
                // Reparents it to a location otherwise. Ideally we do this here, but if for some reason we can't detect
                // what location it should be a part of, we attempt to at least reparent it to the current room
                Transform parent = Game.CurrentRoom.transform;

                if (Game.CurrentRoom.Grid != null)
                {
                    parent = Game.CurrentRoom.Grid.GetNearestLocation(attachable.transform).transform;
                }

                attachable.SetParent(parent);
            }
        }
    }

    public class FloorAttachable : MonoBehaviour
    {
        public Floor CurrentFloor;
        private float checkTimer = 0;
        private Shadow _shadow;

        void Start()
        {
            Floor floor = gameObject.GetComponentInParent<Floor>();
            if (floor != null)
            {
                CurrentFloor = floor;
            }

            _shadow = GetComponentInChildren<Shadow>();
        }
        
        void Update()
        {
            checkTimer += Time.deltaTime;
            if (checkTimer > 0.1f && enabled == true)
            {
                checkTimer = 0;
                CheckFloor();

                if (_shadow != null && _shadow.ShadowCaster != null && _shadow.ShadowCaster.activeSelf != (CurrentFloor == null))
                {
                    _shadow.ShadowCaster.SetActive(CurrentFloor == null);
                }
            }
        }

        void CheckFloor()
        {
            if (CurrentFloor != null && CurrentFloor.IsDockingNow)
            {
                return;
            }

            Collider2D[] colliders = Physics2D.OverlapPointAll(transform.position);
            Floor newFloor = null;

            foreach (var collider in colliders)
            {
                if (collider.gameObject == gameObject) { continue; }
                if (collider.transform.IsChildOf(transform)) { continue; }

                Floor floor = collider.GetComponentInParent<Floor>();
                if (floor != null)
                {
                    if (floor.UseRootColliderOnly && collider.transform != floor.transform)
                    {
                        continue;
                    }

                    if (floor.UseSelectedCollidersOnly != null && floor.UseSelectedCollidersOnly.Length > 0)
                    {
                        bool selected = false;
                        for (int i = 0; i < floor.UseSelectedCollidersOnly.Length; i++)
                        {
                            if (floor.UseSelectedCollidersOnly[i] == collider)
                            {
                                selected = true;
                                break;
                            }
                        }

                        if (!selected)
                        {
                            continue;
                        }
                    }

                    if (CurrentFloor == null)
                    {
                        AttachTo(floor);
                        return;
                    }
                    else if (CurrentFloor == floor)
                    {
                        return;
                    }

                    newFloor = floor;
                }
            }

            if (CurrentFloor != null)
            {
                Debug.Log("unattach " + name + " from " + CurrentFloor);
                CurrentFloor.setAttached(transform, false);
                CurrentFloor = null;
            }

            if (newFloor != null)
            {
                AttachTo(newFloor);
            }
        }

        public void AttachTo(Floor floor)
        {
            CurrentFloor = floor;
            if (CurrentFloor != null)
            {
                CurrentFloor.setAttached(transform, true);
            }
            Debug.Log("attaching " + name + " to floor " + floor);
        }
    }
}
