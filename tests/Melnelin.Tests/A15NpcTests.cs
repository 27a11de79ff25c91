using UnityEngine;
using Xunit;

namespace Melnelin.Tests
{
	/// <summary>A15: NPCs, run on the engine loop.</summary>
	public class A15NpcTests : EngineTest
	{
		[Fact]
		public void NpcFidgetsAroundItsOrigin()
		{
			var fidget = Make<NPCFidget>();
			fidget.transform.localPosition = new Vector3(4f, 2f, 0f);
			bool moved = false;
			for (int i = 0; i < 200; i++)
			{
				EngineLoop.Frame(0.05f);
				Vector3 p = fidget.transform.localPosition;
				Assert.InRange(p.x, 3.9f, 4.1f);
				Assert.InRange(p.y, 1.9f, 2.1f);
				moved |= p != new Vector3(4f, 2f, 0f);
			}
			Assert.True(moved);
		}
	}
}
