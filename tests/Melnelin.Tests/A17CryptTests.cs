/*
 * Tests the crypt scene: lines and sprites that drift in, taken from the game's own text and art,
 * alien messages laid out as words the player must touch, and the alien-talk story step that waits
 * on those words. Every test builds the scene through Crypt, which seeds Unity's random generator
 * with 7 first, so layouts and picks repeat from run to run.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

namespace Melnelin.Tests
{
	/// <summary>A17: the crypt scenes, run on the engine loop.</summary>
	public class A17CryptTests : GameTest
	{
		private static T Get<T>(object target, string field) => Example.GameScene.Get<T>(target, field);

		/// <summary>
		/// Seeds the generator before building so the scene's random choices are the same each run;
		/// completed names the story knot that the last test expects to run after a finished
		/// message, or null.
		/// </summary>
		private static CryptScene Crypt(string completed = null)
		{
			UnityEngine.Random.InitState(7);
			return Example.GameScene.Crypt(Game.CurrentRoom.transform, completed);
		}

		private static CryptWord[] Words(CryptScene crypt) => crypt.GetComponentsInChildren<CryptWord>();

		[Fact]
		public void CryptDriftsLinesAndSpritesFromTheGameAndRunsItsTrigger()
		{
			Frames(1);
			Game.State.AddLogMessage("Tin", "*Hello* there");
			Game.State.AddTask("Find the key", "key");
			Game.State.SetToken("AlienTalkTrigger", "crypt_intro");
			Story("=== crypt_intro\nVoices\n");
			CryptScene crypt = Crypt();
			Frames(1);
			// Drifting lines are the TMP texts that are not message words; the test expects 30 of
			// them.
			TMP_Text[] lines = crypt.GetComponentsInChildren<TMP_Text>().Where(t => !t.GetComponent<CryptWord>()).ToArray();
			Assert.Equal(30, lines.Length);
			// Allowed line texts: each data point's content with asterisks removed and cut to its
			// first 20 characters, plus the log line and the task added above.
			string[] sources = Game.Data.Data.Points.Select(p => p.GetContent()?.Replace("*", "")).Where(c => !string.IsNullOrEmpty(c)).Select(c => c.Substring(0, Math.Min(20, c.Length))).Concat(new[] { "Hello there", "Find the key" }).ToArray();
			Assert.All(lines, l => Assert.Contains(l.text, sources));
			// The knot named by the AlienTalkTrigger token, crypt_intro, ran as the scene started.
			Assert.Equal("Voices", Game.UI.Message.TextType.m_TMTextField.text);
			Frames(16);
			SpriteRenderer[] sprites = crypt.GetComponentsInChildren<SpriteRenderer>();
			Assert.Single(sprites);
			Assert.Contains(sprites[0].sprite, Game.Data.Data.Items.Select(x => x.FirstSprite).Concat(Game.IconData.Faces.SelectMany(f => f.Sprites)));
			Frames(240);
			// After 240 more frames every first-wave line has been destroyed, which Unity's
			// overloaded bool test reads as false, while 7 to 9 sprites are out.
			Assert.DoesNotContain(lines, l => l);
			Assert.InRange(crypt.GetComponentsInChildren<SpriteRenderer>().Length, 7, 9);
		}

		[Fact]
		public void AMessageSpreadsItsWordsOverTheThreeByThreeGrid()
		{
			Frames(1);
			CryptScene crypt = Crypt();
			crypt.ShowMessage("we are the old ones who sleep below sand", null);
			CryptMessage message = crypt.GetComponentInChildren<CryptMessage>();
			// The grid is a 35-unit square centred on the message: start is its lower-left corner
			// and one cell step is 35 / 3, about 11.67 units.
			Vector2 start = (Vector2)message.transform.position - new Vector2(17.5f, 17.5f), cell = new Vector2(35f, 35f) / 3f;
			var cells = Words(crypt).Select(w =>
			{
				// Rounds each word's offset from the corner to whole grid steps and requires the
				// word within 2.9 units of that grid point; nine distinct points then means one
				// word in each.
				Vector2 at = ((Vector2)w.transform.position - start) / cell;
				Vector2Int c = new Vector2Int(Mathf.RoundToInt(at.x), Mathf.RoundToInt(at.y));
				Assert.InRange(((Vector2)w.transform.position - (start + c * cell)).magnitude, 0f, 2.9f);
				return c;
			}).ToList();
			Assert.Equal(9, cells.Distinct().Count());
			Assert.Equal("we are the old ones who sleep below sand", string.Join(" ", Words(crypt).Select(w => w.Word)));
			crypt.ShowMessage("one two three four five six seven eight nine ten", null);
			message = crypt.GetComponentsInChildren<CryptMessage>().Last();
			var ten = Get<System.Collections.Generic.List<CryptWord>>(message, "_words");
			// With ten words the private list keeps all of them in order, and every one lies
			// within 25 units of the message centre.
			Assert.Equal(("one two three four five six seven eight nine ten", 10), (string.Join(" ", ten.Select(w => w.Word)), ten.Count(w => ((Vector2)(w.transform.position - message.transform.position)).magnitude < 25f)));
		}

		[Fact]
		public void AWordShowsScrambledLettersUntilThePlayerTouchesIt()
		{
			Frames(1);
			CryptScene crypt = Crypt();
			crypt.ShowMessage("sand", null);
			CryptWord word = Words(crypt)[0];
			TMP_Text text = word.GetComponent<TMP_Text>();
			Frames(2);
			string first = text.text;
			Frames(2);
			Assert.StartsWith("<mspace=0.9em>", first);
			// After the monospace tag the text has as many letters as the word, 4, and it changes
			// between frames until touched.
			Assert.Equal(4, first.Length - "<mspace=0.9em>".Length);
			Assert.NotEqual(first, text.text);
			Assert.False(word.Revealed);
			// Touching the word reveals it, turns off its collider, shows its particles and plays
			// a laugh sound; 60 frames later the real word is written out.
			Game.Player.Teleport(word.transform.position);
			Frames(2);
			Assert.True(word.Revealed);
			Assert.False(word.GetComponent<BoxCollider2D>().enabled);
			Assert.True(Get<GameObject>(word, "RevealParticles").activeSelf);
			Assert.Contains(FMODUnity.RuntimeManager.Played, p => p.Path == "event:/ui/sfx/hahaha");
			Frames(60);
			Assert.Equal("<mspace=0.9em>sand", text.text);
		}

		[Fact]
		public void AlienTalkWaitsForAllWordsThenFramesThemAndGoesOnWithTheCompletedTrigger()
		{
			Frames(1);
			CryptScene crypt = Crypt("crypt_done");
			// The ALIENTALK line puts its words up as a crypt message, and the story then waits,
			// with no sequence running, until all three are touched. It frames them with a camera
			// for a while and only then shows 'They said it'; the completed knot crypt_done runs
			// only after Action is pressed.
			Story("=== talk\nALIENTALK: old ones sleep\nThey said it\n");
			Story("=== crypt_done\n>>> SET cryptDone\n", "done");
			Game.Trigger("talk");
			Frames(2);
			Assert.False(Game.Director.IsSequenceRunning);
			CryptWord[] words = Words(crypt);
			Assert.Equal(new[] { "old", "ones", "sleep" }, words.Select(w => w.Word));
			var camera = Get<Cinemachine.CinemachineVirtualCamera>(crypt.GetComponentInChildren<CryptMessage>(), "_CMtargetCamera");
			foreach (CryptWord w in words.Take(2))
			{
				Game.Player.Teleport(w.transform.position);
				Frames(2);
			}
			Assert.True(Game.Player.ControlsEnabled);
			Game.Player.Teleport(words[2].transform.position);
			Frames(2);
			// The third touch takes control away and turns on a camera aimed at a target group of
			// the three words; both are undone after 90 frames.
			Assert.False(Game.Player.ControlsEnabled);
			Assert.True(camera.gameObject.activeSelf);
			Assert.Equal(3, Get<Cinemachine.CinemachineTargetGroup>(crypt.GetComponentInChildren<CryptMessage>(), "_CMtargetGroup").m_Targets.Length);
			Frames(90);
			Assert.True(Game.Player.ControlsEnabled);
			Assert.False(camera.gameObject.activeSelf);
			Assert.NotEqual("They said it", Game.UI.Message.TextType.m_TMTextField.text);
			Frames(35);
			Assert.Equal("They said it", Game.UI.Message.TextType.m_TMTextField.text);
			Assert.False(Game.State.HasToken("cryptDone"));
			Frames(30);
			Rewired.ReInput.players.GetPlayer(0).SetButton("Action", true);
			Frames(3);
			Assert.True(Game.State.HasToken("cryptDone"));
		}
	}
}
