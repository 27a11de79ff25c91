using System;
using System.IO;
using UnityEngine;

namespace Melnelin.Tests
{
	/// <summary>Base of the tests of running game jobs: the first scene built as the program builds it, on a fresh data folder.</summary>
	public abstract class GameTest : EngineTest
	{
		protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "melnelin-test-" + Guid.NewGuid().ToString("N"));

		protected GameTest()
		{
			Environment.SetEnvironmentVariable("MELNELIN_DATA_PATH", DataPath);
			Example.GameScene.Build();
		}

		/// <summary>Runs frames of 1/30 s.</summary>
		protected static void Frames(int count = 1) => EngineLoop.Run(count, 1f / 30f);

		public override void Dispose()
		{
			base.Dispose();
			if (Directory.Exists(DataPath))
				Directory.Delete(DataPath, true);
		}
	}
}
