/*
 * Turns a room's content off when it has been out of camera view for a while, and back on when it
 * returns. Each frame its BoxCollider2D is tested against the camera's orthographic view, widened
 * by 10 units on each side. After OffscreenDelay seconds offscreen, with the player not inside the
 * room, the content is turned off; it comes back as soon as the room is onscreen. Rooms start
 * turned off.
 */
using System;
using UnityEngine;

namespace Melnelin
{
    /// <summary>
    /// This script hides objects that arent in camera view to improve real-time performance (interation & physics)
    /// Its used on generated 'rooms': content is deactivated once the room has stayed outside view bounds for a delay,
    /// and the children not starting with '_' are set Active again once the room is onscreen again
    /// </summary>
    [RequireComponent(typeof(BoxCollider2D))]
    public class OffscreenSwitcher: MonoBehaviour
    {
        /// <summary>
        /// Static, so setting it makes every switcher treat itself as onscreen.
        /// </summary>
        public static bool FORCE_ACTIVE = false;
        private bool Active = false;
        public bool DestroyContent = false;
        public Action<bool> SetActiveCallback;
        [SerializeField]
        private BoxCollider2D BoxCollider;
        /// <summary>
        /// -1 means the offscreen timer is stopped.
        /// </summary>
        private float offscreenTimer = -1;
        public float OffscreenDelay = 5;
        private ContentGenerator contentGenerator;
        private bool Offscreen = true;

        void Awake()
        {
            if (BoxCollider == null)
                BoxCollider = GetComponent<BoxCollider2D>();
            contentGenerator = GetComponent<ContentGenerator>();
            // Content starts turned off and is first turned on by Update once the room is in view.
            SetActive(false);
        }
        
        void Update()
        {
            CheckOffscreen();
            // The timer starts on the first offscreen frame. While the player is inside the room
            // it keeps counting, so the room turns off as soon as the player leaves if it is still
            // offscreen.
            if(Offscreen && offscreenTimer < 0)
                offscreenTimer = 0;
            if (offscreenTimer >= 0)
            {
                offscreenTimer += Time.deltaTime;
                if (offscreenTimer >= OffscreenDelay && !Game.Player.transform.IsChildOf(transform) )
                {
                    offscreenTimer = -1;
                    SetActive(false);
                }
            }
            // Being onscreen stops the timer, and SetActive is only called when the content is
            // off.
            if (!Offscreen)
            {
                offscreenTimer = -1;
                if (!Active)
                    SetActive(true);
            }
        }

        private void CheckOffscreen()
        {
            var CamBounds = OrthographicBounds(Game.Camera.SceneCamera);
            // Both boxes are stretched 1000 units in z, so a z difference between the camera and
            // the room does not stop the 3D Intersects test from matching.
            CamBounds.size += new Vector3(0, 0, 1000);
            float m = 10;
            // Adds 10 units to each side, 20 to each dimension.
            CamBounds.size += new Vector3(m,m,0)*2;

            var bounds = BoxCollider.bounds;
            bounds.size += new Vector3(0, 0, 1000);

            var newOffscreen = !CamBounds.Intersects(bounds);
            Offscreen = newOffscreen && !FORCE_ACTIVE;
        }

        private Bounds OrthographicBounds(Camera camera)
        {
            // Orthographic height is twice the size, and width follows the screen aspect. For
            // example, size 5 at 16:9 gives a box 10 tall and about 17.8 wide.
            float screenAspect = (float)Screen.width / (float)Screen.height;
            float cameraHeight = camera.orthographicSize * 2;
            Bounds bounds = new Bounds(
                camera.transform.position,
                new Vector3(cameraHeight * screenAspect, cameraHeight, 0));
            return bounds;
        }

        /// <summary>
        /// Active is recorded first. Content is then switched by the callback if one is set,
        /// otherwise by the ContentGenerator, otherwise by turning each direct child whose name
        /// does not start with '_' on or off.
        /// </summary>
        private void SetActive(bool active)
        {
            Active = active;
            if(SetActiveCallback != null)
            {
                SetActiveCallback(active);
                return;
            }
            if(contentGenerator)
            {
                contentGenerator.SetChildrenActive(active);
                return;
            }    
            for (int i = 0; i < transform.childCount; i++)
                if (!transform.GetChild(i).name.StartsWith("_"))
                    transform.GetChild(i).gameObject.SetActive(active);
        }
    }
}
