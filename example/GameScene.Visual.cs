// The host's part for the visual components: the dream object prefab that Game.Assets holds (a DreamObject
// with the legacy Animation of its dream clips), which DreamObject wraps each dream-world object in.
using Melnelin;
using UnityEngine;

namespace Example
{
	public static partial class GameScene
	{
		private static void VisualParts(Game game)
		{
			if (game.m_Assets.DreamObjectPrefab != null)
				return;
			var dream = new GameObject("DreamObject");
			dream.AddComponent<DreamObject>();
			Animation clips = dream.AddComponent<Animation>();
			clips.AddClip(new AnimationClip { length = 1f }, "dreamWobble");
			clips.AddClip(new AnimationClip { length = 1f }, "dreamSpin");
			game.m_Assets.DreamObjectPrefab = dream.AsPrefab();
		}
	}
}
