/*
 * Marked obsolete. While the player's controlled object is inside this trigger, sets its Steering
 * speed limit to 8, and sets it to 0 when the object leaves; other colliders are ignored.
 */
using System;
using UnityEngine;

namespace Melnelin
{
	[Obsolete]
	public class RoughPatch : MonoBehaviour
	{
		private void OnTriggerEnter2D(Collider2D other)
		{
			if (other.gameObject == Game.Player.Controlled.gameObject)
			{
				setLimit(other.gameObject, 8f);
			}
		}

		private void OnTriggerExit2D(Collider2D other)
		{
			if (other.gameObject == Game.Player.Controlled.gameObject)
			{
				setLimit(other.gameObject, 0f);
			}
		}

		private void setLimit(GameObject other, float limit)
		{
			Steering steering = other.gameObject.GetComponent<Steering>();
			if (steering != null)
			{
				steering.maxSpeedLimit = limit;
				Debug.Log("LIMIT " + other.name + " " + limit);
			}
		}
	}
}
