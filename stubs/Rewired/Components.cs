// Stand-in for Rewired's Unity components: the PlayerMouse (a software pointer, plain state; its left button is
// pressed by a player's action) and the Unity UI input module, whose mouse source is the scene's PlayerMouse and
// which sends pointer events to the object that the host names under the pointer; plus the namespaces the game imports.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Rewired.UI
{
	public interface IMouseInputSource
	{
		Vector2 screenPosition { get; }
	}
}

namespace Rewired.Components
{
	public class PlayerMouse : MonoBehaviour, Rewired.UI.IMouseInputSource
	{
		public Vector2 screenPosition { get; set; }
		public bool useHardwarePointerPosition { get; set; }
		public Rect movementArea { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public Axis xAxis { get; } = new Axis();
		public Axis yAxis { get; } = new Axis();
		public Button leftButton { get; } = new Button();

		public class Axis
		{
			public float absoluteToRelativeSensitivity { get; set; } = 1f;
		}

		public class Button
		{
			/// <summary>The player's action that presses the button (set by the host, as the inspector does).</summary>
			public string actionName { get; set; }
		}
	}
}

namespace Rewired.Integration.UnityUI
{
	public class PlayerPointerEventData : PointerEventData { }

	public class RewiredStandaloneInputModule : PointerInputModule
	{
		/// <summary>Pointer data by player id, then per mouse a table by pointer id (empty unless the host or a test fills it).</summary>
		public Dictionary<int, Dictionary<int, PlayerPointerEventData>[]> m_PlayerPointerData = new Dictionary<int, Dictionary<int, PlayerPointerEventData>[]>();

		private GameObject m_Entered, m_Pressed;

		public Rewired.UI.IMouseInputSource GetMouseInputSource(int playerId, int mouseIndex) => FindObjectOfType<Rewired.Components.PlayerMouse>();

		/// <summary>As Unity's module: when the object under the pointer (the first pointerEnter named in m_PlayerPointerData)
		/// changes, pointer exit and enter along its parents up to the common one; when the mouse's left button goes down
		/// and up over the same click handler (the first parent with an EventTrigger or a Button), a pointer click to it.</summary>
		public override void Process()
		{
			int playerId = 0;
			PlayerPointerEventData data = null;
			foreach (KeyValuePair<int, Dictionary<int, PlayerPointerEventData>[]> player in m_PlayerPointerData)
				foreach (Dictionary<int, PlayerPointerEventData> mouse in player.Value)
					if (data == null && mouse.TryGetValue(-1, out PlayerPointerEventData d) && d.pointerEnter != null)
						(playerId, data) = (player.Key, d);
			GameObject over = data?.pointerEnter;
			data ??= new PlayerPointerEventData();
			if (over != m_Entered)
			{
				Transform common = over != null ? over.transform : null;
				while (common != null && (m_Entered == null || !m_Entered.transform.IsChildOf(common)))
					common = common.parent;
				for (Transform t = m_Entered != null ? m_Entered.transform : null; t != null && t != common; t = t.parent)
					Send(t.gameObject, EventTriggerType.PointerExit, data);
				m_Entered = over;
				for (Transform t = over != null ? over.transform : null; t != null && t != common; t = t.parent)
					Send(t.gameObject, EventTriggerType.PointerEnter, data);
			}
			string click = ((Rewired.Components.PlayerMouse)GetMouseInputSource(playerId, 0))?.leftButton.actionName;
			if (click == null)
				return;
			Player input = ReInput.players.GetPlayer(playerId);
			if (input.GetButtonDown(click))
				m_Pressed = ClickHandler(over);
			if (input.GetButtonUp(click))
			{
				GameObject handler = ClickHandler(over);
				if (handler != null && handler == m_Pressed)
				{
					Send(handler, EventTriggerType.PointerClick, data);
					foreach (Button button in handler.GetComponents<Button>())
						button.OnPointerClick(data);
				}
				m_Pressed = null;
			}
		}

		private static void Send(GameObject go, EventTriggerType id, BaseEventData data)
		{
			foreach (EventTrigger trigger in go.GetComponents<EventTrigger>())
				trigger.Execute(id, data);
		}

		private static GameObject ClickHandler(GameObject go)
		{
			for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
				if (Array.Exists(t.GetComponents<UIBehaviour>(), c => (c is EventTrigger || c is Button) && c.isActiveAndEnabled))
					return t.gameObject;
			return null;
		}
	}
}

namespace Rewired.Data
{
	internal static class Placeholder { }
}

namespace Rewired.Utils
{
	internal static class Placeholder { }
}

namespace Rewired.Utils.Classes.Data
{
	internal static class Placeholder { }
}

namespace Rewired.PlayerController
{
	internal static class Placeholder { }
}
