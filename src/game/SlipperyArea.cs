/*
 * Holds turn and braking tuning values for a slippery area; it has no behavior of its own.
 */
using UnityEngine;

namespace Melnelin
{
	public class SlipperyArea : MonoBehaviour
	{
		public float Turn = 1.6f;

		public float BreakDampTime = 12f;

		public float BreakDriftTime = 3f;
	}
}
