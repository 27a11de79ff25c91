// The host's part for the save/load menu and the settings screen: the parts of their prefabs that a saved
// scene holds (a slot's selectable, the cassette prefab, the labels' tooltips), the cassette case data, the
// tape animation played while a save loads, the default keyboard and mouse maps that the Controls tab
// lists, and the status toast template (a hidden child of the status panel) that tells what was saved.
using Melnelin;
using Rewired;
using UnityEngine;

namespace Example
{
	public static partial class GameScene
	{
		private static void SaveAndSettingsParts(Game game)
		{
			game.m_Assets.CassetteData = Asset<CassetteDataSO>("CassetteData");

			GameObject toast = Wiring.Child(game.ui.m_Status.transform, "Notification");
			toast.AddComponent<CanvasGroup>();
			Wiring.Child(toast.transform, "Text").AddComponent<TMPro.TextMeshProUGUI>();
			Wiring.Child(toast.transform, "Icon").AddComponent<UnityEngine.UI.Image>();
			game.ui.m_Status.NotificationPrefab = toast;

			SaveLoadMenu saveLoad = game.ui.m_SaveLoad;
			saveLoad.AutoSaveSlot.AddComponent<GuiSelectable>();
			saveLoad.ManualSlotTemplate.AddComponent<GuiSelectable>();
			var cassette = new GameObject("Cassette", typeof(RectTransform)).AsPrefab();
			cassette.AddComponent<Cassette>();
			Set(cassette.GetComponent<Cassette>(), "CoverSprites", new[] { Sprite.Placeholder("cover0"), Sprite.Placeholder("cover1") });
			Wiring.Fill(cassette);
			saveLoad.CassetteDefaultPrefab = cassette;
			var tape = new GameObject("TapeLoadingAnimation", typeof(RectTransform)).AsPrefab();
			tape.AddComponent<TapeAnimation>();
			Wiring.Fill(tape);
			foreach (string clip in new[] { "tapeLoading", "tapeUnloading" })
				tape.GetComponent<TapeAnimation>().Anim.AddClip(new AnimationClip { name = clip, length = 2f }, clip);
			game.m_Assets.TapeLoadingAnimationPrefab = tape;

			UISettings settings = game.ui.m_Settings;
			foreach (TMPro.TMP_Text label in new[] { settings.CategoryHeaderInstance.label, settings.CategoryHeaderInstance.labelInactive, settings.ItemInstance.Label })
				label.gameObject.AddComponent<UITooltip>().stringCategory = TextStrings.Category.UI;
			Wiring.Child(settings.GroupHeaderInstance, "Label").AddComponent<TMPro.TextMeshProUGUI>();

			ControllerMap keyboard = ReInput.players.GetPlayer(0).controllers.maps.AddDefaultMap(ControllerType.Keyboard);
			keyboard.AddElementMap(GameInput.Action, "Space", KeyCode.Space);
			keyboard.AddElementMap(GameInput.Inventory, "I", KeyCode.I);
			ReInput.players.GetPlayer(0).controllers.maps.AddDefaultMap(ControllerType.Mouse).AddElementMap(GameInput.CursorClick, "Left Mouse Button");
		}
	}
}
