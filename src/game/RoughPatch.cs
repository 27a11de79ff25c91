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
			Steering component = other.gameObject.GetComponent<Steering>();
			if (component != null)
			{
				component.maxSpeedLimit = limit;
				Debug.Log("LIMIT " + other.name + " " + limit);
			}
		}
	}
}
