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
			Mesh mesh = _collider.CreateMesh(useBodyPosition: true, useBodyRotation: true);
			_meshFilter.mesh = mesh;
		}

		private void Update()
		{
		}
	}
}
