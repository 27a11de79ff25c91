/*
 * Keeps an object parented to whichever Floor lies under its position, and hides its Shadow while
 * it stands on a floor. About ten times a second CheckFloor looks through the colliders at that
 * point, applies each floor's collider filters, and moves the object through AttachTo and
 * Floor.setAttached.
 */
using UnityEngine;

namespace Melnelin
{
    public class FloorAttachable : MonoBehaviour
    {
        public Floor CurrentFloor;
        private float checkTimer = 0;
        private Shadow _shadow;

        void Start()
        {
            // Picks up a floor the object was already placed under in the scene; no reparenting is
            // needed because it is already a child.
            Floor floor = gameObject.GetComponentInParent<Floor>();
            if (floor != null)
            {
                CurrentFloor = floor;
            }

            _shadow = GetComponentInChildren<Shadow>();
        }
        
        void Update()
        {
            checkTimer += Time.deltaTime;
            // The timer resets to 0 after each check, so a check runs once the accumulated time
            // passes 0.1 s, and at most once per frame.
            if (checkTimer > 0.1f && enabled == true)
            {
                checkTimer = 0;
                CheckFloor();

                // ShadowCaster stays null until Shadow builds it in its LateUpdate, so this waits
                // for it; the shadow shows only while the object is on no floor.
                if (_shadow != null && _shadow.ShadowCaster != null && _shadow.ShadowCaster.activeSelf != (CurrentFloor == null))
                {
                    _shadow.ShadowCaster.SetActive(CurrentFloor == null);
                }
            }
        }

        void CheckFloor()
        {
            // A floor being moved by docking keeps its objects, so they ride along instead of
            // being dropped mid-move.
            if (CurrentFloor != null && CurrentFloor.IsDockingNow)
            {
                return;
            }

            Collider2D[] colliders = Physics2D.OverlapPointAll(transform.position);
            Floor newFloor = null;

            foreach (var collider in colliders)
            {
                // The object's own colliders and those of its children are skipped, so it can't
                // count as standing on itself.
                if (collider.gameObject == gameObject) { continue; }
                if (collider.transform.IsChildOf(transform)) { continue; }

                Floor floor = collider.GetComponentInParent<Floor>();
                if (floor != null)
                {
                    if (floor.UseRootColliderOnly && collider.transform != floor.transform)
                    {
                        continue;
                    }

                    if (floor.UseSelectedCollidersOnly != null && floor.UseSelectedCollidersOnly.Length > 0)
                    {
                        bool selected = false;
                        for (int i = 0; i < floor.UseSelectedCollidersOnly.Length; i++)
                        {
                            if (floor.UseSelectedCollidersOnly[i] == collider)
                            {
                                selected = true;
                                break;
                            }
                        }

                        if (!selected)
                        {
                            continue;
                        }
                    }

                    // With no floor yet, the first matching floor wins; a current floor that is
                    // still underneath is kept even if another floor overlaps too. Example:
                    // walking from floor A onto an overlapping floor B keeps A until A no longer
                    // covers the point, then switches to B.
                    if (CurrentFloor == null)
                    {
                        AttachTo(floor);
                        return;
                    }
                    else if (CurrentFloor == floor)
                    {
                        return;
                    }

                    // Remembers the last other floor found; it applies only if the current floor
                    // turned out not to cover the point.
                    newFloor = floor;
                }
            }

            // Reached only when the current floor wasn't found under the point. Detaching first
            // hands the object to the room before any new floor takes it.
            if (CurrentFloor != null)
            {
                Debug.Log("unattach " + name + " from " + CurrentFloor);
                CurrentFloor.setAttached(transform, false);
                CurrentFloor = null;
            }

            if (newFloor != null)
            {
                AttachTo(newFloor);
            }
        }

        /// <summary>
        /// A null floor clears CurrentFloor without moving the transform.
        /// </summary>
        public void AttachTo(Floor floor)
        {
            CurrentFloor = floor;
            if (CurrentFloor != null)
            {
                CurrentFloor.setAttached(transform, true);
            }
            Debug.Log("attaching " + name + " to floor " + floor);
        }
    }
}
