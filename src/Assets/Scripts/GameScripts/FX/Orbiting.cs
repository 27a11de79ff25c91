/*
 * Moves OrbitRoot (this transform by default) in a circle around a scene object found by name,
 * with a radius that rises and falls on a sine wave. SetTarget resolves the target and starts the
 * angle at the root's current bearing from it. LateUpdate then advances the angle. It either lerps
 * the root toward the orbit point, turning it to face its direction of travel, or snaps it there,
 * facing along the tangent.
 */
using UnityEngine;

namespace Melnelin{
	public class Orbiting : MonoBehaviour {
		public float AngularSpeed = 90;
		public float OrbitDistance = 10;
		[SerializeField] private float WobbleDistance = 2;
		[SerializeField] private float WobblePeriod = 2;
		[SerializeField] private bool LerpToTarget = true;
		[SerializeField] private float LerpSpeed = 1;
		public string TargetName;
		[SerializeField] private Transform OrbitRoot;

		Transform _target;
		float _currentAngle;
		float _currentWobblePhase;
		Vector2 _relativePosition;
		Vector2 _position;

		void Start () {
			if (OrbitRoot == null) {
				OrbitRoot = transform;
			}

			SetTarget (TargetName);
		}

		void LateUpdate () {
			if (_target != null) {
				UpdateOrbit ();
			}
		}

		public void SetTarget(string name){
			TargetName = name;
			GameObject go = GameObject.Find (TargetName);
			if (go != null) {
				_target = go.transform;
			}
			// If the lookup fails, any target found earlier is kept and orbiting carries on around
			// it.
			if (_target == null) {
				return;
			}
			Vector3 vecToTarget = _target.transform.position - OrbitRoot.position;
			_currentAngle = Utils.Vector2Angle (vecToTarget);
			_position = OrbitRoot.position;

			_relativePosition = Vector2.zero;
		}

		void UpdateOrbit(){
			// angle
			_currentAngle += Time.deltaTime * AngularSpeed;

			// wobble
			_currentWobblePhase += Time.deltaTime * (1f/WobblePeriod);
			// Example: with WobblePeriod 2 and WobbleDistance 2, the radius swings between
			// OrbitDistance-2 and OrbitDistance+2 once every 2 seconds.
			float wobbleOffsetDistance = Mathf.Sin(_currentWobblePhase*Mathf.PI*2f)*WobbleDistance;
			float distanceWithWobble = OrbitDistance + wobbleOffsetDistance;

			// relative pos
			_relativePosition = Quaternion.Euler(0, 0, -_currentAngle) * ((Vector3.up) * distanceWithWobble);

			Vector2 targetPosition = _target.transform.position + (Vector3)_relativePosition;

			float desiredAngle = _currentAngle + 90f;
			if (LerpToTarget) {
				desiredAngle = Utils.Vector2Angle (targetPosition - _position);
				_position = Vector2.Lerp (_position, targetPosition, Time.deltaTime * LerpSpeed);
			} else {
				_position = targetPosition;
			}

			// translate the orbit root
			OrbitRoot.position = _position;
			OrbitRoot.rotation = Quaternion.Euler (0, 0, -desiredAngle);
		}
	}
}
