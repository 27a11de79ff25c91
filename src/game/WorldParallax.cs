/*
 * Moves a layer by a fraction of the camera's travel away from the layer's start point, and can
 * scale the layer with the camera zoom.
 */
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
			Vector2 cameraPosition = Game.Camera.SceneCamera.transform.position;
			// A ratio of 1 keeps the layer in place and 0 makes it follow the camera; at 0.25, a
			// camera 8 units away shifts it by 6. Wind adds a fixed offset each frame rather than
			// one that builds up.
			Vector2 offset = (cameraPosition - m_Origin) * (1f - m_MovementRatio);
			if (_Wind && Game.CurrentRoom.HasWind)
			{
				offset += Game.CurrentRoom.Wind * (1f - m_MovementRatio);
			}
			// Fixing the layer to the camera drops both the camera and the wind offsets.
			if (_FixToCamera)
			{
				m_Origin = cameraPosition;
				offset = Vector2.zero;
			}
			base.transform.position = new Vector3(m_Origin.x + offset.x, m_Origin.y + offset.y, base.transform.position.z);
			if (_DefaultCamSize > 0f)
			{
				// A camera size of 10 over a default of 5 gives 2, and a _ScaleRatio of 0.5 pulls
				// that to 1.5. A ratio of 1 keeps the default scale.
				float scale = Game.Camera.SceneCamera.orthographicSize / _DefaultCamSize;
				scale = Mathf.Lerp(scale, 1f, _ScaleRatio);
				base.transform.localScale = _DefaultScale * scale;
			}
		}
	}
}
