// The host's part for the ship's jobs. The planet map scene (Loading.Map) is a room scene whose first room holds the
// planet map: a point for each region of the region data (src/Assets/Data/RegionData.json), 4 units apart along x
// from x = 4, each with its "Unknown" mark and its label; the detail camera; and at the centre the ship, a round body
// with its hull (holding the map's clips) and its shadow. The ship in a room (MelnelinShip) is a body with its docking
// hatch, nav console, door and roof clips.
using System.Collections.Generic;
using Melnelin;
using UnityEngine;

namespace Example
{
	public static partial class GameScene
	{
		/// <summary>The planet map scene: the region data and the planet map in the first room.</summary>
		private static void MapScene(Game game)
		{
			game.m_Assets.RegionData = Asset<RegionDataSO>("RegionData");
			Place<PlanetMap>(nameof(PlanetMap), Vector2.zero, map =>
			{
				map.Points = new List<Transform>();
				foreach (RegionData region in game.m_Assets.RegionData.Regions)
				{
					Transform point = Wiring.Child(map.transform, region.Id).transform;
					point.position = new Vector3(4f * (map.Points.Count + 1), 0f, 0f);
					Wiring.Child(point, "Unknown");
					Wiring.Child(point, "Label").AddComponent<TMPro.TextMeshProUGUI>();
					map.Points.Add(point);
				}
				map.Ship = Wiring.Child(map.transform, "Ship").AddComponent<Rigidbody2D>();
				map.Ship.gameObject.AddComponent<CircleCollider2D>().radius = 0.5f;
				map.ShipBody = Wiring.Child(map.Ship.transform, "Body").transform;
				map.ShipShadow = Wiring.Child(map.Ship.transform, "Shadow").transform;
				map.ShipAnimation = map.ShipBody.gameObject.AddComponent<Animation>();
				Clips(map.ShipAnimation, "planetMapShipArrive", "planetMapShip", "planetMapShipLand", "planetMapShipFlyLeft");
			});
		}

		/// <summary>The ship at <paramref name="at"/> in the current room: a body with a docking hatch (a port 2 units below its
		/// centre), its nav console (1.5 units right of it), its door and its roof's clips.</summary>
		public static MelnelinShip Ship(Vector2 at)
		{
			Docking hatch = Dock("Melnelin", at, Vector2.down * 2f, false);
			GameObject body = hatch.transform.parent.gameObject;
			body.SetActive(false);
			MelnelinShip ship = body.AddComponent<MelnelinShip>();
			ship.DockHatch = hatch;
			ship.NavInteractive = Reachable<Interactive>(body.transform, "Nav", Vector2.right * 1.5f);
			ship.Door = Place<Door>("ShipDoor", at, null, body.transform);
			Wiring.Fill(body);
			Clips(ship.ShipRoofAnimated, "shipRoofAppear", "shipRoofVisible", "shipRoofDisappear");
			body.SetActive(true);
			return ship;
		}
	}
}
