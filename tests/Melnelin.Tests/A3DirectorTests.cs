/*
 * Tests the ink-driven Director and the UI it feeds. Triggers pick a knot from the first sequence
 * that has it, in this order: tape, quest, room, scene, common, replay. Knots run commands and ink
 * functions that change tokens, entities, sound and settings. Ink state is saved in "ink"+name
 * tokens. The message box, options, rich text, typewriter, portraits, walking, captions, status
 * toasts, input glyphs, tooltips and HUD are checked too. NewDirector swaps in a Director built
 * from given ink lists, and Next reads the current line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Melnelin.Tests
{
	/// <summary>A3: director, ink sequences and dialogue, run on the engine loop.</summary>
	public class A3DirectorTests : GameTest
	{
		/// <summary>
		/// The commands test turns the static Steam flag on, so it is cleared here before it can
		/// leak into later tests.
		/// </summary>
		public override void Dispose()
		{
			SteamManager.Initialized = false;
			base.Dispose();
		}

		private static UIMessage Box => Game.UI.Message;
		/// <summary>
		/// This is the raw TextMeshPro text, rich-text tags included.
		/// </summary>
		private static string Shown => Box.TextType.m_TMTextField.text;

		/// <summary>Lets the line type out, then reads it with the Action button.</summary>
		private static void Next()
		{
			// 30 frames let the typewriter finish; the 5 frames after the press let the next line
			// appear.
			Frames(30);
			Press();
			Frames(5);
		}

		private static T Get<T>(object target, string field) => Example.GameScene.Get<T>(target, field);

		/// <summary>
		/// The asset name becomes the sequence name used in tokens and quest names, such as
		/// "rescue" and "inkrescue".
		/// </summary>
		private static TextAsset Ink(string name, string text) => new TextAsset(text) { name = name };

		private static InkRefsSO Refs(params TextAsset[] inks)
		{
			var refs = ScriptableObject.CreateInstance<InkRefsSO>();
			refs.Inks = inks.ToList();
			return refs;
		}

		/// <summary>The scene's Director, holding these stories.</summary>
		private static Director NewDirector(InkRefsSO quests = null, InkRefsSO replays = null, InkRefsSO tapes = null, params TextAsset[] commons)
		{
			// The old director is destroyed at once so that only the new one is registered.
			Object.DestroyImmediate(Game.Director.gameObject);
			var go = new GameObject("Director");
			// The object stays inactive until every field is set. Unity delays a component's
			// start-up until its object is active, so the director starts with these inks.
			go.SetActive(false);
			go.transform.SetParent(Game.Instance.transform);
			Director d = go.AddComponent<Director>();
			d.QuestInkRefs = quests;
			d.ReplayInkRefs = replays;
			d.TapeInkRefs = tapes;
			d.CommonInks = commons.ToList();
			// Game.Director returns this field, so later calls reach the new director.
			Game.Instance.m_Director = d;
			go.SetActive(true);
			return d;
		}

		[Fact]
		public void DirectorLoadsItsInksAndResumesTheSavedQuest()
		{
			// The saved quest name is set before the director starts, so it resumes that quest.
			Game.State.CurrentQuestName = "rescue";
			Director d = NewDirector(Refs(Ink("rescue", "Resumed line\n=== cave\nCave\n")), null, null, Ink("common", "=== hi\nHi\n"));
			Frames(2);
			Assert.Equal("rescue", d.CurrentQuest.name);
			// Resuming shows the quest's top-level text, before any knot.
			Assert.Equal("Resumed line", Shown);
			Assert.Equal("rescue", d.CurrentSequenceName);
			Next();
			// "HI" runs knot "hi", so knot lookup ignores case.
			Assert.True(Game.Trigger("HI"));
			Frames(2);
			Assert.Equal("Hi", Shown);
			d.Save();
			// After the line is read the story has ended, and Save writes its JSON to the token
			// "ink" + quest name.
			Assert.Contains("\"ended\":true", Game.State.GetToken("inkrescue"));
		}

		[Theory]
		[InlineData("tape quest room scene common replay", "tape")]
		[InlineData("quest room scene common replay", "quest")]
		[InlineData("room scene common replay", "room")]
		[InlineData("scene common replay", "scene")]
		[InlineData("common replay", "common")]
		[InlineData("replay", "replay")]
		public void TriggerRunsTheKnotOfTheFirstSequenceHoldingIt(string holders, string runs)
		{
			// Only the sequences named in holders contain the knot. The others get an unrelated
			// knot.
			TextAsset Src(string name) => Ink(name, holders.Contains(name) ? $"=== knot\n{name} line\n" : "=== other\nx\n");
			// The tape sequence is used only while the playingTape token names it.
			if (holders.StartsWith("tape"))
				Game.State.SetToken("playingTape", "tape");
			Game.State.CurrentQuestName = "quest";
			NewDirector(Refs(Src("quest")), Refs(Src("replay")), Refs(Src("tape")), Src("common"));
			Game.CurrentRoom.Sequence = Sequence.CreateFromInk(Src("room"), Game.CurrentRoom.transform);
			Story(Src("scene").text);
			Frames(1);
			// Each data row drops the front holder, so the expected runner is always the first
			// holder left in priority order.
			Assert.True(Game.Trigger("KNOT"));
			Frames(2);
			Assert.Equal(runs + " line", Shown);
		}

		[Fact]
		public void TriggerRefusesAnEmptyIdOrAnUnknownKnotAndRunsQueuedIdsWhenIdle()
		{
			Story("VAR n = 0\n=== a\nA {n} NAME\n=== b\nB line\n");
			Frames(1);
			// An empty id and an unknown knot both return false.
			Assert.False(Game.Trigger(""));
			Assert.False(Game.Trigger("nowhere"));
			// The pair (i_n, 7) sets ink variable n, and the replacement pair swaps the text NAME
			// for Bob in the shown line.
			var vars = new List<List<string>> { new List<string> { "i_n", "7" } };
			var names = new List<List<string>> { new List<string> { "NAME", "Bob" } };
			Assert.True(Game.Trigger("a", vars, replacements: names));
			bool read = false;
			// With queue set, b is not run while a is showing, so this returns false. The queued b
			// runs after a is read.
			Assert.False(Game.Trigger("b", queue: true, onRead: () => read = true));
			Frames(2);
			Assert.Equal("A 7 Bob", Shown);
			Next();
			Assert.Equal("B line", Shown);
			// onRead fires when the queued line is read, not when it is queued or shown.
			Assert.False(read);
			Next();
			Assert.True(read);
			read = false;
			Game.Trigger("a", onRead: () => read = true);
			Frames(2);
			Assert.False(read);
			Next();
			Assert.True(read);
		}

		[Fact]
		public void CommandsRunInOrderAndWaitHoldsTheNextLine()
		{
			var spot = new GameObject("Spot");
			spot.transform.position = new Vector3(3f, 4f, 0f);
			SteamManager.Initialized = true;
			Story("=== go\n>>> SET met, mood=happy\n>>> CLEAR met\n>>> MUSIC calm\n>>> SOUND ui/ping,pitch=0.5\n>>> CONTROLS 0\n>>> TELEPORT Spot\n"
				+ ">>> TRACK_EVENT opened\n>>> WISHLIST_LINK\n>>> ACHIEVEMENT FIRST_FIX\n>>> SETTING Pronoun=0\n>>> TRIGGER_QUEUE later\n>>> WAIT 1\nAfter wait\n=== later\nLater line\n>>> BOGUS 1\n");
			Frames(1);
			// A comma-decimal locale is set before the commands run, so "pitch=0.5" must still
			// parse as 0.5.
			CommaDecimalLocale();
			Game.Trigger("go");
			Frames(2);
			Assert.Equal("happy", Game.State.GetToken("mood"));
			Assert.False(Game.State.HasToken("met"));
			// MUSIC prefixes the name with "music/".
			Assert.Equal("music/calm", Game.State.CutsceneMusic);
			// SOUND maps ui/ping to the event path event:/ui/ping and passes the named parameter.
			Assert.Equal(0.5f, FMODUnity.RuntimeManager.Played.Last(p => p.Path == "event:/ui/ping").Parameters["pitch"]);
			Assert.False(Game.Player.ControlsEnabled);
			Assert.Equal(new Vector3(3f, 4f, 0f), Game.Player.transform.position);
			Assert.Contains(UnityEngine.Analytics.Analytics.Sent, e => e.name == "opened");
			Assert.Contains(Application.OpenedURLs, u => u.Contains("store.steampowered.com"));
			Assert.Contains("ACH_FIRST_FIX", Steamworks.SteamUserStats.Achievements);
			// SETTING Pronoun=0 selects She.
			Assert.Equal(Settings.PronounEnum.She, Game.Settings.Pronoun);
			// WAIT 1 holds the next line for one second, which is 30 frames at this loop's 30 fps.
			Assert.True(Game.Director.isWaiting);
			Assert.NotEqual("After wait", Shown);
			Frames(30);
			Assert.Equal("After wait", Shown);
			Next();
			Assert.Equal("Later line", Shown);
			// An unknown command is logged when it is reached, not when the knot starts.
			Assert.Contains("UNSUPPORTED COMMAND: BOGUS", Log(Next));
		}

		[Fact]
		public void StatusTaskAndZoneLinesAndTheDoneTag()
		{
			Frames(1);
			Story("=== go\nSTATUS: Power low\nWARNING: Careful\nTASK: Find the key # task_key\nTASK: Open the door # task_key_door\nZONE: Dunes\nOpened # done_key_door\n>>> DATA rover\n");
			Game.Trigger("go");
			Frames(2);
			// Each task is stored as "text|id", with the task_ prefix taken off the tag. Open the
			// door has the id key_door, which extends key, so it is stored with a leading
			// underscore.
			Assert.Equal(new[] { "Find the key|key", "_Open the door|key_door" }, Game.State.tasks);
			// The log is newest first. The done-tagged line, the task notices, the warning and the
			// status are each logged.
			Assert.Equal(new[] { "Opened", "New subtask: <color=#ff9900ff>Open the door</color>", "New task: <color=#ff9900ff>Find the key</color>", "Careful", "Power low" },
				Game.State.log.Select(l => l.Text));
			Assert.Equal("Dunes", Get<TMPro.TMP_Text>(Game.UI.SceneHUD, "ZoneLabel").text);
			Next();
			// DATA rover sets both datarover and *datarover and logs the name capitalised.
			Assert.True(Game.State.HasToken("datarover"));
			Assert.True(Game.State.HasToken("*datarover"));
			Assert.Equal("New data: <color=#ff9900ff>Rover</color>", Game.State.log[0].Text);
		}

		[Fact]
		public void TheLineAfterAnAutoLineWaitsForTheAnimationAndLinesWaitForTheTransition()
		{
			Frames(1);
			var bot = new GameObject("Bot").AddComponent<Animation>();
			// The clip lasts 2 s, about 60 frames here.
			bot.AddClip(new AnimationClip { length = 2f }, "wave");
			Story("=== go\n~ play(\"Bot\", \"wave\")\nWaving # auto\nAfter\n=== t\nOver\n");
			Game.Trigger("go");
			Frames(2);
			Assert.Equal("Waving", Shown);
			// A press on the auto line does not show After until the animation has run. After
			// shows only once 2 + 35 + 30 = 67 frames have passed since the trigger.
			Next();
			Assert.Equal("Waving", Shown);
			Frames(30);
			Assert.Equal("After", Shown);
			Next();
			bool mid = false, end = false;
			// The trigger comes during a transition. mid fires by about frame 8, but Over waits
			// until end has fired, by frame 14.
			Game.UI.Tooltips.ShowTransition(() => mid = true, () => end = true);
			Game.Trigger("t");
			Frames(8);
			Assert.True(mid);
			Assert.NotEqual("Over", Shown);
			Frames(6);
			Assert.True(end);
			Assert.Equal("Over", Shown);
		}

		[Fact]
		public void InkStateIsSavedInItsTokenAndLoadedBackUnlessNotPersistent()
		{
			Frames(1);
			const string ink = "VAR n = 0\n=== go\n~ n = n + 1\nCount {n}\n";
			// The sequence is named saga, so its state goes to the token inksaga.
			Sequence s = Story(ink, "saga");
			Game.Trigger("go");
			Frames(2);
			// Once the object is turned off, the token holds the state with n = 1.
			s.gameObject.SetActive(false);
			Assert.Contains("\"n\":1", Game.State.GetToken("inksaga"));
			Next();
			// A new sequence with the same name loads that token, so n goes to 2.
			Game.RoomList.Sequences.Remove(s);
			Story(ink, "saga");
			Game.Trigger("go");
			Frames(2);
			Assert.Equal("Count 2", Shown);
			Next();
			// Replay stories are not persistent, and Save writes no inkreplay token.
			Director d = NewDirector(replays: Refs(Ink("replay", ink)));
			Frames(1);
			Game.Trigger("go");
			Frames(2);
			d.Save();
			Assert.Null(Game.State.GetToken("inkreplay"));
		}

		[Fact]
		public void InkFunctionsActOnTheNamedEntities()
		{
			Frames(1);
			var lamp = new GameObject("Lamp");
			var crate = new GameObject("Crate");
			var lid = new GameObject("lid");
			lid.transform.SetParent(crate.transform);
			lid.SetActive(false);
			var spot = new GameObject("Spot");
			spot.transform.position = new Vector3(3f, 4f, 0f);
			// The Spot_rot form used by move takes both Spot's position and its 90° rotation.
			spot.transform.rotation = Quaternion.Euler(0f, 0f, 90f);
			Game.State.inventory.Add(new Item("key"));
			Story("=== go\n~ hide(\"Lamp\")\n~ show(\"Crate\")\n~ move(\"Crate\", \"Spot_rot\")\n~ parent(\"Crate\", \"Spot\")\n~ shake(2, \"0.5,0.25\")\n"
				+ "~ fadeOut()\n~ removeItem(\"key\")\nKey {hasItem(\"key\")} {get(\"x_in_Nowhere\")}.\n");
			string log = Log(() =>
			{
				Game.Trigger("go");
				Frames(1);
			});
			// The arguments to shake map to amplitude 2, sustain 0.5 and decline 0.25.
			Assert.Equal((2f, 0.5f, 0.25f), (Game.Camera.ShakeAmplitude, Game.Camera.ShakeSustain, Game.Camera.ShakeDecline));
			// 70 frames let the move and the fade-out finish.
			Frames(70);
			Assert.False(lamp.activeSelf);
			// show on Crate also brings up its inactive child lid.
			Assert.True(lid.activeSelf);
			Assert.Same(spot.transform, crate.transform.parent);
			Assert.Equal(new Vector3(3f, 4f, 0f), crate.transform.position);
			Assert.Equal(90f, crate.transform.eulerAngles.z, 3);
			Assert.Equal(1f, Game.UI.BlackScreen.alpha);
			// removeItem left no key, so hasItem prints false. get on a missing entity prints
			// nothing and logs the missing name.
			Assert.Equal("Key false .", Shown);
			Assert.Contains("Missing entity Nowhere", log);
		}

		[Fact]
		public void SetAndGetHandleTheSpecialTokensAndRaiseOnTokenSet()
		{
			Frames(1);
			var lever = new GameObject("Lever").AddComponent<Interactive>();
			var seen = new List<string>();
			Game.Director.OnTokenSet += seen.Add;
			Story("=== go\n~ set(\"interactOff\", \"Lever\")\n~ set(\"zone\", \"Dunes\")\n~ set(\"status\", \"WARNING_Low power\")\n~ set(\"controls\", 0)\n"
				+ "~ set(\"playerVisible\", 0)\n~ set(\"time\", 8)\n~ set(\"radar\", 1)\n~ set(\"mood\", \"calm\")\n"
				+ "{get(\"gender\")} {get(\"DEMO\")} {get(\"controlled\")} {get(\"mood\")} {get(\"none\")}.\n");
			Game.Trigger("go");
			Frames(2);
			Assert.False(lever.enabled);
			Assert.Equal("Dunes", Get<TMPro.TMP_Text>(Game.UI.SceneHUD, "ZoneLabel").text);
			// The WARNING_ prefix is stripped before the status is logged.
			Assert.Equal("Low power", Game.State.log[1].Text);
			Assert.False(Game.Player.ControlsEnabled);
			Assert.False(Game.Player.SkinTransform.gameObject.activeSelf);
			Assert.Equal(8f, Game.Time.hours, 3);
			// The radar set is not stored as a token, though OnTokenSet still reports it.
			Assert.False(Game.State.HasToken("radar"));
			Assert.Equal("they 0 Player calm .", Shown);
			// OnTokenSet fires once per set, in script order.
			Assert.Equal(new[] { "interactOff", "zone", "status", "controls", "playerVisible", "time", "radar", "mood" }, seen);
		}

		[Fact]
		public void StartQuestStopsTheRunningSequenceAndRunsTheQuestKnot()
		{
			Director d = NewDirector(Refs(Ink("hunt", "=== start\nHunt begins\n=== other\nOther\n")));
			Frames(1);
			// The argument to startQuest is quest/knot. It stops the running sequence, makes hunt
			// the current quest, and runs its start knot.
			Story("=== go\nTalk\n~ startQuest(\"hunt/start\")\n-> END\n");
			Game.Trigger("go");
			Next();
			Assert.Equal("hunt", Game.State.CurrentQuestName);
			Assert.Same(d.CurrentQuest, d.currentSequence);
			Assert.Equal("Hunt begins", Shown);
			// The quest can also be started from code, here at another knot of the same quest.
			d.startQuest("hunt/other");
			Next();
			Assert.Equal("Other", Shown);
		}

		[Fact]
		public void QuestColliderTriggersWhenThePlayerOrItsTargetEntersOutsideASequence()
		{
			Frames(1);
			Story("=== cave\nCave entered\n=== crate\nCrate in\n");
			QuestCollider Zone(string trigger, Vector3 at, string target = null)
			{
				var go = new GameObject(trigger);
				// The object is kept inactive until the trigger and target are set, so its
				// start-up sees them.
				go.SetActive(false);
				go.transform.position = at;
				go.AddComponent<BoxCollider2D>().isTrigger = true;
				QuestCollider q = go.AddComponent<QuestCollider>();
				q.m_Trigger = trigger;
				q.TargetName = target;
				go.SetActive(true);
				return q;
			}
			Zone("cave", new Vector3(10f, 0f, 0f));
			// This zone fires only for an object named Crate.
			Zone("crate", new Vector3(-10f, 0f, 0f), "Crate");
			var crate = new GameObject("Crate");
			// A kinematic Rigidbody2D lets the moved crate set off trigger callbacks.
			crate.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
			crate.AddComponent<BoxCollider2D>();
			Frames(2);
			Assert.False(Box.Visible);
			Game.Player.Teleport(new Vector2(10f, 0f));
			Frames(3);
			Assert.Equal("Cave entered", Shown);
			// The crate enters while the Cave line is still showing, so nothing fires. Zones fire
			// only outside a sequence.
			crate.transform.position = new Vector3(-10f, 0f, 0f);
			Frames(3);
			crate.transform.position = Vector3.zero;
			Next();
			Assert.False(Box.Visible);
			// Re-entering after the line is read fires the crate knot.
			crate.transform.position = new Vector3(-10f, 0f, 0f);
			Frames(3);
			Assert.Equal("Crate in", Shown);
		}

		[Fact]
		public void MessageShowsTheSpeakerAndTheTaggedLineAndLogsIt()
		{
			Frames(1);
			bool read = false;
			// The tags are a face, speed 2, a loc token and a data entry.
			Box.Show("tin: Hello *there*", null, new List<string> { "face(Bo_happy)", "speed2", "locCave", "data_rover" }, () => read = true);
			Frames(1);
			// The speaker id is shown capitalised.
			Assert.Equal("Tin", Box.CharacterName.text);
			Assert.Equal("<speed=2>Hello <color=#ff9900ff>there</color>", Shown);
			Assert.True(Box.TextType.FaceContainer.activeSelf);
			Assert.Equal(("Tin", "Hello *there*"), (Game.State.log[1].Name, Game.State.log[1].Text));
			// The tag data_rover sets the token datarover.
			Assert.True(Game.State.HasToken("locCave") && Game.State.HasToken("datarover"));
			Next();
			Assert.True(read);
			Assert.False(Box.Visible);
			// With auto-progress on, the line closes itself about 70 frames after showing. The Em
			// speaker gets an <alien> prefix and no face.
			Game.Settings.SetSettingInt(Settings.Id.TextAutoProgress, 1);
			Box.Show("Em: Auto");
			Frames(30);
			Assert.Equal("<alien>Auto", Shown);
			Assert.False(Box.TextType.FaceContainer.activeSelf);
			Assert.True(Box.Visible);
			Frames(40);
			Assert.False(Box.Visible);
		}

		[Fact]
		public void OptionsPickTheFocusedOneAndCancelClosesOnlyWhenTheLastOptionCloses()
		{
			Frames(1);
			string picked = null;
			var opts = new[] { "Stay", "Wait", "Leave" }.Select(t => new UIMessage.Option { text = t, action = () => picked = t }).ToList();
			// With lastOptionCloses off, Cancel picks nothing.
			Box.Show("Choose", options: opts, lastOptionCloses: false);
			Frames(30);
			Press("Cancel");
			Assert.Null(picked);
			// One frame of down on the UI axis moves focus from Stay to Wait.
			Rewired.ReInput.players.GetPlayer(0).SetAxis("UIVertical", -1f);
			Frames(1);
			Rewired.ReInput.players.GetPlayer(0).SetAxis("UIVertical", 0f);
			Press();
			Assert.Equal(("Wait", "Wait"), (picked, Game.Director.SelectedOption));
			Frames(5);
			// By default Cancel picks the last option, Leave.
			Box.Show("Choose", options: opts);
			Frames(30);
			Press("Cancel");
			Assert.Equal(("Leave", "Leave"), (picked, Game.Director.SelectedOption));
		}

		[Theory]
		[InlineData(0, "she saw the")]
		[InlineData(1, "he saw the")]
		[InlineData(2, "they saw the")]
		public void RichTextTakesThePronounFormAndColoursMarkedWords(int pronoun, string start)
		{
			Game.Settings.SetSettingInt(Settings.Id.Pronoun, pronoun);
			string tier2 = ColorUtility.ToHtmlStringRGBA(Game.Assets.TierTagColors[2]);
			// The s/she/he/they/ form picks by pronoun index (0 she, 1 he, 2 they). *lab* takes
			// the default orange and *teal:sea* takes the named colour. The () after it is
			// dropped, and glow takes the tier 2 colour.
			Assert.Equal(start + $" <color=#ff9900ff>lab</color>, <color=#008080ff>sea</color>, <color=#{tier2}>glow</color>",
				TextType.GetRichText("s/she/he/they/ saw the *lab*, *teal:sea*(), *glow*"));
		}

		[Fact]
		public void TheTypewriterFollowsTheSpeedSettingWithLetterSoundsInTheSpeakersVoice()
		{
			Frames(1);
			Game.Settings.SetSettingInt(Settings.Id.TextSpeed, 0);
			Box.Show("Tin: Hello");
			Frames(10);
			// At speed 0, only 1–2 characters are visible after 10 frames.
			Assert.InRange(Box.TextType.m_TMTextField.maxVisibleCharacters, 1, 2);
			Assert.False(Box.TextType.shownFullText());
			// Each letter plays a sound at Tin's voice pitch of 0.7.
			Assert.Contains(FMODUnity.RuntimeManager.Played, p => p.Path == "event:/ui/letterSound" && p.Parameters.GetValueOrDefault("CharacterPitch") == 0.7f);
			Game.Settings.SetSettingInt(Settings.Id.TextSpeed, 4);
			Box.Show("Tin: Hello");
			Frames(3);
			// At speed 4 the line is fully shown within 3 frames.
			Assert.True(Box.TextType.shownFullText());
		}

		[Fact]
		public void PortraitIsTheFacePrefabElseTheSpriteElseAProceduralFace()
		{
			Frames(1);
			FaceBuilder face = Box.TextType.CharacterFace;
			Transform layers = Get<UnityEngine.UI.Image>(face, "m_LayerTemplate").transform.parent;
			UnityEngine.UI.Image[] Shown() => layers.GetComponentsInChildren<UnityEngine.UI.Image>().Where(i => i.transform.parent == layers).ToArray();
			// With the dataTin token, the data prefab is placed beside the face and the layer
			// portrait is hidden.
			Game.State.SetToken("dataTin");
			Box.Show("Tin: Hi");
			Assert.False(face.LayerContainer.activeSelf);
			Assert.NotNull(face.LayerContainer.transform.parent.Find("data(Clone)"));
			Game.State.RemoveToken("dataTin");
			// A face(Tin) tag overrides the speaker and shows the single Tin_normal layer.
			Box.Show("Rex: Hi", tags: new List<string> { "face(Tin)" });
			Assert.True(face.LayerContainer.activeSelf);
			Assert.Equal("Tin_normal", Assert.Single(Shown()).sprite.name);
			// Rex has no prefab or sprite, so the library builds a six-layer face.
			Box.Show("Rex: Hi");
			Bot.Config rex = Game.FaceBuilderLibrary.getFace("Rex");
			Assert.Equal(rex.faceLayers.Select(l => (l.sprite, l.color)), Shown().Select(i => (i.sprite, i.color)));
			Assert.Equal(6, Shown().Length);
			// The library returns the same face colour for a name each time, and a different one
			// for another name.
			Assert.Equal(rex.faceColor, Game.FaceBuilderLibrary.getFace("Rex").faceColor);
			Assert.NotEqual(rex.faceColor, Game.FaceBuilderLibrary.getFace("Max").faceColor);
		}

		/// <summary>
		/// Each row traces one lookup. A tagged sprite wins when it exists, as with Tin sad or
		/// Trader happy. Otherwise name_normal is used, else the plain name sprite, else Machine.
		/// </summary>
		[Theory]
		[InlineData("Tin", "happy", "happy")]
		[InlineData("Tin", "sad", "Tin_sad")]
		[InlineData("Tin", "angry", "Tin_normal")]
		[InlineData("Trader", "happy", "Trader_happy")]
		[InlineData("Trader", "angry", "Trader_normal")]
		[InlineData("Oracle", "happy", "Oracle")]
		[InlineData("Nobody", "fixable", "Machine")]
		public void FaceLookupGoesFromTheTaggedFaceToTheName(string name, string tag, string sprite)
		{
			Assert.Equal(sprite, Game.IconData.GetSimpleSprite(name, out _, new List<string> { tag }).name);
		}

		[Fact]
		public void WalkFollowsThePathInTimeThenPlaysTheFinalAnimAndLooks()
		{
			Frames(1);
			var walker = new GameObject("Walker");
			Animator anim = new GameObject("skin").AddComponent<Animator>();
			anim.transform.SetParent(walker.transform);
			foreach (var (n, x, y) in new[] { ("A", 2f, 0f), ("B", 2f, 2f), ("C", 5f, 2f) })
				new GameObject(n).transform.position = new Vector3(x, y, 0f);
			// The walk goes from A to B over 2 s, running on the way and idling at the end, then
			// looks at C.
			Story("=== go\n~ walk(\"Walker\", \"A,B,look:C\", \"2:run,idle\")\nGo\n");
			Game.Trigger("go");
			Frames(15);
			// The path from the origin to A to B is 4 units long, covered in 2 s at 2 units/s.
			// After 15 frames, 0.5 s at 30 fps, x is about 1.
			Assert.InRange(walker.transform.position.x, 0.8f, 1.1f);
			Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName("run"));
			Frames(60);
			Assert.InRange(Vector2.Distance(walker.transform.position, new Vector2(2f, 2f)), 0f, 0.1f);
			Assert.True(anim.GetCurrentAnimatorStateInfo(0).IsName("idle"));
			// Facing C from B gives a z angle near 270.
			Assert.InRange(walker.transform.eulerAngles.z, 265f, 278f);
			// The walk helper removes its MoveObject when done.
			Assert.Null(walker.GetComponent<MoveObject>());
			Game.Director.look("Walker", "0_A");
			Assert.Equal(180f, walker.transform.eulerAngles.z, 0);
			string log = Log(() => Game.Director.walk("Ghost", "A", "run"));
			// An unknown walker is logged, not thrown.
			Assert.Contains("MISSING WALK ENTITY Ghost", log);
		}

		[Theory]
		[InlineData(4, 0, "0 1 2 3")]
		[InlineData(12, 0, "0 1 2 3 4 More")]
		[InlineData(12, 1, "5 6 7 8 9 More Back")]
		[InlineData(12, 2, "10 11 Back")]
		public void PagedOptionsSliceThePageAndAddMoreAndBack(int count, int page, string shown)
		{
			// Pages hold 5 items. More is added if later items exist, and Back if the page is past
			// the first. For example, 12 items on page 1 show 5–9, More and Back.
			var items = Enumerable.Range(0, count).Select(i => new UIMessage.Option { text = i.ToString() }).ToList();
			int asked = -1;
			List<UIMessage.Option> opts = UIOptPaging.ShowPagedOptions(items, page, p => asked = p);
			Assert.Equal(shown, string.Join(" ", opts.Select(o => o.text)));
			Box.Show("Which?", options: opts);
			Choose(opts.Last().text);
			// Picking More asks for page + 1 and Back for page − 1. Picking an item leaves asked
			// at −1.
			Assert.Equal(shown.EndsWith("Back") ? page - 1 : shown.EndsWith("More") ? page + 1 : -1, asked);
		}

		[Fact]
		public void CaptionsShowTheFramesHintsAndTheEdgeLabel()
		{
			Frames(1);
			UICaptions c = Game.UI.Captions;
			// Map is unbound, so _INPUT_Map_ becomes its coloured name.
			c.AddControlHint("Open _INPUT_Map_");
			c.SetEdgeLabel("Drop here", EdgeLabelType.Insert);
			Frames(1);
			Transform hints = c.ControlsPromptTemplate.transform.parent;
			Assert.Contains(hints.GetComponentsInChildren<TMPro.TMP_Text>(), t => t.text == "Open <color=#f7c50f>Map</color>");
			Assert.True(c.EdgeLabel.gameObject.activeSelf);
			Assert.Equal("Drop here", c.EdgeLabelText.text);
			Assert.True(c.EdgeLabel["inventoryZoneSelected"].enabled);
			// Hints and the edge label last one frame and must be set again each frame.
			Frames(1);
			Assert.False(c.EdgeLabel.gameObject.activeSelf);
			Assert.DoesNotContain(hints.GetComponentsInChildren<TMPro.TMP_Text>(), t => t.text.StartsWith("Open"));
		}

		[Fact]
		public void StatusToastIsColouredLoggedSoundedAndGoneAfterItsTime()
		{
			Frames(1);
			UIStatus status = Game.UI.Status;
			// There are two statuses. Child 0 is the newer warning and child 1 the success.
			Story("=== go\n~ set(\"status\", \"SUCCESS_Done\")\n~ set(\"status\", \"WARNING_Low _INPUT_Map_\")\n");
			Game.Trigger("go");
			Frames(1);
			var toast = status.transform.GetChild(0).GetComponentInChildren<TMPro.TextMeshProUGUI>();
			Assert.Equal(("Low <color=#f7c50f>Map</color>", status.StatusWarningColor), (toast.text, toast.color));
			Assert.Equal(status.StatusSuccessColor, status.transform.GetChild(1).GetComponentInChildren<TMPro.TextMeshProUGUI>().color);
			// Default, success and warning colours must all differ.
			Assert.Equal(3, new[] { Color.white, status.StatusSuccessColor, status.StatusWarningColor }.Distinct().Count());
			Assert.Equal(toast.text, Game.State.log[0].Text);
			Assert.Contains(FMODUnity.RuntimeManager.Played, p => p.Path == "event:/ui/status_warning");
			Frames(1);
			// The music bus is lowered while the warning sounds and rises again later.
			float full = FMODUnity.RuntimeManager.GetBus("bus:/Music").Volume;
			Frames(140);
			Assert.True(FMODUnity.RuntimeManager.GetBus("bus:/Music").Volume > full);
			// The toast is destroyed after about 150 frames; a Unity object tests false once
			// destroyed.
			Assert.True(toast);
			Frames(10);
			Assert.False(toast);
		}

		[Fact]
		public void InputTokensBecomeKeyGlyphsOrColouredNamesAndUnboundAxisHalvesGo()
		{
			Frames(1);
			// Binding Action to E gives it a key glyph. Unbound Cancel shows as a coloured name,
			// and the unbound axis half is removed, leaving " .".
			Rewired.ReInput.players.GetPlayer(0).controllers.maps.AddDefaultMap(Rewired.ControllerType.Keyboard).AddElementMap("Action", "E", KeyCode.E);
			string s = UITooltips.ParseInputs("_INPUT_Action_ _INPUT_Cancel_ _INPUT_Move Horizontal+_.", UITooltips.InputColor);
			Assert.StartsWith("<NOBR><sprite name=\"Key\">", s);
			Assert.Contains(">E</color>", s);
			Assert.EndsWith(" <color=#f7c50f>Cancel</color> .", s);
		}

		[Fact]
		public void TooltipLabelIsLocalisedWithGlyphsAndRedrawnWhenTheDeviceChanges()
		{
			Frames(1);
			Rewired.ReInput.players.GetPlayer(0).controllers.maps.AddDefaultMap(Rewired.ControllerType.Keyboard).AddElementMap("Map", "E", KeyCode.E);
			// Map is bound only on the keyboard. Using the pad redraws the tooltip with the
			// coloured name.
			Rewired.ReInput.controllers.AddJoystick("Pad");
			var go = new GameObject("Tip", typeof(RectTransform));
			go.SetActive(false);
			var text = go.AddComponent<TMPro.TextMeshProUGUI>();
			UITooltip tip = go.AddComponent<UITooltip>();
			tip.action = "ui_press";
			tip.stringCategory = TextStrings.Category.UI;
			go.SetActive(true);
			Frames(1);
			Assert.StartsWith("Press <NOBR><sprite", text.text);
			Rewired.ReInput.players.GetPlayer(0).SetButton("Action", true, Rewired.ControllerType.Joystick);
			Frames(2);
			Assert.Equal("Press <color=#f7c50f>Map</color>", text.text);
		}

		[Fact]
		public void HudShowsItemPopupsAndTheLetterboxAndHidesUnderTheMenuOrWithoutGui()
		{
			Frames(1);
			UITooltips tips = Game.UI.Tooltips;
			Story("=== go\nTalk\n");
			// The cutscene stripe rests at y 40 and slides to 0 while a sequence runs.
			Frames(30);
			RectTransform top = Get<UnityEngine.UI.Image>(tips, "CutsceneTopStripe").rectTransform;
			Assert.Equal(40f, top.anchoredPosition.y);
			Game.Trigger("go");
			Frames(40);
			Assert.Equal(0f, top.anchoredPosition.y);
			Assert.True(Get<GameObject>(tips, "SequenceClickBlocker").activeSelf);
			tips.ShowItemReceived(new Item("spanner"));
			Assert.Equal("spanner", tips.ItemReceivedContainer.GetComponentInChildren<ItemUI>().Data.id);
			Assert.True(tips.ItemReceivedAnimation["itemReceivedPopup"].enabled);
			// The received popup removes its item after about 95 frames, but the identified popup
			// keeps its item.
			Frames(95);
			Assert.Null(tips.ItemReceivedContainer.GetComponentInChildren<ItemUI>());
			tips.ShowItemIdentified(new Item("cog"));
			Assert.True(tips.ItemReceivedAnimation["itemIdentifiedPopup"].enabled);
			Frames(95);
			Assert.Equal("cog", tips.ItemReceivedContainer.GetComponentInChildren<ItemUI>().Data.id);
			Next();
			// Opening the menu hides the tooltip canvas and the zone label, and closing it
			// restores them.
			Press(GameInput.Menu);
			Assert.Equal(0f, tips.GetComponent<CanvasGroup>().alpha);
			Assert.False(Get<TMPro.TMP_Text>(Game.UI.SceneHUD, "ZoneLabel").enabled);
			Frames(5);
			Press(GameInput.Menu);
			Frames(10);
			Assert.Equal(1f, tips.GetComponent<CanvasGroup>().alpha);
			Game.SHOW_GUI = false;
			Frames(1);
			Assert.Equal(0f, tips.GetComponent<CanvasGroup>().alpha);
		}

		[Fact]
		public void SceneHudShowsZonePopupStaminaDeliverablesAndTheMarkedObject()
		{
			Frames(1);
			SceneHUD hud = Game.UI.SceneHUD;
			var label = Get<TMPro.TMP_Text>(hud, "ZoneLabel");
			var zone = Get<Animation>(hud, "ZoneAnimation");
			// The text "/n" in a zone name becomes a line break.
			hud.ShowZone("Red/nDunes");
			Frames(1);
			Assert.Equal("Red\nDunes", label.text);
			Assert.True(zone["zoneShow"].enabled && label.gameObject.activeSelf);
			// The label starts hiding after about 130 frames and is turned off 10 frames later.
			Frames(130);
			Assert.True(zone["zoneHide"].enabled);
			Frames(10);
			Assert.False(label.gameObject.activeSelf);
			Animator portrait = Get<Animator>(hud, "PopupPortrait");
			hud.ShowPopup("vix");
			Frames(1);
			Assert.True(hud.IsPopupVisible && portrait.GetCurrentAnimatorStateInfo(0).IsName("vix"));
			Frames(60);
			Assert.False(hud.IsPopupVisible);
			// A second popup for the same name is not shown again.
			hud.ShowPopup("vix");
			Frames(1);
			Assert.False(hud.IsPopupVisible);
			// On Moon with staminaLimit set, the stamina bar is shown and filled to stamina / 100,
			// so 40 gives 0.4.
			Game.RoomList.SceneName = "Moon";
			Game.State.SetToken("staminaLimit");
			Game.Player.Stamina = 40f;
			Frames(35);
			Assert.Equal((1f, Game.Player.Stamina / 100f), (Get<CanvasGroup>(hud, "StaminaCanvasGroup").alpha, Get<UnityEngine.UI.Image>(hud, "StaminaFill").fillAmount));
			var crate = Object.Instantiate(Game.Assets.DroneData.Deliverables.Find(d => d.Id == "crate").Prefab).GetComponent<Deliverable>();
			crate.transform.position = new Vector3(4f, 5f, 0f);
			Frames(1);
			hud.ShowDeliverables(new List<Deliverable> { crate });
			UIDeliverableMarker marker = Get<UIDeliverableMarker>(hud, "DeliverableMarkerTemplate").transform.parent.GetComponentsInChildren<UIDeliverableMarker>().Single();
			Assert.Equal(("crate", crate.transform.position), (marker.Label.text, marker.Fixture.WorldPosition));
			var lever = new GameObject("Lever");
			hud.MarkObject = lever;
			// A trailing "..." is split off. The label shows Pull and the dots are drawn by their
			// own text, with a pop sound.
			hud.MarkObjectLabel = "Pull...";
			Frames(1);
			Assert.True(Get<RectTransform>(hud, "InteractiveMarker").gameObject.activeSelf);
			Assert.Equal("Pull", Get<TMPro.TMP_Text>(hud, "InteractiveLabel").text);
			Assert.True(Get<TMPro.TMP_Text>(hud, "InteractiveLabelDots").enabled);
			Assert.Contains(FMODUnity.RuntimeManager.Played, p => p.Path == "event:/ui/pop");
		}

	}
}
