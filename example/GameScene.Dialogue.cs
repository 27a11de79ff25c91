// The host's part for the dialogue box and the HUD panels: the parts their prefabs hold in the editor. A
// typewriter sits on the text field it writes into, the options panel fades as a group and its item
// template carries a label, a pointer trigger and a highlight; a status toast is a template in its panel; the legacy animations hold their clips, and
// the icon data holds the machine portrait, the item icon is a button prefab, the screen transition's clip calls its event listener at its middle and at its end.
using Febucci.UI;
using Melnelin;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Example
{
	public static partial class GameScene
	{
		private static AnimationClip Clip(Animation animation, string name, float length = 0.3f)
		{
			var clip = new AnimationClip { name = name, length = length };
			animation.AddClip(clip, name);
			return clip;
		}

		private static void Clips(Animation animation, params string[] names)
		{
			foreach (string name in names)
				Clip(animation, name);
		}

		private static void Dialogue(GameObject root)
		{
			Game game = root.GetComponent<Game>();
			game.m_IconData.Machine = Sprite.Placeholder("Machine");
			if (game.m_Assets.ItemBase == null)
			{
				var icon = new GameObject("ItemBase", typeof(RectTransform));
				icon.AddComponent<ItemUI>();
				icon.AddComponent<GuiSelectable>();
				icon.AddComponent<UnityEngine.UI.Button>();
				icon.AddComponent<EventTrigger>();
				Wiring.Fill(icon);
				game.m_Assets.ItemBase = icon.AsPrefab();
			}
			foreach (TextType text in root.GetComponentsInChildren<TextType>(true))
				Set(text, "_textAnimatorPlayer", text.m_TMTextField.gameObject.AddComponent<TextAnimatorPlayer>());
			foreach (UIMessage message in root.GetComponentsInChildren<UIMessage>(true))
			{
				message.OptionsPanel.gameObject.AddComponent<CanvasGroup>();
				GameObject item = message.OptionsItem;
				Wiring.Child(item.transform, "Label").AddComponent<TextMeshProUGUI>();
				item.AddComponent<EventTrigger>();
				Wiring.Child(item.transform, "highlight");
				Clips(message.WindowPopupAnimation, "chatTextPopup", "chatFoodTextDrop");
				Clips(message.FaceAnimation, "normal");
			}
			foreach (UITooltips tips in root.GetComponentsInChildren<UITooltips>(true))
			{
				Clips(tips.ItemReceivedAnimation, "itemReceivedPopup", "itemIdentifiedPopup", "itemHidePopup");
				tips.TransitionEventListener = tips.Transition.gameObject.AddComponent<AnimationEventListener>();
				foreach (string name in new[] { "transitionExpand", "transitionShrink" })
				{
					AnimationClip clip = Clip(tips.Transition, name, 1f);
					clip.AddEvent(new AnimationEvent { time = 0.5f, functionName = "OnEvent", stringParameter = "mid" });
					clip.AddEvent(new AnimationEvent { time = 1f, functionName = "OnEvent", stringParameter = "end" });
				}
			}
			foreach (SceneHUD hud in root.GetComponentsInChildren<SceneHUD>(true))
			{
				Clips(Get<Animation>(hud, "ZoneAnimation"), "zoneShow", "zoneHide");
				Clips(Get<Animation>(hud, "PopupContainer"), "popupPortraitShow", "popupPortraitHide");
			}
			foreach (UIStatus status in root.GetComponentsInChildren<UIStatus>(true))
			{
				if (status.NotificationPrefab.GetComponentInChildren<TextMeshProUGUI>(true) != null)
					continue;
				GameObject toast = Wiring.Child(status.transform, "Notification");
				toast.AddComponent<UnityEngine.UI.Image>();
				toast.AddComponent<CanvasGroup>();
				Wiring.Child(toast.transform, "Text").AddComponent<TextMeshProUGUI>();
				status.NotificationPrefab = toast;
			}
			foreach (UICaptions captions in root.GetComponentsInChildren<UICaptions>(true))
				Clips(captions.EdgeLabel, "inventoryZonePrompt", "inventoryZoneSelected", "inventoryZoneInvalid");
		}
	}
}
