/*
 * Drives the game one frame at a time to check four areas. Steam achievements and stats are
 * recorded only once Steam is initialised. Analytics events carry play time and game time. The
 * Ctrl+Shift+F11 debug menu and the debug keys change the game. F10 bug reports are posted over
 * HTTP. Keys holds a key set for exactly one frame, and Menu is the debug-menu chord built on it.
 * Listen opens a one-shot HTTP endpoint on a free loopback port, and Submit points the report
 * sender at it and pumps frames until sending ends.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Example;
using Steamworks;
using Unity.Cloud.UserReporting;
using UnityEngine;
using Xunit;

namespace Melnelin.Tests
{
	/// <summary>A19: Steam stats, analytics, the debug menu and bug reports, run on the engine loop.</summary>
	public class A19StatsTests : GameTest
	{
		/// <summary>Holds the keys down over one frame.</summary>
		private static void Keys(params KeyCode[] keys)
		{
			// All keys go down before the single frame and come up after it, so a chord such as
			// Ctrl+Shift+F11 is seen as held together during one update.
			foreach (KeyCode k in keys)
				Input.SetKey(k, true);
			Frames(1);
			foreach (KeyCode k in keys)
				Input.SetKey(k, false);
		}

		private static void Menu() => Keys(KeyCode.LeftControl, KeyCode.LeftShift, KeyCode.F11);

		[Fact]
		public void SteamStatsKeepASavePathPerUserAchievementsAndCounts()
		{
			// Steam must be marked as running and signed in before the scene starts, because the
			// save path is chosen from the signed-in user's ID at start-up.
			SteamManager.Initialized = true;
			SteamUser.SignedInUser = new CSteamID(7656);
			Story("=== fixed ===\n>>> ACHIEVEMENT FIRST_FIX");
			GameScene.Outdoors();
			Frames(1);
			// With Steam running, saves go to a folder named by the Steam ID, here DataPath/7656.
			Assert.Equal(Path.Combine(DataPath, "7656"), Game.SavePath);
			Game.Trigger("fixed");
			Frames(2);
			// The ink command names FIRST_FIX, and the recorded achievement carries an ACH_
			// prefix.
			Assert.Equal(new[] { "ACH_FIRST_FIX" }, SteamUserStats.Achievements);
			Game.Ambushes.AddLoot(false);
			Game.Ambushes.AddLoot(false);
			Assert.Equal(2, SteamUserStats.Stats["STAT_STASHES_LOOTED"]);
			// Three stores are expected in all: one for the achievement and two loot calls.
			Assert.Equal(3, SteamUserStats.StoreCount);
			// The reset buttons sit under the QUEST tab of the debug menu.
			Menu();
			GUILayout.Click("QUEST");
			GUILayout.Click("Reset Achievements");
			GUILayout.Click("Reset Steam Stats");
			Frames(1);
			Assert.Empty(SteamUserStats.Stats);
			Assert.Empty(SteamUserStats.Achievements);
		}

		[Fact]
		public void StatsWaitForSteamAndRejectUnknownNames()
		{
			// The second knot names an achievement that the stats table does not know.
			Story("=== fixed ===\n>>> ACHIEVEMENT FIRST_FIX\n=== odd ===\n>>> ACHIEVEMENT NO_SUCH");
			GameScene.Outdoors();
			Frames(1);
			// Without Steam the save folder falls back to DataPath/Vix.
			Assert.Equal(Path.Combine(DataPath, "Vix"), Game.SavePath);
			Game.Trigger("fixed");
			Frames(2);
			Game.Ambushes.AddLoot(false);
			// Nothing was recorded while Steam was off, and the earlier trigger and loot are not
			// replayed later.
			Assert.Empty(SteamUserStats.Achievements);
			Assert.Empty(SteamUserStats.Stats);
			// Unknown stat names throw an ArgumentException even while Steam is off.
			Assert.Throws<System.ArgumentException>(() => Game.Stats.AddStat("NO_SUCH"));
			SteamManager.Initialized = true;
			// SteamInit after the flag turns reporting on, so running the "odd" knot over the next
			// frames now throws on the unknown achievement.
			Game.Stats.SteamInit();
			Game.Trigger("odd");
			Assert.Throws<System.ArgumentException>(() => Frames(2));
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void TrackEventSendsPlayAndGameTimeWhenAnalyticsIsOnAndLogsAFailure(bool enabled)
		{
			Analytics.Enabled = enabled;
			Story("=== camp ===\n>>> TRACK_EVENT reached_camp");
			// The 30 frames give about one second of play time before the event. At one game hour
			// per real minute, that second moves the noon clock to about 12 + 1/60 ≈ 12.017,
			// inside the 12–12.02 range.
			Frames(30);
			Game.Trigger("camp");
			Frames(1);
			if (!enabled)
			{
				Assert.Empty(UnityEngine.Analytics.Analytics.Sent);
				return;
			}
			(string name, var data) = UnityEngine.Analytics.Analytics.Sent.Single();
			Assert.Equal("reached_camp", name);
			// The payload holds exactly these two keys, in this order.
			Assert.Equal(new[] { "PlayTime", "GameTime" }, data.Keys);
			Assert.InRange((float)data["PlayTime"], 1f, 1.1f);
			Assert.InRange((float)data["GameTime"], 12f, 12.02f);
			// With no save state, SendEvent must not throw. It sends nothing, so only the earlier
			// event stays in Sent.
			SaveState state = Game.State;
			Game.State = null;
			Game.Analytics.SendEvent("broken");
			Game.State = state;
			Assert.Single(UnityEngine.Analytics.Analytics.Sent);
		}

		[Fact]
		public void CtrlShiftF11OpensTheDebugMenuWhoseControlsChangeTheGame()
		{
			// The location has index 5 and the name Lake. The menu lists it as the button
			// "5_Lake".
			Location lake = GameScene.Location(5, "Lake");
			// The teleport target is the location's RadarPoint, so positions are compared only in
			// x and y.
			Transform radar = Make<RadarPoint>(lake.transform).transform;
			GameScene.Outdoors(lake);
			Frames(1);
			Menu();
			Assert.True(DebugMenu.Visible);
			Assert.Contains("GENERAL", GUILayout.Drawn);
			GUILayout.Click("Debug Keys");
			GUILayout.EnterText("World Seed", "42");
			GUILayout.Click("+1 DAY");
			Frames(1);
			Assert.True(DebugMenu.DEBUG_KEYS);
			Assert.Equal(42, Game.State.WorldSeed);
			Assert.Equal(1, Game.Time.Day);
			GUILayout.Click("5_Lake");
			Frames(1);
			// Choosing a location closes the menu and moves the player there.
			Assert.False(DebugMenu.Visible);
			Assert.Equal((Vector2)radar.position, (Vector2)Game.Player.transform.position);

			Menu();
			GUILayout.Click("QUEST");
			// The TOKENS field takes name=value, and SET applies it to the save state.
			GUILayout.EnterText("TOKENS: ", "found=3");
			GUILayout.Click("SET");
			GUILayout.Click("PIRATES");
			Frames(1);
			Assert.Equal("3", Game.State.GetToken("found"));
			// PIRATES raises the daily loot count to the pirate limit.
			Assert.Equal(Game.Ambushes.PirateDailyLimit, Game.State.DailyLootCount);
			Menu();
			GUILayout.Click("ITEMS");
			GUILayout.Click("bolt");
			Frames(1);
			// The ITEMS tab adds the clicked item, and the inventory holds nothing else.
			Assert.Equal("bolt", Game.State.inventory.Single().id);
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void DebugKeysHideTheGuiTeleportAndFastForwardOnlyWhenEnabled(bool on)
		{
			DebugMenu.DEBUG_KEYS = on;
			// An orthographic size of 9 gives a half-height of 9 units. On a 16:9 screen the
			// half-width is 9 × 16 / 9 = 16. So the mouse at the right edge (1920, 540) maps to
			// cam.x + 16 when U teleports the player.
			Game.Camera.WalkCamera.m_Lens.OrthographicSize = 9f;
			Frames(2);
			Vector3 cam = Game.Camera.SceneCamera.transform.position;
			// Shift+F12 toggles the GUI off, but only while debug keys are on.
			Keys(KeyCode.LeftShift, KeyCode.F12);
			Assert.Equal(!on, Game.SHOW_GUI);
			Input.mousePosition = new Vector3(1920f, 540f, 0f);
			Keys(KeyCode.U);
			Assert.Equal(on ? cam.x + 16f : cam.x, Game.Player.transform.position.x, 3);
			// Holding Left Control for a frame sets the time scale to 10 with debug keys on.
			// Otherwise it stays at 1.
			Keys(KeyCode.LeftControl);
			Assert.Equal(on ? 10f : 1f, Time.timeScale);
		}

		[Fact]
		public void DebugMenuNeedsDebugEnabledAndKeysIdleWhileAReportFormShows()
		{
			// With DEBUG_ENABLED off the chord must not open the menu, even though DEBUG_KEYS is
			// on.
			DebugMenu.DEBUG_ENABLED = false;
			DebugMenu.DEBUG_KEYS = true;
			Frames(2);
			Menu();
			Assert.False(DebugMenu.Visible);
			Vector3 at = Game.Player.transform.position;
			DebugMenu.REPORT_ENABLED = true;
			// F10 opens the report form. While the form shows, U must not move the player.
			Keys(KeyCode.F10);
			Input.mousePosition = Vector3.zero;
			Keys(KeyCode.U);
			Assert.Equal(at, Game.Player.transform.position);
		}

		/// <summary>A listener on 127.0.0.1 that answers one request with <paramref name="status"/>; the task gives the body.</summary>
		private static Task<string> Listen(int status, out string url, out HttpListener http)
		{
			// Binding port 0 lets the OS pick a free port. The probe is stopped so that
			// HttpListener can take the same port.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			// HttpListener prefixes must end with a slash.
			url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/report/";
			probe.Stop();
			http = new HttpListener();
			http.Prefixes.Add(url);
			http.Start();
			// The continuation runs when the single request arrives. It reads the body, sets the
			// status, and closes the response, which sends it back to the game.
			return http.GetContextAsync().ContinueWith(t =>
			{
				string body = new StreamReader(t.Result.Request.InputStream).ReadToEnd();
				t.Result.Response.StatusCode = status;
				t.Result.Response.Close();
				return body;
			});
		}

		/// <summary>Submits the report form and runs frames until the sending reports back.</summary>
		private static void Submit(string url)
		{
			// This sets the private Url of the scene's GithubAPI component so that the report goes
			// to the local listener.
			Set(GameScene.Get<GithubAPI>(Game.Instance, "_GithubAPI"), "Url", url);
			Game.Report.SubmitUserReport();
			// The loop waits at most 500 rounds of a 10 ms sleep and one frame each. The sleep
			// gives the HTTP thread time to answer, and the frames let the game see the reply and
			// go back to None.
			for (int i = 0; i < 500 && Game.Report.State != UserReportingState.None; i++)
			{
				System.Threading.Thread.Sleep(10);
				Frames(1);
			}
			Assert.Equal(UserReportingState.None, Game.Report.State);
		}

		/// <summary>
		/// Attachments hold their bytes as base64 text.
		/// </summary>
		private static byte[] Data(UserReportAttachment a) => System.Convert.FromBase64String(a.DataBase64);

		[Fact]
		public void F10FilesAReportWithTheSaveAndTheGzippedLogAndPostsIt()
		{
			DebugMenu.REPORT_ENABLED = true;
			// The log is written where the report reads it, under DataPath.
			File.WriteAllText(Path.Combine(DataPath, "Player.log"), "line one\nline two");
			Game.State.SetToken("found", "3");
			Task<string> body = Listen(200, out string url, out HttpListener http);
			Frames(1);
			Keys(KeyCode.F10);
			Assert.Equal(UserReportingState.ShowingForm, Game.Report.State);
			UserReportAttachment[] a = Game.Report.CurrentUserReport.Attachments.ToArray();
			// The save comes first, then the compressed log.
			Assert.Equal(new[] { "savedata.json", "Player.zip" }, a.Select(x => x.FileName));
			// The save attachment is UTF-8 JSON whose tokens object holds the token set above.
			Assert.Equal("3", Newtonsoft.Json.Linq.JObject.Parse(System.Text.Encoding.UTF8.GetString(Data(a[0])))["tokens"]["found"]);
			// Player.zip holds a plain gzip stream, not a zip archive.
			using (var gz = new GZipStream(new MemoryStream(Data(a[1])), CompressionMode.Decompress))
				Assert.Equal("line one\nline two", new StreamReader(gz).ReadToEnd());
			Submit(url);
			http.Close();
			Assert.True(Game.Report.LastSendSucceeded);
			var sent = Newtonsoft.Json.Linq.JObject.Parse(body.Result);
			Assert.StartsWith("User report", (string)sent["title"]);
			// The posted JSON carries the same attachments, by file name, in the same order.
			Assert.Equal(new[] { "savedata.json", "Player.zip" }, sent["attachments"].Select(x => (string)x["FileName"]));
		}

		[Fact]
		public void AFailedPostIsReported()
		{
			DebugMenu.REPORT_ENABLED = true;
			// The server answers 500, so the post fails even though the body arrives.
			Task<string> body = Listen(500, out string url, out HttpListener http);
			Frames(1);
			Keys(KeyCode.F10);
			Submit(url);
			http.Close();
			Assert.NotEmpty(body.Result);
			Assert.False(Game.Report.LastSendSucceeded);
		}

		[Fact]
		public void F10NeedsReportingAndAnIdleFormAndSkipsAMissingLog()
		{
			Frames(1);
			// F10 does nothing while reporting is off, and the form state stays None.
			Keys(KeyCode.F10);
			Assert.Equal(UserReportingState.None, Game.Report.State);
			DebugMenu.REPORT_ENABLED = true;
			Keys(KeyCode.F10);
			UserReport report = Game.Report.CurrentUserReport;
			// No Player.log was written, so the log attachment is left out and only the save is
			// attached.
			Assert.Equal(new[] { "savedata.json" }, report.Attachments.Select(x => x.FileName));
			// A second F10 while the form is up keeps the same report and adds no attachments.
			Keys(KeyCode.F10);
			Assert.Same(report, Game.Report.CurrentUserReport);
			Assert.Single(report.Attachments);
		}
	}
}
