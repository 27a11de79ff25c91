using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rewired.Integration.UnityUI;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Melnelin.Tests
{
	/// <summary>Base of the tests of running game jobs: the first scene built as the program builds it, on a fresh data folder.</summary>
	public abstract class GameTest : EngineTest
	{
		/// <summary>
		/// Each test gets its own folder, so saves never carry over between tests.
		/// </summary>
		protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "melnelin-test-" + Guid.NewGuid().ToString("N"));

		protected GameTest()
		{
			// Set before Start so the game reads this folder as it starts.
			Environment.SetEnvironmentVariable("MELNELIN_DATA_PATH", DataPath);
			Example.GameScene.Start();
		}

		/// <summary>Loads an ink story (the stand-in's format, see stubs/Ink/Story.cs) as one of the scene's sequences, so Game.Trigger finds its knots.</summary>
		protected static Sequence Story(string ink, string name = "test")
		{
			Sequence sequence = Sequence.CreateFromInk(new TextAsset(ink) { name = name }, Game.RoomList.transform);
			Game.RoomList.Sequences.Add(sequence);
			return sequence;
		}

		/// <summary>Adds a knot for each name that only leaves the token ran_&lt;name&gt; when it runs.</summary>
		protected static void Knots(params string[] knots)
		{
			foreach (string k in knots)
				Story($"=== {k} ===\n>>> SET ran_{k}\n-> END\n", k);
		}

		protected static bool Ran(string knot) => Game.State.HasToken("ran_" + knot);

		/// <summary>
		/// Pass the path without the "event:/" prefix.
		/// </summary>
		protected static bool Played(string path) => FMODUnity.RuntimeManager.Played.Exists(e => e.Path == "event:/" + path);

		/// <summary>Runs the rest of the test on a system locale whose decimal separator is a comma (the game sets en-us only at its start).</summary>
		protected static void CommaDecimalLocale() => System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");

		/// <summary>Holds the input action down for a frame (on the keyboard unless <paramref name="source"/> says), then lets it go for a frame.</summary>
		protected static void Press(string action = GameInput.Action, Rewired.ControllerType source = Rewired.ControllerType.Keyboard)
		{
			Rewired.Player input = Rewired.ReInput.players.GetPlayer(0);
			// Releasing for a frame lets the next Press register as a new press and not a held
			// button.
			input.SetButton(action, true, source);
			Frames();
			input.SetButton(action, false, source);
			Frames();
		}

		/// <summary>Tilts the axis action to <paramref name="value"/> for a frame, then back to rest for a frame.</summary>
		protected static void Tilt(string axis, float value)
		{
			Rewired.Player input = Rewired.ReInput.players.GetPlayer(0);
			input.SetAxis(axis, value);
			Frames();
			input.SetAxis(axis, 0f);
			Frames();
		}

		/// <summary>What the game logs (Debug.Log writes to the console) while <paramref name="action"/> runs.</summary>
		protected static string Log(Action action)
		{
			// Both streams go to one writer, so their output keeps its order. They are restored in
			// finally even when the action throws.
			TextWriter o = Console.Out, e = Console.Error, w = new StringWriter();
			Console.SetOut(w);
			Console.SetError(w);
			try { action(); }
			finally { Console.SetOut(o); Console.SetError(e); }
			return w.ToString();
		}

		/// <summary>Points the mouse at <paramref name="go"/> (null: at nothing) through the UI input module for a frame.</summary>
		protected static void Hover(GameObject go)
		{
			var module = (RewiredStandaloneInputModule)GameInput.Instance.eventSystem.currentInputModule;
			// Clearing first drops any earlier hover, so only the given object is under the
			// pointer.
			module.m_PlayerPointerData.Clear();
			if (go != null)
				module.m_PlayerPointerData[0] = new[] { new Dictionary<int, PlayerPointerEventData> { { -1, new PlayerPointerEventData { pointerEnter = go } } } };
			Frames();
		}

		/// <summary>Points the mouse at <paramref name="go"/>, clicks its button and points away.</summary>
		protected static void Click(GameObject go)
		{
			Hover(go);
			Press(GameInput.CursorClick, Rewired.ControllerType.Mouse);
			((RewiredStandaloneInputModule)GameInput.Instance.eventSystem.currentInputModule).m_PlayerPointerData.Clear();
		}

		protected static void Click(Component c) => Click(c.gameObject);

		/// <summary>Once the shown message's options take input, points at the one whose text is <paramref name="text"/> (rich-text tags left out) and presses Action.</summary>
		protected static void Choose(string text)
		{
			// Tags are stripped on both sides, so markup in either text doesn't affect the match.
			Func<string, string> plain = t => System.Text.RegularExpressions.Regex.Replace(t, "<[^>]+>", "");
			// At 1/30 s a frame, this waits one second. First throws if no option matches.
			Frames(30);
			EventTrigger option = Game.UI.Message.OptionsPanel.GetComponentsInChildren<EventTrigger>()
				.First(o => plain(o.GetComponentInChildren<TMPro.TMP_Text>().text) == plain(text));
			Hover(option.gameObject);
			Press();
			Frames(5);
		}

		/// <summary>Opens the bag if it is hidden, clicks the item <paramref name="id"/> and drags it up off the bag to the top of the screen, as the player takes an item out.</summary>
		protected static void FromBag(string id)
		{
			// Pressing only when hidden leaves an already open bag as it is.
			if (!Game.UI.Inventory.Visible)
				Press(GameInput.Inventory);
			Frames(15);
			Click(Game.UI.Inventory.GetComponentsInChildren<ItemUI>().First(x => x.Data.id == id));
			Point(960, 1080);
			Frames(3);
			Point(960, 540);
			Frames(12);
		}

		/// <summary>Walks the player onto <paramref name="target"/> (an Interactive with its collider), presses Action and waits out the interaction's turn and animation.</summary>
		protected static void ActOn(Component target)
		{
			// One frame lets the collider register the player before Action is pressed.
			Game.Player.Teleport(target.transform.position);
			Frames();
			Press();
			Frames(20);
		}

		protected static void Point(float x, float y) => GameInput.Instance.PlayerMouse.screenPosition = new Vector2(x, y);

		/// <summary>A level object in the current room (or under <paramref name="parent"/>), inactive until the test has set its parts.</summary>
		protected static T Thing<T>(string name, Vector3 position, Transform parent = null) where T : Component
		{
			var go = new GameObject(name);
			// Kept inactive so Awake and OnEnable run only after the test has set the fields.
			go.SetActive(false);
			go.transform.SetParent(parent ?? Game.CurrentRoom.transform, false);
			// The parent is set first, so this world position is kept as given.
			go.transform.position = position;
			return go.AddComponent<T>();
		}

		/// <summary>Runs frames of 1/30 s.</summary>
		protected static void Frames(int count = 1) => EngineLoop.Run(count, 1f / 30f);

		public override void Dispose()
		{
			// The world is cleared before the folder is deleted. The folder may not exist if
			// nothing was saved.
			base.Dispose();
			if (Directory.Exists(DataPath))
				Directory.Delete(DataPath, true);
		}
	}
}
