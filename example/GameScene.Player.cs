// The host's part for the Player prefab beyond its core: the Walking controller, the dresses other than
// "normal" in the Skin container (each an animated sprite with its interaction trigger), and the speeder beeper; the cast effect among the game's assets.
using Melnelin;
using UnityEngine;

namespace Example
{
	public static partial class GameScene
	{
		/// <summary>The player's effect prefab held by the game's assets.</summary>
		private static void PlayerAssets(Assets assets) => assets.CastEffect = new GameObject("CastEffect").AsPrefab();

		private static void PlayerParts(Melnelin.Player player)
		{
			player.gameObject.AddComponent<Walking>();
			foreach (string name in new[] { "dreamspace", "datavix" })
			{
				GameObject dress = Wiring.Child(player.SkinContainer, name);
				dress.SetActive(false);
				dress.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController();
				dress.AddComponent<BoxCollider2D>().isTrigger = true;
			}
			foreach (Transform dress in player.SkinContainer)
				dress.gameObject.AddComponent<SpriteRenderer>();
			player.Beeper = Add<SpeederBeeper>(player.transform, "Beeper");
		}
	}
}
