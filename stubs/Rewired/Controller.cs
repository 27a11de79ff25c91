// Stand-in for Rewired's controllers (keyboard, mouse, joystick) and the gamepad template. A joystick's
// element ids are taken as the gamepad template's element ids.
using System.Collections.Generic;

namespace Rewired
{
	public class Controller
	{
		internal readonly int m_Id;
		internal bool m_Connected = true;
		internal double m_LastTimeButtonPressed;

		internal Controller(string name, int id, ControllerType type)
		{
			this.name = name;
			m_Id = id;
			this.type = type;
		}

		public string name { get; }
		public ControllerType type { get; }

		public double GetLastTimeAnyButtonPressed() => m_LastTimeButtonPressed;

		/// <summary>
		/// Every joystick has the gamepad template here, while the keyboard and mouse give null; in
		/// Rewired only joysticks it recognises as gamepads have that template, and other joysticks
		/// give null as well.
		/// </summary>
		public T GetTemplate<T>() where T : class => type == ControllerType.Joystick ? GamepadTemplate.s_Instance as T : null;

		private sealed class GamepadTemplate : IGamepadTemplate
		{
			internal static readonly GamepadTemplate s_Instance = new GamepadTemplate();

			public int GetElementTargets(ActionElementMap actionElementMap, IList<ControllerTemplateElementTarget> results)
			{
				if (actionElementMap == null || actionElementMap.elementIdentifierId < 0)
					return 0;
				results.Add(new ControllerTemplateElementTarget(new ControllerTemplateElement(actionElementMap.elementIdentifierId)));
				return 1;
			}
		}
	}

	public interface IGamepadTemplate
	{
		int GetElementTargets(ActionElementMap actionElementMap, IList<ControllerTemplateElementTarget> results);
	}

	public class ControllerTemplateElement
	{
		internal ControllerTemplateElement(int id) { this.id = id; }

		public int id { get; }
	}

	public struct ControllerTemplateElementTarget
	{
		internal ControllerTemplateElementTarget(ControllerTemplateElement element) { this.element = element; }

		public ControllerTemplateElement element { get; }
	}
}
