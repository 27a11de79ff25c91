/*
 * Shows and hides a floor's art depending on whether the player is on it, and parents objects to
 * it. Each Update decides Open from the player's position or parentage. It then fades the sprites
 * under ContentOpen and ContentClosed toward that state over half a second, switches their
 * non-sprite entries at once, and swaps the docking-only lists while the player steers a Docking
 * that rides on or carries this floor. Awake registers the floor with its parent Room and gathers
 * the sprites once. FloorAttachable moves objects on and off through setAttached.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Melnelin
{
    public class Floor : MonoBehaviour
    {
        /// <summary>
        /// One faded renderer and the alpha it had in Awake, which the fade uses as its fully
        /// visible value.
        /// </summary>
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

        /// <summary>
        /// Built in Awake: the Sprites lists hold every SpriteRenderer on or under a content entry
        /// and are faded by UpdateContent; the Objects lists hold entries that carry no gathered
        /// renderer themselves and are only switched on or off.
        /// </summary>
        private List<FadingSprite> ClosedSprites;
        private List<FadingSprite> OpenSprites;
        private List<GameObject> ClosedObjects;
        private List<GameObject> OpenObjects;

        /// <summary>
        /// While true, FloorAttachable keeps its objects on this floor instead of checking again.
        /// </summary>
        public bool IsDockingNow { get; set; }
        public AudioManager.FloorType Material;
        [FMODUnity.EventRef]
        public string Music;
        public bool MusicRegionsOnly;

        private Rigidbody2D _rigidBody;
        private Collider2D _collider;

        /// <summary>
        /// When non-empty, Open follows whether the player's controlled object is parented under
        /// this floor, and FloorAttachable counts only these colliders for this floor.
        /// </summary>
        public Collider2D[] UseSelectedCollidersOnly;

        public GameObject ChildDockCollider;
        public List<Docking> dockedChildren { get; set; }

        /// <summary>
        /// How closed the fade is: 0 shows open content fully, 1 shows closed content fully; it
        /// starts at 0 until Start snaps it.
        /// </summary>
        private float alpha;
        public bool Open;

        /// <summary>
        /// When set, FloorAttachable ignores every collider of this floor except one on the floor's
        /// own object.
        /// </summary>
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
            // An entry counts as an object only if its own GameObject has no gathered renderer, so
            // a sprite entry is faded rather than toggled, while a container entry is toggled and
            // its child sprites also fade.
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
            // Snaps the fade to the current state, so the first frame doesn't start from the field
            // default of 0.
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
                    // The step is 1 / 0.5 per second, so a full change takes half a second; at 60
                    // fps each frame moves about 0.033.
                    alpha = Mathf.MoveTowards(alpha, targetAlpha, Time.deltaTime / LERPSPEED);
                }

                // Open sprites use the inverse of alpha: with defaultAlpha 0.8 and alpha 0.25, an
                // open sprite gets 0.8 × 0.75 = 0.6 and a closed one 0.8 × 0.25 = 0.2.
                for (int i = 0; i < OpenSprites.Count; i++)
                {
                    SetSpriteAlpha(OpenSprites[i].sprite, Mathf.Lerp(0, OpenSprites[i].defaultAlpha, 1 - alpha));
                }
                for (int i = 0; i < ClosedSprites.Count; i++)
                {
                    SetSpriteAlpha(ClosedSprites[i].sprite, Mathf.Lerp(0, ClosedSprites[i].defaultAlpha, alpha));
                }
            }

            // Plain objects switch at once rather than over the fade, and SetActive is called only
            // when the state differs.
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
            // True when the player steers a Docking and either the controlled object sits under
            // this floor or this floor sits under the docking's parent body; the two lists always
            // get opposite flags.
            bool showDocking = (Game.Player.Controllable is Docking && (Game.Player.Controlled.transform.IsChildOf(transform) || transform.IsChildOf(((Docking)Game.Player.Controllable).ParentRigidBody.transform)));
            Utils.SetListActive(ShowDockControlled, showDocking);
            Utils.SetListActive(HideDockControlled, !showDocking);
        }

        private void SetSpriteAlpha(SpriteRenderer sprite, float alpha)
        {
            Color color = sprite.color;
            color.a = alpha;
            sprite.color = color;
            // A renderer that reaches alpha 0 is deactivated and comes back as soon as its alpha
            // rises, so fully faded art is switched off rather than drawn transparent.
            if (sprite.gameObject.activeSelf != (alpha > 0))
            {
                sprite.gameObject.SetActive(alpha > 0);
            }
        }

        private void Update()
        {
            // With selected colliders the test is parentage, which FloorAttachable sets, not
            // overlap.
            if (UseSelectedCollidersOnly != null && UseSelectedCollidersOnly.Length > 0)
            {
                Open = Game.Player.Controlled.transform.IsChildOf(transform);
            }
            else
            {
                // The body's OverlapPoint covers every collider attached to it; without a body
                // only this object's own collider is tested.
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

        /// <summary>
        /// Attaching parents the transform under this floor. Detaching moves it to the current
        /// room's nearest grid location, or to the room itself. SetParent keeps world position, so
        /// the object doesn't jump.
        /// </summary>
        public void setAttached(Transform attachable, bool attached)
        {
            if (attached && !attachable.IsChildOf(transform))
            {
                attachable.SetParent(transform);
            }

            // IsChildOf is true for any depth under this floor, so nested objects are moved out
            // too.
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
}
