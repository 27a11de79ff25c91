// The host's part for the maps and navigation panels: the world pointer's arrow with its particles, its distance
// label and its flash clips.
using Melnelin;
using UnityEngine;

namespace Example
{
	public static partial class GameScene
	{
		private static void MapPanels(GameUI ui)
		{
			WorldPointer pointer = ui.m_Pointer;
			pointer.OriginPosition = (RectTransform)Wiring.Child(pointer.transform, "Origin").transform;
			Wiring.Child(pointer.OriginPosition, "Particles").AddComponent<ParticleSystem>();
			pointer.DistanceLabelPivot = (RectTransform)Wiring.Child(pointer.transform, "DistancePivot").transform;
			Wiring.Child(pointer.DistanceLabelPivot, "Label").AddComponent<TMPro.TextMeshProUGUI>();
			pointer.AnimateFlash = Wiring.Child(pointer.transform, "Flash").AddComponent<Animation>();
			Clips(pointer.AnimateFlash, "WorldPointerFlash", "WorldPointerMarkX");
		}
	}
}
