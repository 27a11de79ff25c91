/*
 * Map tab of the game menu that switches between a region view, a location view and an unavailable
 * warning. Show picks the mode from whether the room is outdoors or is the player's zone, and from
 * whether the room has a grid. ShowMap then enables one map object, places the canvas, sets
 * captions and fills the side text panel through ShowDefaultContent. Hover events from both maps
 * replace that panel's text, and a null hover restores the default. Update flips between the views
 * on the ZoomMap button, and ShowScramble runs a timed reveal of newly explored tiles.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Melnelin
{
    public class UIMap : UIGameMenuTab
    {
        /// <summary>
        /// Unavailable shows the warning instead of map content; Region and Location choose whether
        /// RegionMap or SubMap is active.
        /// </summary>
        private enum Mode
        {
            Unavailable,
            Region,
            Location
        }

        private Mode _mode;
        /// <summary>
        /// Set in ShowMap: true when the player is in a zone but the room has no grid, so there is
        /// no region to zoom out to; location and point text is then not shown.
        /// </summary>
        private bool _fullScreen = false;

        /// <summary>
        /// Recomputed on every Show; both also gate the zoom input and the debug key in Update.
        /// </summary>
        private bool mapAvailable;
        private bool isRegionAvailable;

        public static bool AllExplored;

        public GameObject MapDisabledWarning;
        public GameObject MapContent;
        public RectTransform MapCanvas;

        public UIRegionMap RegionMap;
        public UISubMap SubMap;
        public TMP_Text FrameCaption;
        [SerializeField]
        private TMP_Text TimeCaption;
        public TMP_Text ZoomHint;

        [SerializeField]
        private RectTransform Content;
        [SerializeField]
        private DataTextRenderer DataRenderer;

        public GameObject ScrambleEffectTemplate;

        /// <summary>
        /// When set, Show opens the region view regardless of zone or availability.
        /// </summary>
        public bool ForceRegionZoom { get; set; }

        private void Awake()
        {
            // A null argument from either map means the hover ended, and the handlers then restore
            // the default content.
            this.RegionMap.OnLocationHovered += (loc) => { ShowLocationContent(loc); };
            SubMap.OnPointHovered += (point) => { ShowPointContent(point); };
        }

        public override void Show()
        {
            base.Show();

            bool hasZone = Game.Player.CurrentZone != null;
            // The map is usable outdoors, or indoors only when the player's zone object is the
            // current room itself.
            mapAvailable = Game.CurrentRoom.IsOutdoors() || (hasZone && Game.Player.CurrentZone.gameObject == Game.CurrentRoom.gameObject);
            isRegionAvailable = Game.CurrentRoom.Grid != null;

            // Precedence: Unavailable if there is no map, else Location inside a zone, else
            // Region; ForceRegionZoom below overrides all three, even Unavailable.
            Mode _nextMode = Mode.Region;
            // The panel stays hidden until ShowContent has text; in Unavailable mode, or Location
            // in full screen, nothing re-enables it.
            Content.gameObject.SetActive(false);

            if (!mapAvailable)
            {
                _nextMode = Mode.Unavailable;
            }
            else if (hasZone)
            {
                _nextMode = Mode.Location;
            }

            if (ForceRegionZoom)
            {
                _nextMode = Mode.Region;
            }

            ShowMap(_nextMode);
        }

        private void ShowMap(Mode newMode)
        {
            _mode = newMode;
            // Exactly one of the map content and the disabled warning is active.
            bool enabled = _mode != Mode.Unavailable;
            MapContent.SetActive(enabled);
            MapDisabledWarning.SetActive(!enabled);

            // Turn ALL map objects off, then enable the
            // zoom we actually want.
            this.RegionMap.gameObject.SetActive(false);
            SubMap.gameObject.SetActive(false);

            // Update canvas alignment depending on if
            // we are in a zone or not.
            bool hasZone = Game.Player.CurrentZone != null;
            // Example: in a zone on a room with no grid, the canvas shifts right by 202 and the
            // submap uses size 350; otherwise it sits 23 lower with size 275.
            _fullScreen = hasZone && !isRegionAvailable;
            ZoomHint.gameObject.SetActive(false);
            if (_fullScreen)
            {
                MapCanvas.anchoredPosition = new Vector2(200f + 2f, 0f);
                this.SubMap.FixedSize = 350f;
            }
            else
            {
                MapCanvas.anchoredPosition = new Vector2(0f, -23f);
                this.SubMap.FixedSize = 275f;
            }
            switch (_mode)
            {
                // Redraws the texture from the room's explored tiles before refreshing region and
                // points, then matches the canvas size to the region map rect.
                case Mode.Region:
                    {
                        FrameCaption.SetText(Game.RoomList.GetRegionName());
                        this.RegionMap.gameObject.SetActive(true);
                        this.RegionMap.UpdateMapTexture(Game.CurrentRoom.Map.exploredTiles);
                        this.RegionMap.UpdateRegion();
                        this.RegionMap.UpdatePoints();
                        MapCanvas.sizeDelta = this.RegionMap.Rect.sizeDelta;
                        Game.Trigger("enter_region_map");
                        break;
                    }
                case Mode.Location:
                    {
                        // With a region available the caption reads as a region > location
                        // breadcrumb; otherwise it is just the location name.
                        if (isRegionAvailable)
                        {
                            FrameCaption.SetText(Game.RoomList.GetRegionName()
                                + " > " + Game.Player.CurrentZone.Location.DisplayName);
                        }
                        else
                        {
                            FrameCaption.SetText(Game.Player.CurrentZone.Location.DisplayName);
                        }
                        SubMap.gameObject.SetActive(true);
                        // Point markers are hidden after the refresh, and the canvas takes the
                        // submap's size.
                        SubMap.UpdateZone(Game.Player.CurrentZone, true);
                        SubMap.Refresh();
                        SubMap.UpdatePointsVisible(false);
                        MapCanvas.sizeDelta = SubMap.Rect.sizeDelta;
                        Game.Trigger("enter_location_map");
                        break;
                    }
                default:
                    break;
            }

            // Called after the mode branch, so the default text matches the mode just chosen.
            ShowDefaultContent();

            // The zoom hint appears only when both views are reachable: map enabled, in a zone and
            // a grid present. The frame caption becomes a breadcrumb with the current level in
            // white and the other in grey.
            if (enabled && hasZone && isRegionAvailable)
            {
                ZoomHint.gameObject.SetActive(true);
                // If we are on region zoom...
                string caption;
                string hintText;
                if (_mode == Mode.Region)
                {
                    caption = "<color=white>" + Game.RoomList.GetRegionName()
                            + "</color><color=#606060> > " + Game.Player.CurrentZone.Location.DisplayName + "</color>";

                    hintText = T.Fn("fn_map_hint_zoomin").ToUpperInvariant() + " _INPUT_ZoomMap_";
                }
                else
                {
                    caption = "<color=#606060>" + Game.RoomList.GetRegionName()
                            + " > </color><color=white>"
                            + Game.Player.CurrentZone.Location.DisplayName + "</color>";

                    hintText = T.Fn("fn_map_hint_zoomout").ToUpperInvariant() + " _INPUT_ZoomMap_";
                }
                // The placeholder is passed through ParseInputs with the input colour, as UILog
                // does for its lines.
                hintText = UITooltips.ParseInputs(hintText, inputColor: UITooltips.InputColor);
                ZoomHint.SetText(hintText);
                FrameCaption.SetText(caption);
            }

            // Update time caption at the top of the map UI
            var timeCaption = Game.Time.currentPeriodString.ToLowerInvariant() + " " + Game.Time.GetTimeFormatted();
            // Lowercased period name, a space, then the formatted time.
            TimeCaption.SetText(timeCaption);
        }

        /// <summary>
        /// Region shows notes for the current region id; Location shows the current location's
        /// notes unless in full screen; Unavailable shows nothing.
        /// </summary>
        private void ShowDefaultContent()
        {
            switch (_mode)
            {
                case Mode.Region:
                    {
                        ShowRegionContent(Game.RoomList.RegionID);
                        break;
                    }
                case Mode.Location:
                    {
                        if (!_fullScreen)
                        {
                            ShowLocationContent(Game.Player.CurrentZone.Location);
                        }
                        break;
                    }
            }
        }

        private void ShowRegionContent(int region)
        {
            GameData.GetRegionPointGuid(region);

            int stashTier = GameData.GetRegionStashTier(region);
            int boxTier = GameData.GetRegionRewardTier(region);

            int pirateStash = Game.Ambushes.GetPirateStashCount();
            int fixOrder = Game.Ambushes.GetOrderFixCount();

            // RegionGuids is read at region - 1, so region 1 reads element 0.
            var regionData = UIData.GetDataPoints(GameData.RegionGuids[region - 1], true);
            var paragraphs = UIData.GetPointsParagraphs(regionData);
            UIData.AddRegionDetails(region, paragraphs);

            // The two remaining counts are appended after the region details and wrapped in
            // asterisks, as the service names below are.
            paragraphs.Add(T.Fn("fn_radio_pirate_alert") + ": *" + Radio.GetRemains(true, pirateStash) + "*");
            paragraphs.Add(T.Fn("fn_radio_order_alert") + ": *" + Radio.GetRemains(false, fixOrder) + "*");
            ShowContent(Game.RoomList.GetRegionName(), paragraphs);
        }

        private void ShowLocationContent(Location location)
        {
            // Back to region notes
            if (location == null)
            {
                ShowDefaultContent();
                return;
            }

            // Individual notes
            var paragraphs = new List<string>();
            var services = new List<string>();

            // Services within this location
            foreach (MapPoint point in location.MapPoints)
            {
                if (point == null)
                    continue;
                var nameEmph = "   *" + point.Data.Name + "*";
                if (!services.Contains(nameEmph))
                    services.Add(nameEmph);
            }
            // The services heading is added only when at least one service exists.
            if (services.Count > 0)
                paragraphs.Add(T.Fn("fn_map_services") + " \n" + string.Join("\n", services));

            // Location description from text resources
            var descLocation = Game.Text.GetText("loc_" + location.ID + "_description",
                tableId: TextStrings.Category.Locations);
            // The description goes to the front so it precedes the services; a location with
            // neither still shows its title with no paragraphs.
            if (!string.IsNullOrEmpty(descLocation))
                paragraphs.Insert(0, descLocation);

            ShowContent(location.DisplayName, paragraphs);
        }

        private void ShowPointContent(MapPoint point)
        {
            // Back to location notes
            if (point == null)
            {
                ShowDefaultContent();
                return;
            }

            // In full-screen mode point hovers leave the panel as it is.
            if (_fullScreen)
                return;

            var paragraphs = new List<string>();
            paragraphs.AddRange(point.Data.Paragraphs);
            // Extra paragraphs from the point's callback follow its data paragraphs.
            if (point.GetExtraParagraphsCallback != null)
            {
                List<string> extraParagraphs = point.GetExtraParagraphsCallback();
                paragraphs.AddRange(extraParagraphs);
            }

            ShowContent(title: point.Data.Name, paragraphs, sprite: point.Data.Sprite);
        }

        private void ShowContent(string title, List<string> paragraphs, Sprite sprite = null)
        {
            // Every content path goes through here, which re-enables the panel that Show hid.
            Content.gameObject.SetActive(true);

            DataRenderer.ShowText(title, sprite, paragraphs);
        }

        /// <summary>
        /// Refreshes region map markers without re-running Show.
        /// </summary>
        public void UpdatePoints()
        {
            this.RegionMap.UpdatePoints();
        }

        /// <summary>
        /// Disables player controls and shows the old tiles without markers, then waits 1.2 s. It
        /// posts a warning, plays a sound and spawns an effect copy destroyed after 5 s, then waits
        /// 1 s. It swaps in the current tiles and markers, fires a trigger, and waits 1 s more.
        /// WaitForSeconds uses scaled time. ControlsEnabled is not set back here.
        /// </summary>
        public IEnumerator ShowScramble(RegionMap.TileKind[] oldExploredTiles)
        {
            Game.Player.ControlsEnabled = false;
            this.RegionMap.SetPointsVisible(false);
            this.RegionMap.UpdateMapTexture(oldExploredTiles);

            yield return new WaitForSeconds(1.2f);

            Game.UI.Status.Show(T.Fn("fn_map_scramble"), UIStatus.StatusType.Warning);
            Game.Audio.PlaySound("scenes/SaltyDesert/scramble_map");
            var effect = Utils.duplicate(this.ScrambleEffectTemplate);
            GameObject.Destroy(effect, 5f);

            yield return new WaitForSeconds(1f);

            this.RegionMap.UpdateMapTexture(Game.CurrentRoom.Map.exploredTiles);
            this.RegionMap.SetPointsVisible(true);
            Game.Trigger("scramble_map_showing");

            yield return new WaitForSeconds(1f);

            // Polls once per frame until no director sequence runs, so a caller yielding on this
            // coroutine resumes only afterwards.
            while (Game.Director.IsSequenceRunning)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        private void Update()
        {
            // Debug shortcut on G, only with DEBUG_KEYS on and the map available at the last Show.
            if (Input.GetKeyDown(KeyCode.G) && DebugMenu.DEBUG_KEYS && this.mapAvailable)
            {
                this.DebugDiscoverAll();
            }

            // Zoom needs both views (map available, a grid, a current zone) and no director wait
            // or sequence in progress.
            if (Game.Player.ControlsEnabled && !Game.Director.isWaiting && !Game.Director.IsSequenceRunning
                && mapAvailable && isRegionAvailable && Game.Player.CurrentZone != null)
            {
                if (GameInput.GetButtonDown("ZoomMap"))
                {
                    Game.Audio.PlayUIHover();
                    // Location goes to Region; Region or any other mode goes to Location.
                    if (_mode == Mode.Location)
                    {
                        this.ShowMap(Mode.Region);
                    }
                    else
                    {
                        this.ShowMap(Mode.Location);
                    }
                }

                // The hint names the opposite zoom and is added every frame these conditions hold;
                // the CachedText fields are passed by ref so T.Fn can update them.
                string hint = null;
                if (_mode == Mode.Location)
                    hint = T.Fn("fn_map_hint_zoomout", "ZoomMap", ref _hintZoomOut);
                else
                    hint = T.Fn("fn_map_hint_zoomin", "ZoomMap", ref _hintZoomIn);
                Game.UI.Captions.AddControlHint(hint);
            }
        }

        private TextStrings.CachedText _hintZoomIn;
        private TextStrings.CachedText _hintZoomOut;

        /// <summary>
        /// Calls the room map's DebugExploreAll and marks each radar point discovered and explored,
        /// then calls Show so the tab redraws with the new state.
        /// </summary>
        public void DebugDiscoverAll()
        {
            // Map tiles
            Game.RoomList.CurrentRoom.Map.DebugExploreAll();

            // Radar points
            foreach (RadarPoint radarPoint in Game.CurrentRoom.RadarPoints)
            {
                radarPoint.Discovered = true;
                radarPoint.Explored = true;
            }
            this.Show();
        }
    }
}
