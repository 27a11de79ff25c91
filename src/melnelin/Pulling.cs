/*
 * Lets the player-controlled vehicle grab the nearest Pullable inside its detector and drag it.
 * Each frame, Update finds the nearest pullable that can still be pulled, shows a hint, marks the
 * object, and starts the Pull coroutine when Action is pressed. Update also eases the two claw IK
 * targets toward the grab point or toward their rest points, depending on _grabbing. Pull locks
 * controls and uses FindBlocker to check first the path to the parking spot and then the pull
 * path. It then moves the vehicle and the pullable root together along a curve and calls
 * Pullable.AfterPulled before control is handed back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Melnelin;

namespace Melnelin
{
    [RequireComponent(typeof(Drivable))]
    public class Pulling : MonoBehaviour
    {
        public enum Direction {  East, South, West, North }

        [SerializeField] Collider2D _pullableDetector;
        [SerializeField] Transform _clawIKGrab;
        [SerializeField] Transform _clawIKDefaultL;
        [SerializeField] Transform _clawIKTargetL;
        [SerializeField] Transform _clawIKDefaultR;
        [SerializeField] Transform _clawIKTargetR;
        [SerializeField] GameObject _powerContent;
        [SerializeField] GameObject _pullingContent;
        [SerializeField] GameObject PullCam;

        /// <summary>
        /// Recomputed every frame while the player drives this object; null when nothing pullable
        /// is in range.
        /// </summary>
        private Pullable _nearPullable = null;
        private bool _grabbing = false;
        private TextStrings.CachedText _pullHint = new TextStrings.CachedText();
        /// <summary>
        /// Buffer of 100 records handed to UtilCollision.GetColliding on each lookup.
        /// </summary>
        private UtilCollision.Record<Pullable>[] _pullableHitCache = new UtilCollision.Record<Pullable>[100];

        // Update all logic lanes together to ensure tight synchronized nearby behaviors.
        private void Update()
        {
            if (Game.Player.ControlsMovementEnabled && Game.Player.Controlled == this.gameObject)
            {
                UpdateNearPullables();

                if (_nearPullable != null)
                {
                    Game.UI.Captions.AddControlHint(T.Fn("fn_pulling_hint", "Action", ref _pullHint));
                    Game.UI.SceneHUD.MarkObject = _nearPullable.gameObject;

                    if (GameInput.GetButtonDown("Action"))
                    {
                        StartCoroutine(Pull(_nearPullable));
                    }
                }
            }

            if (_grabbing)
            {
                // Claws move at up to 10 units per second whatever the frame rate. This runs even
                // when the player is not driving, so the claws settle back after a pull ends.
                _clawIKTargetL.position = Vector3.MoveTowards(_clawIKTargetL.position, _clawIKGrab.position, Time.deltaTime * 10f);
                _clawIKTargetR.position = Vector3.MoveTowards(_clawIKTargetR.position, _clawIKGrab.position, Time.deltaTime * 10f);
            }
            else
            {
                _clawIKTargetL.position = Vector3.MoveTowards(_clawIKTargetL.position, _clawIKDefaultL.position, Time.deltaTime * 10f);
                _clawIKTargetR.position = Vector3.MoveTowards(_clawIKTargetR.position, _clawIKDefaultR.position, Time.deltaTime * 10f);
            }
        }

        private void UpdateNearPullables()
        {
            _nearPullable = null;
            List<Pullable> near = UtilCollision.GetColliding<Pullable>(_pullableDetector, _pullableHitCache);
            // Pullables that are Disabled, or that are PullOnceOnly and already pulled, are
            // dropped before the nearest is chosen.
            near.RemoveAll(x => { return !x.CanBePulled();  });
            _nearPullable = Utils.GetNearest(_pullableDetector.transform.position, near);
        }

        private IEnumerator Pull(Pullable pullable)
        {
            // Controls stay off for the whole sequence. Each early exit below has to turn them
            // back on and undo kinematic mode, and once the camera is set up it must also restore
            // the camera and the claws.
            Game.Player.ControlsEnabled = false;

            // PREPARE

            Vector2 pullDirection = pullable.GetPullDirection();

            yield return new WaitForSeconds(0.2f);

            // pullbot target pos
            float pullbotBackupDistance = 8f;
            float pullDistance = pullable.PullDistance;
            float alignMoveSpeed = 8f;
            float alignRotateSpeed = 240f;
            // The parking spot is 8 units from the pullable along the pull direction. For example,
            // a pull East from (10,0) parks the vehicle at (18,0).
            Vector3 pullbotTargetPosition = pullable.transform.position + (Vector3)pullDirection * pullbotBackupDistance;

            // pull closer to empty space
            var rigidBody = GetComponent<Rigidbody2D>();
            // Kinematic, so that MovePosition and SetRotation drive the body without physics
            // pushing it around.
            rigidBody.isKinematic = true;

            // Early out to ensure target pos is empty
            if (FindBlocker(rigidBody, pullbotTargetPosition - (Vector3)rigidBody.position, (pullbotTargetPosition - (Vector3)rigidBody.position).magnitude, pullable))
            {
                Game.UI.Status.Show(T.Fn("fn_pulling_grabblocked"), UIStatus.StatusType.Warning, true);
                Game.Player.ControlsEnabled = true;
                rigidBody.isKinematic = false;
                yield break;
            }

            // Prepare camera layout
            PullCam.transform.SetParent(transform.parent);
            PullCam.transform.rotation = Quaternion.identity;
            float cameraBackupDistance = 15f;
            // The camera goes 15 units past the pullable on the side away from the vehicle. It is
            // taken out of the vehicle's hierarchy for the sequence and put back on every exit
            // after this point.
            PullCam.transform.position = pullable.transform.position - (Vector3)pullDirection * cameraBackupDistance;
            PullCam.SetActive(true);

            // Align pullbot
            float pullbotTargetAngle = Vector2.SignedAngle(Vector2.up, -pullDirection);

            // The vehicle moves and turns at up to 8 units and 240 degrees per second until both
            // are within 0.01 of the target. The target angle faces it back at the pullable: for
            // East, -pullDirection is (-1,0), and its signed angle from up is 90 degrees.
            while (Vector3.Distance(rigidBody.position, pullbotTargetPosition) > 0.01f || Mathf.Abs(Mathf.DeltaAngle(rigidBody.rotation, pullbotTargetAngle)) > 0.01f)
            {
                Vector2 newPosition = Vector2.MoveTowards(rigidBody.position, pullbotTargetPosition, Time.deltaTime * alignMoveSpeed);
                rigidBody.MovePosition(newPosition);

                float newAngle = Mathf.MoveTowardsAngle(rigidBody.rotation, pullbotTargetAngle, Time.deltaTime * alignRotateSpeed);
                rigidBody.SetRotation(newAngle);

                yield return new WaitForEndOfFrame();
            }

            _grabbing = true;
            yield return new WaitForSeconds(0.5f);
            Game.Audio.PlaySound("vehicles/dock");

            //--------------------------------------------------------------------------------------------
            // collision check through empty space to determine max distance

            if (FindBlocker(rigidBody, pullDirection, pullDistance, pullable))
            {
                // The pull path is swept from the parked position for the full PullDistance. A hit
                // undoes everything set so far, including the grab.
                Game.UI.Status.Show(T.Fn("fn_pulling_blocked"), UIStatus.StatusType.Warning, true);
                Game.Player.ControlsEnabled = true;
                rigidBody.isKinematic = false;
                _grabbing = false;
                PullCam.SetActive(false);
                PullCam.transform.SetParent(transform);
                yield break;
            }

            // animate power

            _powerContent.SetActive(true);
            yield return new WaitForSeconds(1f);

            //--------------------------------------------------------------------------------------------
            // PULL

            _pullingContent.SetActive(true);
            Utils.SetListActive(pullable.PulledActive, true);

            // Prepare progress animation
            var progressCurve = Game.Assets.PullProfileEase;
            // The Ease curve is the default; only the Turnip profile selects the other one.
            if (pullable.Progress == Pullable.ProgressProfile.Turnip) { progressCurve = Game.Assets.PullProfileTurnip; }
            float pullSpeed = 6f;
            // For example, a PullDistance of 4 at 6 units per second lasts about 0.67 seconds.
            float pullDuration = pullDistance / pullSpeed;

            if (pullable.OnPullStarted != null) { pullable.OnPullStarted();  }

            float pullTime = 0f;
            Vector3 pullingOrigin = rigidBody.position;
            Vector3 pullableOrigin = pullable.root.position;
            Vector3 targetDelta = pullDirection * pullDistance;

            // The last frame can push pullTime past pullDuration, so the curve may be evaluated at
            // a ratio above 1; the clamp below handles that.
            while (pullTime < pullDuration)
            {
                pullTime += Time.deltaTime;

                // "ProgressProfile" is the total remaining distance to pull the thing the speed varies along the duration.
                // if you pull it all the total duration of pull time at 1.0 speed, you will move it across the
                // entire distance required to open the secret passage (pullDistance). This animation eases the distance
                // offset of the current pull animation based on pull time.
                var progress = progressCurve.Evaluate(pullTime / pullDuration);
                // Clamping keeps a curve that overshoots from moving things past the full distance
                // or back behind the start.
                progress = Mathf.Clamp01(progress);

                Vector3 delta = Vector3.Lerp(Vector2.zero, targetDelta, progress);

                rigidBody.MovePosition(pullingOrigin + delta);
                // Vehicle and root get the same offset each frame, so their spacing is kept. The
                // root is positioned directly rather than through physics.
                pullable.root.position = pullableOrigin + delta;
                yield return new WaitForEndOfFrame();
            }

            Utils.SetListActive(pullable.PulledActive, false);

            // AfterPulled runs while controls are still locked, so the saved position and the
            // content swap are in place before the player can act.
            pullable.AfterPulled();

            // free up the player
            rigidBody.isKinematic = false;
            _powerContent.SetActive(false);
            _pullingContent.SetActive(false);

            yield return new WaitForSeconds(0.05f);
            Game.Player.ControlsEnabled = true;
            _grabbing = false;
            PullCam.SetActive(false);
            PullCam.transform.SetParent(transform);

            // The trigger name is the pullable GameObject's name plus _pulled; a pullable named
            // Gate fires Gate_pulled.
            Game.Trigger(pullable.name + "_pulled");
        }

        private bool FindBlocker(Rigidbody2D rigidBody, Vector2 pullDirection, float pullDistance, Pullable pullable = null)
        {
            RaycastHit2D[] cache = new RaycastHit2D[10];
            ContactFilter2D filter = new ContactFilter2D { useTriggers = false };
            // Rigidbody2D.Cast sweeps the body's enabled colliders, so the detector is turned off
            // to keep it out of the swept shape.
            _pullableDetector.enabled = false;
            int hits = rigidBody.Cast(pullDirection, filter, cache, pullDistance);
            _pullableDetector.enabled = true;

            bool blocked = false;
            Vector3 blockedPoint = Vector3.zero;

            if (hits > 0)
            {
                // If we struck anything, then we have our answer.
                for (int i = 0; i < hits; i++)
                {
                    // At most 10 hits are read. Trigger colliders and anything under the
                    // pullable's root are skipped, and the first remaining hit in the buffer
                    // decides.
                    if (cache[i].collider.isTrigger) { continue; }

                    if (pullable != null && cache[i].collider.transform.IsChildOf(pullable.root)) { continue; }
                    
                    blockedPoint = cache[i].point;
                    blocked = true;
                    break;
                }
            }

            if (blocked)
            {
                // shows keepout radius for collisions before grabbing
                Game.UI.AreaSelector.ShowCircleAreaCollisions(
                    rigidBody.position, // origin of collision
                    pullDistance,       // distance from origin of collision
                    blockedPoint,       // point of collision contact to head off
                    3f                  // keepout around blocking point
                    );
            }

            return blocked;
        }
    }
}
