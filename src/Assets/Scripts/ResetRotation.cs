/*
 * Sets the object's world rotation to identity once at start.
 */
using UnityEngine;

namespace Melnelin {
	public class ResetRotation : MonoBehaviour {

		private void Start() {
			transform.rotation = Quaternion.identity;
		}
	}
}
