/*
 * Each frame, sets the alpha of the particles' start colors, then places the rays object on the
 * edge of the camera view in the direction given by the camera's rotation.
 */
using DemosRays;
using UnityEngine;

namespace Melnelin
{
	public class SunEffect : MonoBehaviour
	{
		public Transform m_Rays;

		public ParticleSystem m_Particles;

		public Daylight Daylight;

		public float alpha { get; set; }

		private void Awake()
		{
			alpha = 1f;
		}

		private void Update()
		{
			float z = 0f;
			// The gradient is a copy, so it must be assigned back to main.startColor before the
			// new alpha takes effect.
			ParticleSystem.MainModule main = m_Particles.main;
			ParticleSystem.MinMaxGradient startColor = main.startColor;
			Color color = startColor.colorMin;
			color.a = alpha;
			startColor.colorMin = color;
			color = startColor.colorMax;
			color.a = alpha;
			startColor.colorMax = color;
			main.startColor = startColor;
			bool raysActive = true;
			float aspect = (float)Screen.width / Screen.height;
			Camera sceneCamera = Game.Camera.SceneCamera;
			float viewHeight = sceneCamera.orthographicSize * 2f;
			float viewWidth = viewHeight * aspect;
			float angle = (sceneCamera.transform.eulerAngles.z - z) * Mathf.Deg2Rad;
			Vector2 raysPosition = new Vector2(viewWidth * Mathf.Sin(angle), viewWidth * Mathf.Cos(angle));
			if (Mathf.Abs(raysPosition.x) > viewWidth / 2f || Mathf.Abs(raysPosition.y) > viewHeight / 2f)
			{
				// With rotation 0, size 5 and aspect 16:9, the point starts at (0, 17.8). The top
				// edge is reached first, so the point is scaled by 5/17.8 to (0, 5), the top
				// center of the view.
				float scale = ((!(Mathf.Abs(raysPosition.x) < Mathf.Abs(raysPosition.y) * aspect)) ? (viewWidth / 2f / Mathf.Abs(raysPosition.x)) : (viewHeight / 2f / Mathf.Abs(raysPosition.y)));
				raysPosition *= scale;
			}
			raysPosition = sceneCamera.transform.TransformPoint(raysPosition);
			m_Rays.transform.position = raysPosition;
			m_Rays.localEulerAngles = new Vector3(0f, 0f, z);
			m_Rays.gameObject.SetActive(raysActive);
		}
	}
}
