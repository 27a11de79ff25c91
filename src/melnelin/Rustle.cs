/*
 * Makes an object wobble like a damped spring when the player-controlled body enters its trigger.
 * The body's velocity times m_Bump kicks it, the offset is capped at m_MaxOffset, and it eases
 * back to its start position.
 */
using UnityEngine;

namespace Melnelin
{
	public class Rustle : MonoBehaviour
	{
		public float m_MaxOffset = 1f;
		public float m_Damp = 1f;
		public float m_Spring = 1f;
		public float m_Bump = 0.1f;

		private Vector2 m_Offset = Vector2.zero;
		private Vector2 m_Velocity = Vector2.zero;
		private Vector3 m_OriginPosition;

		void Start()
		{
			// The origin is fixed here, so once the object wobbles, any later move by other means
			// is overwritten.
			m_OriginPosition = transform.position;
		}

		public void OnTriggerEnter2D(Collider2D other)
		{
			if (other.gameObject == Game.Player.Controlled)
			{
				var rigidBody = other.GetComponent<Rigidbody2D>();
				if (rigidBody != null)
				{
					Vector2 bump = rigidBody.velocity * m_Bump;
					m_Velocity += bump;
				}
			}
		}

		void Update()
		{

			if (m_Velocity.magnitude > 0f || m_Offset.magnitude > 0f)
			{
				// The restoring pull grows with the square of the offset. An offset of 0.5 with
				// m_MaxOffset 1 and m_Spring 1 gives 0.25 per second back toward the origin.
				var Force = -m_Offset * (m_Offset.magnitude / m_MaxOffset) * m_Spring * Time.deltaTime;
				m_Velocity += Force;
				m_Offset += m_Velocity * Time.deltaTime;

				// Limit the offset
				m_Offset = Vector2.ClampMagnitude(m_Offset, m_MaxOffset);

				// Apply the offset
				transform.position = m_OriginPosition + (Vector3)(m_Offset);

				// Damp the velocity
				m_Velocity = Vector2.MoveTowards(m_Velocity, Vector2.zero, Time.deltaTime * m_Damp);
			}
		}

	}
}
