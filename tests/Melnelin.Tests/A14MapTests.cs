/*
 * Tests that drive the game engine loop frame by frame to check the map and navigation features.
 * They cover submap meshes, region map exploration and its saved token, map drawers, radar points
 * and fog, the scramble sequence, the map tab and minimap, the world pointer, the scan map, sign
 * posts and direction wording. Most tests first load the Desert region through Region and then
 * step frames so the engine's updates run before anything is asserted. The helpers share the
 * game's static state (Game.Player, Game.State, Game.UI), so each step's effect shows up only
 * after the frames that follow it.
 */
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using UnityEngine;
using Xunit;

namespace Melnelin.Tests
{
	/// <summary>A14: maps and navigation, run on the engine loop.</summary>
	public class A14MapTests : GameTest
	{
		/// <summary>
		/// Loads the Desert region and runs two frames before returning, so callers read the room
		/// after its first updates rather than right after loading.
		/// </summary>
		private static Room Region()
		{
			Room room = Example.GameScene.Region("Desert");
			Frames(2);
			return room;
		}

		/// <summary>
		/// Moves the player and then steps the given number of frames (two by default), so zone
		/// entry, exploration and discovery checks have run by the time the caller asserts.
		/// </summary>
		private static void Teleport(Vector3 position, int frames = 2)
		{
			Game.Player.Teleport(position);
			Frames(frames);
		}

		/// <summary>
		/// Converts world coordinates to an index into room.Map.exploredTiles. Each axis is scaled
		/// by 12/500 and floored, then laid out row-major by the map width. Example: (935, 945)
		/// gives x 22.44 → 22 and y 22.68 → 22, so the index is 22 + 22 * width.
		/// </summary>
		private static int Tile(Room room, float x, float y) => Mathf.FloorToInt(x * 12 / 500) + Mathf.FloorToInt(y * 12 / 500) * room.Map.width;

		private static UIMap Map => Game.UI.Menu.Map;

		/// <summary>
		/// Looked up with GetComponentInChildren on every access, so it reflects whatever minimap
		/// exists under the UI at that moment.
		/// </summary>
		private static UIMinimap Minimap => Game.UI.GetComponentInChildren<UIMinimap>();

		[Fact]
		public void SubmapBuildsItsMeshFromTheZoneCollider()
		{
			var zone = Make<BoxCollider2D>();
			zone.transform.position = new Vector3(5f, 0f, 0f);
			zone.size = new Vector2(4f, 2f);
			var submap = Make<Submap>();
			// The submap's private wiring is set directly because there is no prefab here; without
			// a collider and mesh filter there would be nothing to build.
			submap._collider = zone;
			submap._meshFilter = submap.gameObject.AddComponent<MeshFilter>();
			EngineLoop.Frame(0.02f);
			Mesh mesh = submap._meshFilter.mesh;
			// Recalculates the bounds so they come from the built vertices. The mesh is centred on
			// the collider's world position (5, 0, 0) and is flat in z.
			mesh.RecalculateBounds();
			Assert.Equal(new Vector3(5f, 0f, 0f), mesh.bounds.center);
			Assert.Equal(new Vector3(4f, 2f, 0f), mesh.bounds.size);
		}

		[Fact]
		public void TheRegionMapExploresTheViewSavesItZippedAndReadsItBack()
		{
			Room room = Region();
			// The map holds one TileKind per tile of a 48 by 48 grid.
			Assert.Equal(48 * 48, room.Map.exploredTiles.Length);
			Assert.NotEqual(RegionMap.TileKind.Unknown, room.Map.exploredTiles[Tile(room, 935, 945)]);
			// (905, 1000) maps to tile column 21, row 24, which lies outside what the starting
			// view uncovered.
			Assert.Equal(RegionMap.TileKind.Unknown, room.Map.exploredTiles[Tile(room, 905, 1000)]);
			Game.Time.SetTime(1f);
			Teleport(new Vector3(1400, 1000));
			Assert.NotEqual(RegionMap.TileKind.Unknown, room.Map.exploredTiles[Tile(room, 1400, 1000)]);
			// (1445, 1000) is column 34 while (1400, 1000) is column 33, so exploration stops
			// between neighbouring tiles.
			Assert.Equal(RegionMap.TileKind.Unknown, room.Map.exploredTiles[Tile(room, 1445, 1000)]);
			// A token for a different seed is planted; disabling the map must remove it while
			// saving the current seed's map.
			Game.State.SetToken("mapDesertSeed7", "x");
			room.Map.enabled = false;
			Assert.False(Game.State.HasToken("mapDesertSeed7"));
			// The saved token unzips to one byte per tile, equal to the TileKind values in
			// exploredTiles.
			byte[] saved = Utils.StringToBytesZipped(Game.State.GetToken("mapDesertSeed0"));
			Assert.Equal(room.Map.exploredTiles.Select(t => (byte)t), saved);
			Region();
			// After reloading the region, only explored versus unknown is compared, since tile
			// kinds are not what this check covers.
			Assert.Equal(saved.Select(b => b != 0), Game.CurrentRoom.Map.exploredTiles.Select(t => t != RegionMap.TileKind.Unknown));
		}

		[Fact]
		public void MapDrawersPaintTheirAreaAndTaggedRadarPointsAreDiscovered()
		{
			Room room = Region();
			MapDrawer rocks = Thing<MapDrawer>("rocks", new Vector3(300, 300));
			// A 100 by 100 box centred at (300, 300) spans 250 to 350 on each axis.
			rocks.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(100, 100);
			rocks.m_DrawMapTiles = RegionMap.TileKind.Rock;
			rocks.FillArea = true;
			RadarPoint cave = Thing<RadarPoint>("cave", new Vector3(100, 100));
			cave.RequireTag = "caves";
			rocks.gameObject.SetActive(true);
			cave.gameObject.SetActive(true);
			Frames();
			// Reveals every tile so the painted kinds become readable in exploredTiles.
			room.Map.DebugExploreAll();
			Assert.Equal(RegionMap.TileKind.Rock, room.Map.exploredTiles[Tile(room, 260, 340)]);
			// (260, 340) falls in tile column 6 inside the box, so it is Rock; (200, 340) falls in
			// column 4, outside the box, so it stays Ground.
			Assert.Equal(RegionMap.TileKind.Ground, room.Map.exploredTiles[Tile(room, 200, 340)]);
			// Discovery by tag reaches the cave because its RequireTag is "caves".
			room.Map.DiscoverTaggedPoints("caves");
			Assert.True(cave.Discovered);
			// The discovery is stored as a token keyed by the point's item ID in one of the rooms;
			// the first non-null value across rooms is taken.
			Assert.Equal("discovered", Game.State.rooms.Values.Select(r => r.GetToken(Game.State.GetItemID(cave))).First(t => t != null));
		}

		[Fact]
		public void AScrambledMapShowsTheOldTilesThenTheNewOnes()
		{
			Knots("scramble_map_showing");
			Room room = Region();
			// Toggling the map off and on re-runs its enable logic, which is where the scramble
			// tokens set next are checked.
			room.Map.enabled = false;
			room.Map.enabled = true;
			Game.State.SetToken(RegionMap.TokenPreviousWorldSeed, "0");
			Game.State.SetToken(RegionMap.TokenMapScrambled);
			Frames(2);
			Assert.True(room.Map.ShowingScramble && Game.UI.Menu.Visible && Map.RegionMap.gameObject.activeSelf);
			Assert.False(Game.Player.ControlsEnabled);
			// The scramble sound plays within 70 frames, and the sequence then ends, runs its knot
			// and hands control back within 60 more.
			Frames(70);
			Assert.Contains(RuntimeManager.Played, e => e.Path == "event:/scenes/SaltyDesert/scramble_map");
			Frames(60);
			Assert.True(Ran("scramble_map_showing"));
			Assert.False(room.Map.ShowingScramble || Game.UI.Menu.Visible);
			Assert.True(Game.Player.ControlsEnabled);
		}

		[Fact]
		public void MapPointsCarryTheirTextsAndJoinTheirLocation()
		{
			Location well = Thing<Location>("2_Dunes", Vector3.zero);
			Zone zone = Thing<Zone>("Zone", Vector3.zero, well.transform);
			MapPoint point = MapPoint.Create(zone, "Well", new List<string> { "Deep.", "Dry." });
			// The GUID selects stored data whose name and paragraph are asserted below; the
			// callback supplies extra paragraphs on demand.
			MapPoint data = MapPoint.CreateFromGuid(zone, "5e1f0a77", () => new List<string> { "Today: dry." });
			well.gameObject.SetActive(true);
			zone.gameObject.SetActive(true);
			Frames();
			Assert.Equal(("Well", 2), (point.Data.Name, point.Data.Paragraphs.Count));
			Assert.Equal(("Old well", "Dug by the first settlers."), (data.Data.Name, data.Data.Paragraphs.Single()));
			Assert.Equal("Today: dry.", data.GetExtraParagraphsCallback().Single());
			// Both points sit under the location's zone, so the location collects them in creation
			// order.
			Assert.Equal(new[] { point, data }, well.MapPoints);
		}

		[Fact]
		public void RadarPointsAreDiscoveredNearbyAndExploredOnZoneEntry()
		{
			Knots(Drones.TriggerTaxiUnlocked);
			Room room = Region();
			Location oasis = room.Grid.Locations.Single(l => l.ID == 1);
			RadarPoint radar = oasis.GetComponentInChildren<RadarPoint>();
			Game.State.SetToken(Drones.TokenTaxi);
			Game.State.SetToken("visitedloc2");
			// Standing 120 units to the side of the oasis is near enough to discover its radar
			// point but not inside its zone.
			Teleport(oasis.transform.position + new Vector3(120, 0));
			Assert.False(radar.Discovered);
			// Discovery is not immediate: it needs up to 90 frames and then plays the new-location
			// notification.
			Frames(90);
			Assert.True(radar.Discovered);
			Assert.Contains(RuntimeManager.Played, e => e.Path == "event:/ui/newlocation_notification");
			Assert.False(radar.Explored);
			Frames(30);
			// Three frames let the zone change register before the explored flag and the visited
			// token are checked.
			Teleport(oasis.transform.position, 3);
			Assert.Same(oasis.Zone, Game.Player.CurrentZone);
			Assert.True(radar.Explored && Game.State.HasToken("visitedloc1"));
			Assert.True(Ran(Drones.TriggerTaxiUnlocked));
			// The radar point's state token lists both steps in order, separated by a comma.
			Assert.Equal("discovered,explored", Game.State.rooms.Values.Select(r => r.GetToken(Game.State.GetItemID(radar))).First(t => t != null));
		}

		[Fact]
		public void FogFitsItsAreaAndFadesOnceThePlayerHasBeenInside()
		{
			Region();
			FogExplorable fog = Thing<FogExplorable>("fog", new Vector3(1100, 1000));
			BoxCollider2D area = fog.gameObject.AddComponent<BoxCollider2D>();
			area.size = new Vector2(10, 6);
			area.isTrigger = true;
			SpriteRenderer light = Make<SpriteRenderer>(fog.transform);
			fog.m_Lights = new[] { light };
			fog.gameObject.SetActive(true);
			Frames();
			SpriteRenderer cover = fog.transform.Find("FogOfWar(Clone)").GetComponent<SpriteRenderer>();
			// The fog cover is sized from the trigger area plus 1.3 on each side: 10 by 6 becomes
			// 11.3 by 7.3.
			Assert.Equal(new Vector2(11.3f, 7.3f), cover.size);
			// The lights start hidden and are only faded in once the fog is cleared.
			Assert.Equal(0f, light.color.a);
			Teleport(new Vector3(1100, 1000));
			Assert.True(fog.Explored);
			Assert.Contains(RuntimeManager.Played, e => e.Path == "event:/ui/reveal");
			// Twelve frames are enough for the fade to finish, after which the fog object is off
			// and the lights are fully opaque.
			Frames(12);
			Assert.False(fog.gameObject.activeSelf);
			Assert.Equal(1f, light.color.a);
			// A new fog with the same name and position starts out explored, so the explored flag
			// outlives the first object.
			FogExplorable again = Thing<FogExplorable>("fog", new Vector3(1100, 1000));
			again.gameObject.AddComponent<BoxCollider2D>();
			again.gameObject.SetActive(true);
			Frames();
			Assert.True(again.Explored);
		}

		[Fact]
		public void TheMapTabShowsTheRegionOrTheLocationAndZooms()
		{
			Knots("enter_region_map", "enter_location_map");
			MapKey();
			// With no region loaded, the map tab shows only the disabled warning.
			Assert.True(Map.MapDisabledWarning.activeSelf);
			Assert.False(Map.MapContent.activeSelf);
			// This press closes the menu again before the region is loaded.
			MapKey();
			Room room = Region();
			MapKey();
			Assert.True(Map.RegionMap.gameObject.activeSelf && Ran("enter_region_map"));
			Assert.Equal("day 12:00", TimeCaption());
			MapKey();
			// 150 frames give the player time to enter the location so the tab opens on its
			// submap.
			Teleport(room.Grid.Locations[0].transform.position, 150);
			MapKey();
			Assert.True(Map.SubMap.gameObject.activeSelf && Ran("enter_location_map"));
			Assert.Contains(room.Grid.Locations[0].DisplayName, Map.FrameCaption.text);
			// With controls disabled, zoom input is ignored and the submap stays up.
			Game.Player.ControlsEnabled = false;
			Rewired.ReInput.players.GetPlayer(0).SetButton(GameInput.ZoomMap, true);
			Frames(2);
			Assert.True(Map.SubMap.gameObject.activeSelf);
			Game.Player.ControlsEnabled = true;
			// The button is released for a frame so the next SetButton(true) counts as a new
			// press.
			Rewired.ReInput.players.GetPlayer(0).SetButton(GameInput.ZoomMap, false);
			Frames();
			Rewired.ReInput.players.GetPlayer(0).SetButton(GameInput.ZoomMap, true);
			Frames(2);
			Assert.True(Map.RegionMap.gameObject.activeSelf);
			Assert.False(Map.SubMap.gameObject.activeSelf);
		}

		/// <summary>Presses the Map key, which opens the map tab or closes the menu, and waits till it can close.</summary>
		private static void MapKey()
		{
			Press(GameInput.Map);
			Frames(5);
		}

		/// <summary>
		/// Reads the text of the child named "TimeCaption" under the map tab.
		/// </summary>
		private static string TimeCaption() => Example.GameScene.Get<TMPro.TMP_Text>(Map, "TimeCaption").text;

		[Fact]
		public void TheMinimapShowsTheZoneItsPointsAndSavesTheUncoveredFog()
		{
			Room room = Region();
			Location oasis = room.Grid.Locations.Single(l => l.ID == 1);
			// A well point is placed 60 units up and right of the oasis centre, as a child of the
			// oasis, so it belongs to that location.
			MapPoint well = MapPoint.Create(Thing<Transform>("well", oasis.transform.position + new Vector3(60, 60), oasis.transform).gameObject.AddComponent<Zone>(), "Well", "Deep.");
			well.gameObject.SetActive(true);
			// The skin's 30° z rotation is what the minimap's player marker is expected to mirror.
			Game.Player.Skin.transform.localEulerAngles = new Vector3(0, 0, 30);
			Teleport(oasis.transform.position, 90);
			Assert.True(Minimap.SubMap.gameObject.activeSelf);
			Assert.Equal("> Oasis", Minimap.FrameCaption.text);
			Assert.Equal(30f, Example.GameScene.Get<RectTransform>(Minimap.SubMap, "_playerMarker").eulerAngles.z, 1);
			byte[] fog = Utils.StringToBytesZipped(Game.State.GetToken("_Camp_1_OasisFade"));
			// The oasis fade token unzips to an 8 by 8 grid of cells, and four of them are cleared
			// around the player.
			Assert.Equal(64, fog.Length);
			Assert.Equal(4, fog.Count(b => b == 0));
			// Cells (3, 3) and (4, 4), at indexes 27 and 36, are both cleared.
			Assert.Equal(0, fog[3 + 3 * 8] + fog[4 + 4 * 8]);
			UISubMap.PointData point = Minimap.SubMap.MapPointsFaded.Single(p => p.Point == well);
			// The well stays hidden until the player has been close to it.
			Assert.False(point.Visible);
			Teleport(well.transform.position);
			Assert.True(point.Visible && point.Icon.gameObject.activeSelf);
			Teleport(room.Grid.Locations.First(l => l.ID != 1).transform.position + new Vector3(50, 50), 30);
			// Outside the oasis, every active fade image is at full scale.
			Assert.All(Example.GameScene.Get<PoolGameObjects<UnityEngine.UI.Image>>(Minimap.SubMap, "_fadePool").items.Where(t => t.gameObject.activeSelf), t => Assert.Equal(1f, t.transform.localScale.x));
			// The map-disabled token hides the minimap container on the next frame.
			Game.State.SetToken(UIGameMenu.TokenMapDisabled);
			Frames();
			Assert.False(Minimap.m_MapContainer.gameObject.activeSelf);
		}

		[Theory]
		[InlineData(100, true)]
		[InlineData(1, false)]
		public void TheWorldPointerFliesTowardItsTargetWithTheDistanceBeyondTwoMetres(float distance, bool label)
		{
			Region();
			Transform target = Thing<Transform>("target", new Vector3(1000 + distance, 1000));
			target.gameObject.SetActive(true);
			// The target lies along +x at the given distance, so the pointer's origin must sit
			// right of centre.
			Game.UI.Pointer.Point(target, 0.1f, 0.5f);
			Frames(12);
			// Only the 100-unit case shows a distance label, and it reads "100 m"; at 1 unit the
			// label stays hidden.
			Assert.Equal(label, Game.UI.Pointer.DistanceLabelPivot.gameObject.activeSelf);
			if (label)
				Assert.Equal("100 m", Game.UI.Pointer.DistanceLabelPivot.GetComponentInChildren<TMPro.TMP_Text>().text);
			Assert.True(Game.UI.Pointer.OriginPosition.anchoredPosition.x > 0f);
			// The pointer hides itself after its display time, well within 120 frames.
			Frames(120);
			Assert.False(Game.UI.Pointer.gameObject.activeSelf);
		}

		[Fact]
		public void TheScanMapShowsThePlanOfItsTokenWithNodeStates()
		{
			ScanMap scan = Thing<ScanMap>("ScanMap", Vector3.zero, Game.UI.transform);
			GameObject content = Make<Transform>(scan.transform).gameObject;
			// The content starts inactive so that showing it can only come from the scanMap token.
			content.SetActive(false);
			var plans = new[] { "scanA", "scanB" }.Select(n => Thing<ScanPlan>(n, Vector3.zero, content.transform)).ToList();
			var nodes = new[] { "nodeA", "nodeB" }.Select(n =>
			{
				Animator node = Thing<Animator>(n, Vector3.zero, plans[0].transform);
				// Nodes are scaled by 2 so the child's compensating scale of 0.5 can be checked.
				node.transform.localScale = new Vector3(2, 2, 1);
				Make<Transform>(node.transform);
				node.gameObject.SetActive(true);
				return node;
			}).ToList();
			GameObject result = Make<Transform>(plans[0].transform).gameObject;
			// Private lists and the content are assigned by member name, because the scan map
			// reads them instead of searching its children.
			Example.GameScene.Set(plans[0], "Nodes", nodes.Select(n => n.gameObject).ToList());
			Example.GameScene.Set(plans[0], "Results", new List<GameObject> { result });
			Example.GameScene.Set(scan, "Plans", plans);
			Example.GameScene.Set(scan, "Content", content);
			scan.gameObject.SetActive(true);
			Game.State.SetToken("scanMap");
			Game.State.SetToken("scanA");
			// The node token value "plan" maps to the Planned animator state and "1" maps to
			// Active.
			Game.State.SetToken("nodeA", "plan");
			Game.State.SetToken("nodeB", "1");
			Frames(15);
			Assert.True(content.activeSelf && plans[0].gameObject.activeSelf);
			Assert.False(plans[1].gameObject.activeSelf || result.activeSelf);
			Assert.True(nodes[0].GetCurrentAnimatorStateInfo(0).IsName("Planned") && nodes[1].GetCurrentAnimatorStateInfo(0).IsName("Active"));
			Assert.Equal(0.5f, nodes[0].transform.GetChild(0).localScale.x);
			// A plan value of "results" shows the result objects and turns the planned node
			// Active; "scan" puts the active node into Scanning.
			Game.State.SetToken("scanA", "results");
			Frames();
			Assert.True(result.activeSelf && nodes[0].GetCurrentAnimatorStateInfo(0).IsName("Active"));
			Game.State.SetToken("scanA", "scan");
			Frames();
			Assert.True(nodes[1].GetCurrentAnimatorStateInfo(0).IsName("Scanning"));
			// Removing scanMap hides the content again after the same 15-frame wait.
			Game.State.RemoveToken("scanMap");
			Frames(15);
			Assert.False(content.activeSelf);
		}

		[Fact]
		public void ASignPostIsOnTheMapAndPointsToThreeLocations()
		{
			Room room = Region();
			SignPost sign = Example.GameScene.Place<SignPost>("SignPost", new Vector2(1000, 1000), null, room.Grid.Locations[0].transform);
			Frames();
			Assert.Equal("Sign post", sign.GetComponent<MapPoint>().Data.Name);
			ActOn(sign);
			// Acting on the sign writes one log entry with one line per nearby location.
			string[] lines = Game.State.log[0].Text.Split('\n');
			Assert.Equal(3, lines.Length);
			// Each line starts with the name of one of the three nearest locations in asterisks.
			Assert.All(lines, l => Assert.Contains(room.Grid.GetNearLocations(3, sign.transform), x => l.StartsWith("*" + x.DisplayName + "*")));
			Location far = room.Grid.GetNearLocations(3, sign.transform)[0];
			// The first of the near locations must appear with its cardinal direction in the
			// "*name* lies *direction*" form.
			Assert.Contains(lines, l => l == "*" + far.DisplayName + "* lies *" + Directions.GetCardinalDirection(sign.transform, far.transform) + "*");
		}

		[Theory]
		[InlineData(0, 10, "north")]
		[InlineData(10, 10, "northeast")]
		[InlineData(10, 0, "east")]
		[InlineData(10, -10, "southeast")]
		[InlineData(0, -10, "south")]
		[InlineData(-10, -10, "southwest")]
		[InlineData(-10, 0, "west")]
		[InlineData(-10, 9, "northwest")]
		public void DirectionsNameTheEightWinds(float x, float y, string direction)
		{
			Transform from = Make<Transform>(), to = Make<Transform>();
			to.position = new Vector3(x, y);
			Assert.Equal(direction, Directions.GetCardinalDirection(from, to));
		}

		[Fact]
		public void DirectionsFindTheNearestEffectSourceOrDoNotKnow()
		{
			Room room = Region();
			// Locations are sorted by distance from (1000, 1000), and the two nearest get a light
			// source tagged "glowblue".
			List<Location> locations = room.Grid.Locations.OrderBy(l => Vector2.Distance(l.transform.position, new Vector3(1000, 1000))).ToList();
			foreach (Location l in locations.Take(2))
			{
				ItemEffectSource source = Thing<ItemEffectSource>("bluelight", l.transform.position, l.transform);
				source.ItemEffectTag = "glowblue";
				source.gameObject.SetActive(true);
			}
			Frames();
			// Six different hint strings are asked; across them the answers include both "no idea"
			// and a direction.
			var answers = new[] { "a", "b", "c", "d", "e", "f" }.Select(h => Directions.GetDirectionToItemEffectSource(h, "glowblue", "light", Game.Player.transform, out Location at, out ItemEffectSource s)).ToList();
			Assert.Contains("No idea where light is.", answers);
			string known = answers.First(a => a.StartsWith("The light is"));
			// The answer that knows where the light is names the nearest source's location and its
			// direction from the player.
			Assert.Equal($"The light is {Directions.GetCardinalDirection(Game.Player.transform, locations[0].transform)}, in {locations[0].DisplayName}.", known);
			string line = Directions.GetDirectionLine("x", Game.Player.transform, locations[1]);
			// The same inputs give the same line on repeated calls.
			Assert.Equal(line, Directions.GetDirectionLine("x", Game.Player.transform, locations[1]));
			Assert.Contains(locations[1].DisplayName, line);
		}
	}
}
