/*
 * Spins the object around its local back axis at Speed degrees per second. Speed moves toward
 * TargetSpeed by Acceleration per second.
 */
using UnityEngine;

namespace Melnelin {
	public class Rotate : MonoBehaviour {
		public float Speed;
		public float TargetSpeed;
		public float Acceleration;
		[SerializeField]
		private bool UnscaledTime;

		private void Update ()
		{
			float dt = Time.deltaTime;
			// Unscaled time keeps the object turning while Time.timeScale is zero.
			if(UnscaledTime) {
				dt = Time.unscaledDeltaTime;
			}
			Speed = Mathf.MoveTowards(Speed, TargetSpeed, dt * Acceleration);
			transform.Rotate(Vector3.back, Speed * dt, Space.Self);
		}
	}
}
