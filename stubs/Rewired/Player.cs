// Stand-in for Rewired's Player: action values set by the host or a test (a button is a value of 1 or 0),
// the controllers it reads (every connected one) and its controller maps, loaded from the defaults the
// host set for each controller type. While the player has maps and all are disabled, its actions read 0.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
	public class Player
	{
		// GetButtonRepeating: first repeat after this long held, then one every interval (unscaled seconds).
		private const float RepeatDelay = 0.3f;
		private const float RepeatInterval = 0.2f;

		private readonly Dictionary<string, ActionState> m_Actions = new Dictionary<string, ActionState>();

		private class ActionState
		{
			public float m_Value;
			public int m_ChangeFrame = -1;
			public float m_PressTime;
		}

		internal Player() { controllers = new ControllerHelper(); }

		public ControllerHelper controllers { get; }

		/// <summary>Stand-in only: the last SetVibration call (motor index, level, duration).</summary>
		public (int motorIndex, float motorLevel, float duration) lastVibration { get; private set; }

		public float GetAxis(string actionName) => controllers.maps.Blocked ? 0f : State(actionName).m_Value;

		public bool GetButton(string actionName) => GetAxis(actionName) != 0f;

		public bool GetButtonDown(string actionName) => GetButton(actionName) && State(actionName).m_ChangeFrame == Time.frameCount;

		public bool GetButtonUp(string actionName) => !controllers.maps.Blocked && State(actionName).m_Value == 0f && State(actionName).m_ChangeFrame == Time.frameCount;

		public bool GetButtonRepeating(string actionName)
		{
			if (!GetButton(actionName))
				return false;
			float held = Time.unscaledTime - State(actionName).m_PressTime;
			return GetButtonDown(actionName) || Repeats(held) != Repeats(held - Time.unscaledDeltaTime);
		}

		private static int Repeats(float held) => held < RepeatDelay ? -1 : (int)((held - RepeatDelay) / RepeatInterval);

		public void SetVibration(int motorIndex, float motorLevel, float duration) => lastVibration = (motorIndex, motorLevel, duration);

		/// <summary>Stand-in only: presses or releases a button action; a press marks <paramref name="source"/> as the last active controller.</summary>
		public void SetButton(string actionName, bool down, ControllerType source = ControllerType.Keyboard) => SetAxis(actionName, down ? 1f : 0f, source);

		/// <summary>Stand-in only: sets an action's value; it reads as pressed (down on the frame it changes) while not 0.</summary>
		public void SetAxis(string actionName, float value, ControllerType source = ControllerType.Keyboard)
		{
			ActionState s = State(actionName);
			if ((s.m_Value != 0f) != (value != 0f))
			{
				s.m_ChangeFrame = ReInput.InputFrame;
				s.m_PressTime = Time.unscaledTime;
			}
			s.m_Value = value;
			Controller c = ReInput.controllers.OfType(source).FirstOrDefault();
			if (value != 0f && c != null)
			{
				c.m_LastTimeButtonPressed = Time.unscaledTime;
				controllers.m_LastActive = c;
			}
		}

		private ActionState State(string actionName)
		{
			if (!m_Actions.TryGetValue(actionName, out ActionState s))
				m_Actions[actionName] = s = new ActionState();
			return s;
		}

		public class ControllerHelper
		{
			internal Controller m_LastActive;

			internal ControllerHelper() { maps = new MapHelper(); }

			public MapHelper maps { get; }

			public Controller GetController(ControllerType controllerType, int controllerId) =>
				ReInput.controllers.OfType(controllerType).FirstOrDefault(c => c.m_Id == controllerId);

			public Controller GetLastActiveController() => m_LastActive != null && m_LastActive.m_Connected ? m_LastActive : null;

			public class MapHelper
			{
				private readonly List<ControllerMap> m_Maps = new List<ControllerMap>();
				private readonly List<ControllerMap> m_Defaults = new List<ControllerMap>();

				internal MapHelper() { }

				internal bool Blocked => m_Maps.Exists(m => m.controller.m_Connected) && !m_Maps.Exists(m => m.enabled && m.controller.m_Connected);

				public ControllerMap GetMap(ControllerType controllerType, int controllerId, string categoryName, string layoutName)
				{
					int category = ReInput.mapping.MapCategoryId(categoryName), layout = ReInput.mapping.LayoutId(layoutName);
					return Maps(controllerType, controllerId).FirstOrDefault(m => m.categoryId == category && m.layoutId == layout);
				}

				public ControllerMap GetFirstMapInCategory(ControllerType controllerType, int controllerId, string categoryName)
				{
					int category = ReInput.mapping.MapCategoryId(categoryName);
					return Maps(controllerType, controllerId).FirstOrDefault(m => m.categoryId == category);
				}

				/// <summary>Replaces the controller's map of the same category and layout; false when that controller is not connected.</summary>
				public bool AddMapFromJson(ControllerType controllerType, int controllerId, string json)
				{
					Controller c = ReInput.controllers.OfType(controllerType).FirstOrDefault(x => x.m_Id == controllerId);
					if (c == null)
						return false;
					ControllerMap map = ControllerMap.FromJson(json, controllerType, c);
					Maps(controllerType, controllerId);
					m_Maps.RemoveAll(m => m.controller == c && m.categoryId == map.categoryId && m.layoutId == map.layoutId);
					m_Maps.Add(map);
					return true;
				}

				public void LoadDefaultMaps(ControllerType controllerType) => m_Maps.RemoveAll(m => m.m_Type == controllerType);

				public void SetAllMapsEnabled(bool state)
				{
					foreach (ControllerType type in new[] { ControllerType.Keyboard, ControllerType.Mouse, ControllerType.Joystick })
						foreach (ControllerMap m in Maps(type, -1))
							m.enabled = state;
				}

				public IEnumerable<ActionElementMap> ElementMapsWithAction(ControllerType controllerType, string actionName, bool skipDisabledMaps)
				{
					int actionId = ReInput.mapping.ActionId(actionName);
					return Maps(controllerType, -1).Where(m => m.enabled || !skipDisabledMaps)
						.SelectMany(m => m.m_ElementMaps).Where(a => a.actionId == actionId).ToArray();
				}

				/// <summary>Stand-in only: the default map of a controller type (the host fills it with AddElementMap); each
				/// controller of that type gets a copy when first asked for, and again after LoadDefaultMaps.</summary>
				public ControllerMap AddDefaultMap(ControllerType controllerType, string categoryName = "Default", string layoutName = "Default")
				{
					var map = new ControllerMap(controllerType, ReInput.mapping.MapCategoryId(categoryName), ReInput.mapping.LayoutId(layoutName), null);
					m_Defaults.RemoveAll(m => m.m_Type == controllerType && m.categoryId == map.categoryId && m.layoutId == map.layoutId);
					m_Defaults.Add(map);
					m_Maps.RemoveAll(m => m.m_Type == controllerType);
					return map;
				}

				/// <summary>The live maps of the connected controllers of a type (-1: any id), loading defaults for controllers that have none.</summary>
				private List<ControllerMap> Maps(ControllerType type, int controllerId)
				{
					m_Maps.RemoveAll(m => !m.controller.m_Connected);
					foreach (Controller c in ReInput.controllers.OfType(type))
						if ((controllerId < 0 || c.m_Id == controllerId) && !m_Maps.Exists(m => m.controller == c))
							m_Maps.AddRange(m_Defaults.Where(d => d.m_Type == type).Select(d => d.Copy(c)));
					return m_Maps.Where(m => m.m_Type == type && (controllerId < 0 || m.controller.m_Id == controllerId)).ToList();
				}
			}
		}
	}
}
