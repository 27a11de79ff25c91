/*
 * Sets particle lifetime so that particles moving at the constant y velocity set in
 * velocityOverLifetime cross the larger of the emitter's scaled width or height. The system is
 * then restarted with that lifetime.
 */
using UnityEngine;

namespace Melnelin {
	public class ParticleLifeScaled : MonoBehaviour {
		private ParticleSystem _particles;

		private void Start() {
			_particles = GetComponent<ParticleSystem>();
			Vector3 parentScale = transform.parent.localScale;
			float maxScale = Mathf.Max(_particles.shape.scale.y * parentScale.y, _particles.shape.scale.x * parentScale.x);
			var emission = _particles.emission;
			var main = _particles.main;
			// Example: a size of 10 at a speed of 2 gives a lifetime of 5 s.
			main.startLifetime = maxScale / _particles.velocityOverLifetime.y.constant;

			_particles.Stop();
			_particles.Clear();
			_particles.Play();
		}
	}
}
