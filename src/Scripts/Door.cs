/*
 * Opens and closes a door by shrinking its collider object along x, toggling linked objects, and
 * saving its state. A door may be manual and toggled by Interact, or automatic and opened while
 * the controlled player is inside its trigger. It may also be blocked by an inactive
 * ControlSwitch, or locked by m_LockedItem, written "prompt:itemId". In that string "#T<n>" picks
 * an item by tier and "*" turns any item into scripted triggers. SetOpen changes the Open flag,
 * sound, triggers and save, and each frame Update moves the collider toward the scale that matches
 * Open.
 */
using FMODUnity;
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

namespace Melnelin
{
    public class Door : Interactive, ISavable
    {
        [SerializeField] private float OpenAnimDuration = .1f;
        public GameObject m_DoorCollider;

        private bool locked = false;
        public bool Automatic = false;
        public bool Open = false;
        public bool DisableAfterOpen;
        [Localized(true, true)] public string m_LockedItem;
        public Handle ControlSwitch { get; set; }
        public bool PlaySwitchAudio;
        [EventRef] public string AudioOpen;
        [EventRef] public string AudioClose;
        public string SaveId { get; set; }

        [SerializeField] private bool RemoveItemAfterUse;
        [SerializeField] private List<GameObject> OpenActives;
        [SerializeField] private List<GameObject> ClosedActives;

        private int tierRequired = 0;
        string tierItemRequired;

        private float originColliderScale = 1;

        private void Start()
        {
            InteractAnimation = AnimationType.Touch;

            if (!string.IsNullOrEmpty(m_LockedItem))
            {
                locked = true;

                // The item id is the part after the colon. With "#T2" the door needs tier 2, and
                // the prompt is rewritten to a localized text plus the id of the tier drop.
                string[] data = m_LockedItem.Split(':');

                if (data[1].StartsWith("#T"))
                {
                    tierRequired = int.Parse(data[1].Substring(2));

                    // The seed is built from the name and position, so it is the same for the same
                    // door on every run.
                    Utils.setRandomSeed(name + transform.position.x.ToString() + transform.position.y.ToString());
                    GameData.Item dropByTier = Game.Data.GetDropByTier(tierRequired);
                    tierItemRequired = dropByTier.Caption;
                    string fnItemRequired = T.Fn("fn_door_insertitem").Replace("_ITEM_", tierItemRequired);
                    m_LockedItem = fnItemRequired + ":" + dropByTier.id;
                }
            }

            // Recorded before loading, so the closed scale is the one set in the scene.
            originColliderScale = m_DoorCollider.transform.localScale.x;

            // Loading comes before SetOpen, so a saved Open state is applied instantly, without
            // sound or a fresh save.
            Game.State.TryLoad(this, SaveId);

            // An automatic door that is not locked opens by presence alone, so it takes no
            // interaction.
            if(Automatic && !locked) { NoInteraction = true; }
            SetOpen(Open, trigger: false, instant: true, save: false);

            UpdateState(instant: true);
        }

        public override void Interact()
        {
            base.Interact();

            if(Game.Director.IsSequenceRunning) { return; }

            // The order matters: a lock comes first, then an inactive switch, then the manual
            // toggle. An unlocked automatic door does nothing here.
            if (!string.IsNullOrEmpty(m_LockedItem) && locked)
            {
                StartCoroutine(ItemRequired());
            }
            else if (ControlSwitch != null && !ControlSwitch.Active)
            {
                Game.Audio.PlaySound("vehicles/error");
                string status = T.Fn("fn_door_locked").Replace("_DOORTYPE_", GetLabel());
                Game.UI.Status.Show(status);
            }
            else if (!Automatic)
            {
                if (PlaySwitchAudio) { Game.Audio.PlaySound("scenes/SaltyDesert/switch"); }
                SetOpen(!Open);
            }
        }

        private IEnumerator ItemRequired()
        {
            // Tier doors first run a cinematic that gets the reward caption and a flag for whether
            // its region was visited. The coroutine waits for the cinematic to end before opening
            // the inventory.
            if (tierRequired > 0)
            {
                string cinematic = "locked_require_item";
                List<List<string>> options = new List<List<string>>{
                    new List<string>{"REWARD", tierItemRequired},
                    new List<string>{"FIXABLE", (Game.State.HasToken("visitedRegion" + tierRequired))?"1":"0"}
                };

                Game.Trigger(cinematic, options);
                while (Game.Director.IsSequenceRunning) { yield return new WaitForEndOfFrame(); }
            }

            Game.UI.Inventory.Show(m_LockedItem, OnItemSelected);
        }

        public override bool ShowPrompt()
        {
            if (!string.IsNullOrEmpty(m_LockedItem) && locked) { return true; }

            return false;
        }

        private void OnItemSelected(Item item)
        {
            string required = m_LockedItem.Split(':')[1];
            Debug.Log("SELECTED " + item.id + " wanted " + required);

            // With "*" any item fires "use_<item id>_on_<name>". The generic "use_item_on_<name>"
            // fires only if that first trigger started no sequence.
            if (required == "*")
            {                
                Game.Trigger("use_" + item.id + "_on_" + name);
                if(!Game.Director.IsSequenceRunning)
                {
                    Game.Trigger("use_item_on_" + name);
                }
            }
            else
            {
                // A wrong item is ignored with no message and the door stays locked.
                if (item.id == required)
                {
                    if (RemoveItemAfterUse) { Game.Player.RemoveItem(item); }
                    locked = false;
                    if (Automatic) NoInteraction = true;
                    if (!Open) SetOpen(true);
                }
            }
        }

        public void SetOpen(bool open, bool trigger = true, bool instant = false, bool save = true)
        {
            Open = open;

            // A non-instant change only plays sound here. The collider then eases over in Update,
            // while an instant change sets its scale at once.
            if(instant == false) { Game.Audio.PlaySound(open ? AudioOpen : AudioClose); }

            if (instant)
            {
                UpdateState(instant);
            }

            // Automatic doors never fire the "_opened" or "_closed" triggers.
            if (trigger && !Automatic)
            {
                Game.Trigger(name + (open ? "_opened" : "_closed"));
            }

            if(Open && DisableAfterOpen) { NoInteraction = true; }

            if(save) { Game.State.Save(this, SaveId); }
        }

        private void Update()
        {
            if (m_DoorCollider != null)
            {
                UpdateState();
            }
        }

        private void UpdateState(bool instant = false)
        {
            // An open door targets 1% of its original width. An original x scale of 2 gives 0.02.
            float targetScale = originColliderScale * (Open ? 0.01f : 1);

            if (m_DoorCollider.transform.localScale.x != targetScale)
            {
                Vector3 scale = m_DoorCollider.transform.localScale;

                // The step is Time.deltaTime / OpenAnimDuration per frame. With the default 0.1
                // and an original scale of 1, going from 1 to 0.01 takes about 0.1 seconds.
                if (instant) { scale.x = targetScale; }
                else { scale.x = Mathf.MoveTowards(scale.x, targetScale, Time.deltaTime / OpenAnimDuration); }

                m_DoorCollider.transform.localScale = scale;

                // The collider stays active while it animates. Only once the target scale is
                // reached does the branch below hide it when open or show it when closed.
                if (!m_DoorCollider.activeSelf) { m_DoorCollider.SetActive(true); }
            }
            else if (Open != m_DoorCollider.activeSelf)
            {
                m_DoorCollider.SetActive(!Open);
            }

            UpdateActives();
        }

        private void UpdateActives()
        {
            Utils.SetListActive(OpenActives, Open);
            Utils.SetListActive(ClosedActives, !Open);
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // Only the controlled player object counts. An inactive switch blocks opening, but
            // leaving still closes the door.
            if (Automatic && !locked && other.gameObject == Game.Player.Controlled)
            {
                if (ControlSwitch != null && !ControlSwitch.Active) { return; }

                // Automatic open states are not saved, and GetSaveData leaves Open out for
                // automatic doors.
                SetOpen(true, trigger: true, save: false);
            }
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (Automatic && !locked && other.gameObject == Game.Player.Controlled)
            {
                SetOpen(false, trigger: true, save: false);
            }
        }

        GameObject ISavable.gameObject { get { return this.gameObject; } }

        Transform ISavable.transform { get { return this.transform; } }

        /// <summary>
        /// A manual door that was unlocked and is open gives "open,unlocked". An automatic door
        /// with no lock gives an empty string.
        /// </summary>
        public string GetSaveData(Transform parent)
        {
            List<string> data = new List<string>();

            if (!Automatic) data.Add(Open ? "open" : "closed");
            if (!string.IsNullOrEmpty(m_LockedItem) && !locked) data.Add("unlocked");

            return string.Join(",", data.ToArray());
        }

        public void LoadData(string data, Transform parent)
        {
            // Contains("open") is true for "open" and false for "closed", so a manual door gets
            // its saved state back.
            if (!Automatic) Open = data.Contains("open");
            if (data.Contains("unlocked")) locked = false;
        }
    }
}
