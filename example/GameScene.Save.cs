// The host's part for the save/load menu and the settings screen: the parts of their prefabs that a saved
// scene holds (a slot's selectable, the cassette prefab with its case button joined to its click and hover, the
// labels' tooltips, the rows' hover, step buttons and slider, the binding button, the back button), the cassette case data, the
// default keyboard and mouse maps that the Controls tab lists come with the input's.
using Melnelin;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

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
			Cassette tape = cassette.AddComponent<Cassette>();
			Set(tape, "CoverSprites", new[] { Sprite.Placeholder("cover0"), Sprite.Placeholder("cover1") });
			Wiring.Fill(cassette);
			Button caseButton = Get<Button>(tape, "CaseButton");
			caseButton.onClick.AddPersistentListener(tape.OnClicked);
			On(caseButton.gameObject, EventTriggerType.PointerEnter).AddPersistentListener<bool>(tape.OnHovered, true);
			On(caseButton.gameObject, EventTriggerType.PointerExit).AddPersistentListener<bool>(tape.OnHovered, false);
			saveLoad.CassetteDefaultPrefab = cassette;

			UISettings settings = game.ui.m_Settings;
			foreach (TMPro.TMP_Text label in new[] { settings.CategoryHeaderInstance.label, settings.CategoryHeaderInstance.labelInactive, settings.ItemInstance.Label })
				label.gameObject.AddComponent<UITooltip>().stringCategory = TextStrings.Category.UI;
			Wiring.Child(settings.GroupHeaderInstance, "Label").AddComponent<TMPro.TextMeshProUGUI>();
			UISettingsItem row = settings.ItemInstance;
			On(row.gameObject, EventTriggerType.PointerEnter).AddPersistentListener(row.OnHovered);
			row.StepLeft.AddComponent<Button>().onClick.AddPersistentListener<int>(row.OnStepClicked, -1);
			row.StepRight.AddComponent<Button>().onClick.AddPersistentListener<int>(row.OnStepClicked, 1);
			row.SliderVolume.onValueChanged.AddPersistentListener(row.OnSliderValueChanged);
			UIInputBinding binding = Get<UIInputBinding>(settings.InputItemInstance, "Binding");
			Joined(binding.gameObject, binding.OnClicked);
			On(binding.gameObject, EventTriggerType.PointerEnter).AddPersistentListener(binding.OnHovered);
			Joined(Wiring.Child(settings.transform, "Back"), settings.OnBackClicked);

		}
	}
}
