// The host's part for the NPCs: what the scene and its data assets hold for the bots (the talk markers, the
// bot heads, the English nick generator; the parts of the UI templates that their talks pass through: the
// message options, the status notification, the world pointer) and the level objects that place them: a bot
// as its prefab is made (body, screen and head sprites, the hands-and-feet animator, a shadow), a location,
// an outdoor room's grid. Template parts are added only where the template lacks them.
using System.Collections.Generic;
using Melnelin;
using UnityEngine;

namespace Example
{
	public static partial class GameScene
	{
		/// <summary>The bot parts that Game's data assets and FaceBuilderLibrary hold; the templates' parts: the message
		/// box's option (in the options panel, which fades: a label, a pointer trigger, a highlight), the status
		/// notification (a faded box with a label), the pointer's particles and distance label.</summary>
		private static void NpcParts(Game game)
		{
			UIMessage message = game.ui.m_Message;
			if (message.OptionsPanel.GetComponent<CanvasGroup>() == null)
				message.OptionsPanel.gameObject.AddComponent<CanvasGroup>();
			GameObject item = message.OptionsItem;
			item.transform.SetParent(message.OptionsPanel, false);
			if (item.GetComponentInChildren<TMPro.TextMeshProUGUI>(true) == null)
				Wiring.Child(item.transform, "Text").AddComponent<TMPro.TextMeshProUGUI>();
			if (item.GetComponentInChildren<UnityEngine.EventSystems.EventTrigger>(true) == null)
				item.AddComponent<UnityEngine.EventSystems.EventTrigger>();
			if (item.transform.Find("highlight") == null)
				Wiring.Child(item.transform, "highlight");
			WorldPointer pointer = game.ui.m_Pointer;
			if (pointer.OriginPosition.GetComponentInChildren<ParticleSystem>(true) == null)
				Wiring.Child(pointer.OriginPosition, "Particles").AddComponent<ParticleSystem>();
			if (pointer.DistanceLabelPivot.GetComponentInChildren<TMPro.TMP_Text>(true) == null)
				Wiring.Child(pointer.DistanceLabelPivot, "Distance").AddComponent<TMPro.TextMeshProUGUI>();
			UIStatus status = game.ui.m_Status;
			if (status.NotificationPrefab.GetComponent<CanvasGroup>() == null)
			{
				var note = new GameObject("Notification", typeof(RectTransform), typeof(CanvasGroup), typeof(UnityEngine.UI.Image));
				Wiring.Child(note.transform, "Text").AddComponent<TMPro.TextMeshProUGUI>();
				status.NotificationPrefab = note.AsPrefab();
			}
			game.m_IconData.TalkMarkerPrefab = new GameObject("TalkMarker").AsPrefab();
			game.m_IconData.TalkMarkerBackerPrefab = new GameObject("TalkMarkerBacker").AsPrefab();
			game.m_FaceBuilderLibrary.Heads = new[] { Sprite.Placeholder("head0"), Sprite.Placeholder("head1"), Sprite.Placeholder("head2") };
			LanguageData english = Get<LanguageList>(game._TextStrings, "_languages").languages[0];
			Set(english, "_nickGenerator", Asset<NickGeneratorEnglish>("NickGeneratorEnglish"));
		}

		/// <summary>A bot as its prefab is made, inactive: set its fields, then place and activate it.</summary>
		private static Bot NewBot(string name)
		{
			var go = new GameObject(name);
			go.SetActive(false);
			go.AddComponent<CircleCollider2D>().isTrigger = true;
			Bot bot = go.AddComponent<Bot>();
			bot.m_IdleAnimations = new[] { "wave", "scratch" };
			bot.HandFeetAnimator = Wiring.Child(go.transform, "HandFeet").AddComponent<Animator>();
			bot.HandFeetAnimator.runtimeAnimatorController = new RuntimeAnimatorController();
			bot.HandFeetAnimator.Play("idle");
			Wiring.Child(go.transform, "Shadow").AddComponent<Shadow>();
			Wiring.Fill(go);
			return bot;
		}

		/// <summary>The bot prefab that BotGenerator clones; a crowd on a path walks it (BotWalk, with a fidgeting body).</summary>
		public static Bot BotPrefab(bool walking)
		{
			Bot bot = NewBot("Bot");
			if (walking)
			{
				bot.gameObject.AddComponent<BotWalk>();
				bot.m_SpriteBody.gameObject.AddComponent<NPCFidget>();
			}
			bot.gameObject.AsPrefab();
			return bot;
		}

		/// <summary>A bot placed in the level under <paramref name="parent"/>; activated unless the caller still sets its fields.</summary>
		public static Bot Bot(Transform parent, string name, Vector2 position, bool randomized = false, bool active = true)
		{
			Bot bot = NewBot(name);
			bot.m_Randomized = randomized;
			bot.transform.SetParent(parent, false);
			bot.transform.position = position;
			bot.gameObject.SetActive(active);
			return bot;
		}

		/// <summary>A location of the current room, named as the scene names them ("ID_Name").</summary>
		public static Location Location(int id, string name) => Wiring.Child(Game.CurrentRoom.transform, id + "_" + name).AddComponent<Location>();

		/// <summary>Makes the current room an outdoor one: a map grid over the given locations.</summary>
		public static void Outdoors(params Location[] locations)
		{
			Room room = Game.CurrentRoom;
			GameObject go = Wiring.Child(room.transform, "Grid");
			go.SetActive(false);
			room.Grid = go.AddComponent<MapGrid>();
			room.Grid.RandomLocations = new List<Location>(locations);
			go.SetActive(true);
		}
	}
}
