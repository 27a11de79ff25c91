/*
 * Turns its collider on only while the player drives an object whose name exactly matches an entry
 * in PlayerDriving, and Inverted flips that result every frame.
 */
using UnityEngine;

namespace Melnelin
{
	public class SelectiveCollider : MonoBehaviour
	{
		[SerializeField]
		private bool SpaceOnly;

		[SerializeField]
		private string[] PlayerDriving;

		[SerializeField]
		private bool Inverted;

		private Collider2D _collider;

		private void Start()
		{
			// In rooms that are not space rooms, the whole object is switched off, so Update never
			// runs there.
			if (SpaceOnly && !Game.CurrentRoom.Space)
			{
				base.gameObject.SetActive(value: false);
			}
			_collider = GetComponent<Collider2D>();
		}

		private void Update()
		{
			bool colliderEnabled = false;
			// An empty list leaves the collider off, or on when Inverted is set.
			if (PlayerDriving != null && PlayerDriving.Length != 0 && Game.Player.IsDriving)
			{
				string controlledName = Game.Player.Controlled.name;
				for (int i = 0; i < PlayerDriving.Length; i++)
				{
					if (controlledName.Equals(PlayerDriving[i]))
					{
						colliderEnabled = true;
						break;
					}
				}
			}
			if (Inverted)
			{
				colliderEnabled = !colliderEnabled;
			}
			if (colliderEnabled != _collider.enabled)
			{
				_collider.enabled = colliderEnabled;
			}
		}
	}
}
