using System.IO;
using UnityEngine;
using Xunit;

namespace Melnelin.Tests
{
	/// <summary>A1 and the start: the first scene as the program builds it, run on the engine loop.</summary>
	public class A1StartTests : GameTest
	{
		[Fact]
		public void TheStartRunsTheBootstrapAndTheClock()
		{
			Frames(600);
			Assert.NotNull(Game.Instance);
			Assert.Equal(20f, Game.State.Playtime, 2);
			// One game hour a real minute: 20 s move the clock from noon by 20 minutes.
			Assert.Equal("12:20", Game.Time.GetTimeFormatted());
			Assert.Equal(70, Game.Settings.GetSettingInt(Settings.Id.MusicVolume));
			Assert.Equal(2, Game.Settings.GetSettingInt(Settings.Id.Pronoun));
			Assert.True(Directory.Exists(Path.Combine(DataPath, "Vix")));
		}
	}
}
