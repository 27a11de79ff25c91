/*
 * Tracks which parts of a region map the player has seen, on a 48 by 48 tile grid of 4 by 4
 * locations with 12 tiles each. m_Tiles holds the drawn terrain. UpdateView copies the tiles
 * inside the camera view into m_ExploredTiles, which is loaded in Start and saved on disable as a
 * zipped game-state token per scene and world seed. A mapScrambled token makes it show the map
 * explored under the previous world seed being scrambled.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Melnelin {
    public class RegionMap : MonoBehaviour {
        /// <summary>
        /// Game-state tokens: the old world seed read for the scramble, the prefix of the saved map
        /// keys, and the flag that starts the scramble.
        /// </summary>
        public const string TokenPreviousWorldSeed = "previousWorldSeed";
        public const string TokenMapPrefix = "map";
        public const string TokenMapScrambled = "mapScrambled";

        public enum TileKind {
            Unknown,
            Ground,
            Rock,
        }

        public Color[] m_TileColors;
        public Color[] m_TileColorsTo;

        /// <summary>
        /// World units per location; with 12 tiles per location, a tile spans 500 / 12 ≈ 41.67
        /// units.
        /// </summary>
        float LOCATION_SIZE = 500.0f;
        public static int TILES_PER_LOCATION = 12;

        /// <summary>
        /// Every tile starts as Ground and changes only through the Draw methods; explored tiles
        /// start at the enum default, Unknown, until revealed.
        /// </summary>
        private TileKind[] m_Tiles;
        /// <summary>
        /// Tile range of the last UpdateView, used to skip an unchanged view; the far-off start
        /// value makes the first call run.
        /// </summary>
        private Vector2Int m_LastBottomLeft = new Vector2Int(-100000, -100000);
        private Vector2Int m_LastTopRight = new Vector2Int(-100000, -100000);

        public int width { get; set; }
        public int height { get; set; }
        private float m_TileSize;
        public TileKind[] exploredTiles { get => m_ExploredTiles; }
        private TileKind[] m_ExploredTiles;
        private int WorldSeed;

        void Start() {
            width = 4 * TILES_PER_LOCATION;
            height = 4 * TILES_PER_LOCATION;
            m_Tiles = new TileKind[width * height];
            for (int i = 0; i < m_Tiles.Length; ++i)
                m_Tiles[i] = TileKind.Ground;

            // The explored array must exist before TryLoad, because GetTiles sizes its result from
            // it.
            m_ExploredTiles = new TileKind[width * height];
            m_TileSize = LOCATION_SIZE / TILES_PER_LOCATION;
            WorldSeed = Game.State.WorldSeed;
            TryLoad();
        }

        void SetTile(int x, int y, TileKind tile) {
            // Tiles outside the grid, including negative ones, are dropped silently.
            if (x < 0 || y < 0 || x >= width || y >= height)
                return;
            m_Tiles[x + y * width] = tile;
        }

        public void DebugExploreAll() {
            for (int y = 0; y < height; ++y) {
                for (int x = 0; x < width; ++x)
                    ExploreTile(x, y);
            }
        }

        void ExploreTile(int x, int y) {
            if (x < 0 || y < 0 || x >= width || y >= height)
                return;
            // An explored tile copies the terrain at the moment it is revealed, so terrain drawn
            // later shows only after the tile is revealed again.
            m_ExploredTiles[x + y * width] = m_Tiles[x + y * width];
        }

        public void DrawWorldArea(Vector3 bottomLeftWorld, Vector3 topRightWorld, TileKind tile) {
            var bottomLeft = worldToTexture(bottomLeftWorld);
            var topRight = worldToTexture(topRightWorld);
            // Both corners are inclusive, so the area covers every tile it touches.
            for (int y = bottomLeft.y; y < topRight.y + 1; ++y) {
                for (int x = bottomLeft.x; x < topRight.x + 1; ++x)
                    SetTile(x, y, tile);
            }
        }

        public void DrawWorldTile(Vector3 worldPosition, TileKind tile) {
            var pos = worldToTexture(worldPosition);
            SetTile(pos.x, pos.y, tile);
        }

        /// <summary>
        /// Discovers the current room's radar points whose RequireTag matches, and refreshes the
        /// map's points if the map is open.
        /// </summary>
        public void DiscoverTaggedPoints(string tag) {
            List<RadarPoint> points = Game.CurrentRoom.RadarPoints.FindAll((x) => x != null && x.RequireTag == tag);
            for (int i = 0; i < points.Count; i++) {
                points[i].Discover();
            }
            if (Game.UI.Menu.Map.IsVisible) {
                Game.UI.Menu.Map.UpdatePoints();
            }
        }

        Vector2Int worldToTexture(Vector3 worldPosition) {
            // Floor division sends negative positions to negative tiles: x = 100 gives tile 2 (100
            // / 41.67 = 2.4), and x = -10 gives tile -1, which the bounds checks ignore.
            return new Vector2Int(Mathf.FloorToInt(worldPosition.x / m_TileSize), Mathf.FloorToInt(worldPosition.y / m_TileSize));
        }

        private void Update() {
            // The token is cleared before the coroutine starts, so the scramble plays once, and
            // only when the player can move.
            if (Game.Player.ControlsMovementEnabled && Game.State.HasToken(TokenMapScrambled)) {
                Game.State.ClearTokens(TokenMapScrambled);
                StartCoroutine(ShowMapScrambled());
            }
        }

        public bool ShowingScramble { get; private set; }

        IEnumerator ShowMapScrambled() {
            Debug.Log("SHOW MAP SCRAMBLED");

            // Controls stay off and the map tab stays forced into region zoom until the scramble
            // finishes.
            Game.Player.ControlsEnabled = false;
            ShowingScramble = true;
            Game.UI.Menu.Map.ForceRegionZoom = true;
            Game.UI.Menu.Show(UIGameMenu.Tab.Map);

            // The scramble uses the tiles saved under the previous seed; the token must hold an
            // integer.
            var worldSeed = int.Parse(Game.State.GetToken(TokenPreviousWorldSeed));
            TileKind[] tiles = GetTiles(worldSeed);
            yield return StartCoroutine(Game.UI.Menu.Map.ShowScramble(tiles));

            Game.UI.Menu.Hide();
            Game.UI.Menu.Map.ForceRegionZoom = false;
            ShowingScramble = false;
            Game.Player.ControlsEnabled = true;
            Debug.Log("MAP SCRAMBLE DONE");
        }

        public void UpdateView(Vector3 cameraWorldBottomLeft, Vector3 cameraWorldTopRight) {
            // At night the view shrinks to a fifth of its size around its centre; by day it grows
            // by 50 units on each side. Example: a view from 0 to 400 reveals 160 to 240 at night
            // and -50 to 450 by day.
            if (Game.Time.currentPeriod == GameTime.Period.NIGHT) {
                Vector3 center = (cameraWorldBottomLeft + cameraWorldTopRight) / 2.0f;
                cameraWorldBottomLeft = Vector3.Lerp(center, cameraWorldBottomLeft, 0.2f);
                cameraWorldTopRight = Vector3.Lerp(center, cameraWorldTopRight, 0.2f);
            } else {
                cameraWorldBottomLeft -= new Vector3(1, 1, 0) * 50.0f;
                cameraWorldTopRight += new Vector3(1, 1, 0) * 50.0f;
            }
            Vector2Int bottomLeft = worldToTexture(cameraWorldBottomLeft);
            Vector2Int topRight = worldToTexture(cameraWorldTopRight);
            if (bottomLeft == m_LastBottomLeft && topRight == m_LastTopRight) return;
            m_LastBottomLeft = bottomLeft;
            m_LastTopRight = topRight;
            for (int y = bottomLeft.y; y < topRight.y + 1; ++y) {
                for (int x = bottomLeft.x; x < topRight.x + 1; ++x)
                    ExploreTile(x, y);
            }
        }

        private void OnDisable() {
            // Nothing is saved while the application quits; exploredTiles is null only if Start
            // never ran.
            if (Game.IsApplicationQuitting)
                return;

            if (exploredTiles != null)
                Save();
        }

        string GetKey(int worldSeed) {
            // Example: a scene named Valley with seed 7 gives mapValleySeed7.
            return $"{TokenMapPrefix}{gameObject.scene.name}Seed{worldSeed}";
        }

        void TryLoad() {
            var tiles = GetTiles(WorldSeed);
            if (tiles != null)
                m_ExploredTiles = tiles;
        }

        /// <summary>
        /// Returns null when no map was saved for that seed; otherwise each stored byte becomes a
        /// tile kind again, in an array the size of the current grid.
        /// </summary>
        TileKind[] GetTiles(int worldSeed) {
            var str = Game.State.GetToken(GetKey(worldSeed));
            if (string.IsNullOrEmpty(str))
                return null;

            var tiles = new TileKind[m_ExploredTiles.Length];
            var bytes = Utils.StringToBytesZipped(str);
            for (int i = 0; i < bytes.Length; ++i)
                tiles[i] = (TileKind)bytes[i];
            return tiles;
        }

        void Save() {
            // Each tile is stored as one byte holding its enum value, then zipped into a string.
            var bytes = new byte[exploredTiles.Length];
            for (int i = 0; i < exploredTiles.Length; ++i)
                bytes[i] = (byte)exploredTiles[i];
            var str = Utils.BytesToStringZipped(bytes);

            // Tokens under this scene's map name are cleared before the current seed's map is
            // written.
            Game.State.ClearTokens(TokenMapPrefix + gameObject.scene.name);
            Game.State.SetToken(GetKey(WorldSeed), str);
        }
    }
}
