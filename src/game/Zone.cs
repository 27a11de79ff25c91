/*
 * Registers itself with its parent Location and tracks a display cooldown. StartCooldown sets the
 * cooldown to 60 seconds and raises the location's zone entered event, and CanBeDisplayed stays
 * false until the cooldown counts down to zero.
 */
using UnityEngine;

namespace Melnelin
{
	public class Zone : MonoBehaviour
	{
		private const float ZoneTimeCooldown = 60f;

		private const float ZoneDistanceCooldown = 500f;

		public float WorldToUIScale;

		public bool MinimapFade = true;

		private float DisplayCooldown;

		private Location _location;

		private Collider2D _collider;

		public Location Location => _location;

		public Collider2D Collider => _collider;

		private void Start()
		{
			_collider = GetComponent<Collider2D>();
			_location = GetComponentInParent<Location>();
			if (_location)
			{
				_location.Zone = this;
			}
		}

		public bool CanBeDisplayed()
		{
			return DisplayCooldown == 0f;
		}

		public void StartCooldown()
		{
			DisplayCooldown = ZoneTimeCooldown;
			if (_location)
			{
				_location.OnZoneEntered?.Invoke();
			}
		}

		private void Update()
		{
			if (DisplayCooldown > 0f)
			{
				DisplayCooldown = Mathf.MoveTowards(DisplayCooldown, 0f, Time.deltaTime);
				// Moving more than 500 units away clears the cooldown at once. The exact zero
				// check works because MoveTowards lands on zero.
				if (Vector2.Distance(Game.Player.transform.position, base.transform.position) > ZoneDistanceCooldown)
				{
					DisplayCooldown = 0f;
				}
			}
		}
	}
}
