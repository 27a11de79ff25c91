/*
 * Keeps at most one active copy of a hidden template in the player's path. A countdown runs only
 * while no copy exists. When it ends, a copy is placed 100 units ahead along the player's
 * velocity, provided the player moves at 2 or more and the spot passes the overlap test; otherwise
 * it waits m_SpawnRetry seconds and tries again.
 */
using UnityEngine;

namespace Melnelin
{
    /// <summary>
    /// Subspawner for bullet hell obj.
    /// </summary>
    public class ObstacleSpawner : TerrainGeneratorBase
    {
        public GameObject m_Template;
        public bool m_OrientTowardsPlayer;
        public float m_TestRadius = 20;
        float m_SpawnTimer;
        private float m_SpawnRetry = 2;

        GameObject m_CurrentSpawn;

        void Awake ()
        {
            // The template stays hidden, so only its copies appear.
            m_Template.SetActive(false);
        }

        void Start ()
        {
            m_SpawnTimer = m_SpawnRetry;
        }

        public override void UpdateView(Vector3 cameraWorldBottomLeft, Vector3 cameraWorldTopRight)
        {
            // A destroyed copy compares equal to null, so the countdown starts again once the
            // current copy is gone.
            if (m_SpawnTimer > 0 && m_CurrentSpawn == null)
            {
                m_SpawnTimer = Mathf.MoveTowards(m_SpawnTimer, 0, Time.deltaTime);

                if ( m_SpawnTimer == 0 )
                    trySpawn();
            }
        }

        void trySpawn()
        {
            if (m_CurrentSpawn != null)
                return;
            // Restarting the timer first means every early return below waits m_SpawnRetry seconds
            // before the next attempt.
            m_SpawnTimer = m_SpawnRetry;


            var velocity = Game.Player.Controlled.GetComponentInParent<Rigidbody2D>().velocity;
            if(velocity.magnitude < 2)
                return;

            Vector3     dir    = velocity.normalized;
            float       length = 100.0f;
            Vector3     pos    = Game.Player.transform.position + (length*dir);
            // If Utils.OverlapCircle returns anything for a circle of m_TestRadius at the target
            // point, this attempt is skipped.
            if (Utils.OverlapCircle(pos, m_TestRadius) != null )
            {
                m_SpawnTimer = m_SpawnRetry;
                return;
            }

            m_CurrentSpawn = Utils.duplicate(m_Template, transform);
            m_CurrentSpawn.SetActive(true);
            m_CurrentSpawn.transform.position = pos;
            if (m_OrientTowardsPlayer)
            {
                float angle = Utils.Vector2Angle(-velocity);
                // Snaps to the nearest 45 degrees. For example, 100 becomes round(2.22)*45 = 90;
                // it is then negated for z.
                angle = Mathf.RoundToInt(angle / 45.0f) * 45.0f;
                m_CurrentSpawn.transform.eulerAngles = new Vector3(0, 0, -angle);
            }

            var despawner = m_CurrentSpawn.GetComponent<Despawner>();
            if( despawner != null )
            {
                despawner.enabled = true;
            }
        }
    }
}
