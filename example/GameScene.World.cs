// The host's part for an outdoor region, as a region scene holds it: a Room whose MapGrid places the locations (each
// a Location with its Zone, RadarPoint and Landmark: radio, vending and permanent spots and encounter points; the
// first ones a zip station; the first one also a camp whose content a ContentNest loads from the resource
// "ContentNest/Camp" while it is in view), with the RegionMap of explored tiles and a GridGenerator laying terrain
// tiles whose props a ContentDistributor scatters. Region builds it in a scene of the given name (seeds and save keys
// take the scene's name), adds it to the RoomList and enters it.
using System;
using System.Collections.Generic;
using System.Linq;
using Melnelin;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
	public static partial class GameScene
	{
		private static readonly string[] LocationNames = { "Oasis", "Dunes", "Mesa", "Crater", "Wells", "Ridge" };

		/// <summary>Builds the region scene <paramref name="scene"/> with <paramref name="locations"/> locations, the first
		/// <paramref name="zipStations"/> with a zip station, the first <paramref name="neighbours"/> placed at the
		/// centre (the grid's neighbour locations), and enters its room.</summary>
		public static Room Region(string scene, int locations = 4, int zipStations = 0, int neighbours = 0)
		{
			Room room = null;
			Action<string> build = s => room = s == scene ? BuildRegion(locations, zipStations, neighbours) : room;
			SceneManager.SceneBuilder += build;
			SceneManager.Load(scene, LoadSceneMode.Additive);
			SceneManager.SceneBuilder -= build;
			Game.RoomList.Rooms.Add(room);
			Game.RoomList.SwitchRoom(room);
			return room;
		}

		private static Room BuildRegion(int locations, int zipStations, int neighbours)
		{
			var go = new GameObject("Outside");
			go.SetActive(false);
			Room room = go.AddComponent<Room>();
			Transform entry = Wiring.Child(go.transform, "Entry").transform;
			entry.position = new Vector3(1000, 1000);
			room.Portals.Add(entry);
			room.Map = Add<RegionMap>(go.transform, "Map");
			room.Map.m_TileColors = new[] { Color.black, new Color(0.8f, 0.7f, 0.5f), Color.gray };
			room.Map.m_TileColorsTo = new[] { Color.black, new Color(0.9f, 0.8f, 0.6f), Color.white };

			MapGrid grid = room.Grid = Add<MapGrid>(go.transform, "Grid");
			grid.Center = Wiring.Child(go.transform, "Center").transform;
			grid.Center.position = new Vector3(1000, 1000);
			grid.CentralT = Add<ObstacleRandomFlip>(go.transform, "CentralT");
			grid.Encounters = new List<GameObject> { Encounter("kettle"), Encounter("toaster") };
			for (int i = 0; i < locations; i++)
				(i < neighbours ? grid.NeighbourLocations : grid.RandomLocations).Add(Place(go.transform, i, i < zipStations));
			Camp(grid.NeighbourLocations.Concat(grid.RandomLocations).First().transform);

			GridGenerator terrain = Add<GridGenerator>(go.transform, "Terrain");
			terrain.m_TemplatesContainer = Wiring.Child(terrain.transform, "Templates");
			terrain.m_TileTemplates = new List<GridGenerator.WeightedTemplate> { Tile(terrain, "sand", 3f, 3), Tile(terrain, "rocks", 1f, 1) };
			room.TerrainGenerators.Add(terrain);
			Wiring.Fill(go);
			return room;
		}

		/// <summary>A terrain tile template whose distributor scatters up to <paramref name="props"/> cacti.</summary>
		private static GridGenerator.WeightedTemplate Tile(GridGenerator terrain, string name, float p, int props)
		{
			GameObject tile = Wiring.Child(terrain.m_TemplatesContainer.transform, name);
			ContentDistributor scatter = Add<ContentDistributor>(tile.transform, "Props");
			GameObject cactus = new GameObject("cactus").AsPrefab();
			cactus.AddComponent<CircleCollider2D>().radius = 2f;
			scatter.m_ContentPool = new List<GameObject> { cactus };
			scatter.m_Min = props;
			scatter.m_Max = props + 2;
			scatter.gameObject.AddComponent<MapDrawer>().m_DrawMapTiles = RegionMap.TileKind.Rock;
			return new GridGenerator.WeightedTemplate { tile = tile, p = p };
		}

		/// <summary>A broken machine left by a bot, which a landmark spawns at one of its encounter points.</summary>
		private static GameObject Encounter(string name)
		{
			GameObject prefab = new GameObject(name).AsPrefab();
			Fixable fixable = prefab.AddComponent<Fixable>();
			fixable.Category = Fixable.JobCategory.Generic;
			fixable.Owner = Add<Bot>(prefab.transform, "Abbot", false);
			return prefab;
		}

		private static Location Place(Transform room, int index, bool zip)
		{
			Location location = Add<Location>(room, $"{index + 1}_{LocationNames[index]}");
			Zone zone = Add<Zone>(location.transform, "Zone");
			BoxCollider2D area = zone.gameObject.AddComponent<BoxCollider2D>();
			area.size = new Vector2(160, 160);
			area.isTrigger = true;
			Add<RadarPoint>(location.transform, "Radar").Location = location;

			Landmark landmark = location.gameObject.AddComponent<Landmark>();
			landmark.Radio = Wiring.Child(location.transform, "Radio");
			landmark.VendingMachine = Wiring.Child(location.transform, "Vending");
			landmark.Permanent = new List<GameObject> { Wiring.Child(location.transform, "Stall"), Wiring.Child(location.transform, "Shrine"), Wiring.Child(location.transform, "Well") };
			landmark.EncounterPointContainer = Wiring.Child(location.transform, "Encounters").transform;
			for (int i = 0; i < 3; i++)
				Wiring.Child(landmark.EncounterPointContainer, "Point" + i).transform.localPosition = new Vector3(30 * i - 30, -40);
			if (zip)
				ZipStation(location.transform);
			return location;
		}

		/// <summary>A camp at the location, whose tents load while it is in view.</summary>
		private static void Camp(Transform location)
		{
			GameObject tents = new GameObject("Tents").AsPrefab();
			Wiring.Child(tents.transform, "Tent");
			Resources.Prefabs["ContentNest/Camp"] = tents;
			GameObject camp = Wiring.Child(location, "Camp");
			camp.transform.localPosition = new Vector3(0, 40);
			camp.AddComponent<BoxCollider2D>().size = new Vector2(40, 40);
			camp.AddComponent<OffscreenSwitcher>();
			camp.AddComponent<ContentNest>().ContentAddress = "Camp.prefab";
		}

		/// <summary>A zip station: its two posts, the activation panel, the machine to fix and the gear.</summary>
		private static void ZipStation(Transform location)
		{
			ZipStation station = Add<ZipStation>(location, "ZipStation");
			station.Posts = new[] { "PostA", "PostB" }.Select(n =>
			{
				ZipPost post = Add<ZipPost>(station.transform, n);
				post.Cap = Wiring.Child(post.transform, "Cap").transform;
				Set(post, "_station", station);
				return post;
			}).ToList();
			Set(station, "_activationPanel", ZipPanel(station.transform));
			Set(station, "_fixable", Add<Fixable>(station.transform, "Machine"));
			Set(station, "_rotateGear", Add<Rotate>(station.transform, "Gear"));
		}
	}
}
