// Stand-in for the UI-module types of namespace UnityEngine: Canvas and CanvasGroup (state holders) and
// RectTransformUtility (the screen-to-rect conversion as plain maths).
namespace UnityEngine
{
	public sealed class Canvas : Behaviour
	{
		public Camera worldCamera;

		/// <summary>No-op: there is no layout or mesh to bring up to date.</summary>
		public static void ForceUpdateCanvases() { }
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha = 1f;
	}

	public static class RectTransformUtility
	{
		/// <summary>With no camera (screen-space overlay) the screen point is taken as a world point; with one it goes
		/// through the camera. The world point then maps into the rect through its world position and lossy scale.</summary>
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			Vector3 world = cam == null ? (Vector3)screenPoint : cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0f));
			Vector3 origin = rect.position, scale = rect.lossyScale;
			localPoint = new Vector2(
				scale.x == 0f ? 0f : (world.x - origin.x) / scale.x,
				scale.y == 0f ? 0f : (world.y - origin.y) / scale.y);
			return true;
		}
	}
}
