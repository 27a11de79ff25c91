/*
 * Moves an object along a path of waypoints or turns it to face a target, and can play animations
 * at the start and end. walk and LookAt are driven by named entities from Game.Director, and both
 * mark the component to remove itself when done. Update moves toward each waypoint in turn and
 * faces the current LookTarget through smooth angle damping. When the path or the turn is
 * finished, it plays the final animation and destroys this component.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Melnelin
{
    public class MoveObject : MonoBehaviour
    {
        public Transform[] m_Targets;
        public float m_Speed = 2f;
        public float TurnSpeed = 300f;
        public string m_FinalAnimation;
        public Transform LookTarget;

        /// <summary>
        /// Index of the waypoint being approached; once it reaches the array length, the path is
        /// finished.
        /// </summary>
        private int m_TargetIndex;

        float m_SpeedMod = 1f;
        float CurrentTurnSpeed;
        /// <summary>
        /// Set by walk and LookAt; when true, the component removes itself after finishing its move
        /// or turn.
        /// </summary>
        bool m_DestroyOnFinished = false;

        Transform finalLookAt;

        void Awake()
        {
        }

        /// <summary>
        /// targets is a comma list of entity names, with "look:name" setting the facing after
        /// arrival. For example "bed1,look:player". anims is "start,final" with an optional
        /// "seconds:" prefix, for example "2:walk,idle".
        /// </summary>
        public void walk(string targets, string anims)
        {
            TrailRenderer t = GetComponentInChildren<TrailRenderer>();

            if (t != null)
            {
                t.Clear();
            }

            // Clearing the trail first stops a line being drawn from the object's previous
            // position.
            m_DestroyOnFinished = true;

            string[] ts = targets.Split(','); //"bed1,look:player" "move:bed1,look:player"

            List<Transform> ts2 = new List<Transform>();

            for (int i = 0; i < ts.Length; i++)
            {
                if (ts[i].StartsWith("look:"))
                {
                    finalLookAt = Game.Director.getEntity(ts[i].Substring(5)).transform;
                }
                else
                {
                    ts2.Add(Game.Director.getEntity(ts[i]).transform);
                }
            }

            m_Targets = ts2.ToArray();
            m_TargetIndex = 0;

            // Without a prefix the whole path takes 1 second.
            float time = 1f;
            List<string> a2;

            if (anims.Contains(":"))
            {
                string[] s = anims.Split(':');
                time = Game.FloatParse(s[0]);

                a2 = new List<string>(s[1].Split(','));
            }
            else
            {
                a2 = new List<string>(anims.Split(','));
            }

            float dist = 0f;
            Vector2 cur = transform.position;

            for (int i = 0; i < m_Targets.Length; i++)
            {
                dist += Vector2.Distance(cur, m_Targets[i].position);
                cur = m_Targets[i].position;
            }

            // Speed is chosen so the whole path takes about time seconds. For example, from (0,0)
            // to (3,0) then (3,4) is 3 + 4 = 7 units; over 2 seconds that gives a speed of 3.5.
            m_Speed = dist / time;

            if (a2.Count > 0)
            {
                PlayAnim(a2[0]);
            }

            if (a2.Count > 1)
            {
                m_FinalAnimation = a2[1];
            }
        }

        /// <summary>
        /// The target angle is the negated Utils.Vector2Angle of the offset to LookTarget. Unless
        /// instant, it eases toward that angle over about 0.2 seconds, at no more than TurnSpeed
        /// degrees per second.
        /// </summary>
        void UpdateLook(bool instant = false)
        {
            float look = -Utils.Vector2Angle((Vector2)LookTarget.transform.position - (Vector2)transform.position);

            Vector3 cur = transform.eulerAngles;

            if (instant)
            {
                cur.z = look;
            }
            else
            {
                cur.z = Mathf.SmoothDampAngle(cur.z, look, ref CurrentTurnSpeed,0.2f,TurnSpeed);
            }

            transform.eulerAngles = cur;
        }

        /// <summary>
        /// True when the z rotation is within 5 degrees of the angle UpdateLook aims at for
        /// LookTarget.
        /// </summary>
        bool IsLookingAt(Transform target)
        {
            return Mathf.Abs(Mathf.DeltaAngle(-Utils.Vector2Angle((Vector2)LookTarget.transform.position - (Vector2)transform.position), transform.eulerAngles.z)) < 5;
        }

        void Update()
        {
            if (LookTarget != null)
            {
                UpdateLook();

                // This branch ends both a LookAt turn and a path that finished with a look: entry,
                // once the facing is within 5 degrees.
                if (m_Targets == null && m_DestroyOnFinished == true && IsLookingAt(LookTarget))
                {
                    this.enabled = false;
                    Destroy(this);
                    return;
                }
            }

            if (m_Targets != null)
            {
                if (m_TargetIndex < m_Targets.Length)
                {
                    Vector3 target = m_Targets[m_TargetIndex].transform.position;
                    // While moving, the object turns toward the waypoint it is heading to.
                    LookTarget = m_Targets[m_TargetIndex].transform;
                    transform.position = Vector3.MoveTowards(transform.position, target, Time.deltaTime * m_Speed * m_SpeedMod);

                    // Arrival uses a 0.1 distance in the XY plane, after which the next waypoint
                    // is chosen.
                    if (Vector2.Distance(transform.position, target) < 0.1f)
                    {
                        m_TargetIndex++;

                        if (m_TargetIndex >= m_Targets.Length)
                        {
                            if (finalLookAt)
                            {
                                LookTarget = finalLookAt;
                                // Clearing the path hands control to the look branch above, which
                                // removes the component once it faces finalLookAt.
                                m_Targets = null;
                            }

                            if (string.IsNullOrEmpty(m_FinalAnimation) == false)
                            {
                                PlayAnim(m_FinalAnimation);
                            }

                            // A path with no final look target is removed as soon as it arrives.
                            if (m_DestroyOnFinished == true && finalLookAt == null)
                            {
                                this.enabled = false;
                                Debug.Log(name + " DESTROY MOVE FINISHED");
                                Destroy(this);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// target is an entity name with an optional "speed_" prefix. "0_player" faces the player
        /// at once, and "120_player" sets TurnSpeed to 120 and turns smoothly. Any path in progress
        /// is dropped.
        /// </summary>
        public void LookAt(string target)
        {
            m_DestroyOnFinished = true;
            bool InstantLook = false;

            m_Targets = null;

            if (target.Contains("_"))
            {
                string[] parse = target.Split('_');
                float speed = Game.FloatParse(parse[0]);

                if (speed == 0)
                {
                    InstantLook = true;
                }
                else
                {
                    TurnSpeed = speed;
                }

                target = parse[1];
            }

            LookTarget = Game.Director.getEntity(target).transform;

            if (InstantLook)
            {
                UpdateLook(true);
            }
        }

        /// <summary>
        /// Plays the named state on the first Animator in this object or its children; nothing
        /// happens if there is none.
        /// </summary>
        void PlayAnim(string animName)
        {
            Animator a = GetComponentInChildren<Animator>();

            if (a != null)
            {
                a.Play(animName);
            }
        }
    }
}
