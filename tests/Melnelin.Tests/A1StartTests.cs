/*
 * Checks the start-up. The bootstrapped Game runs the clock and play time, applies default
 * settings, creates the save folder, and sets the save and build versions. A second Game removes
 * itself. Each frame applies the frame-rate and vsync choices and freezes time while paused. The
 * static helpers reach the right targets.
 */
using System.IO;
using UnityEngine;
using UnityEngine.CrashReportHandler;
using Xunit;

namespace Melnelin.Tests
{
	/// <summary>A1 and the start: the first scene as the program builds it, run on the engine loop.</summary>
	public class A1StartTests : GameTest
	{
		[Fact]
		public void TheStartRunsTheBootstrapAndTheClock()
		{
			// 600 frames give 20 s of play time, so the loop runs at 30 frames per second.
			Frames(600);
			Assert.NotNull(Game.Instance);
			Assert.Equal(20f, Game.State.Playtime, 2);
			// One game hour a real minute: 20 s move the clock from noon by 20 minutes.
			Assert.Equal("12:20", Game.Time.GetTimeFormatted());
			// Defaults are a music volume of 70 and pronoun index 2.
			Assert.Equal(70, Game.Settings.GetSettingInt(Settings.Id.MusicVolume));
			Assert.Equal(2, Game.Settings.GetSettingInt(Settings.Id.Pronoun));
			Assert.True(Directory.Exists(Path.Combine(DataPath, "Vix")));
			Assert.Equal("3", Game.State.SaveVersion);
			// The build version is also written into the crash-report metadata.
			Assert.Equal(("0.1.0", "0.1.0"), (Game.State.Version, CrashReportHandler.Metadata["build_version"]));
		}

		[Fact]
		public void ASecondGameDestroysItselfAndKeepsTheState()
		{
			Game first = Game.Instance;
			SaveState state = Game.State;
			// A second Game component destroys itself within a frame. The check uses == because
			// Unity's overloaded equality reports a destroyed object as null.
			var second = new GameObject("Game2").AddComponent<Game>();
			Frames(1);
			Assert.True(second == null);
			Assert.Same(first, Game.Instance);
			Assert.Same(state, Game.State);
		}

		[Fact]
		public void EachFrameSetsVsyncFrameRateAndPausesTime()
		{
			// High frame rate without vsync gives a 60 fps target and a vsync count of 0.
			Game.HiFrameRate = true;
			Game.Vsync = false;
			Frames(1);
			Assert.Equal(60, Application.targetFrameRate);
			Assert.Equal(0, QualitySettings.vSyncCount);

			// Pause is pressed through Rewired, and two frames are allowed for it to take effect.
			Rewired.ReInput.players.GetPlayer(0).SetButton("Pause", true);
			Frames(2);
			Assert.True(Game.Paused);
			Assert.Equal(0f, Time.timeScale);
			Assert.Equal(0f, Game.deltaTime);
			// Play time must not grow while paused.
			float played = Game.State.Playtime;
			Frames(3);
			Assert.Equal(played, Game.State.Playtime);

			Application.Quit();
			Assert.True(Game.IsApplicationQuitting);
		}

		[Fact]
		public void StaticHelpersReachTheirTargets()
		{
			// A comma is accepted as the decimal separator.
			Assert.Equal(2.5f, Game.FloatParse("2,5"));
			Game.State.SetToken(Game.TokenPreviousScene, "Village");
			Assert.Equal("Village", Game.PreviousScene);
			// Game days keep one decimal, rounded (1.26 → "1.3"). Play time drops its fraction
			// (75.9 → "75").
			Game.SetCrashReportTimes(1.26f, 75.9f);
			Assert.Equal("1.3", CrashReportHandler.Metadata["game_days"]);
			Assert.Equal("75", CrashReportHandler.Metadata["play_time"]);
			Assert.False(Game.Trigger("no_such_knot"));
			Story("=== hello ===\nHi\n-> END\n");
			Assert.True(Game.Trigger("hello"));
			UnityEngine.SceneManagement.SceneManager.Load(Loading.Menu);
			Frames();
			// The main menu's Wishlist button opens WishlistLink.
			Click(Object.FindObjectOfType<MainMenu>().transform.Find("Wishlist"));
			Assert.Contains(Game.WishlistLink, Application.OpenedURLs);
		}
	}
}
