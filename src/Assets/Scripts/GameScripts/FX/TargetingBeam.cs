using UnityEngine;

namespace Melnelin
{
	/// <summary>A beam that reaches out from its origin to Target, or draws back when Reverse.</summary>
	public class TargetingBeam : MonoBehaviour
	{
		public bool Reverse;
		public GameObject Target;
		public float Speed = 20f;

		private float _length;

		private void OnEnable()
		{
			_length = 0f;
		}

		private void LateUpdate()
		{
			if (Target == null)
				return;
			Vector2 toTarget = Target.transform.position - transform.position;
			transform.up = toTarget;
			_length = Mathf.MoveTowards(_length, Reverse ? 0f : toTarget.magnitude, Speed * Time.deltaTime);
			Vector3 scale = transform.localScale;
			scale.y = _length;
			transform.localScale = scale;
		}
	}
}
