/*
 * Runs the game on its engine loop and checks the clock, daylight grading, glow plants, bed sleep,
 * dream tapes and camping. Each test sets state directly, mostly as tokens on Game.State or as the
 * clock hour, then advances frames and asserts on tokens, scenes, rooms and positions. Seconds
 * converts a wait into frames at 30 per second. Hours sets the clock and lets one frame pass.
 * Press holds a Rewired button for a single frame. Pitch builds on these to use a bedroll and
 * confirm a camp spot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Example;
using UnityEngine;
using UnityEngine.CrashReportHandler;
using UnityEngine.SceneManagement;
using Xunit;

namespace Melnelin.Tests
{
	/// <summary>A5: time, sleep and camping, run on the engine loop.</summary>
	public class A5TimeTests : GameTest
	{
		/// <summary>
		/// Reads the message window's private option list by field name through GameScene.Get, so a
		/// test sees the choices as built, whether or not they are drawn.
		/// </summary>
		private static List<UIMessage.Option> Options => GameScene.Get<List<UIMessage.Option>>(Game.UI.Message, "_options");

		/// <summary>
		/// Joins the texts with bare commas, so one string such as "Sleep till morning,Never mind"
		/// checks the order and the count together.
		/// </summary>
		private static string OptionTexts => string.Join(",", Options.Select(o => o.text));

		/// <summary>Opens the bag unless it shows, picks the item up and drags it to the top of the screen.</summary>
		/// <summary>Uses a bedroll from the bag.</summary>
		private static void Bedroll()
		{
			// The item has to be in the inventory first, because FromBag picks it out of the bag.
			Game.Player.AddItem("bedroll", false);
			FromBag("bedroll");
		}

		/// <summary>
		/// Rounds up so a wait is never shorter than asked. For example 1.5 s gives 45 frames and
		/// 2.5 s gives 75.
		/// </summary>
		private static void Seconds(float s) => Frames((int)Math.Ceiling(s * 30f));

		/// <summary>
		/// Hides the base Press. The button is down for exactly one frame and is then released, so
		/// the game sees one press and not a held button.
		/// </summary>
		private new static void Press(string action)
		{
			Rewired.Player input = Rewired.ReInput.players.GetPlayer(0);
			input.SetButton(action, true);
			Frames();
			input.SetButton(action, false);
		}

		private static Camp Pitch(Vector2 at)
		{
			// The first frame lets the room settle before the teleport and the bedroll.
			Frames();
			Game.Player.Teleport(at);
			Bedroll();
			// Action confirms the spot the bedroll offered, and the 45 frames after it give the
			// camp time to appear. FindObjectOfType returns null if no camp was made.
			Press("Action");
			Seconds(1.5f);
			return UnityEngine.Object.FindObjectOfType<Camp>();
		}

		private static void Hours(float h)
		{
			// The hour is absolute and keeps counting past 24 across days, so 52.25 is 04:15 on a
			// later day. The frame that follows lets time-driven objects react to it.
			Game.State.Time = h;
			Frames();
		}

		[Fact]
		public void ClockRunsAMinuteASecondSetsThePeriodTokensAndStops()
		{
			// One frame here is 1/1800 of an hour, since a second is a game minute at 30 frames.
			// Hours leaves the clock at 34 − 0.5/1800, still morning, and the next frame crosses
			// 34 (10:00) into day. Day is 1 at hour 34.
			Hours(34f - 1.5f / 1800f);
			Assert.True(Game.State.HasToken("morning"));
			Frames();
			Assert.False(Game.State.HasToken("morning"));
			Assert.True(Game.State.HasToken("day"));
			Assert.Equal("10:00", Game.Time.GetTimeFormatted());
			Assert.Equal(1, Game.Time.Day);

			float t = Game.State.Time;
			// The timestop token freezes the clock.
			Game.State.SetToken("timestop");
			Frames(3);
			Assert.Equal(t, Game.State.Time);
			Game.State.RemoveToken("timestop");
			// Disabled controls also hold the clock for the whole 3 s.
			Game.Player.ControlsEnabled = false;
			Seconds(3f);
			Assert.Equal(t, Game.State.Time);
			// Crash metadata reports elapsed days to one decimal: 34 h / 24 ≈ 1.42 gives "1.4".
			Assert.Equal("1.4", CrashReportHandler.Metadata["game_days"]);
		}

		[Theory]
		[InlineData(3.99f, GameTime.Period.NIGHT, "03:59")]
		[InlineData(4f, GameTime.Period.MORNING, "04:00")]
		[InlineData(15.5f, GameTime.Period.DAY, "15:30")]
		[InlineData(16f, GameTime.Period.EVENING, "16:00")]
		[InlineData(22f, GameTime.Period.NIGHT, "22:00")]
		[InlineData(52.25f, GameTime.Period.MORNING, "04:15")]
		public void PeriodsAndHoursWrapPastMidnight(float time, GameTime.Period period, string clock)
		{
			// No frame passes here, so the period and the clock text are read straight from the
			// stored hour. 3.99 shows 03:59 because 0.99 h is 59.4 minutes.
			Game.State.Time = time;
			Assert.Equal(period, Game.Time.currentPeriod);
			Assert.Equal(clock, Game.Time.GetTimeFormatted());
		}

		[Theory]
		[InlineData(20f, 8f, 32f)]
		[InlineData(5f, 8f, 8f)]
		[InlineData(30f, 2f, 50f)]
		public void JumpToHoursGoesToTheNextOccurrence(float from, float hours, float expected)
		{
			Game.State.Time = from;
			// The target is the next occurrence of the hour. From 20 to 8 gives 32 (next day),
			// from 5 to 8 stays the same day, and from 30 (06:00) to 2 gives 50.
			Game.Time.jumpToHours(hours);
			Assert.Equal(expected, Game.State.Time, 3);
		}

		[Theory]
		[InlineData(20f, GameTime.Period.MORNING, 28f)]
		[InlineData(2f, GameTime.Period.MORNING, 4f)]
		[InlineData(5f, GameTime.Period.EVENING, 16f)]
		[InlineData(5f, GameTime.Period.MORNING, 28f)]
		[InlineData(26f, GameTime.Period.NIGHT, 46f)]
		public void JumpToPeriodGoesToItsNextStart(float from, GameTime.Period period, float expected)
		{
			Game.State.Time = from;
			// If the clock is already inside the period, the jump goes to that period's next
			// start. From 5 (morning) to MORNING gives 28, not 4, and from 26 (night) to NIGHT
			// gives 46.
			Game.Time.jumpToPeriod(period);
			Assert.Equal(expected, Game.State.Time, 3);
		}

		[Fact]
		public void DelayedJumpWithInstantDaylightAndAddTime()
		{
			Daylight daylight = GameScene.Daylight(Game.CurrentRoom);
			Hours(12f);
			// Delays the jump by 1 s with the instant-daylight flag. After 0.5 s the daylight
			// still shows DAY. After 1.1 s the clock is at 16 and the evening grade is fully
			// applied at once, with progress 1.
			Game.Time.jumpToPeriod(GameTime.Period.EVENING, 1f, true);
			Seconds(0.5f);
			Assert.Equal(GameTime.Period.DAY, daylight.CurrentPeriod);
			Seconds(0.6f);
			Assert.Equal(16f, Game.State.Time, 2);
			Assert.Equal(GameTime.Period.EVENING, daylight.CurrentPeriod);
			Assert.Equal(1f, daylight.TransitionProgress);
			Assert.Equal(0.3f, Game.Camera.ColorGradingEffect.Current._Midtones.r, 3);

			// addTime adds hours to the current time: 16 + 30 = 46.
			Game.Time.addTime(30f);
			Assert.Equal(46f, Game.State.Time, 2);
		}

		[Fact]
		public void DaylightBlendsTheGradeOverFifteenSecondsAndLightsTheRoom()
		{
			Daylight daylight = GameScene.Daylight(Game.CurrentRoom);
			// The clock is frozen so the set hours stay in one period while the blend runs.
			Game.State.SetToken("timestop");
			Hours(12f);
			// At noon the day grade comes from m_PeriodColors[1]. The sun's x angle reads back as
			// 297.5, hence the −360.
			Assert.Same(daylight.m_PeriodColors[1], daylight.CurrentColorGrade);
			Assert.Equal(new Color(1f, 1f, 1f, 1f), daylight.AmbientColor);
			Assert.Equal(0f, daylight.SunAzimuthContainer.localEulerAngles.z, 2);
			Assert.Equal(-62.5f, daylight.SunZenithContainer.localEulerAngles.x - 360f, 2);
			Material shadows = GameScene.Get<Material>(Game.Camera.ShadowsCamera.GetComponent<ShadowCameraPostprocess>(), "_material");
			Assert.Equal(new Color(0f, 0f, 0.5f, 1f), shadows.GetColor("_ShadowColor"));

			Hours(18f);
			// Entering evening starts from the transition grade m_TransitionColors[2] and swings
			// the sun azimuth to 270. The period grade m_PeriodColors[2] is in place by 7 s, and
			// progress reaches 1 by 15 s.
			Assert.Same(daylight.m_TransitionColors[2], daylight.CurrentColorGrade);
			Assert.Equal(270f, daylight.SunAzimuthContainer.localEulerAngles.z, 2);
			Seconds(7f);
			Assert.Same(daylight.m_PeriodColors[2], daylight.CurrentColorGrade);
			Seconds(8f);
			Assert.Equal(1f, daylight.TransitionProgress);
			Assert.Equal(0.3f, Game.Camera.ColorGradingEffect.Current._Midtones.r, 3);
		}

		[Fact]
		public void DaylightFixedHoursAndGradeOverrideTheClock()
		{
			Daylight daylight = GameScene.Daylight(Game.CurrentRoom);
			// FixedHours is set by field name, and the daylight then follows 23:00, which is
			// night, while the clock says noon.
			GameScene.Set(daylight, "FixedHours", 23f);
			Hours(12f);
			Seconds(16f);
			Assert.Equal(GameTime.Period.NIGHT, daylight.CurrentPeriod);
			Assert.Equal(1f, daylight.TransitionProgress);
			Assert.Same(daylight.m_PeriodColors[3], daylight.CurrentColorGrade);

			ColorGradeConfig fixedGrade = daylight.m_PeriodColors[0];
			// A fixed grade wins over the period grade within one frame.
			GameScene.Set(daylight, "FixedColorGrade", fixedGrade);
			Frames();
			Assert.Same(fixedGrade, daylight.CurrentColorGrade);
		}

		[Fact]
		public void ColorGradeProviderAppliesItsGradeEachFrame()
		{
			var config = Make<ColorGradeConfig>();
			config._Hilights = Color.red;
			config.gameObject.AddComponent<ColorGradeProvider>();
			Frames();
			Assert.Equal(Color.red, Game.Camera.ColorGradingEffect.Current._Hilights);
			// Another grade applied directly is overwritten on the next frame, because the
			// provider reapplies its own config every frame.
			Game.Camera.ColorGradingEffect.applyColorGrading(Make<ColorGradeConfig>(), 0f);
			Frames();
			Assert.Equal(Color.red, Game.Camera.ColorGradingEffect.Current._Hilights);
		}

		[Fact]
		public void GlowPlantGlowsAtNightAndSparksOnABumpWithACooldown()
		{
			var plant = Make<GlowPlant>(Game.CurrentRoom.transform);
			plant.transform.position = new Vector3(10f, 0f, 0f);
			var glow = Make<SpriteRenderer>(plant.transform);
			glow.gameObject.layer = LayerMask.NameToLayer("LightAdditive");
			// An alpha of 0.8 is the glow's full strength. The test expects 0 by day and 0.8 again
			// after 5 s of night.
			glow.color = new Color(1f, 1f, 1f, 0.8f);
			Make<BoxCollider2D>(plant.transform);
			Game.State.SetToken("timestop");
			Hours(12f);
			Assert.Equal(0f, glow.color.a, 3);
			Hours(23f);
			Seconds(5f);
			Assert.Equal(0.8f, glow.color.a, 3);

			// Standing on the plant counts as a bump and spawns one particle child. Five seconds
			// later the glow is at 0.16.
			Game.Player.Teleport(new Vector2(10f, 0f));
			Frames(2);
			Assert.Single(plant.transform.Cast<Transform>(), t => t.name.StartsWith("GlowplantParticles"));
			Seconds(5f);
			Assert.Equal(0.16f, glow.color.a, 3);
			// Leaving and coming back within the cooldown must not spawn a second particle child,
			// so the Single check still holds.
			Game.Player.Teleport(Vector2.zero);
			Frames(2);
			Game.Player.Teleport(new Vector2(10f, 0f));
			Frames(2);
			Assert.Single(plant.transform.Cast<Transform>(), t => t.name.StartsWith("GlowplantParticles"));
		}

		[Theory]
		[InlineData(20f, false, false, false, false, "Sleep till morning,Never mind")]
		[InlineData(12f, false, false, false, true, "Sleep till evening,Never mind")]
		[InlineData(12f, false, false, false, false, "Never mind")]
		[InlineData(20f, true, true, false, false, "Play a dream tape,Never mind")]
		[InlineData(20f, false, true, true, false, "Sleep till morning,Never mind")]
		public void BedOffersSleepByPeriodNotInSpaceAndTapesUnlessDisabled(float hours, bool space, bool tapes, bool tapesDisabled, bool daySleep, string options)
		{
			// The bed is built with the tapes and daySleep flags from the row. At night the sleep
			// choice is offered. By day it needs daySleep. In space tapes replace sleep, and the
			// tapesDisabled token turns tapes off again.
			Bed bed = GameScene.Bed(Game.CurrentRoom.transform, tapes, daySleep);
			Game.CurrentRoom.Space = space;
			if (tapesDisabled)
				Game.State.SetToken("tapesDisabled");
			Hours(hours);
			ActOn(bed);
			Assert.Equal(options, OptionTexts);
		}

		[Fact]
		public void SleepingInBedReloadsTheRoomAtTheNextMorning()
		{
			Bed bed = GameScene.Bed(Game.CurrentRoom.transform);
			bed.transform.position = new Vector3(2f, 3f);
			Knots("enter_bed", "chill_start");
			Hours(20f);
			ActOn(bed);
			Choose("Sleep till morning");
			// Within two frames enter_bed runs, the sleeping sprite and sleep effect show, and
			// controls are off.
			Frames(2);
			Assert.True(Ran("enter_bed"));
			Assert.True(bed.PlayerSleepingSprite.activeSelf);
			Assert.True(Game.Camera.SleepEffect.activeSelf);
			Assert.False(Game.Player.ControlsEnabled);
			Seconds(8f);
			Assert.True(Ran("chill_start"));
			Seconds(2.5f);
			// After about 10.5 s sleepUntil is "0" for a sleep till morning. The camp test shows
			// "2" for evening.
			Assert.Equal("0", Game.State.GetToken("sleepUntil"));
			RoomList before = Game.RoomList;
			Seconds(4f);
			// A new RoomList means the room was reloaded. The player comes back at the bed's
			// position, the clock is at 28 (next morning start) and the token is gone.
			Assert.NotSame(before, Game.RoomList);
			Assert.Equal("Room", Game.CurrentRoom.name);
			Assert.Equal(new Vector3(2f, 3f, 0f), Game.Player.transform.position);
			Assert.Equal(28f, Game.State.Time, 1);
			Assert.False(Game.State.HasToken("sleepUntil"));
		}

		[Fact]
		public void SleepTriggerReplacesTheSleep()
		{
			Bed bed = GameScene.Bed(Game.CurrentRoom.transform);
			Knots("custom_wake", "chill_start");
			// The sleepTrigger token names a knot that runs instead of the normal sleep. No
			// chill_start runs, no sleepUntil is set and no reload happens, which the same
			// RoomList shows.
			Game.State.SetToken("sleepTrigger", "custom_wake");
			Hours(20f);
			ActOn(bed);
			Choose("Sleep till morning");
			RoomList before = Game.RoomList;
			Seconds(14f);
			Assert.True(Ran("custom_wake"));
			Assert.False(Ran("chill_start"));
			Assert.False(Game.State.HasToken("sleepUntil"));
			Assert.Same(before, Game.RoomList);
		}

		[Fact]
		public void WakeUpJumpsToTheSleptPeriodAndTriggersTheWakeUpAndTapeExit()
		{
			Knots("wake_knot", "exit_tape_dream");
			Hours(20f);
			Game.State.SetToken("sleepUntil", "0");
			Game.State.SetToken("triggerWakeUp", "wake_knot");
			Game.State.SetToken("justPlayedTape", "tape_dream");
			// The room switch acts on the wake tokens at once. The time jumps from 20 to 28 and
			// justPlayedTape is cleared before any frame. The "exit_" knot for the tape and the
			// triggerWakeUp knot run within two frames.
			Game.RoomList.SwitchRoom(Game.CurrentRoom);
			Assert.Equal(28f, Game.State.Time, 2);
			Assert.False(Game.State.HasToken("justPlayedTape"));
			Frames(2);
			Assert.True(Ran("exit_tape_dream"));
			Assert.True(Ran("wake_knot"));
		}

		[Fact]
		public void DreamTapeLoadsItsSceneAndStoppingItReturnsToTheBed()
		{
			Bed bed = GameScene.Bed(Game.CurrentRoom.transform, tapes: true);
			bed.transform.position = new Vector3(2f, 1f);
			Game.Player.AddItem("tape_dream", false);
			// A tape played to its end before: its dream can be left.
			Game.State.SetToken("tape_dreamFinished");
			string scene = SceneManager.GetActiveScene().name;
			Hours(20f);
			ActOn(bed);
			Choose("Play a dream tape");
			FromBag("tape_dream");
			Choose("Play");
			Frames(2);
			// dreamState is JSON holding the room and the player's position, so the dream can
			// return there.
			var dream = Newtonsoft.Json.JsonConvert.DeserializeObject<DreamState>(Game.State.GetToken("dreamState"));
			Assert.Equal("Room", dream.RoomName);
			Assert.Equal(2f, dream.CharacterPosition.X);
			Assert.Equal("tape_dream", Game.State.GetToken("playingTape"));
			Assert.True(Game.State.HasToken("playingtape_dream"));
			Assert.True(bed.PlayerTapingSprite.activeSelf);
			Seconds(8f);
			// Eight seconds after Play the Dream scene is active with Hall as its room.
			Assert.Equal("Dream", SceneManager.GetActiveScene().name);
			Assert.Equal("Hall", Game.CurrentRoom.name);
			Assert.True(Game.RoomList.IsDreamTapePlaying);

			Press(GameInput.QuitDream);
			Choose("Wake up");
			Frames(2);
			// Waking clears the playing and dreamState tokens at once. After 8 s the player is
			// back in the first scene at the bed's position.
			Assert.True(Game.State.HasToken("tape_dreamFinished"));
			Assert.False(Game.State.HasToken("playingTape"));
			Assert.False(Game.State.HasToken("dreamState"));
			Seconds(8f);
			Assert.Equal(scene, SceneManager.GetActiveScene().name);
			Assert.Equal("Room", Game.CurrentRoom.name);
			Assert.Equal(new Vector3(2f, 1f, 0f), Game.Player.transform.position);
			Assert.False(Game.State.HasToken("justPlayedTape"));
		}

		[Fact]
		public void StopDreamFallsBackToTheLegacyPosition()
		{
			Game.State.SetToken("playingTape", "tape_dream");
			// This older dreamState form stores the spot under "position" with lowercase x and y.
			// StopDream still reads it, as the Station Hall arrival at 3,4 shows.
			Game.State.SetToken("dreamState", "{\"SceneName\":\"Station\",\"RoomName\":\"Hall\",\"position\":{\"x\":3.0,\"y\":4.0}}");
			Bed.StopDream();
			Seconds(8f);
			Assert.Equal("Station", SceneManager.GetActiveScene().name);
			Assert.Equal("Hall", Game.CurrentRoom.name);
			Assert.Equal(new Vector3(3f, 4f, 0f), Game.Player.transform.position);
		}

		[Fact]
		public void CampIsPitchedAtTheConfirmedAreaAndItsSleepMarksTheCamp()
		{
			Knots("camp_start");
			Hours(12f);
			Camp camp = Pitch(new Vector2(4f, 2f));
			Assert.Equal(new Vector3(4f, 2f, 0f), camp.transform.position);
			Assert.True(Game.State.HasToken("camping"));
			Assert.True(Ran("camp_start"));
			Assert.Same(camp, Game.Player.CurrentCamp);
			Press("Action");
			Seconds(1f);
			// At noon the camp offers sleep till evening plus Pack up.
			Assert.Equal("Sleep till evening,Pack up,Never mind", OptionTexts);
			Choose("Sleep till evening");
			Seconds(10.5f);
			// campSleep stores the camp's position as JSON with string coordinates.
			Assert.Equal("{\"x\":\"4\",\"y\":\"2\"}", Game.State.GetToken("campSleep"));
			Assert.Equal("2", Game.State.GetToken("sleepUntil"));
		}

		[Theory]
		[InlineData("space", "camp_in_space")]
		[InlineData("floor", "camp_inside")]
		[InlineData("campDisabled", "camp_disabled")]
		public void CampIsRefusedInSpaceIndoorsAndWhenDisabled(string where, string trigger)
		{
			Knots(trigger);
			// Each row sets up one reason for refusal. The floor is placed at the origin, around
			// the player.
			Game.CurrentRoom.Space = where == "space";
			if (where == "floor")
				GameScene.Floor(Game.CurrentRoom.transform, Vector2.zero, new Vector2(4f, 4f));
			if (where == "campDisabled")
				Game.State.SetToken(where);
			// Five frames let the floor and tokens take effect before the bedroll is used.
			Frames(5);
			Bedroll();
			Assert.True(Ran(trigger));
			// A refusal runs its knot and never shows the area selector.
			Assert.False(Game.UI.AreaSelector.gameObject.activeSelf);
		}

		[Theory]
		[InlineData("1", false, true, "Trader", "0")]
		[InlineData(null, false, true, "Stranger", "1")]
		[InlineData("1", true, true, null, "1")]
		[InlineData("1", false, false, null, "1")]
		public void CampWakeUpRebuildsTheCampWithTheNextEncounter(string index, bool encountersOff, bool outdoors, string encounter, string next)
		{
			Knots("camp_wakeup", "wake_knot");
			Frames();
			// Giving the room a MapGrid, even an inactive one, is what makes it outdoors in these
			// rows.
			if (outdoors)
			{
				var grid = new GameObject("Grid");
				grid.SetActive(false);
				Game.CurrentRoom.Grid = grid.AddComponent<MapGrid>();
			}
			Game.State.SetToken("campSleep", "{\"x\":\"3\",\"y\":\"1\"}");
			// A null index stores no value. In the rows, "1" brings the Trader and leaves "0", and
			// null brings the Stranger and leaves "1". Encounters off, or an indoor room, bring
			// none.
			Game.State.SetToken("campEncounter", index);
			Game.State.SetToken("triggerWakeUp", "wake_knot");
			if (encountersOff)
				Game.State.SetToken("campEncountersOff");
			// Switching rooms with campSleep set rebuilds the camp at the stored 3,1 and puts the
			// player there.
			Game.RoomList.SwitchRoom(Game.CurrentRoom);
			Frames();
			Camp camp = UnityEngine.Object.FindObjectOfType<Camp>();
			Assert.Equal(new Vector3(3f, 1f, 0f), camp.transform.position);
			Assert.Equal(new Vector3(3f, 1f, 0f), Game.Player.transform.position);
			// A missing token compares as "1".
			Assert.Equal(next, Game.State.GetToken("campEncounter") ?? "1");
			// Takes the first spawned child under the encounter points and strips the clone
			// suffix, or yields null when there is none.
			Assert.Equal(encounter, camp.EncounterPoints.SelectMany(p => p.Cast<Transform>()).FirstOrDefault()?.name.Replace("(Clone)", ""));
			Assert.False(Game.Player.ControlsEnabled);
			Seconds(2.5f);
			Assert.True(Ran("camp_wakeup"));
			Assert.True(Ran("wake_knot"));
			Assert.False(Game.State.HasToken("campSleep"));
			Assert.True(Game.Player.ControlsEnabled);
		}

		[Fact]
		public void PackUpTokenFoldsTheCamp()
		{
			Camp camp = Pitch(Vector2.zero);
			// The knot only sets the packUpCamp token, so the camp must react to the token itself.
			Story("=== pack ===\n~ set(\"packUpCamp\", 1)", "pack");
			Game.Trigger("pack");
			Frames(2);
			Assert.False(Game.Player.ControlsEnabled);
			Seconds(2f);
			Assert.False(Game.State.HasToken("camping"));
			Assert.False(Game.State.HasToken("packUpCamp"));
			Assert.True(Game.Player.ControlsEnabled);
			Frames();
			// Unity's == null is true for a destroyed object, so this checks that the camp was
			// removed a frame after folding.
			Assert.True(camp == null);
		}
	}
}
