using System.Linq;
using UnityEngine;
using Xunit;

namespace Melnelin.Tests
{
	/// <summary>A13: world generation, run on the engine loop from the Unity messages.</summary>
	public class A13WorldGenerationTests : EngineTest
	{
		[Fact]
		public void FlowerGeneratorScattersPrefabsInsideItsBoxWithoutOverlaps()
		{
			var area = new GameObject("meadow");
			area.transform.position = new Vector3(10f, 5f, 0f);
			area.SetActive(false);
			var box = area.AddComponent<BoxCollider2D>();
			box.size = new Vector2(8f, 6f);
			box.isTrigger = true;
			var generator = area.AddComponent<FlowerGenerator>();
			generator.m_Prefabs = new System.Collections.Generic.List<GameObject> { new GameObject("flower").AsPrefab() };
			generator.m_Density = 0.5f;
			area.SetActive(true);
			EngineLoop.Frame(0.1f);

			Transform[] flowers = area.transform.Cast<Transform>().ToArray();
			Assert.NotEmpty(flowers);
			foreach (Transform f in flowers)
			{
				Assert.InRange(f.position.x, 6f, 14f);
				Assert.InRange(f.position.y, 2f, 8f);
				foreach (Transform g in flowers)
					if (f != g)
						Assert.True(Vector2.Distance(f.position, g.position) > 2f * 0.5f);
			}
			EngineLoop.Run(10, 0.1f);
			Assert.All(flowers, f => Assert.Null(f.GetComponent<CircleCollider2D>()));
		}

		[Fact]
		public void MovableSpawnerSpawnsInsideItsBoxAndDestroysMoversPastTheirDistance()
		{
			var spawner = Make<MovableSpawner>();
			var box = spawner.gameObject.AddComponent<BoxCollider2D>();
			box.size = new Vector2(2f, 4f);
			spawner.m_Prefabs = new System.Collections.Generic.List<GameObject> { new GameObject("rock").AsPrefab() };
			spawner.m_DelayMin = spawner.m_DelayMax = 0.5f;
			spawner.m_SpeedMin = spawner.m_SpeedMax = 10f;
			spawner.m_LifeDistance = 3f;

			EngineLoop.Run(6, 0.1f);
			Transform mover = spawner.transform.Cast<Transform>().Single();
			Assert.Equal("rock_0", mover.name);
			Assert.InRange(mover.localPosition.y, -2f, 2f);
			Assert.InRange(mover.localPosition.x, -1f, 2f);

			EngineLoop.Run(3, 0.1f);
			Assert.True(mover == null);
		}
	}
}
