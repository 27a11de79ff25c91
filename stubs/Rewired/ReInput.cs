// Stand-in for Rewired's ReInput (input devices): the players, the keyboard, mouse and joysticks, and the
// action list. Actions are registered by the host from the game's own names; joysticks are added by the host.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
	/// <summary>
	/// Rewired's ControllerType also has a Custom type for custom controllers; this stub has no
	/// such member.
	/// </summary>
	public enum ControllerType
	{
		Keyboard,
		Mouse,
		Joystick
	}

	public enum AxisRange
	{
		Full,
		Positive,
		Negative
	}

	public enum Pole
	{
		Positive,
		Negative
	}

	public enum InputActionType
	{
		Axis,
		Button
	}

	public class InputCategory
	{
		internal InputCategory(int id, string name) { this.id = id; this.name = name; }

		public int id { get; }
		public string name { get; }
	}

	public class InputAction
	{
		internal InputAction(int id, string name, InputActionType type, int categoryId, bool userAssignable)
		{
			this.id = id;
			this.name = name;
			this.type = type;
			this.categoryId = categoryId;
			this.userAssignable = userAssignable;
			descriptiveName = name;
		}

		public int id { get; }
		public string name { get; }
		public InputActionType type { get; }
		internal int categoryId { get; }
		public bool userAssignable { get; }
		public string descriptiveName { get; set; }
		public string positiveDescriptiveName { get; set; } = string.Empty;
		public string negativeDescriptiveName { get; set; } = string.Empty;
	}

	public class ControllerStatusChangedEventArgs
	{
		internal ControllerStatusChangedEventArgs(Controller c) { name = c.name; controllerId = c.m_Id; controllerType = c.type; }

		public string name { get; }
		public int controllerId { get; }
		public ControllerType controllerType { get; }
	}

	public static class ReInput
	{
		private static int s_EndedFrame;

		static ReInput()
		{
			s_EndedFrame = Time.frameCount;
			EngineLoop.s_EndOfFrameHooks.Add(() => s_EndedFrame = Time.frameCount);
		}

		public static PlayerHelper players { get; private set; } = new PlayerHelper();
		public static ControllerHelper controllers { get; private set; } = new ControllerHelper();
		public static MappingHelper mapping { get; private set; } = new MappingHelper();

		public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;
		public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

		/// <summary>The frame an input change made now belongs to: this one while a frame runs, the next one between frames.</summary>
		internal static int InputFrame => Time.frameCount == s_EndedFrame ? Time.frameCount + 1 : Time.frameCount;

		/// <summary>Stand-in only: forgets players, joysticks, actions and running input mappers (for tests).</summary>
		public static void Reset()
		{
			players = new PlayerHelper();
			controllers = new ControllerHelper();
			mapping = new MappingHelper();
			InputMapper.s_Listening.Clear();
		}

		public class PlayerHelper
		{
			private readonly Dictionary<int, Player> m_Players = new Dictionary<int, Player>();

			/// <summary>
			/// Any id gives a player here, created the first time it is asked for; in Rewired the
			/// players are defined beforehand, and an id with no such player gives null.
			/// </summary>
			public Player GetPlayer(int playerId)
			{
				if (!m_Players.TryGetValue(playerId, out Player p))
					m_Players[playerId] = p = new Player();
				return p;
			}
		}

		public class ControllerHelper
		{
			internal readonly Controller m_Keyboard = new Controller("Keyboard", 0, ControllerType.Keyboard);
			internal readonly Controller m_Mouse = new Controller("Mouse", 0, ControllerType.Mouse);
			internal readonly List<Controller> m_Joysticks = new List<Controller>();

			public int joystickCount => m_Joysticks.Count;

			/// <summary>Stand-in only: connects a gamepad (id: the lowest free one) and raises ControllerConnectedEvent.</summary>
			public Controller AddJoystick(string name)
			{
				int id = 0;
				while (m_Joysticks.Exists(j => j.m_Id == id))
					id++;
				var joystick = new Controller(name, id, ControllerType.Joystick);
				m_Joysticks.Add(joystick);
				ControllerConnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(joystick));
				return joystick;
			}

			/// <summary>Stand-in only: disconnects a gamepad (its maps go) and raises ControllerDisconnectedEvent.</summary>
			public void RemoveJoystick(Controller joystick)
			{
				if (!m_Joysticks.Remove(joystick))
					return;
				joystick.m_Connected = false;
				ControllerDisconnectedEvent?.Invoke(new ControllerStatusChangedEventArgs(joystick));
			}

			internal IEnumerable<Controller> OfType(ControllerType type)
			{
				return type == ControllerType.Keyboard ? new[] { m_Keyboard } : type == ControllerType.Mouse ? new[] { m_Mouse } : m_Joysticks.ToArray();
			}
		}

		public class MappingHelper
		{
			private readonly List<InputAction> m_Actions = new List<InputAction>();
			private readonly List<InputCategory> m_Categories = new List<InputCategory>();
			private readonly List<string> m_MapCategories = new List<string>();
			private readonly List<string> m_Layouts = new List<string>();

			public IEnumerable<InputCategory> UserAssignableActionCategories =>
				m_Categories.Where(c => m_Actions.Exists(a => a.categoryId == c.id && a.userAssignable)).ToArray();

			public IEnumerable<InputAction> UserAssignableActionsInCategory(int categoryId) =>
				m_Actions.Where(a => a.categoryId == categoryId && a.userAssignable).ToArray();

			/// <summary>Stand-in only: registers an action by one of the game's names (again: returns the existing one).</summary>
			public InputAction AddAction(string name, InputActionType type, string category = "Default", bool userAssignable = true)
			{
				InputAction action = m_Actions.Find(a => a.name == name);
				if (action != null)
					return action;
				InputCategory cat = m_Categories.Find(c => c.name == category);
				if (cat == null)
					m_Categories.Add(cat = new InputCategory(m_Categories.Count, category));
				action = new InputAction(m_Actions.Count, name, type, cat.id, userAssignable);
				m_Actions.Add(action);
				return action;
			}

			internal int ActionId(string name) => m_Actions.FindIndex(a => a.name == name);
			internal int MapCategoryId(string name) => IdOf(m_MapCategories, name);
			internal int LayoutId(string name) => IdOf(m_Layouts, name);

			private static int IdOf(List<string> names, string name)
			{
				if (!names.Contains(name))
					names.Add(name);
				return names.IndexOf(name);
			}
		}
	}
}
