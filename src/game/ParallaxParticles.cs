/*
 * After all Update calls each frame, tilts a particle system according to how far the scene camera
 * sits from this object, giving a parallax look.
 */
using UnityEngine;

namespace Melnelin
{
	public class ParallaxParticles : MonoBehaviour
	{
		[SerializeField]
		private float _Ratio = 1f;

		private ParticleSystem _particles;

		private void Awake()
		{
			_particles = GetComponent<ParticleSystem>();
		}

		private void LateUpdate()
		{
			Vector2 offset = (Vector2)Game.Camera.SceneCamera.transform.position - (Vector2)base.transform.position;
			// Horizontal offset turns the system about Y, and vertical offset turns it about X
			// with the sign negated. With ratio 5, a camera 2 units to the right gives 10 degrees.
			_particles.transform.eulerAngles = new Vector3((0f - offset.y) * _Ratio, offset.x * _Ratio, 0f);
		}
	}
}
