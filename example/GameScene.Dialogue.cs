// The host's part for the dialogue box and the HUD panels: the parts their prefabs hold in the editor. A
// typewriter sits on the text field it writes into; the legacy animations hold their clips, the screen
// transition's clip calling its event listener at its middle and end, the zone clips showing the zone label at the
// start of "zoneShow" and hiding it at the end of "zoneHide". The data assets get the machine portrait
// and the face collections of src/Assets/Data/Faces.json: placeholder sprites by name, face prefabs (an image) by tag.
using System.Collections.Generic;
using System.IO;
using Febucci.UI;
using Melnelin;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Example
{
	public static partial class GameScene
	{
		private static T Part<T>(GameObject go) where T : Component => go.GetComponent<T>() ? go.GetComponent<T>() : go.AddComponent<T>();

		private static AnimationClip Clip(Animation animation, string name, float length = 0.3f)
		{
			if (animation[name])
				return animation[name].clip;
			var clip = new AnimationClip { name = name, length = length };
			animation.AddClip(clip, name);
			return clip;
		}

		private static void Clips(Animation animation, params string[] names)
		{
			foreach (string name in names)
				Clip(animation, name);
		}

		private class FaceSet
		{
			public string name;
			public List<string> Sprites, Prefabs;
			public TextType.CharacterAudio Audio;
		}

		private static List<Faces> FaceCollections()
		{
			var sets = JsonConvert.DeserializeObject<Dictionary<string, List<FaceSet>>>(File.ReadAllText(Path.Combine(DataFolder, "Faces.json")))["Faces"];
			return sets.ConvertAll(set =>
			{
				Faces faces = ScriptableObject.CreateInstance<Faces>();
				faces.name = set.name;
				faces.Sprites = set.Sprites.ConvertAll(x => Sprite.Placeholder(x));
				faces.Prefabs = set.Prefabs.ConvertAll(tag =>
				{
					var face = new GameObject(tag, typeof(RectTransform)).AsPrefab();
					face.AddComponent<UnityEngine.UI.Image>().sprite = Sprite.Placeholder(set.name + "_" + tag);
					return face;
				});
				faces.Audio = set.Audio;
				return faces;
			});
		}

		private static void Dialogue(GameObject root)
		{
			Game game = root.GetComponent<Game>();
			game.m_IconData.Machine = Sprite.Placeholder("Machine");
			game.m_IconData.Faces = FaceCollections();
			foreach (TextType text in root.GetComponentsInChildren<TextType>(true))
				Set(text, "_textAnimatorPlayer", Part<TextAnimatorPlayer>(text.m_TMTextField.gameObject));
			foreach (UIMessage message in root.GetComponentsInChildren<UIMessage>(true))
			{
				Clips(message.WindowPopupAnimation, "chatTextPopup", "chatFoodTextDrop");
				Clips(message.FaceAnimation, "normal");
			}
			foreach (UITooltips tips in root.GetComponentsInChildren<UITooltips>(true))
			{
				Clips(tips.ItemReceivedAnimation, "itemReceivedPopup", "itemIdentifiedPopup", "itemHidePopup");
				tips.TransitionEventListener = Part<AnimationEventListener>(tips.Transition.gameObject);
				foreach (string name in new[] { "transitionExpand", "transitionShrink" })
				{
					if (tips.Transition[name])
						continue;
					AnimationClip clip = Clip(tips.Transition, name, 0.4f);
					clip.AddEvent(new AnimationEvent { time = 0.2f, functionName = "OnEvent", stringParameter = "mid" });
					clip.AddEvent(new AnimationEvent { time = 0.4f, functionName = "OnEvent", stringParameter = "end" });
				}
			}
			foreach (SceneHUD hud in root.GetComponentsInChildren<SceneHUD>(true))
			{
				Animation zone = Get<Animation>(hud, "ZoneAnimation");
				zone.gameObject.AddComponent<ActiveKeys>().Target = Get<TMP_Text>(hud, "ZoneLabel").gameObject;
				Clip(zone, "zoneShow").AddEvent(new AnimationEvent { time = 0f, functionName = "Activate" });
				AnimationClip hide = Clip(zone, "zoneHide");
				hide.AddEvent(new AnimationEvent { time = hide.length, functionName = "Deactivate" });
				Clips(Get<Animation>(hud, "PopupContainer"), "popupPortraitShow", "popupPortraitHide");
			}
			foreach (UICaptions captions in root.GetComponentsInChildren<UICaptions>(true))
				Clips(captions.EdgeLabel, "inventoryZonePrompt", "inventoryZoneSelected", "inventoryZoneInvalid");
		}
	}
}
