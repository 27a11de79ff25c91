// The host's part for the maps and navigation panels: the map tab's region and zone maps and its notes (a data text
// panel), the HUD's minimap (whose
// zone map saves what the player uncovered), their point icons (hovering an icon's button tells its map), the world
// pointer's arrow with its particles,
// distance label and flash clips, and the fog that covers unexplored places.
using Melnelin;
using UnityEngine;

namespace Example
{
	public static partial class GameScene
	{
		private static void MapPanels(Game game)
		{
			GameUI ui = game.ui;
			WorldPointer pointer = ui.m_Pointer;
			pointer.OriginPosition = (RectTransform)Wiring.Child(pointer.transform, "Origin").transform;
			Wiring.Child(pointer.OriginPosition, "Particles").AddComponent<ParticleSystem>();
			pointer.DistanceLabelPivot = (RectTransform)Wiring.Child(pointer.transform, "DistancePivot").transform;
			Wiring.Child(pointer.DistanceLabelPivot, "Label").AddComponent<TMPro.TextMeshProUGUI>();
			pointer.AnimateFlash = Wiring.Child(pointer.transform, "Flash").AddComponent<Animation>();
			Clips(pointer.AnimateFlash, "WorldPointerFlash", "WorldPointerMarkX");

			UIMap map = (UIMap)ui.m_Menu.tabs[1];
			Set(map, "DataRenderer", Notes(map.transform));
			map.RegionMap = RegionPanel(map.transform);
			map.SubMap = ZonePanel(map.transform, false);
			UIMinimap minimap = Add<UIMinimap>(ui.transform, "Minimap");
			minimap.RegionMap = RegionPanel(minimap.transform);
			minimap.SubMap = ZonePanel(minimap.transform, true);

			GameObject fog = new GameObject("FogOfWar").AsPrefab();
			fog.AddComponent<SpriteRenderer>();
			game.m_IconData.m_FogOfWarPrefab = fog;
		}

		/// <summary>A data text panel: its title, its picture in a frame and the paragraph and tag rows it copies.</summary>
		private static DataTextRenderer Notes(Transform parent)
		{
			DataTextRenderer notes = Add<DataTextRenderer>(parent, "Notes");
			GameObject frame = Wiring.Child(notes.transform, "Picture");
			frame.AddComponent<UnityEngine.UI.Image>();
			Wiring.Child(frame.transform, "Image").AddComponent<UnityEngine.UI.Image>();
			Set(notes, "DataImageBlock", frame);
			Set(notes, "DataParagraphTemplate", Row(notes.transform, "Paragraph"));
			Set(notes, "DataParagraphPlayTemplate", Row(notes.transform, "PlayParagraph"));
			Get<GameObject>(notes, "DataParagraphPlayTemplate").AddComponent<UnityEngine.UI.Button>();
			TagGroup tags = Add<TagGroup>(notes.transform, "Tags");
			GameObject tag = Row(tags.transform, "Tag");
			tag.AddComponent<UnityEngine.UI.Button>();
			Set(tags, "TagTemplate", tag);
			Set(notes, "DataTagsGroupTemplate", tags.gameObject);
			return notes;
		}

		private static GameObject Row(Transform parent, string name)
		{
			GameObject row = Wiring.Child(parent, name);
			Wiring.Child(row.transform, "Text").AddComponent<TMPro.TextMeshProUGUI>();
			return row;
		}

		private static UIRegionMap RegionPanel(Transform parent)
		{
			UIRegionMap region = Add<UIRegionMap>(parent, "RegionMap");
			region.m_IconTemplate = MapIcon(region.transform);
			return region;
		}

		private static UISubMap ZonePanel(Transform parent, bool saveFade)
		{
			UISubMap zone = Add<UISubMap>(parent, "SubMap");
			Set(zone, "PointTemplate", MapIcon(zone.transform));
			Set(zone, "AllowSavingFade", saveFade);
			return zone;
		}

		private static UIMapPoint MapIcon(Transform map)
		{
			UIMapPoint icon = Add<UIMapPoint>(map, "Icon");
			icon.RectTransform = (RectTransform)icon.transform;
			icon.Animation = icon.gameObject.AddComponent<Animation>();
			Clips(icon.Animation, "mapIconBlink", "mapIconVisible");
			icon.Button = Wiring.Child(icon.transform, "Button").AddComponent<UnityEngine.UI.Button>();
			On(icon.Button.gameObject, UnityEngine.EventSystems.EventTriggerType.PointerEnter).AddPersistentListener(icon.OnHovered);
			On(icon.Button.gameObject, UnityEngine.EventSystems.EventTriggerType.PointerExit).AddPersistentListener(icon.OnHoverOut);
			return icon;
		}
	}
}
