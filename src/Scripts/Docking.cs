/*
 * Runs a dock port on a craft whose parent Rigidbody2D carries it. A port with a Panel can be
 * mounted so the player steers the parent body and attaches it to another port that has Accept
 * set. Awake builds a dock ID from the body's name and the port's rounded local position and
 * registers the port in its Room, and Start loads saved state and applies the docked state.
 * Mounting makes the body dynamic, turns off touching rigidbody colliders and freezes child Floor
 * bodies behind copied colliders, and StopDock undoes all this and saves. In rooms that are not
 * space, the panel instead toggles the ground-open animation, which is the only state saved there.
 */
using FMODUnity;
using System;
using System.Collections.Generic;
using System.Globalization;
using Cinemachine;
using UnityEngine;
using DG.Tweening;

namespace Melnelin
{
    public class Docking : MonoBehaviour, IControllable, ISavable
    {
        public string AnimationName { get; set; }
        public float Speed = 10f;
        public float Acceleration = 10f;
        public Interactive Panel;
        public GameObject ShowPanelActive;
        public bool Accept;
        public bool Active = true;
        public Collider2D DockDetector;
        public Transform DockPoint;
        public Docking DockedTo;
        public Animation Animation;
        public Transform SkinTransform { get; }
        public bool Minimap { get; }
        public string DockID { get { return _dockID; } }
        public bool GroundOpen { get { return _groundOpen; } }

        [EventRef] public string AudioMount;
        [EventRef] public string AudioUnmount;
        [EventRef] public string AudioDock;
        [EventRef] public string AudioUndock;
        public StudioEventEmitter MoveAudioEmitter;
        [EventRef] public string AudioGroundOpen;
        [EventRef] public string AudioGroundClose;

        public List<GameObject> ShowDockingDirectly;
        public List<GameObject> ShowDocked;
        public List<GameObject> ShowActive;

        [SerializeField] public string ClampToken;
        [SerializeField] public Collider2D UndockCollider;

        public Rigidbody2D ParentRigidBody;

        private const string GroundOpenState = "groundOpen";

        private List<Collider2D> disabledColliders;
        private UtilCollision.Record<Docking>[] _dockingHitCache = new UtilCollision.Record<Docking>[100];
        private List<DockingChild> _dockingChildren = new List<DockingChild>();

        private Docking nearDocking;
        private float DockCooldown;
        private string _dockID;
        private bool _groundOpen;

        private TextStrings.CachedText _hintDock;
        private TextStrings.CachedText _hintLeave;

        private void Awake()
        {
            ParentRigidBody = GetComponentInParent<Rigidbody2D>();

            if (Panel)
            {
                Panel.OnInteractCallback = StartDock;
            }

            // Generate dock ID
            Vector2 localPosition = ParentRigidBody.transform.InverseTransformPoint(transform.position);
            // A port on body "Ship" at local point (3.4, -1.6) gets the ID "Ship_3_-2". Saved data
            // and LoadData look ports up by this ID.
            _dockID = ParentRigidBody.name + "_" + Mathf.RoundToInt(localPosition.x) + "_" + Mathf.RoundToInt(localPosition.y);

            // Register in room
            GetComponentInParent<Room>().Docks.Add(this);
        }

        private void Start()
        {
            // In space rooms the saved DockedTo is loaded first so SetDocked applies it with the
            // instant Docked pose. In other rooms loading comes after, so a ground-open animation
            // plays after the instant Undocked one and is not replaced by it.
            if(Game.CurrentRoom.Space) { Game.State.TryLoad(this, DockID); }
            SetDocked(DockedTo, true, true);
            if(!Game.CurrentRoom.Space) { Game.State.TryLoad(this, DockID); }
        }

        private void StartDock()
        {
            // The checks run in order and the first match returns: cooldown, a room docking
            // trigger, a clamp token, the launchNoCoords token, an undock obstacle, then the
            // ground-open toggle. Only space rooms reach the mounting code.
            if(DockCooldown > 0f) { return; }

            if (!string.IsNullOrEmpty(Game.CurrentRoom.DockingTrigger))
            {
                Game.Trigger(Game.CurrentRoom.DockingTrigger);
                return;
            }

            if(!String.IsNullOrEmpty(ClampToken) && Game.State.HasToken(ClampToken))
            {
                // With the name "PortA", for example, the trigger fired is "dock_clamped_PortA".
                Game.Trigger("dock_clamped_" + name);
                return;
            }

            if(Game.State.HasToken("launchNoCoords"))
            {
                Game.Trigger("dock_disabled_ground");
                return;
            }

            if(DockedTo != null)
            {
                // An obstacle is only looked for when already docked, because mounting undocks the
                // craft at once.
                GameObject obstacle = GetUndockObstacle();
                if(obstacle != null)
                {
                    Game.UI.AreaSelector.ShowCircleAreaCollisions(UndockCollider.transform.position, 2, obstacle.transform.position, 3);
                    Game.UI.Status.Show(T.Fn("fn_dock_obstacle"), UIStatus.StatusType.Warning);
                    return;
                }
            }

            if (!Game.CurrentRoom.Space)
            {
                SetGroundOpen(!_groundOpen, true, true);
                return;
            }

            Debug.Log("START DOCK============");

            // Dynamic, so the velocity changes in FixedUpdate move the craft. StopDock sets it
            // back to kinematic.
            ParentRigidBody.bodyType = RigidbodyType2D.Dynamic;
            ParentRigidBody.velocity = Vector2.zero;

            Game.Player.StartControl(this, true);
            Game.Player.SwitchState(Player.State.DOCK);
            // The player object is parented to the craft so it is carried along while steering.
            Game.Player.transform.SetParent(ParentRigidBody.transform);
            Game.Audio.PlaySound(AudioMount);
            Game.Camera.DockCamera.Follow = ParentRigidBody.transform;

            // Collects the colliders touching the body and keeps those that have their own
            // Rigidbody2D. They are disabled so they do not block the craft, and StopDock enables
            // the same list again.
            disabledColliders = new List<Collider2D>();
            ParentRigidBody.GetContacts(disabledColliders);
            disabledColliders = disabledColliders.FindAll(x => x.GetComponent<Rigidbody2D>() != null);
            foreach(Collider2D collider in disabledColliders) { collider.enabled = false; }

            // The 0.7-second cooldown blocks an instant redock and, through Update, the panel.
            DockCooldown = .7f;
            if (DockedTo) { Game.Audio.PlaySound(AudioUndock); }
            GameInput.Vibrate(.4f, .15f);
            // Passing null detaches the craft from its current partner and reparents it to the
            // room.
            SetDocked(null);
            SetChildrenDocking(true);
        }

        /// <summary>
        /// Always undoes any earlier call first, so calling with true twice does not stack copies.
        /// With true, each child rigidbody below the parent that has a Floor with a
        /// ChildDockCollider stops simulating. Its collider is copied onto the parent body at the
        /// same world position, so the copy moves with the craft.
        /// </summary>
        private void SetChildrenDocking(bool docking)
        {
            // Remove
            for(int i=0; i< _dockingChildren.Count; i++)
            {
                DockingChild ch = _dockingChildren[i];

                if(ch.DuplicatedCollider != null)
                {
                    // Destroy only takes effect at the end of the frame, so the copy is
                    // deactivated first to stop it colliding until then.
                    ch.DuplicatedCollider.SetActive(false);
                    Destroy(ch.DuplicatedCollider);
                }

                ch.Rigidbody.simulated = true;
                ch.Floor.IsDockingNow = false;
            }

            _dockingChildren.Clear();

            if (docking)
            {
                // Add
                Rigidbody2D[] childRigidbodies = ParentRigidBody.GetComponentsInChildren<Rigidbody2D>();

                foreach (Rigidbody2D childRigidbody in childRigidbodies)
                {
                    if (childRigidbody == ParentRigidBody) continue;

                    Floor floor = childRigidbody.GetComponent<Floor>();

                    if (floor == null) continue;
                    if (floor.ChildDockCollider == null) continue;

                    DockingChild newChild = new DockingChild();
                    newChild.Rigidbody = childRigidbody;
                    newChild.Floor = floor;

                    GameObject duplicated = Utils.duplicate(floor.ChildDockCollider, ParentRigidBody.transform);
                    duplicated.transform.position = floor.ChildDockCollider.transform.position;
                    newChild.DuplicatedCollider = duplicated;

                    newChild.Rigidbody.simulated = false;
                    newChild.Floor.IsDockingNow = true;

                    _dockingChildren.Add(newChild);
                }
            }
        }

        /// <summary>
        /// Remembers a frozen child body, its Floor and the copied collider, so SetChildrenDocking
        /// can restore and remove them.
        /// </summary>
        private class DockingChild
        {
            public Rigidbody2D Rigidbody;
            public Floor Floor;
            public GameObject DuplicatedCollider;
        }

        private void Update()
        {
            // The cooldown counts down at one per second. MoveTowards lands exactly on 0, which
            // the equality test on docking needs.
            DockCooldown = Mathf.MoveTowards(DockCooldown, 0, Time.deltaTime);

            if (Panel && !Accept)
            {
                Panel.NoInteraction = DockCooldown > 0;
            }

            if (Game.Player.ControlsMovementEnabled && Game.Player.Controlled == this.gameObject)
            {

                // Hints
                if(nearDocking != null)
                {
                    Game.UI.Captions.AddControlHint(T.Fn("fn_dock_hintdock", "Action", ref _hintDock));
                }
                else
                {
                    Game.UI.Captions.AddControlHint(T.Fn("fn_dock_approach"));
                }

                Game.UI.Captions.AddControlHint(T.Fn("fn_dock_hintleave", "Cancel", ref _hintLeave));

                // Leave
                if (GameInput.GetButtonDown("Cancel"))
                {
                    // Leaving runs StopDock, which saves where the craft is.
                    Dismount();
                }

                // Look for nearby dockables
                updateNearDockables();

                // Mark near docking
                if (nearDocking != null)
                {
                    Game.UI.SceneHUD.MarkObject = nearDocking.gameObject;
                }

                // Dock into one of them
                if(nearDocking != null && GameInput.GetButtonDown("Action") && DockCooldown == 0f)
                {
                    // SetDocked with trigger fires "<name>_docked_to_<target name>" and plays the
                    // connect animation. StopDock then hands control back, so docking also
                    // dismounts.
                    DockCooldown = .7f;
                    Game.Audio.PlaySound(AudioDock);
                    SetDocked(nearDocking, instant: false, trigger: true);
                    GameInput.Vibrate(.4f, .15f);
                    StopDock();
                }
            }

            Utils.SetListActive(ShowDockingDirectly, Game.Player.Controlled == this.gameObject);
            Utils.SetListActive(ShowActive, Active);

            bool showPanelActive = Active;
            // In rooms that are not space, the active-panel objects are hidden while the
            // launchNoCoords token is held, even when the port is Active.
            if(showPanelActive && !Game.CurrentRoom.Space && Game.State.HasToken("launchNoCoords")) { showPanelActive = false; }
            // SetActive is only called when the state actually changes.
            if (ShowPanelActive.activeSelf != showPanelActive) { ShowPanelActive.SetActive(showPanelActive); }

            if (Panel)
            {
                // For a port that does not accept, the panel is usable only when Active and off
                // cooldown. An accepting port's panel is always interactive.
                Panel.NoInteraction = !Accept && (!Active || DockCooldown > 0);
            }
        }

        /// <summary>
        /// Briefly enables UndockCollider and casts it with zero direction and distance, so the
        /// cast only reports colliders already overlapping it. Triggers count, and up to 10 hits
        /// are read. It returns the first hit that has a Drivable, or null, and disables the
        /// collider again.
        /// </summary>
        private GameObject GetUndockObstacle()
        {
            GameObject obstacle = null;

            if (UndockCollider != null)
            {
                UndockCollider.enabled = true;
                RaycastHit2D[] hits = new RaycastHit2D[10];
                ContactFilter2D contactFilter = new ContactFilter2D
                {
                    useTriggers = true
                };

                int numHits = UndockCollider.Cast(Vector2.zero, contactFilter, hits, 0);

                for (int i = 0; i < numHits; i++)
                {
                    Collider2D hit = hits[i].collider;
                    if (hit.GetComponent<Drivable>() != null)
                    {
                        obstacle = hit.gameObject;
                        break;
                    }
                }

                UndockCollider.enabled = false;
            }

            return obstacle;
        }

        public void Dismount()
        {
            StopDock();
        }

        private void StopDock()
        {
            SetChildrenDocking(false);

            ParentRigidBody.velocity = Vector2.zero;
            ParentRigidBody.bodyType = RigidbodyType2D.Kinematic;
            Game.Player.StopControl();
            Game.Player.SwitchState(Player.State.WALK);
            Game.Audio.PlaySound(AudioUnmount);
            // disabledColliders is the list filled when mounting, so their collision comes back on
            // here.
            foreach (Collider2D collider in disabledColliders) { collider.enabled = true; }

            Save();
        }

        private void FixedUpdate()
        {
            Vector2 thrust = Vector2.zero;
            float amount = 0;

            if (Game.Player.ControlsMovementEnabled && Game.Player.Controlled == this.gameObject)
            {
                // Controler movement
                thrust = GameInput.GetMovement();
                amount = thrust.magnitude;
            }

            // Stick input of magnitude 0.2 or less applies no thrust, and the body keeps its
            // velocity. Above that, velocity moves toward thrust times Speed by at most
            // Acceleration per second. Full right stick with the defaults targets (10, 0) and
            // reaches it from rest in one second.
            if (thrust.magnitude > 0.2f)
            {
                float step = Time.deltaTime * Acceleration;
                ParentRigidBody.velocity = Vector2.MoveTowards(ParentRigidBody.velocity, thrust * Speed, step);
            }

            if (MoveAudioEmitter != null)
            {
                // The value is 0 whenever the player is not steering this port, so movement audio
                // goes quiet then.
                MoveAudioEmitter.SetParameter("Speed", amount);
            }
        }

        /// <summary>
        /// Of the colliding ports that Accept and are Active, keeps the one nearest to this port's
        /// transform. Otherwise nearDocking is left null.
        /// </summary>
        private void updateNearDockables()
        {
            float dist;
            Docking closest = null;
            float closestDist = Mathf.Infinity;

            List<Docking> colliding = UtilCollision.GetColliding<Docking>(DockDetector, _dockingHitCache);

            for (int i = 0; i < colliding.Count; i++)
            {
                Docking col = colliding[i];

                if (col == null) continue;
                if (!col.Accept) continue;
                if (!col.Active) continue;

                dist = Vector2.Distance(this.transform.position, col.transform.position);

                if (dist < closestDist)
                {
                    closestDist = dist;
                    closest = col;
                }
            }

            nearDocking = closest;
        }

        public bool IsDocked()
        {
            return DockedTo != null;
        }

        private void SetDocked(Docking docking, bool updateAnimation = false, bool instant = false, bool trigger = false)
        {
            // Only a flip between docked and undocked forces an animation. Start forces one
            // through updateAnimation.
            bool changeAnimation = IsDocked() != (docking != null);

            // Only the port that does not accept moves its craft and tells the target to record
            // it. The accepting side just records DockedTo and animates.
            if (!Accept)
            {
                // Fire docking scripted events
                if (trigger) { Game.Trigger(name + "_docked_to_" + docking.name); }

                if (DockedTo != null)
                {
                    DockedTo.SetDocked(null);
                }

                if (docking != null)
                {
                    // If the target DockPoint is at (5, 2) and this one is at (4, 2), the offset
                    // is (1, 0), which moves the craft so the two points meet.
                    Vector2 offset = docking.DockPoint.position - DockPoint.position;
                    ParentRigidBody.velocity = Vector2.zero;
                    ParentRigidBody.MovePosition(ParentRigidBody.position + offset);
                    // MovePosition only applies on the next physics step, so the position read
                    // here still has the old value. The transform is therefore set directly by the
                    // same offset so the craft is in place at once.
                    ParentRigidBody.transform.position = ParentRigidBody.position + offset;

                    docking.SetDocked(this);
                    // Parented to the target's body so the docked craft moves with it.
                    ParentRigidBody.transform.SetParent(docking.ParentRigidBody.transform);
                }
                else
                {
                    ParentRigidBody.transform.SetParent(Game.CurrentRoom.transform);
                }

            }

            DockedTo = docking;

            foreach (GameObject obj in ShowDocked)
            {
                if (obj != null)
                {
                    obj.SetActive(DockedTo != null);
                }
            }

            if(changeAnimation || updateAnimation)
            {
                // The instant versions pick the static Docked or Undocked poses instead of the
                // connect or disconnect transitions.
                string anim = IsDocked() ? "DockConnect" : "DockDisconnect";
                if(instant) { anim = IsDocked() ? "Docked" : "Undocked"; }
                Animation.Play(anim);
            }
        }

        public void SetGroundOpen(bool open, bool audio = true, bool saveState = false)
        {
            _groundOpen = open;

            // Closing plays the same Undocked pose that an undocked port uses.
            string anim = open ? "GroundDockOpen" : "Undocked";

            if(audio)
            {
                Game.Audio.PlaySound(open ? AudioGroundOpen : AudioGroundClose);
            }

            Animation.Play(anim);

            if(saveState) { Save(); }
        }

        public void SetActive(bool active)
        {
            this.Active = active;
        }

        /// <summary>
        /// Accepts three forms: "groundOpen" outside space rooms, an "x,y" position written in the
        /// invariant culture, or another port's DockID in this room. DockedTo is set here without
        /// moving anything. In space rooms Start then passes it to SetDocked, which moves the
        /// craft.
        /// </summary>
        public void LoadData(string dataString, Transform parent)
        {
            if(!Game.CurrentRoom.Space && dataString.Equals(GroundOpenState))
            {
                SetGroundOpen(true, false);
                return;
            }

            if (dataString.Contains(","))
            {
                // This is a vector position
                string[] data = dataString.Split(',');
                // The invariant culture matches GetSaveData, so a decimal comma never appears and
                // the split on commas stays in two parts.
                Vector2 pos = new Vector2(float.Parse(data[0], CultureInfo.InvariantCulture), float.Parse(data[1], CultureInfo.InvariantCulture));
                ParentRigidBody.transform.position = pos;
                DockedTo = null;
            }
            else
            {
                // This should be in the same room
                Docking dock = Game.CurrentRoom.Docks.Find(x => x.DockID == dataString);
                // The lookup works because every port adds itself to Room.Docks in Awake, which
                // runs before any Start.
                if (dock == null)
                {
                    Debug.Log(_dockID + " cannot find parent dock " + dataString);
                    return;
                }
                DockedTo = dock;
            }
        }

        private void Save()
        {
            Game.State.Save(this, _dockID);
        }

        public string GetSaveData(Transform parent)
        {
            // Outside space rooms only the ground-open flag is saved. Returning null means there
            // is nothing to store.
            if (!Game.CurrentRoom.Space)
            {
                if (_groundOpen) { return GroundOpenState; }
                return null;
            }

            if (DockedTo != null)
            {
                // A docked craft is saved by its partner's ID, not its position, so loading places
                // it through SetDocked.
                return DockedTo.DockID;
            }
            else
            {
                Vector3 pos = ParentRigidBody.transform.position;
                return pos.x.ToString(CultureInfo.InvariantCulture) + "," + pos.y.ToString(CultureInfo.InvariantCulture);
            }
        }
        
        /// <summary>
        /// Each explicit interface member returns this component's own GameObject or Transform.
        /// </summary>
        GameObject IControllable.gameObject { get { return gameObject; } }

        GameObject ISavable.gameObject { get { return gameObject; } }

        Transform ISavable.transform { get { return transform; } }
    }
}
