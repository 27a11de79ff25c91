// The host's part for the game menu's tabs: the templates their prefabs hold. A task row has its label, a
// data point row is a selectable button (a wild job's row has a close button that declines it), a paragraph
// template holds its text (and a button when it plays a knot), a tag group holds a tag button template, the
// picture block holds its frame and its image, the tag filter's button template sits in its popup. The menu's
// close hint, the filter's add and clear buttons and the popup's close button are joined to their handlers.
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
			foreach (UIGameMenu menu in root.GetComponentsInChildren<UIGameMenu>(true))
				Joined(Get<GameObject>(menu, "CloseHint"), menu.OnCloseClicked);
			foreach (UITodo todo in root.GetComponentsInChildren<UITodo>(true))
			{
				foreach (string name in new[] { "TaskTemplate", "SubtaskTemplate", "SubtaskDoneTemplate" })
					Get<GameObject>(todo, name).AddComponent<UITask>().label = Label(Get<GameObject>(todo, name));
				var wild = Get<GameObject>(Get<DataCategoryView>(todo, "JobsWild"), "PointTemplate").GetComponent<DataPointView>();
				Joined(Wiring.Child(wild.transform, "Close"), wild.OnCloseClicked);
			}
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
				Joined(Get<GameObject>(data, "AddFilterButton"), data.OnAddFilterClicked);
				Joined(Get<GameObject>(data, "ClearFilterButton"), data.OnClearFilterClicked);
				Joined(Wiring.Child(Get<GameObject>(data, "AddFilterPopup").transform, "Close"), data.OnCloseFiltersClicked);
			}
		}
	}
}
