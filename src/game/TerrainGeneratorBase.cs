/*
 * Base class for terrain generators. It carries an order value and a view update hook that gets
 * the camera's world corners and does nothing here.
 */
using UnityEngine;

namespace Melnelin
{
	public class TerrainGeneratorBase : MonoBehaviour
	{
		public int m_Order;

		public virtual void UpdateView(Vector3 cameraWorldBottomLeft, Vector3 cameraWorldTopRight)
		{
		}
	}
}
