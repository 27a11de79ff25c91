// The host's part for the game menu's tabs: the templates their prefabs hold. A task row has its label, a
// data point row is a selectable button, a paragraph template holds its text (and a button when it plays a
// knot), a tag group holds a tag button template, the picture block holds its frame and its image,
// the tag filter's button template sits in its popup.
using Melnelin;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
	public static partial class GameScene
	{
		private static TMP_Text Label(GameObject go) => Wiring.Child(go.transform, "Label").AddComponent<TextMeshProUGUI>();

		private static void Menu(GameObject root)
		{
			foreach (UITodo todo in root.GetComponentsInChildren<UITodo>(true))
				foreach (string name in new[] { "TaskTemplate", "SubtaskTemplate", "SubtaskDoneTemplate" })
					Get<GameObject>(todo, name).AddComponent<UITask>().label = Label(Get<GameObject>(todo, name));
			foreach (DataPointView view in root.GetComponentsInChildren<DataPointView>(true))
				view.gameObject.AddComponent<GuiSelectable>();
			foreach (DataTextRenderer text in root.GetComponentsInChildren<DataTextRenderer>(true))
			{
				Label(Get<GameObject>(text, "DataParagraphTemplate"));
				GameObject play = Get<GameObject>(text, "DataParagraphPlayTemplate");
				Label(play);
				play.AddComponent<Button>();
				GameObject tags = Get<GameObject>(text, "DataTagsGroupTemplate");
				GameObject tag = Wiring.Child(tags.transform, "TagTemplate");
				tag.AddComponent<Button>();
				Label(tag);
				Set(tags.AddComponent<TagGroup>(), "TagTemplate", tag);
				GameObject image = Get<GameObject>(text, "DataImageBlock");
				image.AddComponent<Image>();
				Wiring.Child(image.transform, "Image").AddComponent<Image>();
			}
			foreach (UIData data in root.GetComponentsInChildren<UIData>(true))
			{
				Label(Get<GameObject>(data, "FilterButton"));
				Get<Button>(data, "AddFilterTemplate").transform.SetParent(Get<GameObject>(data, "AddFilterPopup").transform, false);
			}
		}
	}
}
