/*
 * Checks the procedural world: a region's map grid placing locations and zip stations, seeded
 * layouts, landmarks, terrain tiles streamed around the camera, and the content generators,
 * distributors, spawners and switchers. Layout turns everything the seeds decide into one string,
 * so equal strings mean the same world. Region and Teleport each run two frames before returning,
 * so generation or streaming has reacted before a test reads anything. Components are usually
 * built inactive, their fields filled, then switched on with On, so that their activation code
 * sees the fields.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Melnelin.Tests
{
	/// <summary>A13: world generation, run on the engine loop from the Unity messages.</summary>
	public class A13WorldGenerationTests : GameTest
	{
		/// <summary>
		/// Wraps GameScene.Region with named, defaulted arguments in a different order and runs two
		/// frames, so the region has been built before it is read.
		/// </summary>
		private static Room Region(string scene = "Desert", int zips = 0, int neighbours = 0, int locations = 4)
		{
			Room room = Example.GameScene.Region(scene, locations, zips, neighbours);
			Frames(2);
			return room;
		}

		/// <summary>
		/// Splits the world at 1000 on both axes and numbers the quadrants counter-clockwise: 0
		/// bottom-left, 1 bottom-right, 2 top-right, 3 top-left; (1500,500) gives 1.
		/// </summary>
		private static int Quadrant(Location l) => l.transform.position.x < 1000 ? (l.transform.position.y < 1000 ? 0 : 3) : (l.transform.position.y < 1000 ? 1 : 2);

		private static void Teleport(Vector3 position)
		{
			Game.Player.Teleport(position);
			Frames(2);
		}

		/// <summary>
		/// Tiles are the terrain generator's children whose names split into exactly three parts,
		/// such as "tile_3_4"; the `t &amp;&amp;` test drops destroyed ones.
		/// </summary>
		private static List<Transform> Tiles(Room room) => room.TerrainGenerators[0].transform.Cast<Transform>().Where(t => t && t.name.Split('_').Length == 3).ToList();

		/// <summary>
		/// Local positions of a tile's circle colliders, so two tiles can be compared prop by prop.
		/// </summary>
		private static string Cacti(Transform tile) => string.Join(";", tile.GetComponentsInChildren<CircleCollider2D>().Select(c => (Vector2)c.transform.localPosition));

		/// <summary>What the seeds chose: where the locations went, which landmark spots show, the encounters, the tiles and their props.</summary>
		private static string Layout(Room room) => string.Join("|", room.Grid.Locations.Select(l => l.name + l.transform.position
			+ string.Concat(l.transform.Cast<Transform>().Select(c => c.gameObject.activeSelf ? "1" : "0"))
			+ string.Concat(l.GetComponent<Landmark>().EncounterPointContainer.Cast<Transform>().Select(p => p.childCount > 0 ? p.GetChild(0).name : "-")))
			.Concat(Tiles(room).Select(t => t.name + Cacti(t))));

		/// <summary>
		/// Switches the component's object on and returns it, so a call can be chained.
		/// </summary>
		private static T On<T>(T thing) where T : Component
		{
			thing.gameObject.SetActive(true);
			return thing;
		}

		[Fact]
		public void TheMapGridPutsZipStationsInEveryQuadrantAndLinksThemInARing()
		{
			Room room = Region(zips: 4, locations: 6);
			List<Location> locations = room.Grid.Locations;
			// Four stations, one in each quadrant; the six locations split 1, 1, 2, 2 over the
			// quadrants.
			Assert.Equal(new[] { 0, 1, 2, 3 }, room.Grid.ZipStations.Select(z => Quadrant(z.GetComponentInParent<Location>())).OrderBy(q => q));
			Assert.Equal(new[] { 1, 1, 2, 2 }, locations.GroupBy(Quadrant).Select(g => g.Count()).OrderBy(c => c));
			foreach (ZipStation zip in room.Grid.ZipStations)
			{
				// Each station's second post links to the next station's first post; for the ring
				// to close, GetZipStation(4) and GetZipStation(-1) have to reach stations 0 and 3.
				Assert.Same(room.Grid.GetZipStation(zip.Index + 1).Posts[0], zip.Posts[1].Other);
				Assert.Same(room.Grid.GetZipStation(zip.Index - 1).Posts[1], zip.Posts[0].Other);
			}
			Assert.Equal(new[] { 0, 1, 2, 3 }, room.Grid.ZipStations.Select(z => z.Index).OrderBy(i => i));
			Transform from = locations[0].transform;
			Assert.Same(locations[0], room.Grid.GetNearestLocation(from));
			// GetNearLocations leaves out the location it starts from and returns the nearest
			// others, closest first.
			Assert.Equal(locations.Skip(1).OrderBy(l => Vector2.Distance(l.transform.position, from.position)).Take(2), room.Grid.GetNearLocations(2, from));
			string layout = Layout(room);
			// Running Init again must rebuild exactly the same layout.
			room.Grid.Init();
			Assert.Equal(layout, Layout(room));
		}

		[Fact]
		public void TheSameSceneGivesTheSameWorldAndAnotherSceneAnother()
		{
			string desert = Layout(Region("Desert"));
			Assert.Equal(desert, Layout(Region("Desert")));
			// The same scene name gives the same layout; another name gives a different one.
			Assert.NotEqual(desert, Layout(Region("Tundra")));
		}

		[Fact]
		public void NeighbourLocationsSitAtTheCentreAndTheOthersFillTheFreeQuadrants()
		{
			Room room = Region(neighbours: 2);
			Assert.Equal(new[] { 0, 1, 2, 3 }, room.Grid.Locations.Select(Quadrant).OrderBy(q => q));
			// quadSlot is 3 minus the neighbour's quadrant, and the centre piece is turned by
			// -quadSlot·90° mod 360: a neighbour in quadrant 1 gives slot 2 and 180°.
			int quadSlot = 3 - Quadrant(room.Grid.NeighbourLocations[0]);
			Assert.Equal(Mathf.Repeat(-quadSlot * 90f, 360f), room.Grid.CentralT.transform.localEulerAngles.z, 1);
			Vector3 centre = room.Grid.NeighbourLocations[0].transform.position - room.Grid.Center.position;
			// The neighbour stays within 500 units of the grid centre on each axis.
			Assert.InRange(Mathf.Max(Mathf.Abs(centre.x), Mathf.Abs(centre.y)), 0f, 500f);
		}

		[Fact]
		public void LandmarksShowTheirSpotsAndRollEncountersEachDayWhileThePlayerIsAway()
		{
			Room room = Region();
			List<Landmark> landmarks = room.Grid.Landmarks;
			Assert.Equal(2, landmarks.Count(l => l.Radio.activeSelf));
			Assert.Equal(2, landmarks.Count(l => l.VendingMachine.activeSelf));
			foreach (Landmark l in landmarks)
			{
				Assert.Equal(l.RadioAllowed, l.Radio.activeSelf);
				// Each landmark shows one or two permanent spots and one or two fixables, with at
				// most one item per encounter point.
				Assert.InRange(l.Permanent.Count(p => p.activeSelf), 1, 2);
				Assert.InRange(l.EncounterPointContainer.GetComponentsInChildren<Fixable>().Length, 1, 2);
				Assert.All(l.EncounterPointContainer.Cast<Transform>(), p => Assert.InRange(p.childCount, 0, 1));
			}
			int day = Game.Time.Day;
			Teleport(landmarks[0].transform.position);
			// A day passes with the player at the first landmark: it keeps its day, while every
			// other landmark rolls again for the new one.
			Game.Time.addTime(24f);
			Frames(2);
			Assert.Equal(day, landmarks[0].LastGeneratedDay);
			Assert.All(landmarks.Skip(1), l => Assert.Equal(day + 1, l.LastGeneratedDay));
		}

		[Fact]
		public void TerrainTilesFollowTheViewAndComeBackTheSame()
		{
			Room room = Region();
			Camera camera = Game.Camera.SceneCamera;
			// View corners widened by 50 on each side; tiles are 50 wide, so a view from x -20 to
			// 20 gives -70 and 70, floors -2 and 1, and columns -2 through 1.
			Vector3 bl = camera.ViewportToWorldPoint(Vector2.zero) - new Vector3(50, 50), tr = camera.ViewportToWorldPoint(Vector2.one) + new Vector3(50, 50);
			List<Transform> tiles = Tiles(room);
			var expected = new HashSet<string>();
			for (int y = Mathf.FloorToInt(bl.y / 50); y <= Mathf.FloorToInt(tr.y / 50); y++)
				for (int x = Mathf.FloorToInt(bl.x / 50); x <= Mathf.FloorToInt(tr.x / 50); x++)
					expected.Add(x + "_" + y);
			// The part of each name after the first underscore is its "x_y" index.
			Assert.Equal(expected, tiles.Select(t => t.name.Substring(t.name.IndexOf('_') + 1)).ToHashSet());
			// Each tile sits at its index times 50, and no tile holds a box collider.
			Assert.All(tiles, t => Assert.Equal(t.position, new Vector3(int.Parse(t.name.Split('_')[1]) * 50, int.Parse(t.name.Split('_')[2]) * 50)));
			Assert.All(tiles, t => Assert.Empty(t.GetComponentsInChildren<BoxCollider2D>()));
			string before = string.Join("|", tiles.Select(t => t.name + Cacti(t)));
			Frames(3);
			// With the view unchanged the same tile objects are kept, not rebuilt.
			Assert.Equal(tiles, Tiles(room));
			// Moving 500 units away destroys every old tile, and tile 20_20, which covers
			// (1000,1000), is not rebuilt.
			Teleport(new Vector3(1500, 1000));
			Frames();
			Assert.All(tiles, t => Assert.True(t == null));
			Assert.DoesNotContain(Tiles(room), t => t.name.EndsWith("_20_20"));
			Teleport(new Vector3(1000, 1000));
			Frames();
			// Returning to (1000,1000) rebuilds the tiles with the same names and the same cactus
			// positions.
			Assert.Equal(before, string.Join("|", Tiles(room).Select(t => t.name + Cacti(t))));
		}

		[Fact]
		public void PropsAreScatteredInsideTheirAreaApartFromEachOtherAndDrawnOnTheMap()
		{
			Room room = Region();
			GameObject cactus = new GameObject("cactus").AsPrefab();
			// Cactus radius 2 in a 20×20 box: props stay within ±8 of the centre and at least 4
			// apart, which caps the count below the asked 12 to 13.
			cactus.AddComponent<CircleCollider2D>().radius = 2f;
			ContentDistributor field = Thing<ContentDistributor>("field", new Vector3(600, 600));
			field.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(20, 20);
			field.gameObject.AddComponent<MapDrawer>().m_DrawMapTiles = RegionMap.TileKind.Rock;
			field.m_ContentPool = new List<GameObject> { cactus };
			field.m_Min = 12;
			field.m_Max = 13;
			On(field).Create(0, 0);
			Transform[] props = field.transform.Cast<Transform>().ToArray();
			Assert.InRange(props.Length, 4, 12);
			room.Map.DebugExploreAll();
			foreach (Transform p in props)
			{
				Assert.InRange(p.localPosition.x, -8f, 8f);
				Assert.InRange(p.localPosition.y, -8f, 8f);
				Assert.Equal(0, Mathf.RoundToInt(p.localEulerAngles.z) % 90);
				Assert.StartsWith("field_", p.GetComponent<ProceduralSeed>().seed);
				Assert.All(props.Where(o => o != p), o => Assert.True(Vector2.Distance(o.position, p.position) >= 4f));
				// Map cells are 500/12 units wide: a prop at (600,600) falls into cell 14 +
				// 14·width, which must be drawn as rock.
				Assert.Equal(RegionMap.TileKind.Rock, room.Map.exploredTiles[Mathf.FloorToInt(p.position.x * 12 / 500) + Mathf.FloorToInt(p.position.y * 12 / 500) * room.Map.width]);
			}
			ContentDistributor blocked = Thing<ContentDistributor>("blocked", new Vector3(700, 600));
			blocked.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(20, 20);
			// A 30×30 rock covers the whole 20×20 area, so nothing is placed.
			On(Thing<BoxCollider2D>("rock", new Vector3(700, 600))).size = new Vector2(30, 30);
			blocked.m_ContentPool = new List<GameObject> { cactus };
			On(blocked).Create(0, 0);
			Assert.Equal(0, blocked.transform.childCount);
		}

		[Fact]
		public void GeneratorsSelectorsAndRandomSpritesFollowTheirSeeds()
		{
			Region();
			var result = new List<string>();
			// The loop builds the same set of generators twice under one name and once under
			// another; equal names must give equal results, a different name a different one.
			foreach (string name in new[] { "grove", "grove", "orchard" })
			{
				ContentGenerator grove = Thing<ContentGenerator>(name, new Vector3(300, 300));
				grove.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(20, 10);
				// Two elements are made under the grove, yet six active trees fill it and the
				// grove's name gains " (6)".
				grove.Elements = new[] { "rock", "bush" }.Select(n => Make<Transform>(grove.transform).gameObject).ToList();
				ContentSelector selector = Thing<ContentSelector>(name, new Vector3(300, 320));
				// Five children are made under the selector, and two to three of them remain.
				selector.m_Content = Enumerable.Range(0, 5).Select(i => Make<Transform>(selector.transform).gameObject).ToArray();
				selector.m_Min = 2;
				selector.m_Max = 3;
				ContentSpriteRandom sprite = Thing<ContentSpriteRandom>(name, new Vector3(300, 340));
				sprite.gameObject.AddComponent<SpriteRenderer>();
				sprite.m_Sprites = Enumerable.Range(0, 5).Select(i => Sprite.Placeholder("leaf" + i)).ToArray();
				sprite.m_DarkestTint = Color.black;
				On(grove);
				On(selector);
				On(sprite);
				Frames();
				Transform[] trees = grove.transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).ToArray();
				Assert.Equal(6, trees.Length);
				Assert.Equal(name + " (6)", grove.name);
				Assert.All(trees, t => Assert.True(grove.GetComponent<BoxCollider2D>().bounds.Contains(new Vector3(t.position.x, t.position.y))));
				Assert.DoesNotContain(trees, t => new[] { 290f, 299f, 309f }.Contains(t.position.x) || new[] { 295f, 304f }.Contains(t.position.y)); // jittered both ways, none pinned to its lowest corner
				Assert.InRange(selector.transform.childCount, 2, 3);
				Color c = sprite.GetComponent<SpriteRenderer>().color;
				// The random tint is a grey darker than white.
				Assert.True(c.r == c.g && c.g == c.b && c.r < 1f);
				result.Add(string.Join(";", trees.Select(t => t.name + (Vector2)t.position)) + string.Join(",", selector.transform.Cast<Transform>().Select(t => t.GetSiblingIndex()))
					+ sprite.GetComponent<SpriteRenderer>().sprite.name + c.r);
				grove.gameObject.SetActive(false);
				selector.gameObject.SetActive(false);
			}
			Assert.Equal(result[0], result[1]);
			Assert.NotEqual(result[0], result[2]);
		}

		[Theory]
		[InlineData(null, false, "hut")]
		[InlineData(null, true, "hut_2_-2")]
		[InlineData("tile_1_1", false, "tile_1_1")]
		public void ASeedComesFromTheParentsSeedOrTheNameAndPosition(string parentSeed, bool position, string seed)
		{
			Location location = Make<Location>();
			location.transform.position = new Vector3(10, 10);
			// A location at (10,10) with a hut at (12.5,7.5): without a parent seed the seed is
			// "hut", or with the position "hut_2_-2" from the local offset (2.5,-2.5); with a
			// parent seed the parent's seed is taken.
			if (parentSeed != null)
				ProceduralSeed.Add(location.gameObject, parentSeed);
			GameObject hut = Make<Transform>(location.transform).gameObject;
			hut.name = "hut";
			hut.transform.position = new Vector3(12.5f, 7.5f);
			Assert.Equal(seed, ProceduralSeed.Fetch(hut, position));
			// Apply joins the name, the world position (12,7) and the parent seed, and seeds
			// Random, so applying twice yields the same next value.
			Assert.Equal("hut_12_7" + parentSeed, ProceduralSeed.Apply(hut));
			float value = Random.value;
			ProceduralSeed.Apply(hut);
			Assert.Equal(value, Random.value);
		}

		[Fact]
		public void ObstaclesTurnBySeededQuartersUnlessForced()
		{
			var turns = new List<string>();
			for (int g = 0; g < 2; g++)
			{
				MapGenerator map = Make<MapGenerator>(Game.CurrentRoom.transform);
				map.gameObject.SetActive(false);
				List<ObstacleRandomFlip> flips = Enumerable.Range(0, 6).Select(i => Make<ObstacleRandomFlip>(map.transform)).ToList();
				flips.ForEach(f => f.Angles = new List<float> { 0, 1, 2, 3 });
				// The first obstacle starts at 45° and keeps that offset under its quarter turns.
				flips[0].transform.localEulerAngles = new Vector3(0, 0, 45);
				map.gameObject.SetActive(true);
				// Forcing entry 2 gives exactly 180°, so the Angles entries count quarter turns.
				flips[5].ForceFlip(2);
				Frames();
				Assert.All(flips, f => Assert.Equal(0, Mathf.RoundToInt(f.transform.localEulerAngles.z - (f == flips[0] ? 45f : 0f)) % 90));
				Assert.Equal(180f, flips[5].transform.localEulerAngles.z, 2);
				turns.Add(string.Join(",", flips.Select(f => Mathf.RoundToInt(f.transform.localEulerAngles.z))));
			}
			Assert.Equal(turns[0], turns[1]);
			// Both rounds give the same turns, and the five unforced obstacles do not all end at
			// one angle.
			Assert.NotEqual(1, turns[0].Split(',').Take(5).Distinct().Count());
		}

		[Fact]
		public void TheObstacleSpawnerSpawnsAheadOfTheMovingPlayerOnly()
		{
			ObstacleSpawner spawner = Thing<ObstacleSpawner>("spawner", Vector3.zero);
			spawner.m_Template = Make<Transform>(spawner.transform).gameObject;
			On(spawner);
			Game.CurrentRoom.TerrainGenerators.Add(spawner);
			Frames(200);
			// While the player stands still only the template exists, and it has been switched
			// off.
			Assert.Equal(1, spawner.transform.childCount);
			Assert.False(spawner.m_Template.activeSelf);
			Rewired.ReInput.players.GetPlayer(0).SetAxis("Move Horizontal", 1f);
			Frames(70);
			Transform spawned = spawner.transform.GetChild(1);
			Assert.True(spawned.gameObject.activeSelf);
			// Once the player moves right, a new active copy appears more than 101 units right,
			// and no more than 100 beyond the player.
			Assert.InRange(spawned.position.x - 100f, 1f, Game.Player.transform.position.x);
		}

		[Fact]
		public void OffscreenContentSwitchesOffAfterItsDelayAndOnInView()
		{
			Region();
			OffscreenSwitcher hut = Thing<OffscreenSwitcher>("hut", new Vector3(200, 200));
			hut.GetComponent<BoxCollider2D>().size = new Vector2(10, 10);
			GameObject door = Make<Transform>(hut.transform).gameObject;
			GameObject sign = Make<Transform>(hut.transform).gameObject;
			// A child named with a leading underscore stays on while the rest of the content is
			// switched off.
			sign.name = "_sign";
			On(hut);
			Frames();
			Assert.False(door.activeSelf);
			Assert.True(sign.activeSelf);
			Teleport(new Vector3(200, 200));
			Assert.True(door.activeSelf);
			Teleport(new Vector3(1000, 1000));
			// Away from the hut its content is still on after 120 frames and off by 160.
			Frames(120);
			Assert.True(door.activeSelf);
			Frames(40);
			Assert.False(door.activeSelf);
			// The static FORCE_ACTIVE switches the content back on wherever the player is.
			OffscreenSwitcher.FORCE_ACTIVE = true;
			Frames();
			Assert.True(door.activeSelf);
		}

		[Fact]
		public void AContentNestLoadsItsPrefabInViewAndUnloadsItAway()
		{
			Room room = Region();
			ContentNest camp = room.GetComponentInChildren<ContentNest>(true);
			Assert.Null(camp.Instance);
			Teleport(camp.transform.position);
			Assert.Equal("Tents(Clone)", camp.Instance.name);
			Assert.Same(camp.transform, camp.Instance.transform.parent);
			Teleport(new Vector3(1000, 1000));
			Frames(160);
			Assert.False(camp.Loaded);
			Assert.Null(camp.Instance);
			// Changing the address and calling Load while away leaves Instance null in the same
			// frame.
			camp.ContentAddress = "Ruins";
			camp.Load();
			Assert.Null(camp.Instance);
		}

		[Fact]
		public void ALocationTakesItsIdFromItsNameAndItsZoneCoolsDown()
		{
			Location mesa = On(Thing<Location>("3_Mesa", Vector3.zero));
			Location cave = On(Thing<Location>("Cave", Vector3.zero));
			// "3_Mesa" gives ID 3 and DisplayName "Mesa"; a name without a number gives 0 and an
			// empty name.
			Assert.Equal((3, "Mesa"), (mesa.ID, mesa.DisplayName));
			Assert.Equal((0, ""), (cave.ID, cave.DisplayName));
			Zone zone = Make<Zone>(mesa.transform);
			MapPoint point = MapPoint.Create(zone, "Well", "Water");
			int entered = 0;
			mesa.OnZoneEntered += () => entered++;
			Frames();
			Assert.Same(zone, mesa.Zone);
			Assert.Contains(point, mesa.MapPoints);
			zone.StartCooldown();
			Assert.Equal(1, entered);
			// After 1790 frames the zone still cannot be shown; by 1810 it can.
			Frames(1790);
			Assert.False(zone.CanBeDisplayed());
			Frames(20);
			Assert.True(zone.CanBeDisplayed());
			zone.StartCooldown();
			// Moving 600 units away makes a cooling zone displayable straight away.
			Teleport(new Vector3(600, 0));
			Assert.True(zone.CanBeDisplayed());
			Object.DestroyImmediate(point);
			Assert.DoesNotContain(point, mesa.MapPoints);
		}

		[Fact]
		public void FlowerGeneratorScattersPrefabsInsideItsBoxWithoutOverlaps()
		{
			var area = new GameObject("meadow");
			area.transform.position = new Vector3(10f, 5f, 0f);
			area.SetActive(false);
			var box = area.AddComponent<BoxCollider2D>();
			box.size = new Vector2(8f, 6f);
			box.isTrigger = true;
			var generator = area.AddComponent<FlowerGenerator>();
			generator.m_Prefabs = new System.Collections.Generic.List<GameObject> { new GameObject("flower").AsPrefab() };
			generator.m_Density = 0.5f;
			area.SetActive(true);
			EngineLoop.Frame(0.1f);

			Transform[] flowers = area.transform.Cast<Transform>().ToArray();
			Assert.NotEmpty(flowers);
			foreach (Transform f in flowers)
			{
				// The 8×6 box centred at (10,5) spans x 6 to 14 and y 2 to 8; flowers lie more
				// than 1 unit apart, twice the 0.5 density.
				Assert.InRange(f.position.x, 6f, 14f);
				Assert.InRange(f.position.y, 2f, 8f);
				foreach (Transform g in flowers)
					if (f != g)
						Assert.True(Vector2.Distance(f.position, g.position) > 2f * 0.5f);
			}
			EngineLoop.Run(10, 0.1f);
			// Ten further frames later no flower carries a circle collider.
			Assert.All(flowers, f => Assert.Null(f.GetComponent<CircleCollider2D>()));
		}

		[Fact]
		public void MovableSpawnerSpawnsInsideItsBoxAndDestroysMoversPastTheirDistance()
		{
			var spawner = Make<MovableSpawner>();
			var box = spawner.gameObject.AddComponent<BoxCollider2D>();
			box.size = new Vector2(2f, 4f);
			spawner.m_Prefabs = new System.Collections.Generic.List<GameObject> { new GameObject("rock").AsPrefab() };
			// Fixed delay 0.5 s, speed 10 and lifetime 3 units: after six 0.1 s frames exactly one
			// rock has spawned, named "rock_0".
			spawner.m_DelayMin = spawner.m_DelayMax = 0.5f;
			spawner.m_SpeedMin = spawner.m_SpeedMax = 10f;
			spawner.m_LifeDistance = 3f;

			EngineLoop.Run(6, 0.1f);
			Transform mover = spawner.transform.Cast<Transform>().Single();
			Assert.Equal("rock_0", mover.name);
			// The 2×4 box gives y within ±2 and x from -1, plus up to one unit of travel at speed
			// 10.
			Assert.InRange(mover.localPosition.y, -2f, 2f);
			Assert.InRange(mover.localPosition.x, -1f, 2f);

			EngineLoop.Run(3, 0.1f);
			// Three more 0.1 s frames add 3 units of travel, reaching the life distance, and the
			// rock is destroyed.
			Assert.True(mover == null);
		}
	}
}
