// The host's part for the NPCs: what the scene and its data assets hold for the bots (the talk markers, the
// bot heads and the procedural face's parts, the English nick generator; the world pointer's particles and label) and the level objects that
// place them: a bot as its prefab is made (body, screen and head sprites, the hands-and-feet animator, a
// shadow), a location, an outdoor room's grid.
using System.Collections.Generic;
using Melnelin;
using UnityEngine;

namespace Example
{
	public static partial class GameScene
	{
		/// <summary>The bot parts that Game's data assets and FaceBuilderLibrary hold.</summary>
		private static void NpcParts(Game game)
		{
			game.m_IconData.TalkMarkerPrefab = new GameObject("TalkMarker").AsPrefab();
			game.m_IconData.TalkMarkerBackerPrefab = new GameObject("TalkMarkerBacker").AsPrefab();
			FaceBuilderLibrary faces = game.m_FaceBuilderLibrary;
			Sprite[] Parts(string name) => new[] { Sprite.Placeholder(name + "0"), Sprite.Placeholder(name + "1"), Sprite.Placeholder(name + "2") };
			faces.Heads = Parts("head");
			(faces.m_BodyM, faces.m_BodyF, faces.m_HairM, faces.m_HairF) = (Parts("bodyM"), Parts("bodyF"), Parts("hairM"), Parts("hairF"));
			(faces.m_FaceM, faces.m_FaceF, faces.m_HatM, faces.m_HatF) = (Parts("faceM"), Parts("faceF"), Parts("hatM"), Parts("hatF"));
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
