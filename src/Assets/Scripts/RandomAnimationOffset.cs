/*
 * Each time the object is enabled, it offsets its animation so copies do not play in step. An
 * Animator jumps to a random normalized time, with a random speed of 0.5–1.5 if chosen. A legacy
 * Animation is stopped and replayed after a random delay of up to its first clip's length.
 */
using System.Collections;
using UnityEngine;

namespace Melnelin {
	public class RandomAnimationOffset : MonoBehaviour {
		public bool RandomizeSpeed;

		private Animator m_Animator;

		private void OnEnable() {
			Randomize();
		}
		
		private void Randomize() {
			m_Animator = GetComponent<Animator>();
			if(m_Animator != null) {
				m_Animator.StopPlayback();
				float playTime = UnityEngine.Random.value;
				if(RandomizeSpeed) {
					m_Animator.speed = UnityEngine.Random.Range(0.5f, 1.5f);
				}
				// The normalized time runs from 0 to 1, so 0.5 starts the state halfway through.
				m_Animator.Play(0, 0, playTime);
			}
			Animation anim = GetComponent<Animation>();
			if(anim != null) {
				anim.Stop();
				// Only the first state sets the delay, because the loop breaks after one pass.
				foreach(AnimationState state in anim) {
					float delay = Random.Range(0, state.clip.length);
					StartCoroutine(DelayedCoroutine(delay));
					break;
				}
			}
		}

		private IEnumerator DelayedCoroutine(float delay) {
			Animation anim = GetComponent<Animation>();
			yield return new WaitForSeconds(delay);
			anim.Play();
		}
	}
}
