using Cinemachine;
using UnityEngine;

namespace Melnelin
{
	/// <summary>The free camera over a space scene; zoomed in, its centre can touch quest areas.</summary>
	public class SpaceCamera : MonoBehaviour
	{
		public bool Active;
		public float ZoomedInSize = 20f;

		[SerializeField]
		private CinemachineVirtualCamera SpaceCM;

		public bool IsZoomedIn() => SpaceCM.m_Lens.OrthographicSize <= ZoomedInSize;

		public Vector2 GetPosition() => SpaceCM.transform.position;
	}
}
