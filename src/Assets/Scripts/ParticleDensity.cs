/*
 * Sets a particle system's emission rate in proportion to its emitter area. The area is shape
 * scale times parent scale on x and y, multiplied by Density. A burst of ten times that rate is
 * added at time zero, and the system is then restarted so the new settings take effect.
 */
using UnityEngine;

namespace Melnelin {
	public class ParticleDensity : MonoBehaviour {
		[SerializeField]
		private float Density = 0.2f;
		[SerializeField]
		private bool NoEmit;
		[SerializeField]
		private bool NoBurst;

		private ParticleSystem _particles;

		private void Awake() {
			_particles = GetComponent<ParticleSystem>();
			Vector3 parentScale = transform.parent.localScale;
			// Example: a 4×2 shape under a 1×1 parent at density 0.2 gives 1.6 particles per
			// second and a burst of 16.
			float rate = _particles.shape.scale.x * parentScale.x * _particles.shape.scale.y * parentScale.y * Density;
			var emission = _particles.emission;
			// NoEmit zeroes only the steady rate, so the burst is still added unless NoBurst is
			// set.
			if(NoEmit) {
				emission.rateOverTime = 0f;
			} else {
				emission.rateOverTime = rate;
			}

			if(!NoBurst) {
				ParticleSystem.Burst burst = new ParticleSystem.Burst(0, rate * 10);
				emission.SetBurst(0, burst);
			}

			_particles.Stop();
			_particles.Clear();
			_particles.Play();
		}
	}
}
