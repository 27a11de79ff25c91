/*
 * Shows one zone's map in the minimap. The zone's picture comes from the submap camera, and the
 * zone's collider is scaled into a UI rect. Map points are drawn over it, along with a grid of
 * 20-unit fade tiles that hide unexplored parts. UIMinimap calls UpdateZone and then
 * DetectFadeReveal every frame, and both read the shared _zone, WorldToUIScale and fade grid. On a
 * zone change, the fade grid is rebuilt before the points, because each point's visibility is
 * looked up in that grid. Revealed tiles can be written to a game-state token as one zipped byte
 * per tile and read back when the grid is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Melnelin
{
    public class UISubMap : MonoBehaviour
    {
        const float DefaultWorldToUIScale = 1.0f;
        private const float _zoneUpdatePeriod = 1f;

        [SerializeField] private RawImage _mapTexture;
        [SerializeField] private RectTransform _playerMarker;
        [SerializeField] private RectTransform _shipMarker;
        [SerializeField] private UIMapPoint PointTemplate;
        [SerializeField] private Image FadeTileTemplate;
        /// <summary>
        /// When above 0, the zone's longest side is drawn at exactly this many UI units, overriding
        /// any scale set on the zone.
        /// </summary>
        public float FixedSize;
        [SerializeField] private bool DisplayNames;
        [SerializeField] private bool AllowSavingFade;

        private float _updateTimer;

        private float WorldToUIScale = DefaultWorldToUIScale;
        /// <summary>
        /// False when the zone sets its own scale; the texture is then recaptured only on a zone
        /// change, not every second.
        /// </summary>
        private bool AutoRecapture = true;
        public Action<MapPoint> OnPointHovered;

        class FadeTile
        {
            /// <summary>
            /// True while the tile still covers the map; cleared when the player comes within
            /// reveal range or the saved state marks it revealed.
            /// </summary>
            public bool FadeActive;
            /// <summary>
            /// Position in _fadeTiles, which is also the fade pool item index holding this tile's
            /// image.
            /// </summary>
            public int Index;
            public int x, y;
            public Vector2 WorldPosition;
        }

        public class PointData
        {
            /// <summary>
            /// False while the point lies under a faded tile; UpdatePointsVisible rechecks only
            /// these entries.
            /// </summary>
            public bool Visible;
            public UIMapPoint Icon;
            public MapPoint Point;
        }

        public List<PointData> MapPointsFaded => _mapPointsFaded;
        const float _fadeTileSizeWorld = 20f;
        /// <summary>
        /// Tile centers are 20 units apart, so a player standing on a tile's center reveals it and
        /// its four side neighbours (20 &lt; 22) but not its diagonal ones (about 28.3).
        /// </summary>
        const float _revealWorldDistance = 22f;
        private string _fadeTokenName;

        private List<FadeTile> _fadeTiles = new List<FadeTile>();
        private List<PointData> _mapPointsFaded = new List<PointData>();

        // Runtime
        private Zone _zone;
        private RectTransform _rectTransform;
        private Vector2 _textureSize;
        private PoolGameObjects<UIMapPoint> _pointPool;
        private PoolGameObjects<Image> _fadePool;

        private Vector2 _fadeOrigin;

        /// <summary>
        /// Grid dimensions in tiles, row-major, with index = x + y * _fadeTilesWidth.
        /// </summary>
        private int _fadeTilesWidth;
        private int _fadeTilesHeight;

        public RectTransform Rect => _rectTransform;

        void Awake()
        {
            _rectTransform = transform as RectTransform;
            _pointPool = new PoolGameObjects<UIMapPoint>(PointTemplate);
            _fadePool = new PoolGameObjects<Image>(FadeTileTemplate);
        }

        public void UpdateZone(Zone zone, bool forceUpdate = false)
        {
            // forceUpdate rebuilds even when the same zone is passed again.
            if (zone != _zone || forceUpdate)
            {
                _zone = zone;
                bool hasFixedSize = FixedSize > 0f;

                WorldToUIScale = DefaultWorldToUIScale;
                AutoRecapture = true;

                if (_zone.WorldToUIScale > 0f)
                {
                    WorldToUIScale = _zone.WorldToUIScale;
                    AutoRecapture = false;
                }

                Collider2D bounds = _zone.Collider;

                float biggestLength = Mathf.Max(bounds.bounds.size.x, bounds.bounds.size.y);
                float diff = Mathf.Abs(bounds.bounds.size.x - bounds.bounds.size.y);
                float side = bounds.bounds.size.x / bounds.bounds.size.y;

                // Example with a 200x100 zone: FixedSize 150 gives scale 0.75. Without FixedSize
                // or a zone scale, the scale is 1.
                if (hasFixedSize)
                {
                    float currentBoundSize = Mathf.Max(bounds.bounds.size.x, bounds.bounds.size.y);
                    WorldToUIScale = FixedSize / currentBoundSize;
                }

                float uiSize = biggestLength * WorldToUIScale;
                if (hasFixedSize)
                {
                    uiSize = FixedSize;
                }

                // The texture rect is square, sized to the longest side. For 200x100 at scale 1,
                // it is 200x200.
                _mapTexture.rectTransform.sizeDelta = (new Vector2(1f, 1f)) * uiSize;

                Vector2 textureOffset = Vector2.zero;
                // The square is shifted by half the size difference along the shorter axis, and
                // the container takes the zone's aspect. For 200x100 (side 2), that gives offset
                // (0, 50) and container 200x100. With FixedSize 150, it gives (0, 37.5) and
                // 150x75.
                if (side > 1f)
                {
                    textureOffset = new Vector2(0f, diff / 2f * WorldToUIScale);
                    _textureSize = new Vector2(1f, 1f / side) * uiSize;
                }
                else
                {
                    textureOffset = new Vector2(diff / 2f * WorldToUIScale, 0f);
                    _textureSize = new Vector2(side, 1f) * uiSize;
                }

                _mapTexture.rectTransform.anchoredPosition = textureOffset;
                _rectTransform.sizeDelta = _textureSize;

                // ResetFade must come before UpdatePoints, whose IsFaded calls read the fade grid
                // it builds.
                UpdateTexture();
                ResetFade();
                UpdatePoints();
            }

            _updateTimer += Time.deltaTime;
            // UpdateTexture resets _updateTimer, so with AutoRecapture the zone is recaptured
            // about once a second.
            if (_updateTimer > _zoneUpdatePeriod && AutoRecapture)
            {
                UpdateTexture();
            }

            _playerMarker.anchoredPosition = WorldToUI(Game.Player.Controlled.transform.position);
            Vector3 controlledEulerAngles = Game.Player.Controlled.transform.eulerAngles;
            if (Game.Player.Controlled == Game.Player.gameObject)
                controlledEulerAngles = Game.Player.Skin.transform.eulerAngles;
            _playerMarker.eulerAngles = controlledEulerAngles;

            // Once Game.RoomTime exceeds 0.5, hidden points are rechecked every frame and pop in
            // as their tiles are revealed.
            if (Game.RoomTime > 0.5f)
            {
                UpdatePointsVisible(true);
            }
        }

        /// <summary>
        /// Rebuilds fade and points for the current zone without recapturing or resizing; _zone
        /// must already be set.
        /// </summary>
        public void Refresh()
        {
            ResetFade();
            UpdatePoints();
        }

        private void UpdateTexture()
        {
            _updateTimer = 0;
            _mapTexture.texture = Game.Camera.SubmapCamera.GetTexture(_zone);
        }

        public Vector2 WorldToUI(Vector2 worldPosition)
        {
            var bounds = _zone.Collider.bounds;
            Vector3 center = bounds.center;

            // Offsets from the center of the zone's collider bounds, so the zone's center maps to
            // UI (0, 0), then scales.
            worldPosition -= (Vector2)(center);
            return worldPosition * WorldToUIScale;
        }

        private void UpdatePoints()
        {
            List<MapPoint> mapPoints = _zone.Location.MapPoints;
            // Drops destroyed or inactive points before pool indices are assigned, so icon i
            // matches mapPoints[i].
            mapPoints.RemoveAll(x => x == null || x.transform == null || !x.gameObject.activeInHierarchy);

            _pointPool.hideAll();
            _mapPointsFaded.Clear();
            for (int i = 0; i < mapPoints.Count; i++)
            {
                MapPoint point = mapPoints[i];
                if (point == null || point.transform == null)
                {
                    continue;
                }

                string upperCaption = point.Data.Name.ToUpperInvariant();
                UIMapPoint uiPoint = ShowPoint(i, point.transform.position, upperCaption);
                // point is declared inside the loop, so each callback reports its own point.
                uiPoint.OnHoveredCallback = () => OnPointHovered(point);
                uiPoint.OnHoverOutCallback = () => OnPointHovered(null);

                // Points under a still-faded tile are hidden and recorded as not visible.
                bool faded = IsFaded(point.transform.position);
                if (faded)
                {
                    uiPoint.gameObject.SetActive(false);
                }

                _mapPointsFaded.Add(new PointData()
                {
                    Visible = !faded,
                    Icon = uiPoint,
                    Point = point,
                });
            }

            // Ship marker
            MelnelinShip ship = Game.Ship;
            if (ship != null)
            {
                // The ship marker is shown only when the ship lies inside this zone's bounds.
                bool isWithinBounds = _zone.Collider.bounds.Contains(ship.transform.position);
                if (isWithinBounds)
                {
                    _shipMarker.gameObject.SetActive(true);
                    _shipMarker.anchoredPosition = WorldToUI(ship.transform.position);
                    return;
                }
            }

            _shipMarker.gameObject.SetActive(false);
        }

        private void LoadFade(string encodedText)
        {
        }

        /// <summary>
        /// MAPS ARE EXPLORED BY SAVING VISITED TILES USING A STRING TOKEN
        /// </summary>
        private void SaveFade()
        {
            // One byte per tile in row-major order: 1 if still faded, 0 if revealed. ResetFade
            // reads the same layout back.
            byte[] fadeTilesData = new byte[_fadeTiles.Count];

            for (int i = 0; i < fadeTilesData.Length; i++)
            {
                fadeTilesData[i] = (byte)(_fadeTiles[i].FadeActive ? 1 : 0);
            }

            string tileText = Utils.BytesToStringZipped(fadeTilesData);
            Game.State.SetToken(_fadeTokenName, tileText);
        }


        public void UpdatePointsVisible(bool playPop = true)
        {
            for (int i = 0; i < _mapPointsFaded.Count; i++)
            {
                var data = _mapPointsFaded[i];
                if (!data.Visible)
                {
                    if (data.Point == null || data.Point.transform == null)
                    {
                        continue;
                    }

                    // Each entry is hidden once at most: after it turns visible, it is skipped.
                    bool faded = IsFaded(data.Point.transform.position);
                    if (!faded)
                    {
                        data.Visible = true;
                        data.Icon.gameObject.SetActive(true);
                        if (playPop)
                        {
                            // From() makes the icon grow from 0.1 scale to its current scale over
                            // 0.3 s.
                            data.Icon.RectTransform.DOScale(0.1f, 0.3f).From();

                            if (!DisplayNames)
                            {
                                data.Icon.Label.gameObject.SetActive(true);
                                // Without permanent names, the label appears briefly, then after 1
                                // s shrinks over 0.3 s and is switched off.
                                data.Icon.Label.rectTransform.DOScale(0.1f, 0.3f).SetDelay(1f).OnComplete(() =>
                                {
                                    data.Icon.Label.gameObject.SetActive(false);
                                });
                            }
                        }
                    }
                }
            }
        }

        private UIMapPoint ShowPoint(int index, Vector3 worldPosition, string caption)
        {
            var point = _pointPool.getItem(index);
            point.gameObject.SetActive(true);
            point.RectTransform.anchoredPosition = WorldToUI(worldPosition);
            point.Animation.Stop();
            point.Label.SetText(caption);
            // Labels stay on only when DisplayNames is set.
            point.Label.gameObject.SetActive(DisplayNames);
            return point;
        }

        private void ResetFade()
        {
            // Zones without fade keep no new grid; IsFaded and DetectFadeReveal also return early
            // for them.
            if (!_zone.MinimapFade) return;

            _fadePool.hideAll();
            // Tiles needed to cover each axis, rounded up: a 50x30 zone gives 3x2 tiles.
            _fadeTilesWidth = Mathf.CeilToInt(_zone.Collider.bounds.size.x / _fadeTileSizeWorld);
            _fadeTilesHeight = Mathf.CeilToInt(_zone.Collider.bounds.size.y / _fadeTileSizeWorld);

            _fadeTiles.Clear();
            string sceneName = SceneManager.GetActiveScene().name;
            // The token key is built from the active scene's name and the location's name.
            _fadeTokenName = "_" + sceneName + "_" + _zone.Location.name + "Fade";

            // Load previous state if extists
            byte[] savedState = null;
            if (Game.State.HasToken(_fadeTokenName))
            {
                string tokenText = Game.State.GetToken(_fadeTokenName);
                savedState = Utils.StringToBytesZipped(tokenText);
            }

            int index = 0;
            Image tileImage;
            Vector2 origin = _zone.Collider.bounds.center;
            _fadeOrigin = origin;
            // _fadeOrigin is the center of tile (0, 0), so the grid is centered on the zone. With
            // center (0, 0) and 3x2 tiles, it is (-20, -10), and tile centers lie at x -20, 0, 20
            // and y -10, 10.
            _fadeOrigin.x -= (_fadeTilesWidth - 1) * _fadeTileSizeWorld * 0.5f;
            _fadeOrigin.y -= (_fadeTilesHeight - 1) * _fadeTileSizeWorld * 0.5f;
            Vector2 position;
            float dim = _fadeTileSizeWorld * WorldToUIScale;
            for (int y = 0; y < _fadeTilesHeight; y++)
            {
                for (int x = 0; x < _fadeTilesWidth; x++)
                {
                    tileImage = _fadePool.getItem(index);
                    tileImage.gameObject.SetActive(true);
                    // Pooled images may still be shrinking or shrunk from an earlier reveal, so
                    // their tween is killed and their scale restored.
                    tileImage.transform.DOKill();
                    tileImage.transform.localScale = FadeTileTemplate.transform.localScale;

                    position = _fadeOrigin + new Vector2(x, y) * _fadeTileSizeWorld;
                    tileImage.rectTransform.anchoredPosition = WorldToUI(position);
                    tileImage.rectTransform.sizeDelta = Vector2.one * dim;
                    tileImage.name = $"fade_{x}_{y}";
                    _fadeTiles.Add(
                        new FadeTile()
                        {
                            FadeActive = true,
                            Index = index,
                            x = x,
                            y = y,
                            WorldPosition = position,
                        });

                    // A saved 0 reveals the tile. Tiles saved as 1, or past the end of the saved
                    // data, stay faded.
                    if (savedState != null && ( index < savedState.Length && savedState[index] == 0))
                    {
                        _fadeTiles[index].FadeActive = false;
                        tileImage.gameObject.SetActive(false);
                    }

                    ++index;
                }
            }
        }

        private FadeTile GetFadeTile(Vector2 worldPosition)
        {
            Vector2 localPos = worldPosition - _fadeOrigin;
            // Rounding is used because the origin is a tile center. With origin (-20, -10), world
            // point (5, 12) gives local (25, 22), grid (1, 1) and index 4 in a 3-wide grid.
            int gridX = Mathf.RoundToInt(localPos.x / _fadeTileSizeWorld);
            int gridY = Mathf.RoundToInt(localPos.y / _fadeTileSizeWorld);
            int index = gridX + gridY * _fadeTilesWidth;
            // Positions whose index falls outside the list give null.
            if (index < 0 || index >= _fadeTiles.Count)
            {
                return null;
            }

            return _fadeTiles[index];
        }

        private bool IsFaded(Vector2 worldPosition)
        {
            if (!_zone.MinimapFade) return false;

            FadeTile tile = GetFadeTile(worldPosition);
            // A position outside the grid counts as not faded.
            if (tile == null) return false;

            return tile.FadeActive;
        }

        public void DetectFadeReveal()
        {
            if (!_zone.MinimapFade) return;

            FadeTile tile;
            bool faded = false;
            Vector2 playerPos = Game.Player.Controlled.transform.position;
            for (int i = 0; i < _fadeTiles.Count; i++)
            {
                tile = _fadeTiles[i];
                // Every still-faded tile whose center lies within reveal range of the controlled
                // object is cleared in the same frame.
                if (tile.FadeActive && Vector2.Distance(playerPos, tile.WorldPosition) < _revealWorldDistance)
                {
                    tile.FadeActive = false;
                    // The image is taken from the pool by the tile's Index; it shrinks over 0.3 s
                    // and then deactivates.
                    Image tileImage = _fadePool.getItem(tile.Index);

                    tileImage.transform
                        .DOScale(0.01f, 0.3f)
                        .OnComplete(() =>
                        {
                            tileImage.gameObject.SetActive(false);
                        });
                    faded = true;
                }
            }

            // Saves only when at least one tile changed this frame and saving is enabled for this
            // map.
            if (faded && AllowSavingFade)
            {
                SaveFade();
            }
        }
    }
}
