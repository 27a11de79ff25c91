/*
 * Chooses each frame whether the minimap is hidden, shows the region map or shows a single zone's
 * submap, then drives that view. Display needs the game's menus, messages, sequences and
 * map-disabled token to allow it. A zone view takes priority over the region view. The caption and
 * which view is active are rebuilt only when the mode or the player's zone changes. Centering on
 * the player and the time caption update every frame or on a one-second timer.
 */
using UnityEngine;
using UnityEngine.Serialization;
using RTLTMPro;
using TMPro;

namespace Melnelin
{
    public class UIMinimap : MonoBehaviour
    {
        public RectTransform m_MapContainer;
        public UIRegionMap RegionMap;
        public UISubMap SubMap;
        public TMP_Text FrameCaption;
        [SerializeField] public TMP_Text TimeCaption;

        /// <summary>
        /// Side length, in the maps' UI units, of the square viewing window; it is used only to
        /// limit how far a map may be shifted when centering on the player.
        /// </summary>
        private float _mapViewUISize = 100f;

        enum Mode
        {
            Hidden,
            Region,
            Location,
        }

        /// <summary>
        /// Starts as Hidden, the enum's first value. With _lastPlayerZone null, the refresh block
        /// therefore does not run on a first frame that is hidden with no zone, and the container
        /// keeps its scene state until something changes.
        /// </summary>
        private Mode _mode;

        /// <summary>
        /// Counts down from 1 to 0 in seconds while the minimap is shown; the time caption is
        /// rewritten each time it reaches exactly 0.
        /// </summary>
        private float timeUpdateTimer;
        private Zone _lastPlayerZone;

        void Update()
        {
            Mode newMode = Mode.Hidden;

            bool displayAllowed = !Game.UI.Menu.Visible && !Game.State.HasToken(UIGameMenu.TokenMapDisabled) && !Game.UI.Message.Visible &&
                                  !Game.Director.IsSequenceRunning && Game.Player.ControlsMovementEnabled;

            bool roomHasGrid = Game.CurrentRoom.Grid != null;
            bool roomAllowsMap = Game.Player.Controllable.Minimap && Game.RoomList.CurrentRoom.Map != null;

            bool playerInZone = Game.Player.CurrentZone != null && Game.Player.CurrentZone.gameObject.activeInHierarchy;

            // Zone view outranks region view; when display is allowed but neither applies, the
            // mode stays Hidden.
            if (displayAllowed)
            {
                if (playerInZone)
                {
                    newMode = Mode.Location;
                }
                else if (roomAllowsMap)
                {
                    newMode = Mode.Region;
                }
            } else
            {
                newMode = Mode.Hidden;
            }

            bool show = newMode != Mode.Hidden;


            if (show)
            {
                if (timeUpdateTimer == 0f)
                {
                    string currentTimeString = Game.Time.currentPeriodString + " " + Game.Time.GetTimeFormatted();
                    TimeCaption.SetText(currentTimeString);
                    timeUpdateTimer = 1f;
                }

                // MoveTowards stops exactly at 0, so the equality test above passes about once per
                // second; while hidden, the timer is frozen and resumes where it stopped.
                timeUpdateTimer = Mathf.MoveTowards(timeUpdateTimer, 0f, Time.deltaTime);
            }

            // Refresh static minimap parts on mode change
            if (newMode != _mode || _lastPlayerZone != Game.Player.CurrentZone)
            {
                // Runs on a mode change, and also when the player goes straight from one zone into
                // another while staying in Location mode.
                _lastPlayerZone = Game.Player.CurrentZone;
                m_MapContainer.gameObject.SetActive(show);
                // Both views are switched off first, so at most one is active after the switch.
                RegionMap.gameObject.SetActive(false);
                SubMap.gameObject.SetActive(false);
                _mode = newMode;
                switch (_mode)
                {
                    case Mode.Hidden:
                        FrameCaption.SetText(string.Empty);
                        break;
                    case Mode.Region:
                        FrameCaption.SetText(Game.RoomList.GetRegionName());
                        RegionMap.gameObject.SetActive(true);
                        // Paints the region texture at once instead of waiting for the periodic
                        // refresh inside UpdateRegion.
                        RegionMap.UpdateMapTexture(Game.CurrentRoom.Map.exploredTiles);
                        break;
                    case Mode.Location:
                        if (roomHasGrid)
                        {
                            FrameCaption.SetText("> " + Game.Player.CurrentZone.Location.DisplayName);
                        }
                        else
                        {
                            FrameCaption.SetText(string.Empty);
                        }
                        SubMap.gameObject.SetActive(true);
                        break;
                }
            }

            switch (_mode)
            {
                default:
                    return;
                case Mode.Region:
                    RegionMap.UpdateRegion();

                    // The map is shifted by the negative of the player's map-space position, so
                    // the player sits at the view's center.
                    Vector2 mapTo = -RegionMap.WorldToUI(Game.Player.Controlled.transform.position);

                    // Constrain within clipping area
                    Vector2 maxOffset = (new Vector2(RegionMap.Rect.sizeDelta.x - _mapViewUISize, RegionMap.Rect.sizeDelta.y - _mapViewUISize)) / 2f;
                    // The shift is limited to half the map's extra size over the view. A 400x300
                    // map gives maxOffset (150, 100), so a wanted offset of (-180, 20) becomes
                    // (-150, 20).
                    mapTo.x = Mathf.Clamp(mapTo.x, -maxOffset.x, maxOffset.x);
                    mapTo.y = Mathf.Clamp(mapTo.y, -maxOffset.y, maxOffset.y);

                    RegionMap.Rect.anchoredPosition = mapTo;
                    break;
                case Mode.Location:
                    // The zone is passed every frame, but UpdateZone rebuilds sizes, fade and
                    // points only when it differs from the last one.
                    SubMap.UpdateZone(Game.Player.CurrentZone);
                    SubMap.DetectFadeReveal();

                    Vector2 mapTo2 = -SubMap.WorldToUI(Game.Player.Controlled.transform.position);

                    // Constrain within clipping area
                    Vector2 maxOffset2 = (new Vector2(SubMap.Rect.sizeDelta.x- _mapViewUISize, SubMap.Rect.sizeDelta.y - _mapViewUISize)) / 2f;
                    mapTo2.x = Mathf.Clamp(mapTo2.x, -maxOffset2.x, maxOffset2.x);
                    mapTo2.y = Mathf.Clamp(mapTo2.y, -maxOffset2.y, maxOffset2.y);
                    SubMap.Rect.anchoredPosition = mapTo2;
                    break;
            }
        }
    }
}
