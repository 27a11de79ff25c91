/*
 * Restarts the attached particle system every time the object is enabled, and finds the component
 * once on first use.
 */
using UnityEngine;

namespace Melnelin {
	public class ResetParticles : MonoBehaviour {
		private ParticleSystem particles;

		void OnEnable()
		{
			if(particles == null) {
				particles = GetComponent<ParticleSystem>();
			}
			if(particles != null) {
				particles.Stop();
				particles.Play();
			}
		}
	}
}
