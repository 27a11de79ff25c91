// The host's part of a legacy clip's "Is Active" curve, which switches an object on or off: the clip holds an event at
// the key's time calling Activate or Deactivate, which this script, beside the Animation, applies to its target.
using UnityEngine;

namespace Example
{
	public class ActiveKeys : MonoBehaviour
	{
		public GameObject Target;

		private void Activate() => Target.SetActive(true);

		private void Deactivate() => Target.SetActive(false);
	}
}
