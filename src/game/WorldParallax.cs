using UnityEngine;

namespace Melnelin
{
	public class WorldParallax : MonoBehaviour
	{
		public float m_MovementRatio = 1f;

		[SerializeField]
		private float _ScaleRatio = 1f;

		[SerializeField]
		private float _DefaultCamSize;

		[SerializeField]
		private bool _Wind;

		[SerializeField]
		private bool _FixToCamera;

		private Vector3 _DefaultScale;

		private Vector2 m_Origin;

		private void Start()
		{
			m_Origin = base.transform.position;
			_DefaultScale = base.transform.localScale;
		}

		private void LateUpdate()
		{
			Vector2 vector = Game.Camera.SceneCamera.transform.position;
			Vector2 vector2 = (vector - m_Origin) * (1f - m_MovementRatio);
			if (_Wind && Game.CurrentRoom.HasWind)
			{
				vector2 += Game.CurrentRoom.Wind * (1f - m_MovementRatio);
			}
			if (_FixToCamera)
			{
				m_Origin = vector;
				vector2 = Vector2.zero;
			}
			base.transform.position = new Vector3(m_Origin.x + vector2.x, m_Origin.y + vector2.y, base.transform.position.z);
			if (_DefaultCamSize > 0f)
			{
				float num = Game.Camera.SceneCamera.orthographicSize / _DefaultCamSize;
				num = Mathf.Lerp(num, 1f, _ScaleRatio);
				base.transform.localScale = _DefaultScale * num;
			}
		}
	}
}
