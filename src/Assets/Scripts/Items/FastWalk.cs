/*
 * Drives a boost lane. Start picks a per-axis speed multiplier from the lane's orientation and
 * counter-scales the arrow sprites against the lane's Y scale. Update then swaps each arrow's
 * material by how the stored run direction lines up with the lane's up vector. That direction
 * decays toward zero at 50 units per second, so the arrows fall back to LaneStop unless
 * SetRunDirection keeps refreshing it.
 */
using UnityEngine;

namespace Melnelin
{
	public class FastWalk : MonoBehaviour
	{
		[SerializeField]
		private SpriteRenderer[] ArrowSprites;

		[SerializeField]
		private Material LaneStop;

		[SerializeField]
		private Material LaneForward;

		[SerializeField]
		private Material LaneBack;

		private Vector2 _boostDirections;

		private Vector2 _runDirection = Vector2.zero;

		private float _boostValue = 3f;

		public Vector2 BoostDirections => _boostDirections;

		private void Start()
		{
			// A mostly vertical lane multiplies Y by _boostValue (3) and leaves X at 1; otherwise
			// X gets the 3 and Y stays 1.
			if (Mathf.Abs(base.transform.up.y) > Mathf.Abs(base.transform.up.x))
			{
				_boostDirections = new Vector2(1f, _boostValue);
			}
			else
			{
				_boostDirections = new Vector2(_boostValue, 1f);
			}
			float scaleY = base.transform.localScale.y;
			for (int i = 0; i < ArrowSprites.Length; i++)
			{
				Vector3 localScale = ArrowSprites[i].transform.localScale;
				// Dividing by the lane's Y scale cancels the parent stretch while the sprite size
				// grows by the same factor. For example, scaleY 4 gives local scale 0.25 and four
				// times the size, so the arrow covers the same length without stretching.
				localScale.y /= scaleY;
				ArrowSprites[i].transform.localScale = localScale;
				Vector2 size = ArrowSprites[i].size;
				size.y *= scaleY;
				ArrowSprites[i].size = size;
			}
		}

		public void SetRunDirection(Vector2 runDirection)
		{
			_runDirection = runDirection;
		}

		private void Update()
		{
			_runDirection = Vector2.MoveTowards(_runDirection, Vector2.zero, 50f * Time.deltaTime);
			bool runningAgainst = false;
			bool runningAlong = false;
			// A dot product above 0.5 means within about 60 degrees of up and counts as running
			// along; below -0.5 counts as running against. A direction shorter than 0.1 counts as
			// neither.
			float alignment = Vector2.Dot(base.transform.up.normalized, _runDirection.normalized);
			if (!(_runDirection.magnitude < 0.1f))
			{
				if (alignment < -0.5f)
				{
					runningAgainst = true;
				}
				else if (alignment > 0.5f)
				{
					runningAlong = true;
				}
			}
			for (int i = 0; i < ArrowSprites.Length; i++)
			{
				Material material = LaneStop;
				// Running along lights arrows 0 and 1 with LaneBack, running against lights every
				// arrow from index 1 with LaneForward, and the rest use LaneStop.
				if ((runningAlong && i < 2) || (runningAgainst && i > 0))
				{
					if (runningAgainst)
					{
						material = LaneForward;
					}
					else
					{
						material = LaneBack;
					}
				}
				ArrowSprites[i].material = material;
			}
		}
	}
}
