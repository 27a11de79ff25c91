/*
 * At start, plays the named state on the attached Animator and does nothing if there is no
 * Animator.
 */
using UnityEngine;

namespace Melnelin {
	public class PlayAnimation : MonoBehaviour {
		[SerializeField]
		private string _animationName;

		private void Start() {
			Animator animator = GetComponent<Animator>();
			if(animator != null) {
				animator.Play(_animationName);
			}
		}
	}
}
