/*
 * Runs the player character every frame. It reads input, picks the nearest interactive object, and
 * tracks zones, floor material, music triggers, oxygen and casting, keeping token flags in
 * Game.State in step with its own state. Update works in a fixed order: animation, stamina flag,
 * driving token, dress, near interactive, floor, shadow, HUD label, state input, oxygen, zone,
 * music, cast, then any pending autosave, so later steps see values set earlier in the same frame.
 * Control can pass to another IControllable; Controlled then names that object, and teleport,
 * zone, floor and music checks use its transform or collider. Inventory, equipped item, position
 * and angle are read from and written to Game.State directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Melnelin
{
    public class Player : MonoBehaviour, IControllable
    {
        /// <summary>
        /// Movement modes. For each one, SwitchState sets the camera mode and whether the player's
        /// own collider and rigidbody take part in physics.
        /// </summary>
        public enum State { WALK, CLIMB, DRIVE, DOCK, ZIP }

        /// <summary>
        /// Token names looked up in Game.State. Only whether they are present matters, except
        /// castReach, whose stored value is parsed as a number.
        /// </summary>
        private string TokenInventoryOff     = "inventoryOff";
        private string TokenLowOxygenForced  = "lowOxygenForced";
        private string TokenStaminaLimit     = "staminaLimit";
        private string TokenLowStaminaForced = "forceStaminaLow";
        private string TokenBubbleFieldDisabled = "bubbleFieldDisabled";    // to hide bubble field from UI
        private string TokenCast     = "cast";      // allow the player to cast, ie honking
        private string TokenCastReach = "castReach";  // reach of the cast, this is a float
        /// <summary>
        /// Only forced to 0 here, while both the stamina limit and the forced-low token are active.
        /// </summary>
        public float Stamina = 100;

        /// <summary>
        /// Scratch buffers handed to UtilCollision lookups, one per component type, so the
        /// per-frame queries reuse fixed arrays of 100 records.
        /// </summary>
        UtilCollision.Record<Interactive>[]     _interactiveHitCache     = new UtilCollision.Record<Interactive>[100];
        UtilCollision.Record<FloorMaterial>[]   _floorMaterialHitCache   = new UtilCollision.Record<FloorMaterial>[100];
        UtilCollision.Record<Zone>[]            _zoneHitCache            = new UtilCollision.Record<Zone>[100];
        UtilCollision.Record<MusicTrigger>[]    _musicTriggerHitCache    = new UtilCollision.Record<MusicTrigger>[100];
        UtilCollision.Record<Honkable>[]        _honkableHitCache        = new UtilCollision.Record<Honkable>[100];
        /// <summary>
        /// Receives Physics2D.OverlapCollider results in UpdateNearInteractive. Overlaps beyond 20
        /// colliders are not reported, so only those 20 compete for the nearest interactive.
        /// </summary>
        Collider2D[]                            hitResults = new Collider2D[20];

        private bool _controlsEnabled = false;
        /// <summary>
        /// Master input switch, cleared during interact animations and camp packing, and logged on
        /// every change. ControlsMovementEnabled adds many further conditions on top of it.
        /// </summary>
        public bool ControlsEnabled
        {
            get { return _controlsEnabled; }
            set { _controlsEnabled = value; Debug.Log("CONTROLS ENABLED: " + value); }
        }

        /// <summary>
        /// The object currently under control: the player itself or another controllable. Teleport
        /// moves it, and zone, floor-material and music checks read its collider.
        /// </summary>
        public GameObject Controlled {get; private set;}
        public IControllable Controllable {get; private set;}

        // used by Bed to hold back Finish from triggering, if dream sequence is running
        public bool Travelling {get; set;}


        // ----- objects

        public Animator                 Skin;
        public Transform                SkinContainer;
        public SpeederBeeper            Beeper;
        [SerializeField] GameObject     BubbleField;
        [SerializeField] private Collider2D               CastTrigger;

        public List<string>             DefaultItems;

        public Shadow Shadow;

        // ----- state

        public State CurrentState = State.WALK;
        /// <summary>
        /// Nearest usable Interactive from the last UpdateNearInteractive, or null. The WALK input
        /// handling and the HUD label read it.
        /// </summary>
        public Interactive NearInteractive;


        public bool StaminaLimit    {get{ return _staminaLimit; }}

        /// <summary>
        /// Null when not standing on a floor. The shadow, oxygen and floor-sound checks depend on
        /// this.
        /// </summary>
        public Floor CurrentFloor {get{ return floorAttachable.CurrentFloor; }}

        /// <summary>
        /// Rotation is applied to the player's own transform, even while another object is
        /// controlled.
        /// </summary>
        public Transform RotationPivot { get { return transform; } }


        /// <summary>
        /// Name last passed to Skin.Play. Update compares it with AnimationName, so the animator is
        /// only told to play when the requested name changes.
        /// </summary>
        private string animatorStateName;
        private Collider2D interactionCollider;
        private Rigidbody2D rigidBody2D;
        private FloorAttachable floorAttachable;
        /// <summary>
        /// Seconds the low-oxygen condition has held; reset to 0 as soon as the condition ends.
        /// </summary>
        private float lowOxygenTimer;
        /// <summary>
        /// Last dress token value applied. It may be null, which is shown as the "normal" dress.
        /// </summary>
        private string _dress;

        /// <summary>
        /// Reset to 0 by SwitchState and advanced in UpdateState, so it measures time spent in the
        /// current state.
        /// </summary>
        private float _stateTimer = 0;
        public string AnimationName { get; set; }
        public Transform SkinTransform
        {
            get { return Skin.transform; }
        }

        /// <summary>
        /// Recomputed every Update from the dress and the staminaLimit token.
        /// </summary>
        private bool _staminaLimit;

        public Camp CurrentCamp { get; set; }

        /// <summary>
        /// Zone the controlled collider was last found in, updated by UpdateZone. It also decides
        /// whether GetSavePosition stores a location-relative position.
        /// </summary>
        private Zone _currentZone;
        public Zone CurrentZone
        {
            get { return _currentZone; }
        }


        // autosave on control enabling (gate transition), this is so saving happens after the
        // player's position has been fully set on the other side
        private bool _pendingAutosave;
        private string _pendingAutosaveMark; // if set, save to marked slot after autosave


        /// <summary>
        /// Awake runs before any Start, so Controlled and Controllable are already set when other
        /// scripts start.
        /// </summary>
        private void Awake()
        {
            InitControllable();
        }

        /// <summary>
        /// Only claims control when nothing is controlled yet, so an object that already took
        /// control keeps it.
        /// </summary>
        public void InitControllable()
        {
            if (Controllable == null)
            {
                StartControl(this, false);
            }
        }

        /// <summary>
        /// Controls stay disabled on a wake-up camp or while the scrambling token is set. Control,
        /// dress and components are set up before items are added and before SwitchState runs;
        /// SwitchState calls SetSolid, which needs rigidBody2D.
        /// </summary>
        void Start()
        {
            bool wakeupCamp = Camp.IsWakeUpCamp();
            if (!Game.State.HasToken(RoomList.TokenScrambling) && !wakeupCamp)
            {
                ControlsEnabled = true;
            }


            // game instance
            Game.Instance._player = this;
            Game.Director.OnTokenSet += OnTokenSet;

            // Unlike InitControllable, this always hands control back to the player, without
            // firing the control_ trigger.
            StartControl(this, false);
            SetDress("normal");

            rigidBody2D = GetComponent<Rigidbody2D>();
            floorAttachable = GetComponent<FloorAttachable>();

            // Default items are added without the receive animation, but AddItem still sets their
            // got tokens and fires their got_ triggers.
            foreach (var item in DefaultItems)
            {
                AddItem(item, false);
            }

            // set everything to done for fixables with items in inventory
            foreach (var item in Game.State.inventory)
            {
                // Covers items already in the inventory, such as ones from a loaded save, so each
                // has its got token (TokenPrefixGot plus the item id).
                string token = SaveState.TokenPrefixGot + item.id;
                if (!Game.State.HasToken(token))
                {
                    Game.State.SetToken(token);
                }
            }

            // Text entry used for the low-oxygen status message.
            _lowOxygen = T.FnE("fn_player_lowoxygen");


            SwitchState(State.WALK);
            Load();
        }


        /// <summary>
        /// True while any overlay UI is open. Panels are checked in a fixed order, and the first
        /// visible one returns true.
        /// </summary>
        public bool IsAnyPanelShown
        {
            get
            {
                // any panel that overlays gameplay

                if (Game.UI.Inventory.Visible) return true;
                if (Game.UI.Fix.Visible) return true;
                if (Game.UI.Food.Visible) return true;
                if (Game.UI.Tooltips.IsTransitionRunning) return true;
                if (Game.UI.SceneHUD.IsPopupVisible) return true;
                if (Game.UI.Message.Visible) return true;
                if (Game.UI.Menu.Visible) return true;
                if (Game.UI.PauseMenu.Visible) return true;
                if (Game.IsReportFormShown) return true;

                return false;
            }
        }

        /// <summary>
        /// Gate for the equip shortcuts in UpdateInputCallables. A running sequence only blocks
        /// once it has run more than 1 second, so presses in its first second still pass. The map,
        /// menu and credits scenes, the DreamAlien scene and space rooms always block.
        /// </summary>
        public bool IsEquipDockAllowed
        {
            get
            {
                if (Game.Player.IsAnyPanelShown)                                                 return false;
                if (Loading.LoadingInProgress || !ControlsEnabled)                               return false;
                if (Game.Director.IsSequenceRunning && Game.Director.CurrentSequenceTimer > 1f)  return false;
                
                if (Game.RoomList.SceneName.Equals(Loading.Map,     StringComparison.OrdinalIgnoreCase)) return false;
                if (Game.RoomList.SceneName.Equals(Loading.Menu,    StringComparison.OrdinalIgnoreCase)) return false;
                if (Game.RoomList.SceneName.Equals(Loading.Credits, StringComparison.OrdinalIgnoreCase)) return false;

                // avoid using other dream tapes inside the DreamAlien area
                if (Game.RoomList.SceneName.Equals("DreamAlien",    StringComparison.OrdinalIgnoreCase)) return false;

                if (Game.CurrentRoom.Space) return false;

                return true;
            }
        }

        /// <summary>
        /// Whether the player may move and act this frame. UpdateState, UpdateCast, the HUD label,
        /// the near-interactive search and the pending autosave all wait on it.
        /// </summary>
        public bool ControlsMovementEnabled
        {
            get
            {
                if (!ControlsEnabled)           return false;
                if (DebugMenu.Visible)          return false;

                // While the player controls itself but its skin object is inactive in the
                // hierarchy, movement is blocked, except in the Map scene.
                if (IsAnyPanelShown                             ||
                    Game.Paused                                 ||
                    Game.Director.isWaiting                     ||
                    Game.Director.IsSequenceRunning             ||
                    Game.Ambushes.IsAmbushInProgress            ||
                    Loading.LoadingInProgress                   ||
                    Game.Camera.SpaceCamera.Active              ||
                    (Controlled == gameObject && !SkinTransform.gameObject.activeInHierarchy &&
                    !Game.RoomList.SceneName.Equals(Loading.Map, StringComparison.OrdinalIgnoreCase))) return false;

                return true;
            }
        }



        /// <summary>
        /// Polls the dress token each frame and rebuilds the skin only when its value changes. A
        /// null token means the "normal" dress, but _dress keeps the raw null, so the comparison
        /// stays stable on later frames.
        /// </summary>
        private void UpdateDress()
        {
            var dress = Game.State.GetToken("dress");
            if (_dress != dress)
            {
                _dress = dress;
                if (dress == null) dress = "normal";
                SetDress(dress);
            }
        }
        /// <summary>
        /// Activates the SkinContainer child whose name equals dressname and deactivates all
        /// others, then takes Skin and interactionCollider from that child. The name must match a
        /// child's name.
        /// </summary>
        private void SetDress(string dressname)
        {
            GameObject child;
            GameObject dressObject = null;
            for (int i = 0; i < SkinContainer.transform.childCount; i++)
            {
                child = SkinContainer.GetChild(i).gameObject;
                if (dressname == child.name)
                {
                    // found the dress
                    dressObject = child;
                    child.SetActive(true);
                }
                else
                {
                    child.SetActive(false);
                }
            }
            Skin = dressObject.GetComponent<Animator>();
            interactionCollider = dressObject.GetComponent<Collider2D>();
        }
        /// <summary>
        /// Returns the active skin's object name, which is the dress child name chosen in SetDress.
        /// </summary>
        public string GetDressName()
        {
            return Skin.name;
        }


        // react to Director token
        private void OnTokenSet(string token)
        {
            // Treats the pack-up-camp token as a one-shot signal. It is removed at once, so
            // setting it again packs up again.
            if (token == Camp.TokenPackUpCamp)
            {
                Game.State.RemoveToken(Camp.TokenPackUpCamp);
                PackUpCamp();
            }
        }


        public void PackUpCamp()
        {
            StartCoroutine(PackUpCampCoroutine());
        }
        /// <summary>
        /// Disables controls, fades to black over 1 second and stops music, then waits 2 seconds.
        /// After that it fades back, restores controls, clears the camping token and destroys the
        /// current camp. CurrentCamp must be set before this runs.
        /// </summary>
        IEnumerator PackUpCampCoroutine()
        {
            Game.Player.ControlsEnabled = false;
            Game.UI.FadeBlackIn(1, null);
            Game.Director.music(null);
            yield return new WaitForSeconds(2);

            Game.UI.FadeBlackOut(1, null);
            Game.Player.ControlsEnabled = true;

            Game.State.RemoveToken(Camp.TokenCamping);

            CurrentCamp.gameObject.SetActive(false);
            Destroy(CurrentCamp.gameObject);
        }


        /// <summary>
        /// Resets the state timer, then applies the camera mode and physics for the new state.
        /// CLIMB leaves the camera mode as it was, and every state except WALK turns the player's
        /// collider and rigidbody simulation off.
        /// </summary>
        public void SwitchState(State newState)
        {
            _stateTimer = 0;
            State prevState = CurrentState;
            CurrentState = newState;

            switch(CurrentState)
            {
                case State.WALK:
                    if (prevState == State.CLIMB || prevState == State.ZIP)
                    {
                        SetSolid(true);
                    }
                    Game.Camera.SwitchState("Walk");
                    SetSolid(true);
                    break;
                case State.DRIVE:
                    Game.Camera.SwitchState("Drive");
                    SetSolid(false);
                    break;
                case State.DOCK:
                    Game.Camera.SwitchState("Dock");
                    SetSolid(false);
                    break;
                case State.CLIMB:
                    SetSolid(false);
                    break;
                case State.ZIP:
                    Game.Camera.SwitchState("Zip");
                    SetSolid(false);
                    break;
            }
        }

        /// <summary>
        /// Handles per-state input. In WALK it shows control hints and reads Action, QuitDream and
        /// Inventory; in DRIVE it only handles the equip shortcuts. interactionHasTaken makes one
        /// press serve one action, in the order interact, quit dream, inventory. It also advances
        /// the state timer and mirrors the sprite for the hand setting every frame.
        /// </summary>
        private void UpdateState()
        {
            // common states
            switch (CurrentState)
            {
                case State.WALK:
                    if (ControlsMovementEnabled && !DebugMenu.Visible)
                    {
                        bool interactionHasTaken = false;

                        // hint Action button if near interactive
                        if (NearInteractive != null)
                        {
                            Game.UI.Captions.AddControlHint(T.Fn("fn_player_interact_hint", "Action", ref _hintInteract));

                            if (GameInput.GetButtonDown("Action"))
                            {
                                interactionHasTaken = true;
                                StartCoroutine(InteractAnimation(NearInteractive));
                            }
                        }

                        // hint and listen to QuitDream
                        if (Game.RoomList.IsDreamTapePlaying && Game.RoomList.IsDreamTapeExitable)
                        {
                            Game.UI.Captions.AddControlHint(T.Fn("fn_player_quitdream_hint", "QuitDream", ref _hintQuitDream));
                            if (GameInput.GetButtonDown("QuitDream") && !interactionHasTaken)
                            {
                                interactionHasTaken = true;
                                Bed.StopDreamAsk();
                            }
                        }

                        if (Game.CurrentRoom.MenuEnabled)
                        {
                            Game.UI.Captions.AddControlHint(T.Fn("fn_player_data_hint", "Menu", ref _hintData));
                        }

                        if (!Game.State.HasToken(TokenInventoryOff))
                        {
                            Game.UI.Captions.AddControlHint(T.Fn("fn_player_bag_hint", "Inventory", ref _hintBag));

                            if (GameInput.GetButtonDown("Inventory") && !Game.UI.Inventory.Visible && !interactionHasTaken)
                            {
                                Game.UI.Inventory.Show();
                            }
                        }

                        UpdateInputCallables();
                    }
                    break;

                case State.DRIVE:
                    if (ControlsMovementEnabled && !DebugMenu.Visible)
                    {
                        UpdateInputCallables();
                    }
                    break;
            }

            _stateTimer += Time.deltaTime;

            // A false dominant-hand setting counts as left-handed, and the skin sprite is then
            // flipped on X. flipX is only written when it differs.
            bool lefthanded = !Game.Settings.GetSettingBool(Settings.Id.DominantHand);

            SpriteRenderer skinsr = null;

            if (SkinTransform != null)
            {
                skinsr = SkinTransform.GetComponent<SpriteRenderer>();
                if (skinsr != null)
                {
                    if (skinsr.flipX != lefthanded)
                    {
                        skinsr.flipX = lefthanded;
                    }
                }
            }
        }

        /// <summary>
        /// Warns when the player itself, not a vehicle, floats without a floor in a non-dream space
        /// room after more than 0.2 seconds in the room, or whenever the forced token is set.
        /// Because &amp;&amp; binds tighter than ||, the token alone is enough.
        /// </summary>
        private void UpdateOxygen()
        {
            var showLowOxygenWarning = Controlled == gameObject && CurrentFloor == null && Game.CurrentRoom.Space &&
                                       !Game.CurrentRoom.DreamSpace && Game.RoomList.RoomTime > 0.2f ||
                                       Game.State.HasToken(TokenLowOxygenForced);

            if (showLowOxygenWarning)
            {
                // The status message appears once per low-oxygen spell, on the frame
                // lowOxygenTimer first passes 0.2 seconds; at 60 frames per second that is about
                // the 13th frame. The UI low-oxygen flag uses the same threshold.
                var before = lowOxygenTimer > 0.2f;
                lowOxygenTimer += Time.deltaTime;
                var after = lowOxygenTimer > 0.2f;
                if (before == false && after == true)
                {
                    Game.UI.Status.Show(_lowOxygen.Get(), UIStatus.StatusType.Warning);
                }
            }
            else
            {
                lowOxygenTimer = 0;
            }

            Game.UI.SetLowOxygen(lowOxygenTimer > 0.2f);

            // The bubble field follows the warning condition itself, not the 0.2 second delay,
            // unless the bubble-field-disabled token hides it. It is only toggled on change.
            var showBubbleField = (showLowOxygenWarning && !Game.State.HasToken(TokenBubbleFieldDisabled));
            if (BubbleField.activeSelf != showBubbleField)
            {
                BubbleField.SetActive(showBubbleField);
            }
        }

        /// <summary>
        /// Plays on the first active Animator found under SkinContainer.
        /// </summary>
        public void PlayAnimation(string animationName)
        {
            SkinContainer.GetComponentInChildren<Animator>().Play(animationName);
        }

        /// <summary>
        /// Instant interactions run at once. Otherwise controls are disabled and the player turns
        /// toward the target each frame with SmoothDampAngle (0.1 s smoothing). Interact and Touch
        /// start their animation once within 30 degrees and call Interact 0.5 seconds later; Face
        /// calls it once within 5 degrees. Controls come back only on the frame the interaction
        /// fires.
        /// </summary>
        IEnumerator InteractAnimation(Interactive interactive)
        {
            if (interactive.InteractAnimation == Interactive.AnimationType.Instant)
            {
                Game.Analytics.Interacted(interactive.name);
                interactive.Interact();
                yield break;
            }

            ControlsEnabled = false;
            float turnSpeed = 0;
            bool animationStarted = false;
            float animationTimer = 0;
            float animationDuration = 0;
            bool interactNow = false;
            while(true)
            {
                float diff;
                // When the player is already on the target (closer than 0.01 units), no turn is
                // needed and the angle gap counts as 0.
                if (Vector2.Distance(transform.position, interactive.transform.position) < 0.01f)
                {
                    diff = 0;
                }
                else
                {
                    // The target z angle is the negated Utils.Vector2Angle of the direction to the
                    // target. DeltaAngle gives the shortest gap, so 350 against 10 degrees is a 20
                    // degree gap.
                    float angle = - Utils.Vector2Angle(interactive.transform.position - transform.position);
                    Vector3 euler = RotationPivot.eulerAngles;
                    euler.z = Mathf.SmoothDampAngle(euler.z, angle, ref turnSpeed, 0.1f);
                    RotationPivot.eulerAngles = euler;

                    diff = Mathf.Abs( Mathf.DeltaAngle(euler.z, angle) );
                }

                if (!animationStarted && interactive.InteractAnimation != Interactive.AnimationType.Face && diff < 30)
                {
                    animationStarted = true;
                    switch (interactive.InteractAnimation)
                    {
                        case Interactive.AnimationType.Interact:
                            AnimationName = "interact";
                            animationDuration = 0.5f;
                            break;
                        case Interactive.AnimationType.Touch:
                            AnimationName = "touch";
                            animationDuration = 0.5f;
                            break;
                    }
                    PlayAnimation(AnimationName);
                }

                if (animationStarted)
                {
                    animationTimer += Time.deltaTime;

                    if (animationTimer > animationDuration)
                    {
                        interactNow = true;
                    }
                }

                if (interactive.InteractAnimation == Interactive.AnimationType.Face && diff < 5)
                {
                    interactNow = true;
                }

                if (interactNow)
                {
                    AnimationName = "idle";
                    ControlsEnabled = true;
                    Game.Analytics.Interacted(interactive.name);
                    interactive.Interact();
                    yield break;
                }

                // Resumes once per frame, at the end of the frame.
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// True only while the stamina limit applies and the scene is SpaceMoonOrbit or Moon,
        /// compared case-insensitively.
        /// </summary>
        public bool StaminaLimitCharging
        {
            get
            {
                if (StaminaLimit)
                {
                    if (Game.RoomList.SceneName.Equals("SpaceMoonOrbit", StringComparison.OrdinalIgnoreCase) ||
                        Game.RoomList.SceneName.Equals("Moon",           StringComparison.OrdinalIgnoreCase)  )
                    {
                        return true;
                    }
                }

                return false;
            }
        }
        /// <summary>
        /// The skin only replays when the requested name changed and the skin is active. While the
        /// skin is inactive the old name stays recorded, so the play happens once it becomes
        /// active. The remaining steps run in a fixed order each frame.
        /// </summary>
        void Update()
        {
            // setup animation
            if (animatorStateName != AnimationName && Skin.gameObject.activeSelf && Skin.gameObject.activeInHierarchy)
            {
                animatorStateName = AnimationName;
                if (Skin.runtimeAnimatorController != null)
                {
                    Skin.Play(animatorStateName);
                }
            }


            // dress states
            _staminaLimit = (string.IsNullOrEmpty(_dress) || _dress == "normal") && Game.State.HasToken(TokenStaminaLimit);
            // The limit applies only in the normal dress (or with none set) while the staminaLimit
            // token exists.
            if (_staminaLimit && Game.State.HasToken(TokenLowStaminaForced))
            {
                // force stamina to low value as if the exo had already been
                // used but we haven't been back to the suit charger yet
                Stamina = 0;
            }

            // drivable state
            var drivable = CurrentState == State.DRIVE;
            // Keeps the driving token in step with State.DRIVE, writing only when they differ: "1"
            // while driving, null otherwise.
            if (drivable != Game.State.HasToken(Drivable.TokenPlayerDriving))
            {
                Game.State.SetToken(Drivable.TokenPlayerDriving, drivable ? "1" : null);
            }

            UpdateDress();
            UpdateNearInteractive();
            UpdateFloorMaterial();

            // hud
            UpdateShadow();

            // Marks the nearest interactive on the HUD with its label in upper case, adding "..."
            // when the label is non-empty and the object wants a prompt.
            if (ControlsMovementEnabled && CurrentState == State.WALK && NearInteractive)
            {
                Game.UI.SceneHUD.MarkObject = NearInteractive.gameObject;

                string label = NearInteractive.GetLabel().ToUpper();
                if (!string.IsNullOrEmpty(label) && NearInteractive.ShowPrompt())
                {
                    label += "...";
                }

                Game.UI.SceneHUD.MarkObjectLabel = label;
            }

            // Runs after UpdateNearInteractive, so Action acts on this frame's nearest object.
            UpdateState();
            UpdateOxygen();

            UpdateZone();
            UpdateMusicTriggers();

            if (ControlsMovementEnabled)
            {
                UpdateCast();
            }

            // finally save after transporting - do it here in Update, because it has to
            // happen after other game objects have done their stuff, eg Collectable spawns drones
            if (_pendingAutosave && ControlsMovementEnabled)
            {
                // The deferred save only runs once movement is allowed again, which waits out
                // loading and sequences. Position, director, room data and the autosave are
                // written in that order, before the optional copy to a named slot.
                _pendingAutosave = false;
                Game.Player.SaveTransform(true);
                Game.Director.Save();
                Game.State.SaveRoomData();
                Game.SaveGame.SaveAuto();
                string text = T.Fn("fn_player_autosaved");

                // possibly copy to named profile
                if (!string.IsNullOrEmpty(_pendingAutosaveMark))
                {
                    // The mark must have the form slot,Chapter text. For example, "slot3,Chapter
                    // 2" saves to "slot3.sav", with "Chapter" replaced by the localized chapter
                    // word.
                    var results = _pendingAutosaveMark.Split(',');
                    var chapter = results[1].Replace("Chapter", T.Fn("fn_player_chapter"));
                    Game.SaveGame.SaveToMarkedSlot(results[0] + ".sav", chapter);

                    text = T.Fn("fn_player_autosavednamed") + " *" + chapter + "*";
                    _pendingAutosaveMark = null;
                }

                Game.UI.Status.Show(text);
            }
        }

        /// <summary>
        /// The drone pager needs WALK state, the item in the inventory and an outdoor room.
        /// </summary>
        public bool IsDronePagerAllowed
        {
            get
            {
                return CurrentState == State.WALK && HasItem("dronePager") && Game.CurrentRoom.IsOutdoors();
            }
        }

        /// <summary>
        /// Debug helper state: the fixable list is built once per Player and cycled through by
        /// index.
        /// </summary>
        int _nextFixableIndex = 0;
        List<Fixable> _debugFixables = null;

        /// <summary>
        /// Collects fixables under every landmark encounter container of the current room, dropping
        /// those already online or without rewards. Each call opens the next one, so with three
        /// fixables the calls open indices 0, 1, 2, 0. The list is built only on the first call.
        /// </summary>
        void OpenNextFixable()
        {
            // obtain fixables in the current room
            if (_debugFixables == null)
            {
                List<Landmark> landmarks = Game.CurrentRoom.Grid.Landmarks;
                _debugFixables = new List<Fixable>();
                foreach (Landmark mark in landmarks)
                {
                    if (mark.EncounterPointContainer != null)
                    {
                        _debugFixables.AddRange(mark.EncounterPointContainer.GetComponentsInChildren<Fixable>());
                    }
                }
                _debugFixables.RemoveAll(x => x.State == Fixable.FixableState.Online);
                _debugFixables.RemoveAll(x => x.Rewards.Count == 0);
            }

            // open fixable
            int index = _nextFixableIndex % _debugFixables.Count;
            _debugFixables[index].Interact();

            _nextFixableIndex++;
        }

        /// <summary>
        /// The scooter beeper needs WALK state, the item and an outdoor or temple room.
        /// </summary>
        public bool IsScooterBeeperAllowed
        {
            get
            {
                if (CurrentState != State.WALK)            return false;
                if (!HasItem("scooterBeeper"))              return false;
                if (!Game.CurrentRoom.IsOutdoorsOrTemple()) return false;

                return true;
            }
        }

        /// <summary>
        /// An item counts as equipped whenever its id in the save state is non-empty.
        /// </summary>
        public bool IsItemEquipped
        {
            get
            {
                return !string.IsNullOrEmpty(Game.State.EquippedItem);
            }
        }

        /// <summary>
        /// Only a controlled Drivable with AllowEquippable off blocks equipped-item use; the player
        /// itself and other controllables allow it.
        /// </summary>
        public bool IsItemEquipUseAllowed
        {
            get
            {
                // if drivable is driving and it disallows equippable use, return false
                // drones use is not allowed in cockpit because it could mess with the
                // cockpit camera post effects
                if (Controllable is Drivable && !((Drivable)Controllable).AllowEquippable)
                {
                    return false;
                }

                return true;
            }
        }

        // allow calling equipables
        private void UpdateInputCallables()
        {
            // Maps three shortcut buttons to the drone pager, the scooter beeper and the equipped
            // item. Each is checked on its own, so several can fire in one frame, and none run
            // while IsEquipDockAllowed is false.
            if (!IsEquipDockAllowed)
            {
                return;
            }

            if (GameInput.GetButtonDown("CallDrones"))
            {
                if (IsDronePagerAllowed)
                {
                    UseItem(GetItem("dronePager"));
                    Game.UI.EquipDock.OnSlotUsed(UIEquip.SlotPosition.Top);
                }
            }

            if (GameInput.GetButtonDown("CallSpeeder"))
            {
                if (IsScooterBeeperAllowed)
                {
                    UseItem(GetItem("scooterBeeper"));
                    Game.UI.EquipDock.OnSlotUsed(UIEquip.SlotPosition.Bottom);
                }
            }

            if (GameInput.GetButtonDown("UseEquip"))
            {
                if (IsItemEquipUseAllowed)
                {
                    Game.UI.EquipDock.UseEquippedItem();
                }
            }
        }

        #region IControllable

        /// <summary>
        /// Records the new controlled object and clears animatorStateName, so the next Update
        /// replays AnimationName even if it is unchanged. When trigger is set it fires "control_"
        /// plus the object's name.
        /// </summary>
        public void StartControl(IControllable controllable, bool trigger = true)
        {
            Debug.Log("CONTROL "+controllable.gameObject.name);
            Controlled = controllable.gameObject;
            Controllable = controllable;

            // force next state check, running the same animation twice won't help on resetting stuck animation
            animatorStateName = string.Empty;

            if (trigger)
            {
                Game.Trigger("control_"+controllable.gameObject.name);
            }
        }
        #endregion

        #region Items

        /// <summary>
        /// Resolves random ids before the item is created. Ids starting with "dropReward" use the
        /// room's reward tier; other "drop" ids take the tier from the text after "drop", so
        /// "drop3" gives tier 3. The dropReward check comes first because those ids also start with
        /// "drop", and the suffix must be an integer.
        /// </summary>
        public Item AddItem(string itemID, bool showReceiveAnimation = true)
        {
            // random items handling:
            if (itemID.StartsWith("dropReward"))
            {
                int tier = Game.RoomList.GetRewardTier();
                itemID = Game.Data.GetDropByTier(tier).id;
                Debug.Log("gonna drop " + itemID + " from tier " + tier);
            }
            else if (itemID.StartsWith("drop"))
            {
                int tier = int.Parse(itemID.Substring(4));
                itemID = Game.Data.GetDropByTier(tier).id;
                Debug.Log("gonna drop " + itemID + " from tier " + tier);
            }

            var item = new Item(itemID);

            // Picks a random variant for the new item before it is added.
            item.SetRandomVariant();

            AddItem(item, showReceiveAnimation);
            return item;
        }

        /// <summary>
        /// Places the item at a random spot with x in -275..275 and y in -150..150 and appends it
        /// to the inventory; an id already present is added again. It optionally shows the receive
        /// tooltip and message, then sets the got tokens and fires got_ plus the id.
        /// </summary>
        public void AddItem(Item item, bool showReceiveAnimation = false, bool runTrigger = true)
        {
            // give random position on screen
            item.x = UnityEngine.Random.Range(-0.5f, 0.5f) * 550;
            item.y = UnityEngine.Random.Range(-0.5f, 0.5f) * 300;
            Game.State.inventory.Add(item);

            if (showReceiveAnimation)
            {
                Game.UI.Tooltips.ShowItemReceived(item);

                string text = T.Fn("fn_player_item_got");
                text = text.Replace("_ITEM_", item.GetCaption());
                Game.UI.Status.Show(text);
            }

            // Both tokens are set only the first time an id is received, so later copies of the
            // same id add nothing new.
            var token = SaveState.TokenPrefixGot+item.id;
            if (!Game.State.HasToken(token))
            {
                Game.State.SetToken(token);
                // set * token on item received, needed for Fixable with rewards = "*{ITEMID}"
                Game.State.SetToken("*item" + item.id);
            }

            if (runTrigger)
            {
                Game.Trigger("got_"+item.id);
            }
        }

        /// <summary>
        /// Matches by id, so any copy counts. The Item overload below uses List.Contains, which
        /// compares with the item's Equals.
        /// </summary>
        public bool HasItem(string itemID)
        {
            return Game.State.inventory.Exists(x => x.id == itemID);
        }

        public bool HasItem(Item item)
        {
            return Game.State.inventory.Contains(item);
        }

        /// <summary>
        /// Returns the first inventory item with that id, or null if there is none.
        /// </summary>
        public Item GetItem(string id)
        {
            return Game.State.inventory.Find(x => x.id == id);
        }

        /// <summary>
        /// Removing the item shown as equipped in the dock also clears the equipped slot through
        /// EquipItem(null).
        /// </summary>
        public void RemoveItem(Item item)
        {
            Game.State.inventory.Remove(item);

            if (Game.UI.EquipDock.EquippedItem == item)
            {
                EquipItem(null);
            }
        }

        /// <summary>
        /// Removes the first inventory item with that id.
        /// </summary>
        public void RemoveItem(string itemID)
        {
            var item = Game.Player.GetItem(itemID);
            RemoveItem(item);
        }

        #endregion

        public void Dismount()
        {
        }

        /// <summary>
        /// True whenever control has passed to any object other than the player.
        /// </summary>
        public bool IsDriving
        {
            get { return Controlled != gameObject; }
        }

        /// <summary>
        /// Hands control back to the player without firing a trigger or resetting the animation
        /// state, unlike StartControl.
        /// </summary>
        public void StopControl()
        {
            Controlled = gameObject;
            Controllable = this;
        }
        /// <summary>
        /// Switches the player's own collider and rigidbody simulation together; needs rigidBody2D
        /// from Start.
        /// </summary>
        void SetSolid(bool solid)
        {
            GetComponent<Collider2D>().enabled = solid;
            rigidBody2D.simulated = solid;
        }

        /// <summary>
        /// Floor type starts as the room default. The current floor's material overrides it; off
        /// any floor, the first FloorMaterial trigger overlapping the controlled collider does.
        /// </summary>
        private void UpdateFloorMaterial()
        {
            AudioManager.FloorType floorType = Game.CurrentRoom.FloorMaterial;

            // read material from FloorAttachable -> Floor -> FloorType or check other triggers
            if (CurrentFloor != null)
            {
                floorType = CurrentFloor.Material;
            }
            else
            {
                // there's a Material trigger for floor type
                FloorMaterial floorMaterial = UtilCollision.GetFirstColliding<FloorMaterial>(Controlled.GetComponent<Collider2D>(), _floorMaterialHitCache);
                if (floorMaterial)
                {
                    floorType = floorMaterial.Material;
                }
            }

            Game.Audio.SetPlayerFloorMaterial(floorType);
        }

        /// <summary>
        /// Shows the shadow only while not on a floor, and writes hidden only when it disagrees.
        /// </summary>
        private void UpdateShadow()
        {
            var showShadow = CurrentFloor == null;
            if (showShadow == Shadow.hidden)
            {
                Shadow.hidden = !showShadow;
            }
        }

        /// <summary>
        /// Moves the controlled object, so while driving the vehicle moves, not the player.
        /// </summary>
        public void Teleport(Vector2 position)
        {
            Controlled.transform.position = position;
        }

        public void SetAngle(float angle)
        {
            RotationPivot.rotation = Quaternion.Euler(0, 0, angle);
        }

        /// <summary>
        /// Defers saving until Update finds movement allowed. The optional mark names a slot and
        /// chapter for the named copy.
        /// </summary>
        public void SetPendingAutosave(string mark = null)
        {
            _pendingAutosave = true;
            _pendingAutosaveMark = mark; // may be null
        }

        /// <summary>
        /// Searches only when the player controls itself, movement is allowed and the dress is not
        /// datavix; otherwise NearInteractive becomes null. Among overlapping Interactives that are
        /// enabled and not marked NoInteraction, the one whose transform is closest to the player
        /// wins.
        /// </summary>
        private void UpdateNearInteractive()
        {
            Interactive interactive = null;

            if (GetDressName() != "datavix" && ControlsMovementEnabled && Controlled == gameObject)
            {
                // always hit triggers for hit detection, you may want to make it only when player is looking for something to interact with?
                bool queriesHitTriggers = Physics2D.queriesHitTriggers;
                // The global queriesHitTriggers setting is forced on for this one query and
                // restored right after, so other physics queries keep their setting.
                Physics2D.queriesHitTriggers = true;

                ContactFilter2D filter = new ContactFilter2D();
                filter.useTriggers = true;

                int hits = Physics2D.OverlapCollider(interactionCollider, filter, hitResults);

                Physics2D.queriesHitTriggers = queriesHitTriggers;

                Interactive comp = null;
                float minDistance = Mathf.Infinity;
                for (int i = 0; i < hits; i++)
                {
                    comp = UtilCollision.GetHitComponentCached<Interactive>(hitResults[i], _interactiveHitCache);
                    // note: skip disabled Interactives ie when in BedPlace
                    if (comp != null && comp.enabled && !comp.NoInteraction)
                    {
                        var distance = Vector2.Distance(transform.position, comp.transform.position);
                        if (distance < minDistance)
                        {
                            minDistance = distance;
                            interactive = comp;
                        }
                    }
                }
            }

            NearInteractive = interactive;
        }

        /// <summary>
        /// Skipped while the food, inventory or fix panels are open, during the first 2 seconds in
        /// a room, and while climbing. The first colliding zone counts; with none, the zone becomes
        /// null.
        /// </summary>
        void UpdateZone()
        {
            if (Game.UI.Food.Visible || Game.UI.Inventory.Visible || Game.UI.Fix.Visible ||
                Game.RoomList.RoomTime < 2) return;

            // don't do this when climbing, multiple zones interfere (for example Exterior zone above the climbable)
            if (CurrentState == State.CLIMB) return;

            List<Zone> union = UtilCollision.GetColliding<Zone>(Controlled.GetComponent<Collider2D>(), _zoneHitCache);
            Zone in_zone = null;
            if (union.Count > 0)
            {
                in_zone = union[0];
            }

            float STINGER_COOLDOWN_TIME = 4;

            if (_currentZone != in_zone)
            {
                _currentZone = in_zone;

                // A stinger only plays when entering a displayable zone after more than 4 seconds
                // in the room, so between 2 and 4 seconds the zone changes silently. Region ids 1
                // to 4 pick the clip; any other region leaves it null.
                if (_currentZone != null && _currentZone.CanBeDisplayed() && Game.RoomList.RoomTime > STINGER_COOLDOWN_TIME)
                {
                    // audio
                    string clip = null;
                    switch (Game.RoomList.RegionID)
                    {
                        // 0 - exterior
                        case 1: clip = "music/Location stingers/enter_location_desert";    break;
                        case 2: clip = "music/Location stingers/enter_location_woods";     break;
                        case 3: clip = "music/Location stingers/enter_location_fields";    break;
                        case 4: clip = "music/Location stingers/enter_location_mountains"; break;
                    }

                    _currentZone.StartCooldown();

                    // Music ducking is requested with 4 while the stinger plays, and the zone's
                    // display name is shown if it has one.
                    Game.Audio.SetMusicDuck(4);
                    Game.Audio.PlaySound(clip);

                    // hud
                    if (_currentZone.Location != null && !string.IsNullOrEmpty(_currentZone.Location.DisplayName))
                    {
                        Game.UI.SceneHUD.ShowZone(_currentZone.Location.DisplayName);
                    }
                }
            }
        }

        /// <summary>
        /// The cast trigger object follows the cast token each frame. With the token set, Action
        /// plays a sound, spawns an effect that lasts 3 seconds, and calls Honked on every Honkable
        /// overlapping the trigger.
        /// </summary>
        void UpdateCast()
        {
            var cast = Game.State.HasToken(TokenCast);
            if (CastTrigger.gameObject.activeSelf != cast)
            {
                CastTrigger.gameObject.SetActive(cast);
            }

            if (!cast)
            {
                return;
            }

            Game.UI.Captions.AddControlHint(T.Fn("fn_player_cast_hint", "Action", ref _hintCast));
            if (GameInput.GetButtonDown("Action"))
            {
                // honking!
                float scale = 1;
                // Reach is parsed with the invariant culture, so "1.5" means 1.5 in any locale. It
                // scales both the effect and the trigger; without the token the scale stays 1.
                if (Game.State.HasToken(TokenCastReach))
                {
                    scale = float.Parse(Game.State.GetToken(TokenCastReach), CultureInfo.InvariantCulture);
                }

                Game.Audio.PlaySound("scenes/MainMenu/star");

                GameObject effect = Utils.duplicate(Game.Assets.CastEffect, Game.CurrentRoom.transform);
                effect.transform.position = transform.position;
                effect.transform.localScale = Vector3.one * scale;
                Destroy(effect, 3);

                // The trigger is scaled before the overlap query, so this cast already uses the
                // new reach.
                CastTrigger.transform.localScale = Vector3.one * scale;
                foreach (var honkable in UtilCollision.GetColliding<Honkable>(CastTrigger, _honkableHitCache))
                {
                    honkable.Honked();
                }
            }

        }

        /// <summary>
        /// Each frame, every overlapping music trigger flagged OnPlayerEnter requests its music
        /// with its priority; picking among them is left to Game.Audio.
        /// </summary>
        void UpdateMusicTriggers()
        {
            List<MusicTrigger> results = UtilCollision.GetColliding<MusicTrigger>(Controlled.GetComponent<Collider2D>(), _musicTriggerHitCache);
            foreach (MusicTrigger mt in results)
            {
                if (mt.OnPlayerEnter)
                {
                    Game.Audio.SetMusic(mt.Music, mt.Priority);
                }
            }
        }

        /// <summary>
        /// Edible items (usable "eat" or "drink") need a bedroll in the inventory; without one,
        /// only the edibles_not_allowed trigger fires. With it, the item is removed and a sound
        /// plays. Then, as for any item, "use_" plus its id fires, and bedroll, scooterBeeper and
        /// dronePager run their own actions.
        /// </summary>
        public void UseItem(Item item)
        {
            // There's a list of items that need special handling:
            // eat, drink = play sound, used only when wearing bedroll

            // check edibles
            bool edible = item.data.usable == "eat" || item.data.usable == "drink";
            if (edible)
            {
                if (!HasItem("bedroll"))
                {
                    Game.Trigger("edibles_not_allowed");
                    // eating not allowed, return
                    return;
                }

                // remove item
                RemoveItem(item);

                // play sound
                switch (item.data.usable)
                {
                    case "eat": Game.Audio.PlaySound("food/chewGulp"); break;
                    case "drink": Game.Audio.PlaySound("food/slurpGulp"); break;
                }
            }

            // run item trigger
            var itemID = item.id;
            Game.Trigger("use_" + itemID);

            // special items
            switch (itemID)
            {
                case "bedroll":
                    // camping
                    Camp.TryCamp();
                    break;

                case "scooterBeeper":
                    Beeper.Beep();
                    break;

                case "dronePager":
                    Game.Drones.Call();
                    break;
            }
        }

        /// <summary>
        /// Stores the item's id, or null to unequip, then refreshes the equip dock.
        /// </summary>
        public void EquipItem(Item item)
        {
            string itemID = null;

            if (item != null)
            {
                itemID = item.id;
            }

            Game.State.EquippedItem = itemID;
            Game.UI.EquipDock.UpdateEquippedItem();
        }

        /// <summary>
        /// Always saves the angle. The position is only saved when an exact one is requested;
        /// otherwise null is stored.
        /// </summary>
        public void SaveTransform(bool saveExactPosition)
        {
            Game.State.PlayerAngle = RotationPivot.eulerAngles.z;

            SaveState.CharacterPosition charPos = null;
            if (saveExactPosition)
            {
                charPos = GetSavePosition();
            }
            Game.State.PlayerPosition = charPos;
        }

        /// <summary>
        /// Inside a zone with a Location while the room has a grid, the position is stored relative
        /// to that Location, together with its ID. Otherwise it is stored as world x and y, with
        /// Location left unset.
        /// </summary>
        public SaveState.CharacterPosition GetSavePosition()
        {
            SaveState.CharacterPosition charPos = new SaveState.CharacterPosition();
            if( CurrentZone != null && CurrentZone.Location != null && Game.CurrentRoom.Grid != null )
            {
                Location l = CurrentZone.Location;
                Vector3 localpos = l.transform.InverseTransformPoint(Game.Player.transform.position);
                charPos.X = localpos.x;
                charPos.Y = localpos.y;
                charPos.Location = l.ID;
            }
            else
            {
                charPos.X = Game.Player.transform.position.x;
                charPos.Y = Game.Player.transform.position.y;
            }

            return charPos;
        }

        /// <summary>
        /// A Location above 0 marks a relative position. It is matched to the first grid Location
        /// whose name starts with the ID and an underscore (ID 7 matches "7_...") and converted
        /// back to world space, so stored IDs must follow that naming.
        /// </summary>
        public void LoadPosition(SaveState.CharacterPosition characterPosition)
        {
            Vector2 pos = new Vector2(characterPosition.X, characterPosition.Y);
            if( characterPosition.Location > 0 )
            {
                string prefix = string.Format("{0}_", characterPosition.Location);
                Location location = Game.CurrentRoom.Grid.Locations.Find( x => x.name.StartsWith(prefix) );
                pos = location.transform.TransformPoint(pos);
            }

            Game.Player.Teleport(pos);
        }

        /// <summary>
        /// Restores only the saved angle and refreshes the equip dock; the position comes back
        /// separately through LoadPosition.
        /// </summary>
        public void Load()
        {
            RotationPivot.rotation = Quaternion.Euler(0, 0, Game.State.PlayerAngle);

            Game.UI.EquipDock.UpdateEquippedItem();

            Debug.Log("LOADED PLAYER angle "+Game.State.PlayerAngle);
        }

        #region IControllable
        /// <summary>
        /// Explicit IControllable member returning the component's own GameObject.
        /// </summary>
        GameObject IControllable.gameObject { get{ return base.gameObject; } }
        #endregion

        /// <summary>
        /// The player never reports a minimap.
        /// </summary>
        public bool Minimap {get{ return false;} }

        /// <summary>
        /// Cached hint texts, passed by ref to the hint text lookups in UpdateState and UpdateCast.
        /// </summary>
        private TextStrings.CachedText _hintInteract;
        private TextStrings.CachedText _hintQuitDream;
        private TextStrings.CachedText _hintData;
        private TextStrings.CachedText _hintBag;
        private TextStrings.CachedText _hintCast;
        private TextStrings.Entry _lowOxygen;
    }
}
