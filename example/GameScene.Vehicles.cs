// The host's part for vehicles and their level objects, built as their prefabs hold them. A vehicle is a body
// (Rigidbody2D, solid collider, floor attachment, legacy Animation; a Deliverable for the bots whose abilities play
// on it, under the bot's id: Digbot, Drillbot, Sortbot) with Drivable and the ability components asked for:
// references between its own parts are set, the rest wired as a scene does; its detector triggers reach 6 units and
// the ability clips are in its Animation; only a honking one has a honk zone. Decks (floors) carry who stands on
// them. Docking ports sit on ship and station bodies; zipline stops are linked pairs; a wrecking-ball emitter stands
// in its junkyard; a satellite station spins. Among the game's assets: the Speeder (a global persistent prefab the
// beeper calls) and the pull profiles.
using System;
using System.Linq;
using System.Reflection;
using Melnelin;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Example
{
	public static partial class GameScene
	{
		/// <summary>The bots whose abilities play on their Deliverable, by ability: the drones store and deliver them under these ids.</summary>
		private static readonly System.Collections.Generic.Dictionary<Type, string> Jumbots = new System.Collections.Generic.Dictionary<Type, string>
		{
			{ typeof(Digging), "Digbot" },
			{ typeof(Drilling), "Drillbot" },
			{ typeof(Sorting), "Sortbot" }
		};

		private static void VehicleAssets(Assets assets)
		{
			Wiring.Skip.Add("Drivable.HonkZone");
			if (assets.DroneData == null)
				assets.DroneData = ScriptableObject.CreateInstance<DroneDataSO>();
			assets.PullProfileEase = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
			assets.PullProfileTurnip = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 0.8f), new Keyframe(1f, 1f));
			GameObject speeder = VehicleBody("Speeder", typeof(Steering), typeof(Persistent)).AsPrefab();
			speeder.GetComponent<Persistent>().Global = true;
			assets.PersistentPrefabs = new System.Collections.Generic.List<GameObject> { speeder };
		}

		/// <summary>A vehicle with the given parts (Steering, Drilling, Pulling, Carrying, LootBeam...), placed in the room.</summary>
		public static Drivable Vehicle(string name, Vector2 at, params Type[] parts)
		{
			GameObject go = VehicleBody(name, parts);
			go.transform.SetParent(Game.CurrentRoom.transform, false);
			go.transform.position = at;
			go.SetActive(true);
			return go.GetComponent<Drivable>();
		}

		private static GameObject VehicleBody(string name, params Type[] parts)
		{
			var go = new GameObject(name);
			go.SetActive(false);
			go.AddComponent<Rigidbody2D>();
			go.AddComponent<CircleCollider2D>().radius = 1f;
			go.AddComponent<FloorAttachable>();
			var animation = go.AddComponent<Animation>();
			string jumbot = parts.Select(p => Jumbots.TryGetValue(p, out string id) ? id : null).FirstOrDefault(id => id != null);
			if (jumbot != null)
				go.AddComponent<Deliverable>().DeliverableId = jumbot;
			foreach (Type part in parts.Where(p => p != typeof(LootBeam)))
				go.AddComponent(part);
			if (parts.Contains(typeof(LootBeam)))
			{
				GameObject beam = Wiring.Child(go.transform, "LootBeam");
				beam.AddComponent<BoxCollider2D>();
				beam.AddComponent<LootBeam>();
				Set(beam.GetComponent<LootBeam>(), "_beam", Wiring.Child(beam.transform, "Beam").AddComponent<TargetingBeam>());
			}
			Drivable drivable = go.AddComponent<Drivable>();
			drivable.HasLootBeam = parts.Contains(typeof(LootBeam));
			foreach (MonoBehaviour c in go.GetComponentsInChildren<MonoBehaviour>(true))
				foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && typeof(MonoBehaviour).IsAssignableFrom(f.FieldType) && (Object)f.GetValue(c) == null)
						f.SetValue(c, go.GetComponentsInChildren<Component>(true).FirstOrDefault(f.FieldType.IsInstanceOfType));
			Wiring.Fill(go);
			foreach (BoxCollider2D detector in go.GetComponentsInChildren<BoxCollider2D>(true))
			{
				detector.isTrigger = true;
				detector.size = Vector2.one * 6f;
			}
			foreach (MonoBehaviour c in go.GetComponents<MonoBehaviour>())
				foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.FieldType == typeof(AnimationClip)))
					animation.AddClip((AnimationClip)f.GetValue(c), ((AnimationClip)f.GetValue(c)).name);
			return go;
		}

		/// <summary>A honking vehicle (with Steering): its honk zone reaches 15 units around it.</summary>
		public static Drivable Honker(string name, Vector2 at)
		{
			Drivable car = Vehicle(name, at, typeof(Steering));
			car.Honking = true;
			var zone = Wiring.Child(car.transform, "HonkZone").AddComponent<BoxCollider2D>();
			zone.isTrigger = true;
			zone.size = Vector2.one * 30f;
			car.HonkZone = zone;
			return car;
		}

		/// <summary>A body (ship or station) placed in the room with a docking port <paramref name="port"/> from its centre: the
		/// port's panel beside it, its detector (6 units), dock point, undock area (4 units, off until checked) and animations.</summary>
		public static Docking Dock(string body, Vector2 at, Vector2 port, bool accept)
		{
			var ship = new GameObject(body);
			ship.SetActive(false);
			ship.transform.SetParent(Game.CurrentRoom.transform, false);
			ship.transform.position = at;
			ship.AddComponent<Rigidbody2D>().isKinematic = true;
			ship.AddComponent<BoxCollider2D>().size = Vector2.one * 3f;
			GameObject go = Wiring.Child(ship.transform, body + "Dock");
			go.transform.localPosition = port;
			go.AddComponent<BoxCollider2D>().isTrigger = true;
			Docking dock = go.AddComponent<Docking>();
			dock.Accept = accept;
			dock.DockPoint = go.transform;
			dock.Panel = Wiring.Child(ship.transform, "Panel").AddComponent<Interactive>();
			dock.Panel.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
			Wiring.Fill(ship);
			((BoxCollider2D)dock.DockDetector).size = Vector2.one * 6f;
			((BoxCollider2D)dock.UndockCollider).size = Vector2.one * 4f;
			dock.DockDetector.isTrigger = dock.UndockCollider.isTrigger = true;
			dock.UndockCollider.enabled = false;
			foreach (string clip in new[] { "DockConnect", "DockDisconnect", "Docked", "Undocked", "GroundDockOpen" })
				dock.Animation.AddClip(new AnimationClip { name = clip }, clip);
			ship.SetActive(true);
			return dock;
		}

		/// <summary>A zipline stop in a new location "&lt;id&gt;_&lt;name&gt;" at <paramref name="at"/>: a working station (its fixable
		/// fixed, its activation panel beside it and gear) and its post (cap, beams, travel effects, an even ride).</summary>
		public static ZipPost ZipStop(int id, string name, Vector2 at)
		{
			var loc = new GameObject(id + "_" + name);
			loc.SetActive(false);
			loc.transform.SetParent(Game.CurrentRoom.transform, false);
			loc.transform.position = at;
			loc.AddComponent<Location>();
			var station = Wiring.Child(loc.transform, "ZipStation").AddComponent<ZipStation>();
			station.DefaultBroken = false;
			Set(station, "_fixable", Wiring.Child(station.transform, "Fixable").AddComponent<Fixable>());
			Set(station, "_activationPanel", ZipPanel(station.transform));
			Set(station, "_rotateGear", Wiring.Child(station.transform, "Gear").AddComponent<Rotate>());
			var post = Wiring.Child(loc.transform, "ZipPost").AddComponent<ZipPost>();
			post.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
			post.SpeedCurve = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
			Set(post, "_station", station);
			station.Posts = new System.Collections.Generic.List<ZipPost> { post };
			Wiring.Fill(loc);
			loc.SetActive(true);
			return post;
		}

		/// <summary>A part that the player reaches: a trigger of one unit <paramref name="at"/> from its parent.</summary>
		public static T Reachable<T>(Transform parent, string name, Vector2 at) where T : Component
		{
			GameObject go = Wiring.Child(parent, name);
			go.transform.localPosition = at;
			go.AddComponent<BoxCollider2D>().isTrigger = true;
			return go.AddComponent<T>();
		}

		/// <summary>A zip station's activation panel, 2 units beside the station's machine and post: it takes a power item.</summary>
		private static UsePoint ZipPanel(Transform station)
		{
			UsePoint panel = Reachable<UsePoint>(station, "Panel", Vector2.right * 2f);
			panel.UseItem = "Activate:#power";
			return panel;
		}

		/// <summary>Links two zipline posts to each other, as the map grid links its stations.</summary>
		public static void ZipLink(ZipPost a, ZipPost b)
		{
			a.SetOther(b);
			b.SetOther(a);
		}

		/// <summary>A wrecking-ball emitter in a new location "9_Junkyard" at <paramref name="at"/>: its spring (a pullable), the
		/// spawn point, the camera (off until a pull starts) and the ball prefab (body, circle, skin, effect prefabs).</summary>
		public static WreckingEmitter Wrecker(Vector2 at)
		{
			var loc = new GameObject("9_Junkyard");
			loc.SetActive(false);
			loc.transform.SetParent(Game.CurrentRoom.transform, false);
			loc.transform.position = at;
			loc.AddComponent<Location>();
			var emitter = Wiring.Child(loc.transform, "Emitter").AddComponent<WreckingEmitter>();
			GameObject spring = Wiring.Child(emitter.transform, "Spring");
			spring.AddComponent<BoxCollider2D>().isTrigger = true;
			Pullable pullable = spring.AddComponent<Pullable>();
			pullable.root = spring.transform;
			Set(emitter, "Pullable", pullable);
			GameObject ball = new GameObject("BallPrefab").AsPrefab();
			ball.AddComponent<Rigidbody2D>();
			ball.AddComponent<CircleCollider2D>();
			ball.AddComponent<Wrecking>();
			Wiring.Fill(ball);
			Set(emitter, "BallPrefab", ball);
			Wiring.Fill(loc);
			Get<Cinemachine.CinemachineVirtualCamera>(emitter, "CMCamera").gameObject.SetActive(false);
			loc.SetActive(true);
			return emitter;
		}

		/// <summary>A rotating satellite station at <paramref name="at"/> (a free body with its hub's hull): its elevator (Movable, running between
		/// the hub and the outer position 20 units out), hub and elevator doors, two outer doors per arm set, the elevator, hub
		/// and arm handles (2 units left, right and below its centre), the hub turnable and two arm turnables, the rotating pivot, its cameras and what shows while it spins.</summary>
		public static Sat2 Satellite(Vector2 at)
		{
			var go = new GameObject("Satellite");
			go.SetActive(false);
			go.transform.SetParent(Game.CurrentRoom.transform, false);
			go.transform.position = at;
			go.AddComponent<Rigidbody2D>();
			go.AddComponent<BoxCollider2D>().size = Vector2.one * 4f;
			Sat2 sat = go.AddComponent<Sat2>();
			T Part<T>(string name) where T : Component => Wiring.Child(go.transform, name).AddComponent<T>();
			foreach (string door in new[] { "DoorHub", "MovableDoorHub", "MovableDoorOuter" })
				Set(sat, door, Part<Door>(door));
			Set(sat, "OuterDoors", new System.Collections.Generic.List<Door> { Part<Door>("OuterA0"), Part<Door>("OuterA1") });
			Set(sat, "OuterDoorsB", new System.Collections.Generic.List<Door> { Part<Door>("OuterB0"), Part<Door>("OuterB1") });
			Set(sat, "MovableControls", Reachable<Interactive>(go.transform, "MovableControls", Vector2.left * 2f));
			Set(sat, "HubTurnControls", Reachable<Interactive>(go.transform, "HubTurnControls", Vector2.right * 2f));
			Set(sat, "ArmTurnControls", Reachable<Interactive>(go.transform, "ArmTurnControls", Vector2.down * 2f));
			Set(sat, "HubTurnable", Part<Turnable>("Hub"));
			Set(sat, "ArmTurnables", new System.Collections.Generic.List<Turnable> { Part<Turnable>("ArmA"), Part<Turnable>("ArmB") });
			Set(sat, "ActiveWhenRotating", new[] { Wiring.Child(go.transform, "Spinning") });
			Wiring.Fill(go);
			Get<Transform>(sat, "MovablePositionOuter").localPosition = new Vector3(0f, 20f, 0f);
			go.SetActive(true);
			return sat;
		}

		/// <summary>A floor (deck) of <paramref name="size"/> units square that attaches what stands on it.</summary>
		public static Floor Deck(string name, Vector2 at, float size)
		{
			var go = new GameObject(name);
			go.SetActive(false);
			go.transform.SetParent(Game.CurrentRoom.transform, false);
			go.transform.position = at;
			go.AddComponent<BoxCollider2D>().size = Vector2.one * size;
			Floor floor = go.AddComponent<Floor>();
			Wiring.Fill(go);
			go.SetActive(true);
			return floor;
		}
	}
}
