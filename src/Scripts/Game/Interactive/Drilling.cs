/*
 * Adds drilling to a Drivable. Each frame while the vehicle is controlled, it finds the nearest
 * Drillable overlapping the detector, marks it and shows a hint. Pressing Action starts the Drill
 * coroutine, which disables player controls, makes the body kinematic and steers the vehicle into
 * place facing the target. It then plays the drill animation, calls Drillable.Drill after one
 * second, spawns an effect, and restores physics and controls.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Melnelin
{
    [RequireComponent(typeof(Drivable))]
    public class Drilling : MonoBehaviour
    {
        /// <summary>
        /// Fixed buffer of 100 records passed to GetColliding on each frame's scan.
        /// </summary>
        private UtilCollision.Record<Drillable>[] _drillableHitCache = new UtilCollision.Record<Drillable>[100];

        [SerializeField]
        private Collider2D _drillableDetector;

        [SerializeField]
        private Deliverable _deliverable;

        [SerializeField]
        private AnimationClip _animationDrill;

        [SerializeField]
        private GameObject _drillEffect;

        private Drillable _nearDrillable;

        private TextStrings.CachedText _drillHint;

        void Update()
        {
            if (Game.Player.ControlsMovementEnabled && Game.Player.Controlled == gameObject)
            {
                UpdateNearDrillables();

                if (_nearDrillable != null)
                {
                    Game.UI.Captions.AddControlHint(T.Fn("fn_drilling_hint", "Action", ref _drillHint));

                    // The HUD mark is set every frame while a drillable is in range.
                    Game.UI.SceneHUD.MarkObject = _nearDrillable.gameObject;

                    if (GameInput.GetButtonDown("Action"))
                        StartCoroutine(Drill(_nearDrillable));
                }
            }
        }

        private void UpdateNearDrillables()
        {
            // The field is cleared first, so it ends up null when nothing overlaps the detector.
            _nearDrillable = null;

            List<Drillable> ls = UtilCollision.GetColliding(_drillableDetector, _drillableHitCache);
            _nearDrillable = Utils.GetNearest(_drillableDetector.transform.position, ls);
        }

        private IEnumerator Drill(Drillable drillable)
        {
            Game.Player.ControlsEnabled = false;

            float alignRotateSpeed = 90f; // In degrees per second
            float alignMoveSpeed = 3f; // World units per second
            float botTargetDistance = 11f;  // This is the distance in world units from Drillable at which bot will stop to drill.
            // The stop point lies on the line from the drillable through the bot, 11 units out.
            // With the drillable at (0,0) and the bot at (0,5), the target is (0,11) at angle 0,
            // so the bot's up axis points away from the drillable.
            Vector2 botTargetDir = ((Vector2)(transform.position - drillable.transform.position)).normalized; // This is the normalized vector from Drillable to Bot
            var botTargetPosition = drillable.transform.position + (Vector3)botTargetDir * botTargetDistance;
            var rigidBody = GetComponent<Rigidbody2D>();

            // Kinematic mode keeps physics from fighting the scripted MovePosition and SetRotation
            // calls.
            rigidBody.isKinematic = true;

            float botTargetAngle = Vector2.SignedAngle(Vector2.up, botTargetDir);

            // The loop runs until the bot is within 0.01 units and 0.01 degrees of the target,
            // moving 3 units and turning 90 degrees per second.
            while (Vector2.Distance(rigidBody.position, botTargetPosition) > 0.01f
                || Mathf.Abs(Mathf.DeltaAngle(rigidBody.rotation, botTargetAngle)) > 0.01f)
            {
                var newWorldPosition = Vector2.MoveTowards(rigidBody.position, botTargetPosition, Time.deltaTime * alignMoveSpeed);
                rigidBody.MovePosition(newWorldPosition);

                var newWorldAngle = Mathf.MoveTowardsAngle(rigidBody.rotation, botTargetAngle, Time.deltaTime * alignRotateSpeed);
                rigidBody.SetRotation(newWorldAngle);

                yield return new WaitForEndOfFrame();
            }

            // PlayingCustom stays set for the length of the drill animation, until 0.5 s after the
            // hit.
            _deliverable.PlayingCustom = true;

            // Use the drill
            GetComponent<Animation>().Play(_animationDrill.name);

            yield return new WaitForSeconds(1f);

            drillable.Drill();

            // The effect copy is parented to the vehicle, takes the template's rotation and
            // position, and is destroyed after 3 s.
            GameObject obj = _drillEffect.duplicate(transform, false);
            obj.transform.localRotation = _drillEffect.transform.localRotation;
            obj.transform.position = _drillEffect.transform.position;
            Destroy(obj, 3f);

            rigidBody.isKinematic = false;

            yield return new WaitForSeconds(0.5f);
            _deliverable.PlayingCustom = false;
            yield return new WaitForSeconds(0.05f); // Wait one frame so player's ControlsEnabled doesn't get interrupted by a ControlsMovement update
            Game.Player.ControlsEnabled = true;
        }
    }
}
