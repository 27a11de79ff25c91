// The host's part for vehicles and their level objects, built as their prefabs hold them: a vehicle is a body
// (Rigidbody2D, solid collider, floor attachment, legacy Animation; a Deliverable for the bots whose abilities play on it) with Drivable and the ability
// components asked for; references between its own parts are set, the rest wired as a scene does; its detector
// triggers reach 6 units (the honk zone 30) and the ability clips are in its Animation. Floors (decks) carry the
// player. The Speeder is a global persistent prefab, called by the beeper.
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
		private static void VehicleAssets(Assets assets)
		{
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
			if (parts.Any(p => p.GetField("_deliverable", BindingFlags.Instance | BindingFlags.NonPublic) != null))
				go.AddComponent<Deliverable>();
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
				detector.size = Vector2.one * (detector.name == "HonkZone" ? 30f : 6f);
			}
			foreach (MonoBehaviour c in go.GetComponents<MonoBehaviour>())
				foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.FieldType == typeof(AnimationClip)))
					animation.AddClip((AnimationClip)f.GetValue(c), ((AnimationClip)f.GetValue(c)).name);
			return go;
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
