/*
 * Scatters randomly chosen prefabs over the area of this object's BoxCollider2D once, at Start. A
 * candidate spot is rejected when any non-trigger collider lies within m_Density of it. Each
 * placed instance gets a temporary CircleCollider2D of that same radius, and those colliders are
 * removed half a second later. OnDrawGizmos draws the same box in the editor.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melnelin
{
    public class FlowerGenerator : MonoBehaviour
    {
        public List<GameObject> m_Prefabs;
        public float m_Density = 1;
        private BoxCollider2D m_BoxCollider;
        private List<CircleCollider2D> m_DummyColliders;

        private void Start ()
        {
            m_BoxCollider = GetComponent<BoxCollider2D>();
            m_DummyColliders = new List<CircleCollider2D>();
            // Attempts scale with box area over density, plus 20%, because some candidates get
            // rejected; e.g. a 10 by 5 box with density 1 gives round(50 / 1 * 1.2) = 60 attempts.
            var n = Mathf.RoundToInt(m_BoxCollider.size.x * m_BoxCollider.size.y / m_Density * 1.2f);
            var v = Vector3.zero;
            // queriesHitTriggers is a global Physics2D setting, so it is switched off only for the
            // placement loop and the previous value is restored after it.
            var queryBackup = Physics2D.queriesHitTriggers;
            Physics2D.queriesHitTriggers = false;
            for (var i = 0; i < n; ++i)
            {
                // Offsets in [-0.5, 0.5) times the box size give a local point within the box
                // dimensions around the transform's origin.
                v.x = Random.Range(-0.5f, 0.5f) * m_BoxCollider.size.x;
                v.y = Random.Range(-0.5f, 0.5f) * m_BoxCollider.size.y;
                v = transform.TransformPoint(v);
                // The radius here matches the CircleCollider2D added to each placed flower below.
                if (Physics2D.OverlapCircle(v, m_Density) != null)
                    continue;
                var o = Instantiate(m_Prefabs[Random.Range(0, m_Prefabs.Count)]);
                o.transform.SetParent(transform);
                o.transform.position = v;
                o.transform.localEulerAngles = new Vector3(0, 0, Random.Range(0f, 360));
                var dummy = o.AddComponent<CircleCollider2D>();
                dummy.radius = m_Density;
                m_DummyColliders.Add(dummy);
            }
            Physics2D.queriesHitTriggers = queryBackup;

            // Only the collider components are destroyed, after 0.5 s; the flowers stay.
            for (var i = 0; i < m_DummyColliders.Count; ++i)
                Destroy(m_DummyColliders[i], 0.5f);
        }

        private void OnDrawGizmos()
        {
            var bc = GetComponent<BoxCollider2D>();
            if (bc != null)
            {
                Gizmos.color = Color.green;
                var previousMatrix = Gizmos.matrix;
                // Multiplying in the transform's TRS makes the wire box follow the object's
                // position, rotation and scale; the previous matrix is restored so later gizmos
                // are unaffected.
                var trs = Matrix4x4.TRS(transform.position, transform.rotation, transform.localScale);
                Gizmos.matrix *= trs;
                Gizmos.DrawWireCube(Vector3.zero, bc.size);
                Gizmos.matrix = previousMatrix;
            }
        }
    }
}
