// The host's part for the save/load menu and the settings screen: the parts of their prefabs that a saved
// scene holds (a slot's selectable, the cassette prefab, the labels' tooltips), the cassette case data, the
// default keyboard and mouse maps that the Controls tab lists come with the input's.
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


			SaveLoadMenu saveLoad = game.ui.m_SaveLoad;
			saveLoad.AutoSaveSlot.AddComponent<GuiSelectable>();
			saveLoad.ManualSlotTemplate.AddComponent<GuiSelectable>();
			var cassette = new GameObject("Cassette", typeof(RectTransform)).AsPrefab();
			cassette.AddComponent<Cassette>();
			Set(cassette.GetComponent<Cassette>(), "CoverSprites", new[] { Sprite.Placeholder("cover0"), Sprite.Placeholder("cover1") });
			Wiring.Fill(cassette);
			saveLoad.CassetteDefaultPrefab = cassette;

			UISettings settings = game.ui.m_Settings;
			foreach (TMPro.TMP_Text label in new[] { settings.CategoryHeaderInstance.label, settings.CategoryHeaderInstance.labelInactive, settings.ItemInstance.Label })
				label.gameObject.AddComponent<UITooltip>().stringCategory = TextStrings.Category.UI;
			Wiring.Child(settings.GroupHeaderInstance, "Label").AddComponent<TMPro.TextMeshProUGUI>();

		}
	}
}
