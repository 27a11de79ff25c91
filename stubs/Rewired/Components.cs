// Stand-in for Rewired's Unity components: the PlayerMouse (a software pointer, plain state) and the
// Unity UI input module, whose mouse source is the scene's PlayerMouse; plus the namespaces the game imports.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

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

		public class Axis
		{
			public float absoluteToRelativeSensitivity { get; set; } = 1f;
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

		public Rewired.UI.IMouseInputSource GetMouseInputSource(int playerId, int mouseIndex) => FindObjectOfType<Rewired.Components.PlayerMouse>();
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
