/*
 * Eases local scale with SmoothDamp toward a random target chosen inside the Min/Max range on each
 * axis. Once the scale is within 0.0001 of the target, a new target and smoothing time are rolled.
 * Start uses the current scale as the first target, so the first Update picks a random one right
 * away.
 */
using UnityEngine;

namespace Melnelin {
	public class ScaleSway : MonoBehaviour {
		public Vector3 MinScale = new Vector3(1.0f, 1.0f, 1.0f);
		public Vector3 MaxScale = new Vector3(1.0f, 1.0f, 1.0f);
		public float MinPeriod = 1.0f;
		public float MaxPeriod = 2.0f;
		public bool Once;

		private Vector3 _targetScale;
		private Vector3 _currentSpeed;
		private float _currentSwaySpeed;
		private bool _swayed;

		private void Start() {
			_targetScale = transform.localScale;
		}

		void Update () {
			if(Vector3.Distance(transform.localScale, _targetScale) < 0.0001f) {
				// _swayed tells the starting target apart from the first random one, so Once turns
				// the component off after that first random target is reached.
				if(Once && _swayed) {
					enabled = false;
					return;
				}
				_swayed = true;
				_targetScale = new Vector3(Random.Range(MinScale.x, MaxScale.x), Random.Range(MinScale.y, MaxScale.y), Random.Range(MinScale.z, MaxScale.z));
				// This value is passed to SmoothDamp as its smoothing time, which is roughly how
				// long the scale takes to reach the target.
				_currentSwaySpeed = Random.Range(MinPeriod, MaxPeriod);
			}
	
			transform.localScale = Vector3.SmoothDamp(transform.localScale, _targetScale, ref _currentSpeed, _currentSwaySpeed);
		}
	}
}
