/*
 * Marks an object that Carrying can pick up, with an optional pickup sound.
 */
using FMODUnity;
using UnityEngine;

namespace Melnelin
{
	public class Carriable : MonoBehaviour
	{
        [EventRef]
		public string PickupSound;
	}
}
