/*
 * A 2D trigger zone that sends the walking player either to a Transform in this scene or to a
 * named portal in another scene.
 */
using UnityEngine;

namespace Melnelin
{
    public class RoomTrigger : MonoBehaviour
    {
        public bool Manual { get; set; }
        [Header("Local")]
        public Transform Target;
        [Header("Remote")]
        public string Scene;
        public string Portal;

        void OnTriggerEnter2D(Collider2D other)
        {
            // Manual zones ignore collisions and move the player only when Enter is called
            // directly.
            if (Manual)
            {
                return;
            }

            // Only fires for the player's own body while walking, not for another controlled
            // object or during other states.
            if (other.gameObject == Game.Player.Controlled &&
                Game.Player.Controlled == Game.Player.gameObject &&
                Game.Player.CurrentState == Player.State.WALK)
            {
                Enter();
            }
        }

        public void Enter()
        {
            // A set Target takes precedence over the remote fields, and controls are turned off
            // before loading starts.
            if (Target != null)
            {
                Game.Player.ControlsEnabled = false;
                Loading.LoadLocal(Target);
            }
            else
            {
                Game.Player.ControlsEnabled = false;
                Loading.LoadRemote(Scene, Portal, Loading.Purpose.Normal);
            }
        }
    }

}
