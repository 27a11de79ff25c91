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
			if (Mathf.Abs(base.transform.up.y) > Mathf.Abs(base.transform.up.x))
			{
				_boostDirections = new Vector2(1f, _boostValue);
			}
			else
			{
				_boostDirections = new Vector2(_boostValue, 1f);
			}
			float y = base.transform.localScale.y;
			for (int i = 0; i < ArrowSprites.Length; i++)
			{
				Vector3 localScale = ArrowSprites[i].transform.localScale;
				localScale.y /= y;
				ArrowSprites[i].transform.localScale = localScale;
				Vector2 size = ArrowSprites[i].size;
				size.y *= y;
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
			bool flag = false;
			bool flag2 = false;
			float num = Vector2.Dot(base.transform.up.normalized, _runDirection.normalized);
			if (!(_runDirection.magnitude < 0.1f))
			{
				if (num < -0.5f)
				{
					flag = true;
				}
				else if (num > 0.5f)
				{
					flag2 = true;
				}
			}
			for (int i = 0; i < ArrowSprites.Length; i++)
			{
				Material material = LaneStop;
				if ((flag2 && i < 2) || (flag && i > 0))
				{
					if (flag)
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
