using UnityEngine;
using Xunit;

namespace Melnelin.Tests
{
	/// <summary>A14: maps and navigation, run on the engine loop.</summary>
	public class A14MapTests : EngineTest
	{
		[Fact]
		public void SubmapBuildsItsMeshFromTheZoneCollider()
		{
			var zone = Make<BoxCollider2D>();
			zone.transform.position = new Vector3(5f, 0f, 0f);
			zone.size = new Vector2(4f, 2f);
			var submap = Make<Submap>();
			submap._collider = zone;
			submap._meshFilter = submap.gameObject.AddComponent<MeshFilter>();
			EngineLoop.Frame(0.02f);
			Mesh mesh = submap._meshFilter.mesh;
			mesh.RecalculateBounds();
			Assert.Equal(new Vector3(5f, 0f, 0f), mesh.bounds.center);
			Assert.Equal(new Vector3(4f, 2f, 0f), mesh.bounds.size);
		}
	}
}
