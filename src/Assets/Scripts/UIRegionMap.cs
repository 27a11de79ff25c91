/*
 * Draws the current room's explored-tile map into a texture and places markers for the player, the
 * ship and discovered radar points on it. World positions become map UI units by subtracting the
 * room grid's center and scaling by 1/8. UIMinimap calls UpdateRegion every frame. The player
 * marker follows each frame, while the texture and point markers are rebuilt only after more than
 * 0.3 seconds have built up.
 */
using NaughtyAttributes;
using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Melnelin
{
    public class UIRegionMap : MonoBehaviour
    {
        [SerializeField] private RectTransform _shipMarker;
        [SerializeField] private RectTransform _playerMarker;
        [SerializeField] private RectTransform _pointsContainer;
        public Texture2D m_MapTexture;
        public RawImage m_MapTextureImage;
        public UIMapPoint m_IconTemplate;
        public Action<Location> OnLocationHovered;

        private PoolGameObjects<UIMapPoint> _iconPool;
        private float _updateTimer;
        const float _updatePeriod = 0.3f;
        /// <summary>
        /// World-to-UI factor: 8 world units become one UI unit. It also sizes point icons from
        /// zone bounds.
        /// </summary>
        const float m_Scale = 0.125f;

        private RectTransform _rectTransform;
        public RectTransform Rect => _rectTransform;

        void Awake()
        {
            // A 16x16 placeholder; UpdateMapTexture resizes it to the map's width and height once
            // they differ.
            m_MapTexture = new Texture2D(16, 16);
            m_MapTextureImage.texture = m_MapTexture;
            _iconPool = new PoolGameObjects<UIMapPoint>(m_IconTemplate);
            _rectTransform = transform as RectTransform;
        }

        public void UpdateRegion()
        {
            _updateTimer += Time.deltaTime;
            // The timer must exceed 0.3 s and is then reset to 0, dropping any overshoot.
            if (_updateTimer > _updatePeriod)
            {
                _updateTimer = 0f;

                UpdateMapTexture(Game.CurrentRoom.Map.exploredTiles);
                UpdatePoints();
            }

            _playerMarker.anchoredPosition = WorldToUI(Game.Player.Controlled.transform.position);
            Vector3 controlledEulerAngles = Game.Player.Controlled.transform.eulerAngles;
            // When the player's own object is the controlled one, the marker takes the Skin's
            // rotation instead of the root transform's.
            if (Game.Player.Controlled == Game.Player.gameObject)
                controlledEulerAngles = Game.Player.Skin.transform.eulerAngles;
            _playerMarker.eulerAngles = controlledEulerAngles;
        }

        public void UpdateMapTexture(RegionMap.TileKind[] exploredTiles)
        {
            // Size and colors come from the current room's map while tile kinds come from the
            // argument, so the array needs at least width*height entries.
            RegionMap currentMap = Game.RoomList.CurrentRoom.Map;

            // Switch to nearest filtering mode for low-resolution dirt tilemaps.
            if (m_MapTexture.width != currentMap.width || m_MapTexture.height != currentMap.height)
            {
                m_MapTexture.Resize(currentMap.width, currentMap.height, TextureFormat.ARGB32, false);
                m_MapTexture.filterMode = FilterMode.Point;
            }

            Color[] colors = currentMap.m_TileColors;
            Color[] colorsTo = currentMap.m_TileColorsTo;

            int tileIndex, tileKindIndex;
            Color color;
            // The seed call runs with the same argument before every redraw; Random.value then
            // gives each pixel's blend factor between the two colors of its tile kind.
            Utils.setRandomSeed("mapdrawing");
            for (int y = 0; y < currentMap.height; y++)
                for (int x = 0; x < currentMap.width; x++)
                {
                    // Row-major index: on a 64-wide map, pixel (3, 2) reads exploredTiles[131].
                    // The tile kind then indexes both color tables.
                    tileIndex = x + y * currentMap.width;
                    tileKindIndex = (int)exploredTiles[tileIndex];
                    color = Color.Lerp(colors[tileKindIndex], (colorsTo[tileKindIndex]), Random.value);

                    m_MapTexture.SetPixel(x, y, color);
                }

            // Uploads the SetPixel changes so the RawImage shows them.
            m_MapTexture.Apply();
        }

        public void UpdatePoints()
        {
            // Only non-null, enabled points flagged ShowOnMap appear, and only once discovered
            // unless UIMap.AllExplored is set.
            var points = Game.CurrentRoom.RadarPoints.FindAll(x => x != null && x.ShowOnMap && x.enabled && (x.Discovered || UIMap.AllExplored));

            // Every pooled icon is hidden, then the first points.Count are reused by index, so
            // icons left from a longer earlier list stay hidden.
            _iconPool.hideAll();
            for (int i = 0; i < points.Count; i++)
            {
                RadarPoint point = points[i];
                // Unexplored points get an empty caption and, through ShowPoint, the question
                // icon.
                UIMapPoint uiPoint = ShowPoint(i, point.transform.position, point.Explored || UIMap.AllExplored ? point.GetCaption() : string.Empty, point.Location.Zone.Collider.bounds.size, point.isBlinking, point.Explored || UIMap.AllExplored);

                if (uiPoint.Button != null)
                {
                    uiPoint.Button.gameObject.SetActive(point.Explored);
                    // Copied into a local declared inside the loop, so each hover callback keeps
                    // its own location.
                    Location location = point.Location;
                    uiPoint.OnHoveredCallback = () => OnLocationHovered(location);
                    uiPoint.OnHoverOutCallback = () => OnLocationHovered(null);
                }
            }

            MelnelinShip ship = Game.Ship;
            if (ship != null)
            {
                _shipMarker.gameObject.SetActive(true);
                _shipMarker.anchoredPosition = WorldToUI(ship.transform.position);
            }
            else _shipMarker.gameObject.SetActive(false);
        }

        public void SetPointsVisible(bool visible)
        {
            _pointsContainer.gameObject.SetActive(visible);
        }

        private UIMapPoint ShowPoint(int index, Vector3 worldPosition, string caption, Vector2 zoneSize, bool isBlinking = false, bool explored = true)
        {
            var point = _iconPool.getItem(index);
            point.gameObject.SetActive(true);
            point.RectTransform.anchoredPosition = WorldToUI(worldPosition);
            point.IconQuestion.gameObject.SetActive(!explored);

            // The icon spans the zone at map scale minus 2 units per axis: a 160x80 zone gives
            // 20x10, then 18x8.
            point.IconPoint.rectTransform.sizeDelta = zoneSize * m_Scale - Vector2.one * 2f;
            point.Label.SetText(caption);
            point.Animation.Stop();
            // Stop before Play restarts the clip from its start on every refresh.
            point.Animation.Play(isBlinking ? "mapIconBlink" : "mapIconVisible");
            return point;
        }

        public Vector2 WorldToUI(Vector2 worldPosition)
        {
            // With the grid center at (100, 50), a world point (140, 30) becomes (40, -20) and
            // then (5, -2.5). A Vector3 argument loses its z.
            worldPosition -= (Vector2)Game.CurrentRoom.Grid.Center.position;

            worldPosition *= m_Scale;
            return worldPosition;
        }
    }
}
