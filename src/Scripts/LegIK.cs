/*
 * Drives procedural stepping for one leg. The IK target stays planted at a ground point until the
 * leg's default tip drifts more than MaxRestDistance away, then moves to the new point over about
 * StepDuration seconds. A partner leg set in MoveIfGrounded blocks a new step while that partner
 * is mid-step, so paired legs alternate. On landing it plays a step sound and spawns a short-lived
 * impact effect.
 */
using UnityEngine;
using FMODUnity;

namespace Melnelin {
    public class LegIK : MonoBehaviour {

        public Transform TipDefault;
        public Transform TipIKTarget;
        public float MaxRestDistance = 2f;
        public float StepDuration = 0.2f;
        public LegIK MoveIfGrounded;
        public bool TrackGround = true;

        [EventRef]
        public string AudioStep;

        [SerializeField] GameObject _impactEffect;

        Vector3 _plannedPosition;
        Vector3 _tipPosition;
        Vector3 _lastGroundedPosition;
        bool _wasGrounded;
        float _stepProgress;

        public bool DebugIsGrounded;

        void Start() {
            _plannedPosition = TipDefault.position;
            _lastGroundedPosition = TipDefault.position;
            _tipPosition = TipDefault.position;
            TipIKTarget.position = TipDefault.position;
        }

        public bool IsGrounded() {
            // A step begins simply by moving _plannedPosition away from the tip; the leg counts as
            // grounded again once the tip is within 0.1 of it.
            return Vector3.Distance(_tipPosition, _plannedPosition) < 0.1f;
        }

        private void Update() {
            if (TrackGround) {
                var grounded = IsGrounded();
                DebugIsGrounded = grounded;
                if (grounded) {
                    if (Vector3.Distance(_plannedPosition, TipDefault.position) > MaxRestDistance) {
                        // A new step starts only if there is no partner or the partner is planted.
                        if (MoveIfGrounded == null || MoveIfGrounded.IsGrounded()) {
                            _plannedPosition = TipDefault.position;
                        }
                    }
                    _stepProgress = 0f;
                    // Records where the tip is planted, so the next step interpolates from here.
                    _lastGroundedPosition = _tipPosition;
                } else {
                    // While stepping, the goal follows the moving default tip.
                    _plannedPosition = TipDefault.position;
                    _tipPosition = Vector3.Lerp(_lastGroundedPosition, _plannedPosition, _stepProgress);
                    // Progress advances after the lerp, so the first step frame still holds the
                    // old point. With StepDuration 0.2 it rises 5 per second and reaches 1 in 0.2
                    // s.
                    _stepProgress = Mathf.MoveTowards(_stepProgress, 1f, Time.deltaTime / StepDuration);
                }

                TipIKTarget.position = _tipPosition;

                // Landing edge. _wasGrounded starts false, so the first Update, where the tip
                // already sits on its planned point, also counts as a landing.
                if (!_wasGrounded && grounded) {
                    if (!string.IsNullOrEmpty(AudioStep)) {
                        Game.Audio.PlaySound(AudioStep);
                    }

                    if (_impactEffect != null) {
                        var newGameObject = Utils.duplicate(_impactEffect, Game.CurrentRoom.transform, false);
                        newGameObject.transform.position = _tipPosition;
                        // The effect is parented to the current room and destroyed after 2 s.
                        GameObject.Destroy(newGameObject, 2f);
                    }
                }
                _wasGrounded = grounded;
            }
        }
    }
}
