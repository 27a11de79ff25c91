using UnityEngine;
using Xunit;

namespace Melnelin.Tests
{
	/// <summary>A7: player, input and camera, run on the engine loop.</summary>
	public class A7PlayerTests : EngineTest
	{
		[Fact]
		public void FastWalkBoostsAlongItsLaneAndShowsTheRunDirection()
		{
			var lane = new GameObject("lane");
			lane.SetActive(false);
			lane.transform.localScale = new Vector3(1f, 4f, 1f);
			var arrows = new SpriteRenderer[3];
			for (int i = 0; i < 3; i++)
			{
				arrows[i] = Make<SpriteRenderer>(lane.transform);
				arrows[i].size = new Vector2(1f, 1f);
			}
			var fastWalk = lane.AddComponent<FastWalk>();
			Material stop = new Material((Shader)null), forward = new Material((Shader)null), back = new Material((Shader)null);
			Set(fastWalk, "ArrowSprites", arrows);
			Set(fastWalk, "LaneStop", stop);
			Set(fastWalk, "LaneForward", forward);
			Set(fastWalk, "LaneBack", back);
			lane.SetActive(true);

			EngineLoop.Frame(0.02f);
			Assert.Equal(new Vector2(1f, 3f), fastWalk.BoostDirections);
			Assert.Equal(0.25f, arrows[0].transform.localScale.y, 4);
			Assert.Equal(4f, arrows[0].size.y, 4);
			Assert.All(arrows, a => Assert.Same(stop, a.material));

			fastWalk.SetRunDirection(Vector2.down * 10f);
			EngineLoop.Frame(0.02f);
			Assert.Same(stop, arrows[0].material);
			Assert.Same(forward, arrows[1].material);
			Assert.Same(forward, arrows[2].material);
		}
	}
}
