/*
 * Destroys this object once it has stayed outside the camera view, padded by m_TestRadius plus 10
 * units, for longer than m_DespawnDelay seconds.
 */
using UnityEngine;

namespace Melnelin
{
	public class Despawner : MonoBehaviour
	{
		public float m_TestRadius = 20f;
		public float m_DespawnDelay = 10f;
		private float m_DespawnTimer;

		private void Update()
		{
			m_DespawnTimer += Time.deltaTime;
			if (Game.Camera.IsOnScreen(transform.position, m_TestRadius + 10f))
			{
				m_DespawnTimer = 0f;
			}
			if (m_DespawnTimer > m_DespawnDelay)
			{
				Object.Destroy(base.gameObject);
			}
		}
	}
}
