/*
 * Picks a random Animator speed once at start. After that, it sets an integer Animator parameter
 * to a random value at random intervals of DelayMin to DelayMax seconds.
 */
using UnityEngine;

namespace Melnelin {
	public class RandomAnimatorValue : MonoBehaviour {

		[SerializeField]
		private int ValueMin;
		[SerializeField]
		private int ValueMax;
		[SerializeField]
		private string ParameterName;
		[SerializeField]
		private float DelayMin = 1;
		[SerializeField]
		private float DelayMax = 1;
		[SerializeField]
		private float AnimatorSpeedMin = 1;
		[SerializeField]
		private float AnimatorSpeedMax = 1;
		private float _timer;
		private Animator _animator;

		private void Start() {
			_animator = GetComponent<Animator>();
			_animator.speed = Random.Range(AnimatorSpeedMin, AnimatorSpeedMax);
			ResetTimer();
		}

		private void ResetTimer() {
			_timer = Random.Range(DelayMin, DelayMax);
		}

		private void Update() {
			// A rolled delay of zero or less stops the cycle for good, because the timer only
			// moves while it is positive.
			if(_timer > 0) {
				// MoveTowards stops exactly at 0 instead of going past it, which lets the equality
				// check below fire.
				_timer = Mathf.MoveTowards(_timer, 0, Time.deltaTime);
				if(_timer == 0) {
					ResetTimer();
					// The integer Range leaves out the max, so 0 to 3 gives 0, 1 or 2, and equal
					// bounds give the min.
					int value = Random.Range(ValueMin, ValueMax);
					_animator.SetInteger(ParameterName, value);
				}
			}
		}
	}
}
