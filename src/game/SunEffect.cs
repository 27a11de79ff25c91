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
			ParticleSystem.MainModule main = m_Particles.main;
			ParticleSystem.MinMaxGradient startColor = main.startColor;
			Color colorMin = startColor.colorMin;
			colorMin.a = alpha;
			startColor.colorMin = colorMin;
			colorMin = startColor.colorMax;
			colorMin.a = alpha;
			startColor.colorMax = colorMin;
			main.startColor = startColor;
			bool flag = true;
			float num = (float)Screen.width / Screen.height;
			Camera sceneCamera = Game.Camera.SceneCamera;
			float num2 = sceneCamera.orthographicSize * 2f;
			float num3 = num2 * num;
			float num4 = (sceneCamera.transform.eulerAngles.z - z) * Mathf.Deg2Rad;
			Vector2 vector = new Vector2(num3 * Mathf.Sin(num4), num3 * Mathf.Cos(num4));
			if (Mathf.Abs(vector.x) > num3 / 2f || Mathf.Abs(vector.y) > num2 / 2f)
			{
				float num5 = ((!(Mathf.Abs(vector.x) < Mathf.Abs(vector.y) * num)) ? (num3 / 2f / Mathf.Abs(vector.x)) : (num2 / 2f / Mathf.Abs(vector.y)));
				vector *= num5;
			}
			vector = sceneCamera.transform.TransformPoint(vector);
			m_Rays.transform.position = vector;
			m_Rays.localEulerAngles = new Vector3(0f, 0f, z);
			m_Rays.gameObject.SetActive(flag);
		}
	}
}
