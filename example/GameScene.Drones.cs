// The host's part for drones and ambushes: the drone data (a crate and a barrel to deliver anywhere, a pump delivered
// to its socket point, a statue picked up once loose, and the bots Digbot, Drillbot and Sortbot as vehicles) with the
// cargo prefabs, the drones' delivering and picking animations (clips with their drop/pick/done events, and the cargo
// hold), the armchair, the ambush crews' animations and the radio noise.
using System.Collections.Generic;
using Melnelin;
using UnityEngine;

namespace Example
{
	public static partial class GameScene
	{
		private static void Drones(Game game)
		{
			var data = ScriptableObject.CreateInstance<DroneDataSO>();
			data.Deliverables = new List<DeliverableData>
			{
				new DeliverableData { Id = "crate", Droppable = true, DropRadius = 3f, Prefab = Cargo("crate") },
				new DeliverableData { Id = "pump", Droppable = true, DropRadius = 3f, DeliveryPointId = "PumpSocket", DeliveryObstructedUnlessToken = "pumpPathClear", Prefab = Cargo("pump") },
				new DeliverableData { Id = "barrel", Droppable = true, DropRadius = 3f, Prefab = Cargo("barrel") },
				new DeliverableData { Id = "statue", PickableIfToken = "statueLoose", Prefab = Cargo("statue") }
			};
			foreach ((System.Type ability, string id) in Jumbots)
				data.Deliverables.Add(new DeliverableData { Id = id, Droppable = true, DropRadius = 3f, Prefab = VehicleBody(id, typeof(Steering), ability).AsPrefab() });
			game.m_Assets.DroneData = data;
			game._Drones.DeliveringPrefab = DroneFlight("Delivering", "deliver", "drop");
			game._Drones.PickingPrefab = DroneFlight("Picking", "pick", "pick");
			Set(game._Drones, "ArmchairPrefab", new GameObject("Armchair").AsPrefab());
			game.m_Ambushes.PirateAmbushPrefab = Crew("PirateAmbush");
			game.m_Ambushes.OrderAmbushPrefab = Crew("OrderAmbush");
		}

		/// <summary>A cargo prefab: a deliverable with its delivering and delivered clips.</summary>
		private static GameObject Cargo(string id)
		{
			var cargo = new GameObject(id).AsPrefab();
			Animation animation = cargo.AddComponent<Animation>();
			Deliverable deliverable = cargo.AddComponent<Deliverable>();
			deliverable.DeliverableId = id;
			var deliver = new AnimationClip { name = "deliver" };
			var delivered = new AnimationClip { name = "delivered" };
			animation.AddClip(deliver, deliver.name);
			animation.AddClip(delivered, delivered.name);
			Set(deliverable, "_animation", animation);
			Set(deliverable, "_animationDeliver", deliver);
			Set(deliverable, "_animationDelivered", delivered);
			return cargo;
		}

		/// <summary>A drone flight: a 2 s clip played at once, sending its event at 1 s and "done" at its end, with the cargo hold.</summary>
		private static GameObject DroneFlight(string name, string clip, string midEvent)
		{
			var flight = new GameObject(name).AsPrefab();
			var events = flight.AddComponent<AnimationEvents>();
			events.Animation = flight.AddComponent<Animation>();
			events.Listener = flight.AddComponent<AnimationEventListener>();
			events.PlayAutomatically = true;
			events.Clip(clip, 2f, (midEvent, 1f), ("done", 2f));
			new GameObject("DroneCargo").transform.SetParent(flight.transform, false);
			return flight;
		}

		/// <summary>An ambush crew: its extraction and leaving clips.</summary>
		private static GameObject Crew(string name)
		{
			var crew = new GameObject(name).AsPrefab();
			Animation animation = crew.AddComponent<Animation>();
			foreach (string clip in new[] { "StartExtraction", "StopExtraction", "Leave" })
				animation.AddClip(new AnimationClip { name = clip, length = 1f }, clip);
			return crew;
		}
	}
}
