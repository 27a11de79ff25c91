/*
 * Turns a Cinemachine virtual camera on while the object in Game.Player.Controlled is inside this
 * 2D trigger, and off when it leaves. It can also make the camera follow the player and hold its
 * rotation at identity.
 */
using UnityEngine;
using Cinemachine;

namespace Melnelin
{
    public class CameraTrigger : MonoBehaviour
    {
        [SerializeField] CinemachineVirtualCamera CameraCM;

        public bool FollowPlayer;
        public bool ResetRotation;
        public bool FixFollowDeadzone = true;
        void Awake()
        {
            // If no camera is assigned in the inspector, the one on this GameObject is used; every
            // later step dereferences CameraCM.
            if (CameraCM == null)
            {
                CameraCM = GetComponent<CinemachineVirtualCamera>();
            }
            if (ResetRotation)
            {
                CameraCM.transform.rotation = Quaternion.identity;
            }
            // Damping is cleared only for following cameras, on the framing transposer body, so
            // the camera tracks the player with no lag.
            if (FixFollowDeadzone && FollowPlayer && CameraCM != null)
            {
                var c = CameraCM.GetCinemachineComponent<CinemachineFramingTransposer>();
                // set damping to zero to mimic old camera following behavior
                c.m_XDamping = 0f;
                c.m_YDamping = 0f;
                c.m_ZDamping = 0f;
            }
        }

        void Update()
        {
            // Resetting every frame as well as in Awake keeps the rotation at identity even if
            // something else rotates the camera.
            if (ResetRotation)
            {
                CameraCM.transform.rotation = Quaternion.identity;
            }
        }

        void OnTriggerEnter2D(Collider2D other)
        {
            // Only the controlled player object counts, so other colliders entering or leaving the
            // trigger leave the camera unchanged.
            if (other.gameObject == Game.Player.Controlled)
            {
                CameraCM.enabled = true;
                if (FollowPlayer)
                {
                    // The follow target is set again on each entry, so it points at the current
                    // Game.Player transform.
                    CameraCM.Follow = Game.Player.transform;
                }

            }
        }
        void OnTriggerExit2D(Collider2D other)
        {
            if (other.gameObject == Game.Player.Controlled)
            {
                CameraCM.enabled = false;
            }
        }
    }
}
