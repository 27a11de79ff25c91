/*
 * At Start, builds a mesh from the collider's shape, using the attached body's position and
 * rotation, and gives it to the mesh filter.
 */
using UnityEngine;

namespace Melnelin
{
	public class Submap : MonoBehaviour
	{
		public RenderTexture _texture;

		public Camera _cam;

		public MeshFilter _meshFilter;

		public Collider2D _collider;

		private void Start()
		{
			_meshFilter.mesh = _collider.CreateMesh(useBodyPosition: true, useBodyRotation: true);
		}

		private void Update()
		{
		}
	}
}
