// The host's part for the prefabs that Game.Assets holds and the jobs of the NPCs, visual components and debug
// menu make copies of: the item picture (ItemUI with its parts), the dream object (a DreamObject with the
// legacy Animation of its dream clips) and the radio noise of an ambush. Each is made only where it is missing.
using Melnelin;
using UnityEngine;

namespace Example
{
	public static partial class GameScene
	{
		private static void AssetPrefabs(Assets assets)
		{
			if (assets.ItemBase == null)
			{
				var item = new GameObject("ItemBase", typeof(RectTransform));
				item.AddComponent<ItemUI>();
				item.AddComponent<GuiSelectable>();
				item.AddComponent<UnityEngine.UI.Button>();
				item.AddComponent<UnityEngine.EventSystems.EventTrigger>();
				Wiring.Fill(item);
				assets.ItemBase = item.AsPrefab();
			}
			if (assets.DreamObjectPrefab == null)
			{
				var dream = new GameObject("DreamObject");
				dream.AddComponent<DreamObject>();
				Animation clips = dream.AddComponent<Animation>();
				clips.AddClip(new AnimationClip { length = 1f }, "dreamWobble");
				clips.AddClip(new AnimationClip { length = 1f }, "dreamSpin");
				assets.DreamObjectPrefab = dream.AsPrefab();
			}
			if (assets.RadioOutAnimation == null)
				assets.RadioOutAnimation = new GameObject("RadioOutAnimation").AsPrefab();
		}
	}
}
