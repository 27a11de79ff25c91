/*
 * Turns the object into a vehicle that the player mounts by interacting with it. Interact checks
 * the Steering limits for space and planet rooms, then hands control to the vehicle, parents the
 * player into it, switches the player to DRIVE and makes the vehicle solid. While this vehicle is
 * the controlled object, Update adds control hints, handles the map, honk and cancel input, and
 * eases the drive camera through UpdateCameraZoom. Dismount undoes those steps, unless a Carrying
 * component holds something, in which case it only drops the item. Awake caches the Rigidbody2D
 * and Collider2D that SetSolid needs, so it must run before any mount or dismount.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using UnityEngine.Rendering;

namespace Melnelin
{
    public class Drivable : Interactive, IControllable
    {
        UnityEngine.GameObject IControllable.gameObject => gameObject;
        public string AnimationName { get; set; }
        public Transform SkinTransform => transform;
        public bool Minimap => AllowMinimap;

        /// <summary>
        /// These are names of game-state tokens. If the token named by TokenDismountTrigger holds a
        /// non-empty trigger name, Cancel fires that trigger instead of calling Dismount.
        /// </summary>
        public static string TokenPlayerDriving = "playerDriving";
        public static string TokenDismountTrigger = "dismountTrigger";

        public Transform DriverContainer;
        public GameObject DriveActiveContents;
        /// <summary>
        /// Orthographic size when fully zoomed out, reached when _currentZoom is 1. The size when
        /// fully zoomed in is _minZoom (14).
        /// </summary>
        public float CameraZoom = 36;
        public string GetOffTooltip = "GET OFF";
        public bool AllowMinimap, AllowEquippable;
        public string PopupAnimationOn, PopupAnimationOff;
        public bool Honking;
        public bool HasLootBeam;
        public Collider2D HonkZone;
        [EventRef] public string AudioHonk, AudioMount, AudioUnmount;
        public LootBeam LootBeam;
        public bool Jumbot = false; // set for any drivable that ought to align (to normal) with floor when on floor and unwanted otherwise, eg jumbot platform

        private Collider2D Collider;
        private Rigidbody2D RigidBody;
        private Steering steering;
        /// <summary>
        /// This is the blend factor, from 0 to 1, between _minZoom and CameraZoom.
        /// </summary>
        private float _currentZoom;
        private bool _zoomedOut;
        /// <summary>
        /// Counts how long the wanted zoom state has differed from _zoomedOut. It resets to 0
        /// whenever the two agree again.
        /// </summary>
        private float _zoomSwitchTimer;
        /// <summary>
        /// Fixed buffer of 100 records handed to UtilCollision.GetColliding on every honk.
        /// </summary>
        private UtilCollision.Record<Honkable>[] _honkableHitCache = new UtilCollision.Record<Honkable>[100];
        private FloorAttachable _floorAttachable;
        private float _minZoom = 14f;
        /// <summary>
        /// Seconds left before another collision vibration is allowed.
        /// </summary>
        private float bumpCooldown;

        private TextStrings.CachedText _hintMap;
        private TextStrings.CachedText _hintBeep;
        private TextStrings.Entry _entryGetOff;
        private TextStrings.CachedText _hintGetOff;

        void Awake()
        {
            InteractAnimation = AnimationType.Touch;
            Collider = GetComponent<Collider2D>();
            RigidBody = GetComponent<Rigidbody2D>();
            steering = GetComponent<Steering>();
            _floorAttachable = GetComponent<FloorAttachable>();
            // A parked vehicle is a kinematic trigger, so it stays in place and does not block the
            // player.
            SetSolid(false);
        }

        private void Start()
        {
            // Builds the text key from the tooltip, so "GET OFF" becomes "fn_drivable_get_off".
            // When the lookup returns null, Update shows the raw tooltip instead.
            var getOffKey = "fn_drivable_" + GetOffTooltip.ToLower().Replace(" ", "_");
            _entryGetOff = T.FnE(getOffKey);
        }

        public bool UseLootBeam
        {
            get
            {
                // The loot beam shows only when this vehicle has one and the "lootBeam" token is
                // set.
                if (!HasLootBeam)
                    return false;

                if (!Game.State.HasToken("lootBeam"))
                    return false;

                return true;
            }
        }

        public override void Interact()
        {
            base.Interact();

            // NOTE: before driving, we can check to see if it can be used

            if (steering)
            {
                // A vehicle whose Steering forbids the current room type fires a trigger and
                // returns before control or parenting changes.
                if (!Game.CurrentRoom.Space && !steering.PlanetAllowed)
                {
                    Game.Trigger("drivable_planet_not_allowed");
                    return;
                }

                if (Game.CurrentRoom.Space && !steering.SpaceAllowed)
                {
                    Game.Trigger("drivable_space_not_allowed");
                    return;
                }
            }

            Game.Player.StartControl(this);

            if (!string.IsNullOrEmpty(PopupAnimationOn) && !Game.Director.IsSequenceRunning)
                Game.UI.SceneHUD.ShowPopup(PopupAnimationOn);

            GameObject character = Game.Player.gameObject;

            // With a DriverContainer, the player sits visibly at its origin with its rotation
            // reset. Without one, the player sits at the vehicle origin with its skin hidden, and
            // Dismount shows the skin again only in that case.
            if (DriverContainer)
            {
                character.transform.SetParent(DriverContainer);
                character.transform.localRotation = Quaternion.identity;
                character.transform.localPosition = Vector3.zero;
                Game.Player.RotationPivot.localRotation = Quaternion.identity;
            }
            else
            {
                character.transform.SetParent(transform);
                character.transform.localPosition = Vector3.zero;
                Game.Player.SkinTransform.gameObject.SetActive(false);
            }

            // Detach player from floor if it is attached
            Player player = Game.Player;
            // The player is expected to have a FloorAttachable. Disabling it keeps it from
            // attaching the parented player to a floor while driving.
            FloorAttachable fa = player.GetComponent<FloorAttachable>();
            fa.enabled = false;

            Game.Player.SwitchState(Player.State.DRIVE);

            // A vehicle with steering starts zoomed in and eases out in UpdateCameraZoom; one
            // without steering starts at full zoom. The lens is set to _minZoom now, and the next
            // Update applies the blend.
            if (steering)
                _currentZoom = 0f;
            else
                _currentZoom = 1f;

            Game.Camera.DriveCamera.m_Lens.OrthographicSize = _minZoom;
            Game.Player.AnimationName = "drive";
            DriveActiveContents.SetActive(true);
            Game.Audio.PlaySound(AudioMount);
            // SetSolid(true) comes last, so the vehicle turns dynamic only after the player is
            // parented and in DRIVE state.
            SetSolid(true);
        }

        public void Dismount()
        {
            // If currently carrying, dismount being driven only by dropping the carried item
            Carrying carrying = GetComponent<Carrying>();
            // While carrying, Cancel only drops the item, and a second Cancel is needed to get
            // off.
            if (carrying != null && carrying.IsCarrying())
            {
                carrying.CarryToggle();
                return;
            }

            SetSolid(false);
            Game.Audio.PlaySound(AudioUnmount);

            // Disable any velocity added to the vehicle at the interactive
            var ridigBody = GetComponent<Rigidbody2D>();
            if (ridigBody)
                ridigBody.velocity = Vector2.zero;

            DriveActiveContents.SetActive(false);
            // The player is re-parented to the current room, which detaches it from the vehicle.
            Game.Player.transform.SetParent(Game.CurrentRoom.transform);

            FloorAttachable fa = Game.Player.GetComponent<FloorAttachable>();
            fa.enabled = true;

            // If the vehicle has its own FloorAttachable, the player attaches to the same floor
            // the vehicle is on.
            FloorAttachable newFa = GetComponent<FloorAttachable>();
            if (newFa != null)
            {
                fa.AttachTo(newFa.CurrentFloor);
            }

            Game.Player.StopControl();

            if (!DriverContainer)
            {
                Game.Player.SkinTransform.gameObject.SetActive(true);
            }

            if (!string.IsNullOrEmpty(PopupAnimationOff))
            {
                // The dismount popup is skipped when player controls are disabled or a director
                // sequence is running.
                if (Game.Player.ControlsEnabled && !Game.Director.IsSequenceRunning)
                    Game.UI.SceneHUD.ShowPopup(PopupAnimationOff);
            }

            Game.Player.AnimationName = "idle";
            Game.Player.SwitchState(Player.State.WALK);
            // Reports the vehicle's final transform to Persistent after the player has left it.
            Persistent.OnTransformUpdated(transform);
        }

        private void SetSolid(bool solid)
        {
            // When solid, the vehicle is a dynamic, colliding body. Otherwise it is kinematic and
            // a trigger, so other triggers can still detect it.
            RigidBody.isKinematic = !solid;
            Collider.isTrigger = !solid;
        }

        void Update()
        {
            // MoveTowards lands exactly on 0, which OnCollisionEnter2D's equality test needs
            // before it vibrates again.
            if (bumpCooldown > 0f)
                bumpCooldown = Mathf.MoveTowards(bumpCooldown, 0f, Time.deltaTime);

            // Everything below runs only while this vehicle is the controlled object and movement
            // controls are enabled.
            if (Game.Player.ControlsMovementEnabled && Game.Player.Controlled == gameObject)
            {
                if (LootBeam != null)
                    LootBeam.gameObject.SetActive(UseLootBeam);

                UpdateCameraZoom();

                bool mapEnabled = !Game.State.HasToken("mapDisabled");

                if (Minimap && mapEnabled)
                {
                    Game.UI.Captions.AddControlHint(T.Fn("fn_drivable_map", "Inventory", ref _hintMap));
                }

                Carrying carrying = GetComponent<Carrying>();
                bool carryingObject = carrying != null && carrying.IsCarrying();
                if (GameInput.GetButtonDown("Inventory") && Minimap && mapEnabled)
                {
                    Game.UI.Menu.Show(UIGameMenu.Tab.Map);
                }

                bool showGetOffHint = true; // In space, getting off is only possible when attached to a floor
                // In space, getting off is blocked while the vehicle's FloorAttachable has no
                // floor. This flag also gates the Cancel handling below. A vehicle without a
                // FloorAttachable can be left anywhere.
                if (Game.CurrentRoom.Space && _floorAttachable != null && _floorAttachable.CurrentFloor == null)
                {
                    showGetOffHint = false;
                }

                // The get-off hint is hidden while carrying, but Cancel is still handled, and
                // Dismount then only drops the item.
                if (!carryingObject)
                {
                    if (showGetOffHint)
                    {
                        if (_entryGetOff != null)
                        {
                            Game.UI.Captions.AddControlHint(T.Fn(_entryGetOff.key, "Cancel", ref _hintGetOff));
                        }
                        else
                        {
                            Game.UI.Captions.AddControlHint(GetOffTooltip + " _INPUT_Cancel_");
                        }
                    }
                }

                // Honking needs both the Honking flag and the "honk" token.
                if (Honking)
                {
                    if (Game.State.HasToken("honk"))
                    {
                        Game.UI.Captions.AddControlHint(T.Fn("fn_drivable_beep", "Honk", ref _hintBeep));
                        if (GameInput.GetButtonDown("Honk"))
                            Honk();
                    }
                }

                if (showGetOffHint && GameInput.GetButtonDown("Cancel"))
                {
                    string dismountTrigger = Game.State.GetToken(TokenDismountTrigger);
                    if (!string.IsNullOrEmpty(dismountTrigger))
                    {
                        Game.Trigger(dismountTrigger);
                    }
                    else
                    {
                        Dismount();
                    }
                }
            }
        }

        void OnCollisionEnter2D(Collision2D col)
        {
            if (Game.Player.ControlsMovementEnabled && Game.Player.Controlled == gameObject)
            {
                if (col.collider != null)
                {
                    // A hit with relative speed above 15 vibrates the controller and starts a
                    // 1-second cooldown. A second hit at speed 20 within that second gives no
                    // vibration.
                    if (col.relativeVelocity.magnitude > 15f && bumpCooldown == 0f)
                    {
                        bumpCooldown = 1f;
                        GameInput.Vibrate(0.2f, 0.15f); // reduced amp because of rawness   
                    }
                }
            }
        }

        /// <summary>
        /// The vehicle wants to be zoomed out when it has no Steering or while
        /// steering.driveRunning is set. The wanted state must persist for over 1 s before zooming
        /// out, or over 4 s before zooming in. The blend then moves 0.25 per second, so a full
        /// change takes 4 s. For example, with CameraZoom 36 and a blend of 0.5, the size is
        /// Lerp(14, 36, 0.5) = 25.
        /// </summary>
        private void UpdateCameraZoom()
        {
            bool zoomedOut = !steering || steering.driveRunning;
            if (zoomedOut != _zoomedOut)
            {
                _zoomSwitchTimer += Time.deltaTime;
                if ((zoomedOut && _zoomSwitchTimer > 1f) || (!zoomedOut && _zoomSwitchTimer > 4f))
                {
                    _zoomedOut = zoomedOut;
                    _zoomSwitchTimer = 0f;
                }
            }
            else
            {
                _zoomSwitchTimer = 0f;
            }
            _currentZoom = Mathf.MoveTowards(_currentZoom, _zoomedOut ? 1 : 0, Time.deltaTime * 0.25f);

            // Rooms that are neither space, outdoors nor temple force full zoom-in at once,
            // without easing.
            if (!Game.CurrentRoom.Space && !Game.CurrentRoom.IsOutdoorsOrTemple())
                _currentZoom = 0f;

            float size = Mathf.Lerp(_minZoom, CameraZoom, Mathf.Clamp01(_currentZoom));
            Game.Camera.DriveCamera.m_Lens.OrthographicSize = size;
        }

        /// <summary>
        /// Plays the honk sound and calls Honked on each Honkable overlapping HonkZone, triggers
        /// included. A Honkable with a positive MaxDistance is skipped when the player is farther
        /// away than that distance. A MaxDistance of 0 or less means there is no range limit.
        /// </summary>
        private void Honk()
        {
            Game.Audio.PlaySound(AudioHonk);
            if (HonkZone != null)
            {
                List<Honkable> ls = UtilCollision.GetColliding(HonkZone, _honkableHitCache, includeTriggers: true);

                for (int i = 0; i < ls.Count; i++)
                {
                    var honkable = ls[i];
                    if (honkable.MaxDistance > 0 && Vector2.Distance(honkable.transform.position, Game.Player.transform.position) > honkable.MaxDistance)
                        continue;

                    honkable.Honked();
                }
            }
        }
    }
}
