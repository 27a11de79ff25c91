/*
 * On a 2D collision with something on the Player layer or with the currently controlled object,
 * spawns an effect at the first contact point. The effect is parented beside this object and
 * destroyed after three seconds, and the configured trigger fires if one is set.
 */
using UnityEngine;

namespace Melnelin
{
	public class CollisionSpawner : MonoBehaviour
	{
		public GameObject CollisionPrefab;

		public string TriggerBump;
		
		private void OnCollisionEnter2D(Collision2D collision)
		{
			if (collision.collider.gameObject.layer == LayerMask.NameToLayer("Player") || collision.collider.gameObject == Game.Player.Controlled)
			{
				if (CollisionPrefab != null)
				{
					GameObject collisionVFX = Utils.duplicate(CollisionPrefab);

					collisionVFX.transform.SetParent(transform.parent);
				
					collisionVFX.transform.position = collision.GetContact(0).point;
				
					Destroy(collisionVFX, 3);
				}

				if (!string.IsNullOrEmpty(TriggerBump))
				{
					Game.Trigger(TriggerBump);
				}
			}
		}
	}
}
