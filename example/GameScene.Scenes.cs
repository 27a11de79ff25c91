// The host's part for scene loads, sleep, dream tapes and camps. Scene loads come back here through the
// SceneManager hook (the build's scenes: Splash, MainMenu, Loading): the Loading scene holds the Loading script
// alone (it runs while Game.Instance is cleared); Splash holds the logo title; MainMenu is the game's scene with the menu, loaded alone or over
// the splash; PlanetMap is a room scene with the planet map (GameScene.Ship.cs); Credits one with the credits roll; any other scene loaded alone is a room scene (other additive scenes are not built here), built as the first one with, beside its first room, a Hall with two portals.
// The prefabs and data that these jobs instantiate (camp, loading indicator, tape animation, camp encounters, glow particles, the
// tape scenes, the first story point's quest and a tape's story) and the level objects they run on (a bed, a room's daylight, lifts, tunnels) are built here as the scene holds them.
using System.Collections.Generic;
using Melnelin;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
	public static partial class GameScene
	{
		/// <summary>Sets the scene hook and the prefabs of the game's assets.</summary>
		private static void Prefabs(Game game)
		{
			game.m_Assets.TapeSceneData = Asset<TapeSceneSO>("TapeSceneData");
			game.m_Assets.m_Camp = CampPrefab();
			game.m_Assets.TapeLoadingAnimationPrefab = TapePrefab();
			game.m_Assets.LoadingAnimationPrefab = LoadingPrefab();
			game.m_IconData.CampEncounters = new List<GameObject> { new GameObject("Stranger").AsPrefab(), new GameObject("Trader").AsPrefab() };
			game.m_IconData.m_GlowplantParticles = new GameObject("GlowplantParticles").AsPrefab();
			game.m_Director.QuestInkRefs = ScriptableObject.CreateInstance<InkRefsSO>();
			game.m_Director.QuestInkRefs.Inks = new List<TextAsset> { new TextAsset("~ set(\"questIntro\", 1)") { name = "intro" } };
			game.m_Director.TapeInkRefs = ScriptableObject.CreateInstance<InkRefsSO>();
			game.m_Director.TapeInkRefs.Inks = new List<TextAsset> { new TextAsset("=== stop_dream ===\n~ play(\"stopDream\", \"\")") { name = "tape_dream" } };
		}

		private static void Scene(string name)
		{
			if (name == Loading.Menu)
				Menu(Build());
			else if (SceneManager.GetActiveScene().name != name)
				return;
			else if (name == nameof(Loading))
				new GameObject(name).AddComponent<Loading>();
			else if (name == Loading.Splash)
				Splash();
			else if (name == Loading.Map)
				MapScene(Build());
			else if (name == Loading.Credits)
				CreditsScene(Build());
			else
				Build();
		}

		/// <summary>The splash scene: the logo title with its two logos hidden.</summary>
		private static void Splash()
		{
			var go = new GameObject("LogoTitle");
			go.SetActive(false);
			LogoTitleScene logos = go.AddComponent<LogoTitleScene>();
			Wiring.Fill(go);
			logos.LogoJV.SetActive(false);
			logos.LogoZalvarix.SetActive(false);
			go.SetActive(true);
		}

		/// <summary>The main menu scene: the game's scene with the menu over its UI; its start and stats buttons and its
		/// button template (click and hover sounds) joined to the menu, its wishlist button to the store page.</summary>
		private static void Menu(Game game)
		{
			var go = new GameObject(Loading.Menu, typeof(RectTransform));
			go.SetActive(false);
			go.transform.SetParent(game.ui.transform, false);
			MainMenu menu = go.AddComponent<MainMenu>();
			menu.player = game._player;
			menu.Settings = game.m_Settings;
			Wiring.Fill(go);
			Templates(go);
			Joined(Wiring.Child(go.transform, "Start"), menu.OnStartClicked);
			Joined(Wiring.Child(go.transform, "Stats"), menu.OnStatsClicked);
			Wiring.Child(go.transform, "Wishlist").AddComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(Game.OnWishlistClicked, game);
			var template = Get<UnityEngine.UI.Button>(Get<ButtonGroup>(menu, "Buttons"), "MenuButtonTemplate");
			template.onClick.AddPersistentListener(menu.OnButtonClick);
			On(template.gameObject, UnityEngine.EventSystems.EventTriggerType.PointerEnter).AddPersistentListener(menu.OnButtonHover);
			menu.StartClickedAnimation.AddClip(new AnimationClip { name = "start" }, "start");
			go.SetActive(true);
		}

		/// <summary>The Credits scene: a room scene with the credits roll over its UI, rolling the credits text src/Assets/Data/Credits.txt.</summary>
		private static void CreditsScene(Game game)
		{
			GameObject go = Wiring.Child(game.ui.transform, Loading.Credits);
			go.SetActive(false);
			Credits credits = go.AddComponent<Credits>();
			var container = (RectTransform)Wiring.Child(go.transform, "Container").transform;
			Set(credits, "CreditsContainer", container);
			Set(credits, "CreditRoll", Wiring.Child(container, "Roll").AddComponent<TextMeshProUGUI>());
			Set(credits, "CreditsData", new TextAsset(System.IO.File.ReadAllText(System.IO.Path.Combine(DataFolder, "Credits.txt"))) { name = "Credits" });
			go.SetActive(true);
		}

		/// <summary>A loaded room scene's rooms beyond the first: a Hall entered by HallEntry or HallBack.</summary>
		private static void SceneParts(Game game, RoomList rooms)
		{
			if (SceneManager.GetActiveScene().name == FirstScene)
				return;
			Room hall = Add<Room>(rooms.transform, "Hall");
			hall.Portals.Add(Wiring.Child(hall.transform, "HallEntry").transform);
			hall.Portals.Add(Wiring.Child(hall.transform, "HallBack").transform);
			hall.Portals[1].position = new Vector3(5f, 3f, 0f);
			rooms.Rooms.Add(hall);
		}

		/// <summary>A bed in <paramref name="room"/> that the player reaches, with the sprites that its sleep and tapes show.</summary>
		public static Bed Bed(Transform room, bool tapes = false, bool daySleep = false)
		{
			GameObject go = Wiring.Child(room, "Bed");
			go.SetActive(false);
			go.AddComponent<BoxCollider2D>().isTrigger = true;
			Bed bed = go.AddComponent<Bed>();
			bed.PlayTapes = tapes;
			bed.DaySleep = daySleep;
			Wiring.Fill(go);
			bed.PlayerSleepingSprite.SetActive(false);
			bed.PlayerTapingSprite.SetActive(false);
			go.SetActive(true);
			return bed;
		}

		/// <summary>A room's daylight: a grade for each period and each period's transition (midtones 0.1 to 0.4 and
		/// 0.6 to 0.9), the sun's containers, the lighting sprite, the ambient curve (0.2 at midnight, 1 at noon), the
		/// zenith curve (0 to 1 over the day) and the shadow colour (black to blue).</summary>
		public static Daylight Daylight(Room room)
		{
			GameObject go = Wiring.Child(room.transform, "Daylight");
			go.SetActive(false);
			Daylight daylight = go.AddComponent<Daylight>();
			ColorGradeConfig[] Grades(string name, float v)
			{
				var grades = new ColorGradeConfig[4];
				for (int i = 0; i < 4; i++)
				{
					grades[i] = Wiring.Child(go.transform, name + i).AddComponent<ColorGradeConfig>();
					grades[i]._Midtones = new Color(v + i * 0.1f, v + i * 0.1f, v + i * 0.1f, 0.5f);
				}
				return grades;
			}
			daylight.m_PeriodColors = Grades("Period", 0.1f);
			daylight.m_TransitionColors = Grades("Transition", 0.6f);
			daylight.AmbientIntensityCurve = new AnimationCurve(new Keyframe(0f, 0.2f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0.2f));
			daylight.SunZenithCurve = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
			daylight.ShadowColorCurve = new Gradient { colorKeys = new[] { new GradientColorKey(Color.black, 0f), new GradientColorKey(Color.blue, 1f) } };
			Wiring.Fill(go);
			room.Daylight = daylight;
			go.SetActive(true);
			return daylight;
		}

		/// <summary>A floor in <paramref name="room"/>: its box collider, a sprite shown while the player is outside
		/// (Closed) and an object shown while inside (Open).</summary>
		public static Floor Floor(Transform room, Vector2 position, Vector2 size)
		{
			GameObject go = Wiring.Child(room, "Floor");
			go.SetActive(false);
			go.transform.position = position;
			go.AddComponent<BoxCollider2D>().size = size;
			Floor floor = go.AddComponent<Floor>();
			floor.ContentClosed = new List<GameObject> { Wiring.Child(go.transform, "Closed") };
			floor.ContentClosed[0].AddComponent<SpriteRenderer>();
			floor.ContentOpen = new List<GameObject> { Wiring.Child(go.transform, "Open") };
			go.SetActive(true);
			return floor;
		}

		/// <summary>A lift in <paramref name="room"/>, saved as "lift": the trigger that the player walks into and its door's clips of 3 s.</summary>
		public static Lift Lift(Room room, Vector2 at) => Place<Lift>("Lift", at, lift =>
		{
			lift.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
			Animation doors = lift.gameObject.AddComponent<Animation>();
			foreach (string clip in new[] { "liftOpen", "liftClosed", "liftClosing", "liftOpening" })
				Clip(doors, clip, 3f);
			lift.PersistentID = "lift";
		}, room.transform);

		/// <summary>A tunnel in the current room: the trigger that the player walks into and the honkable that opens it.</summary>
		public static Tunnel Tunnel(string name, Vector2 at) => Place<Tunnel>(name, at, tunnel =>
		{
			tunnel.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
			Set(tunnel, "_honkable", tunnel.gameObject.AddComponent<Honkable>());
		});

		/// <summary>The camp: a bedroll that the player reaches and two encounter points.</summary>
		private static GameObject CampPrefab()
		{
			var go = new GameObject("Camp").AsPrefab();
			Camp camp = go.AddComponent<Camp>();
			camp.Bedroll = Wiring.Child(go.transform, "Bedroll").AddComponent<Bed>();
			camp.Bedroll.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
			camp.EncounterPoints = new List<Transform> { Wiring.Child(go.transform, "Point1").transform, Wiring.Child(go.transform, "Point2").transform };
			Wiring.Fill(go);
			camp.Bedroll.PlayerSleepingSprite.SetActive(false);
			camp.Bedroll.PlayerTapingSprite.SetActive(false);
			return go;
		}

		/// <summary>The loading indicator: a spinner and the saving icon beside it.</summary>
		private static GameObject LoadingPrefab()
		{
			var go = new GameObject("LoadingAnimation", typeof(RectTransform)).AsPrefab();
			LoadingAnimation loading = go.AddComponent<LoadingAnimation>();
			Wiring.Child(go.transform, "Spinner").AddComponent<UnityEngine.UI.Image>().sprite = Sprite.Placeholder("loading");
			loading.SavingIcon = Wiring.Child(go.transform, "SavingIcon");
			loading.SavingIcon.AddComponent<UnityEngine.UI.Image>().sprite = Sprite.Placeholder("saving");
			return go;
		}

		/// <summary>The tape animation: its clips call the listener's events (insert at 1 s, loaded at 3 s, done at 4 s).</summary>
		private static GameObject TapePrefab()
		{
			var go = new GameObject("TapeAnimation", typeof(RectTransform)).AsPrefab();
			TapeAnimation tape = go.AddComponent<TapeAnimation>();
			tape.Anim = Wiring.Child(go.transform, "Anim").AddComponent<Animation>();
			tape.AnimationEventListener = tape.Anim.gameObject.AddComponent<AnimationEventListener>();
			foreach ((string clip, string first) in new[] { ("tapeLoading", "OnTapeInserted"), ("tapeUnloading", "OnTapeRemoved") })
			{
				var c = new AnimationClip { name = clip, length = 5f };
				c.AddEvent(new AnimationEvent { time = 1f, functionName = "OnEvent", stringParameter = first });
				c.AddEvent(new AnimationEvent { time = 3f, functionName = "OnEvent", stringParameter = "OnTapeLoadFinished" });
				c.AddEvent(new AnimationEvent { time = 4f, functionName = "OnEvent", stringParameter = "OnAnimationDone" });
				tape.Anim.AddClip(c, clip);
			}
			tape.DreamTapeCases = new List<Sprite> { Sprite.Placeholder("tape_dream_case") };
			Wiring.Fill(go);
			return go;
		}
	}
}
