/*
 * Fires the quest trigger m_Trigger when the player, or an object named TargetName, enters this
 * trigger collider. With m_OnlyEnter off, it fires every frame the player stands inside. With
 * TargetName "spacecam" it also fires each time the zoomed-in space camera's position moves into
 * the collider.
 */
using UnityEngine;

namespace Melnelin
{
    public class QuestCollider : MonoBehaviour
    {
        public string m_Trigger;
        public string TargetName;

        private Collider2D m_Collider;
        public bool m_OnlyEnter = true;
        /// <summary>
        /// Set by OnTriggerEnter2D and cleared at the end of each Update, so an entry fires at most
        /// once, and not at all if a director sequence is running that frame.
        /// </summary>
        private bool m_JustEntered;
        private bool _spaceCamOverlap;

        private void Start()
        {
            m_Collider = GetComponent<Collider2D>();
        }

        private void OnTriggerEnter2D(Collider2D collider)
        {
            if (string.IsNullOrEmpty(TargetName))
            {
                // The player counts only while not steering a Docking.
                if (Game.Player.Controlled == collider.gameObject && !(Game.Player.Controllable is Docking))
                {
                    m_JustEntered = true;
                }
            }
            else if (collider.gameObject.name == TargetName)
            {
                m_JustEntered = true;
            }
        }

        private bool IsSpaceCamOverlap()
        {
            if (!Game.Camera.SpaceCamera.IsZoomedIn())
                return false;

            return m_Collider.OverlapPoint(Game.Camera.SpaceCamera.GetPosition());
        }

        private void Update()
        {
            if ((m_OnlyEnter && m_JustEntered) || (!m_OnlyEnter) && m_Collider != null && m_Collider.OverlapPoint(Game.Player.Controlled.transform.position) && string.IsNullOrEmpty(TargetName))
            {
                if (!Game.Director.IsSequenceRunning)
                {
                    Game.Trigger(m_Trigger);
                }
            }
            if (Game.Camera.SpaceCamera.Active && TargetName == "spacecam")
            {
                bool overlap = IsSpaceCamOverlap();
                // Fires only on the change from outside to inside, not on every frame spent
                // inside.
                if (_spaceCamOverlap != overlap)
                {
                    _spaceCamOverlap = overlap;
                    if (_spaceCamOverlap)
                        Game.Trigger(m_Trigger);
                }
            }
            m_JustEntered = false;
        }
    }
}
