/*
 * A trigger zone that pushes only the player-controlled body along its up axis while it overlaps,
 * with particles living as long as the zone's Y scale.
 */
using UnityEngine;

namespace Melnelin {
	public class Current: MonoBehaviour {
		[SerializeField]
		float Force = 30;

		void Start() {
			ParticleSystem.MainModule main = GetComponentInChildren<ParticleSystem>().main;

			main.startLifetime = transform.localScale.y;
		}

		void OnTriggerStay2D(Collider2D other) {
			Rigidbody2D body = other.attachedRigidbody;
			if (body == null) return;
			if (body.gameObject != Game.Player.Controlled) {
				return;
			}

			Vector3 downhillWithMagnitude = transform.up * Force;
			other.attachedRigidbody.AddForce(downhillWithMagnitude);
		}
	}
}
