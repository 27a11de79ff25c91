// Stand-in for the UnityEngine.UI layout types (Unity UI package): layout groups as plain components and
// LayoutRebuilder as a no-op (there is no layout pass here).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class LayoutGroup : UIBehaviour { }

	public class VerticalLayoutGroup : LayoutGroup { }

	public static class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
	}
}
