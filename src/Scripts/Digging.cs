/*
 * Lets the vehicle the player is driving dig up the nearest Diggable inside a detector collider.
 * While the player drives it, Update looks for the nearest Diggable each frame, marks it, shows a
 * hint, and starts the Dig coroutine when Action is pressed. Dig locks controls and turns the body
 * to face the target. Then, if the target allows it, Dig plays the dig animation, digs the target
 * and spawns an effect. Dig sets _digging for the length of the animation, and while it is set
 * Update stops pulling the claw IK targets back to their default points.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Melnelin
{
    [RequireComponent(typeof(Drivable))]
    public class Digging : MonoBehaviour
    {
        [SerializeField] private Collider2D _digableDetector;
        [SerializeField] private Deliverable _deliverable;
        [SerializeField] private AnimationClip _animationDig;
        [SerializeField] private Transform _clawIKDefaultL;
        [SerializeField] private Transform _clawIKTargetL;
        [SerializeField] private Transform _clawIKDefaultR;
        [SerializeField] private Transform _clawIKTargetR;
        [SerializeField] private GameObject _digEffect;

        private Diggable _nearDiggable;
        private bool _digging;

        private TextStrings.CachedText _digHint;

        void Update()
        {
            // Digging input runs only while this object is the controlled one and movement is
            // enabled. The claw reset below runs every frame either way.
            if(Game.Player.ControlsMovementEnabled && Game.Player.Controlled == this.gameObject)
            {
                UpdateNearDigables();

                if (_nearDiggable != null)
                {
                    Game.UI.Captions.AddControlHint(T.Fn("fn_dig_hint", "Action", ref _digHint));

                    Game.UI.SceneHUD.MarkObject = _nearDiggable.gameObject;
                    if(GameInput.GetButtonDown("Action"))
                    {
                        StartCoroutine(Dig(_nearDiggable));
                    }
                }
            }

            if(!_digging)
            {
                // MoveTowards limits the step to 10 units per second, so claws moved by the
                // animation glide back over several frames. At 60 fps each step is about 0.17
                // units.
                _clawIKTargetL.position = Vector3.MoveTowards(_clawIKTargetL.position, _clawIKDefaultL.position, Time.deltaTime * 10);
                _clawIKTargetR.position = Vector3.MoveTowards(_clawIKTargetR.position, _clawIKDefaultR.position, Time.deltaTime * 10);
            }
        }
        
        // --- Updaters, listeners -------------------------------------------------

        // COLLISION CACHE
        private UtilCollision.Record<Diggable>[] _diggableHitCache = new UtilCollision.Record<Diggable>[100]; 

        void UpdateNearDigables()
        {
            // Cleared first so that a frame with nothing in range leaves no old target behind for
            // the hint, the marker or the button press.
            _nearDiggable = null;
            var colliding = UtilCollision.GetColliding<Diggable>(_digableDetector, _diggableHitCache);
            // Picks the colliding Diggable nearest to the detector's own position. The hit cache
            // holds at most 100 records per query.
            _nearDiggable = Utils.GetNearest(_digableDetector.transform.position, colliding);
        }

        IEnumerator Dig(Diggable digable)
        {
            Game.Player.ControlsEnabled = false;

            // Turn rate in degrees per second, so a target half a turn away takes about 2 seconds
            // to face.
            float alignRotateSpeed = 90;
            Vector3 diggablePosition = digable.transform.position;

            Rigidbody2D rigidBody = GetComponent<Rigidbody2D>();
            // Made kinematic so physics does not push the body while it rotates. Both the refusal
            // exit and the normal path set it back to dynamic.
            rigidBody.isKinematic = true;

            // The angle goes from world up to the direction of the target, and counterclockwise is
            // positive. A target straight to the right gives -90.
            float pullbotTargetAngle = Vector2.SignedAngle(Vector2.up, diggablePosition - transform.position);

            // DeltaAngle wraps the difference into -180..180, so rotations of 350 and -10 count as
            // equal. This lets the loop end without turning the long way round.
            while(Mathf.Abs(Mathf.DeltaAngle(rigidBody.rotation, pullbotTargetAngle)) > 0.01f)
            {
                float rotation = Mathf.MoveTowardsAngle(rigidBody.rotation, pullbotTargetAngle, Time.deltaTime * alignRotateSpeed);
                rigidBody.SetRotation(rotation);

                yield return new WaitForEndOfFrame();
            }

            // If the target refuses, controls and physics come back at once and nothing else
            // happens.
            if(!digable.TryDig())
            {
                Game.Player.ControlsEnabled = true;
                rigidBody.isKinematic = false;
                yield break;
            }

            // _digging holds the claws where the animation puts them until it is cleared below.
            _deliverable.PlayingCustom = true;
            _digging = true;

            GetComponent<Animation>().Play(_animationDig.name);

            yield return new WaitForSeconds(1.2f);

            // The target is dug 1.2 seconds into the dig animation.
            digable.Dig();

            // A copy of the effect template is placed under this transform at the template's
            // rotation and position, then removed after 3 seconds.
            GameObject digEffect = Utils.duplicate(_digEffect, transform);
            digEffect.transform.localRotation = _digEffect.transform.localRotation;
            digEffect.transform.position = _digEffect.transform.position;
            Destroy(digEffect, 3);

            // Physics comes back on 1.5 seconds before the animation flags are released, and
            // controls return 0.05 seconds after that.
            rigidBody.isKinematic = false;

            yield return new WaitForSeconds(1.5f);

            _deliverable.PlayingCustom = false;
            _digging = false;

            yield return new WaitForSeconds(0.05f);

            Game.Player.ControlsEnabled = true;
        }
    }
}
