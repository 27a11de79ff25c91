/*
 * Spawns random prefabs at random points inside the object's BoxCollider2D on a random timer. It
 * moves each one along the parent's local x at its own speed and destroys it once it is more than
 * m_LifeDistance from where it spawned. With Prespawn set, Start fills the path ahead at once by
 * spawning copies at growing offsets, so the area is not empty at first.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melnelin
{
    /// <summary>
    /// Subspawner for bullet hell objects in the area.
    /// </summary>
    public class MovableSpawner : MonoBehaviour
    {
        public List<GameObject> m_Prefabs;
        [SerializeField]
        private bool Prespawn;

        /// <summary>
        /// Speeds are in units per second along local x; delays are seconds between spawns.
        /// </summary>
        public float m_SpeedMin = 1.0f;
        public float m_SpeedMax = 2.0f;
        public float m_DelayMin = 3.0f;
        public float m_DelayMax = 5.0f;
        /// <summary>
        /// Measured in world units between the object's world position and its recorded spawn
        /// point.
        /// </summary>
        public float m_LifeDistance = 30;

        BoxCollider2D m_SpawnArea;

        private class Movable
        {
            public GameObject   gameObject;
            public float        speed;
            public Vector2      origin;
        }

        List<Movable> m_Movables;
        float m_Timer;

        // Use this for initialization
        void Start ()
        {
            m_SpawnArea = GetComponent<BoxCollider2D>();
            m_Movables = new List<Movable>();
            // The first spawn also waits a random delay.
            m_Timer = Random.Range(m_DelayMin, m_DelayMax);

            if(Prespawn)
            {
                float total = 0.0f;
                // Each next offset adds a delay times the speed of the copy just spawned. For
                // example, delay 4 and speed 1.5 place the next one 6 units further. It stops at
                // m_SpeedMax * m_LifeDistance, which is 60 with the defaults.
                float totalDistance = m_SpeedMax * m_LifeDistance;
                while(total < totalDistance)
                {
                    Movable movable = Spawn(total);
                    total += Random.Range(m_DelayMin,m_DelayMax) * movable.speed;
                }
            }
        }

        // Update is called once per frame
        void Update ()
        {
            // MoveTowards lands exactly on 0, so the equality test is reliable.
            m_Timer = Mathf.MoveTowards(m_Timer, 0, Time.deltaTime);
            if(m_Timer == 0)
            {
                m_Timer = Random.Range(m_DelayMin, m_DelayMax);
                Spawn();
            }

            // Expired entries are collected first and removed after the loop, so m_Movables is not
            // changed while it is being iterated.
            List<Movable> deleted = new List<Movable>();

            for (int i=0; i < m_Movables.Count; i++)
            {
                var pos = m_Movables[i].gameObject.transform.localPosition;
                pos.x += Time.deltaTime * m_Movables[i].speed;
                
                m_Movables[i].gameObject.transform.localPosition = pos;
                if(Vector3.Distance(m_Movables[i].gameObject.transform.position, m_Movables[i].origin) > m_LifeDistance)
                {
                    deleted.Add(m_Movables[i]);
                }
            }

            for(int i=0; i < deleted.Count; i++)
            {
                m_Movables.Remove(deleted[i]);
                Destroy(deleted[i].gameObject);
            }
        }

        int index = 0;
        /// <summary>
        /// Counter that makes copy names unique.
        /// </summary>
        private Movable Spawn(float offset = 0.0f)
        {
            var prefab = m_Prefabs[Random.Range(0,m_Prefabs.Count)];
            var copy = Instantiate(prefab);

            Vector3 position = transform.position;

            if(m_SpawnArea != null)
            {
                // TransformPoint maps a random point within the collider's size (ignoring its
                // offset) to world space; without a collider, copies start at the spawner's
                // position.
                position = transform.TransformPoint(new Vector3(
                    m_SpawnArea.size.x * Random.Range(-0.5f, 0.5f),
                    m_SpawnArea.size.y * Random.Range(-0.5f, 0.5f),
                    0.0f
                    ));
            }
            copy.transform.SetParent(transform);
            copy.transform.localScale = prefab.transform.localScale;
            copy.transform.localRotation = prefab.transform.localRotation;
            // The prespawn offset goes along the copy's up axis, but origin keeps the unshifted
            // point, so prespawned copies start partway through their life distance.
            copy.transform.position = (position + copy.transform.up * offset);

            copy.name = prefab.name + "_" + index;

            Movable ret = new Movable()
            {
                gameObject = copy,
                speed = Random.Range(m_SpeedMin, m_SpeedMax),
                origin = position
            };
            m_Movables.Add(ret);
            index++;
            return ret;
        }
    }
}
