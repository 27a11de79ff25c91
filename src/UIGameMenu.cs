using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Melnelin
{
    /// <summary>
    /// In-game menu with four tabs. Both tabs and pooled headers are indexed by the Tab enum.
    /// </summary>
    public class UIGameMenu : MonoBehaviour
    {
        public UITabHeader tabHeaderInstance;

        public List<UIGameMenuTab> tabs;
        public GameObject Content;

        /// <summary>
        /// Fades the screen when the user has
        /// closed a Tape etc. and the game is returning
        /// to the real world. Should not be displayed
        /// during regular game usage.
        /// </summary>
        public GameObject ReplayFade;

        [SerializeField]
        private GameObject CloseHint;

        [SerializeField]
        private float ScrollSpeed = 0.5f;

        /// <summary>
        /// The values are used as indices into tabs and tab headers, so their order must match the
        /// tabs list.
        /// </summary>
        public enum Tab
        {
            Todo,
            Map,
            Data,
            Log
        }

        public UIMap Map { get; set; }

        private PoolGameObjects<UITabHeader> tabHeaders;
        private int currentTabIndex;

        /// <summary>
        /// Time since this menu was made visible.
        /// We use this to determine if the hint scene should take a while to appear.
        /// Also used to prevent sounds playing due to dev / player mashing the close button.
        /// </summary>
        private float TimeVisible;

        public const string TokenMapDisabled = "mapDisabled";

        private bool Controls = true;
        private bool GameTabsAllowed = true;

        /// <summary>
        /// Tab header clicks wont work while tabs are transitioning.
        /// </summary>
        bool tabClicksAllowed = false;

        /// <summary>
        /// Guards against unexpected whims of the input system
        /// during a single frame.
        /// </summary>
        bool _closeJustClicked = false;

        UIData _Data;

        void Awake()
        {
            // Create tab headers
            this.tabHeaders = new PoolGameObjects<UITabHeader>(this.tabHeaderInstance);

            // Have to get tabs manually
            this.Map = tabs[(int)Tab.Map].GetComponent<UIMap>();
            // tabs must hold a UIMap at the Map index and a UIData at the Data index.
            _Data = tabs[(int)Tab.Data].GetComponent<UIData>();

            Game.UI.Settings.OnHideEvent += OnSettingsHide;
        }

        public const string TokenClosingMenuTrigger = "closingMenuTrigger";

        public bool Visible
        {
            get { return this.Content.activeSelf; }
        }

        UIGameMenuTab CurrentTab
        {
            get { return tabs[currentTabIndex]; }
        }

        public bool ReplayFadeVisible
        {
            get { return this.ReplayFade.activeSelf; }
        }

        public void Show(Tab tab)
        {
            // Tweening has to be deactivated when user disables the screen
            if (!this.Content.activeSelf)
            {
                // Intro tweens run only when the menu was hidden, so calling Show on an open menu
                // just switches tabs. SetUpdate(true) runs them on unscaled time.
                this.Content.transform.DOScale(1f, 0.2f).From(0.5f, true).SetUpdate(true);
                this.Content.transform.DOLocalMoveY(0f, 0.3f).From(300f, true).SetUpdate(true);
            }

            this.Content.SetActive(true);
            _closeJustClicked = false;
            Controls = true;
            TimeVisible = 0f;
            Debug.Log("MENU SHOW");
            GameTabsAllowed = !Game.Director.IsSequenceRunning;

            // Build header
            _hintScroll = T.UI("ui_scroll") + " _INPUT_UI Scroll_";
            // Header clicks stay blocked while the pooled headers are rebound below.
            tabClicksAllowed = false;
            string textJobs = T.UI("ui_menu_jobs");
            string textMap = T.UI("ui_menu_map");
            string textData = T.UI("ui_menu_data");
            string textLog = T.UI("ui_menu_log");

            this.tabHeaders.hideAll(0);
            string[] labels = new string[] { textJobs, textMap, textData, textLog };
            var disabledLabels = new List<string>();

            if (Game.RoomList.IsDreamTapePlaying)
            {
                // Disable some tabs when tapes are playing
                disabledLabels.Add(textJobs);
                // Header visibility is decided by comparing label text.
                disabledLabels.Add(textMap);

                // We can fix the tab we want to open right away
                if (tab == Tab.Todo || tab == Tab.Map)
                    tab = Tab.Log;
            }

            bool disableMap = Game.State.HasToken(TokenMapDisabled);
            if (disableMap)
            {
                disabledLabels.Add(textMap);
            }

            UITabHeader tabHeader = null;
            int headerSibIdx = this.tabHeaderInstance.transform.GetSiblingIndex();

            for (int i = 0; i < labels.Length; i++)
            {
                tabHeader = this.tabHeaders.getItem(i);
                // Headers sit right after the template, in enum order.
                tabHeader.transform.SetSiblingIndex(headerSibIdx + i + 1);
                tabHeader.gameObject.SetActive(!disabledLabels.Contains(labels[i]));

                tabHeader.label.SetText(labels[i]);
                tabHeader.labelInactive.SetText(labels[i]);

                tabHeader.Index = i;

                // Pooled headers are reused on every Show; without clearing, each Show would add
                // another click listener.
                tabHeader.Button.onClick.RemoveAllListeners();
                // Per-iteration copy for the closure.
                int tabIndex = i;
                tabHeader.Button.onClick.AddListener(
                    () => OnTabClicked(tabIndex)
                );

                if (i == (int)Tab.Data)
                {
                    tabHeader.Notification.gameObject.SetActive(true);
                    tabHeader.Notification.IsActiveCallback = HasAnyDataNotifications;
                }
                else
                {
                    tabHeader.Notification.gameObject.SetActive(false);
                }
            }

            // Update header
            LayoutRebuilder.ForceRebuildLayoutImmediate(tabHeader.transform.parent as RectTransform);
            // tabHeader is the last header from the loop. The rebuild sizes its parent this frame.
            tabClicksAllowed = true;

            // First Tab
            this.ShowTab((int)tab);
        }

        public void ShowTagFilter(string tag)
        {
            // Set before ShowTab so the Data tab sees the filter when it is shown.
            _Data.ForceFilter = tag;
            this.ShowTab((int)Tab.Data);

            // So it's obvious we are searching for this tag in the
            // SettingsMenu, when doing that from the UIData
            Game.Trigger("clicked_tag_" + tag, null, true);
        }

        /// <summary>
        /// Menu itself is hidden after the transition is finished.
        /// Gameplay controls are disabled until the animation ends.
        /// </summary>
        public void Hide()
        {
            Debug.Log("MENU HIDE");
            StartCoroutine(DelayedHide());
        }

        /// <summary>
        /// Controls stays false until the close tween ends, so Update cannot reopen or re-close the
        /// menu meanwhile.
        /// </summary>
        private IEnumerator DelayedHide()
        {
            // Disable controls entirely
            this.Controls = false;
            Debug.Log("HIDING...");
            // Wait for end of update before actually hiding the thing.
            // This ensures the Update() function gets the chance to respond to Pause clicks, which
            // happens when we click the button that opens a tape.
            yield return new WaitForEndOfFrame();
            Debug.Log("HIDE DONE!");

            // Then Actually hide
            this.Content.transform.DOScale(0.5f, 0.2f);
            // KillAll(true) completes every running DOTween tween, not only this menu's.
            this.Content.transform.DOLocalMoveY(300f, 0.2f).OnComplete(() =>
            {
                this.Content.SetActive(false);
                this.Controls = true;
                DG.Tweening.DOTween.KillAll(true);
            });
        }

        public void OnTabClicked(int index)
        {
            if (!tabClicksAllowed)
                return;
            Game.Audio.PlayUIHover();
            this.ShowTab(index);
        }

        /// <summary>
        /// index must be a valid tabs index with a matching pooled header.
        /// </summary>
        private void ShowTab(int index)
        {
            Debug.Log("SHOW " + ((Tab)index).ToString());
            currentTabIndex = index;
            for (int i = 0; i < tabs.Count; i++)
            {
                bool enable = index == i;
                tabs[i].gameObject.SetActive(enable);

                UITabHeader tabHeader = tabHeaders.getItem(i);
                tabHeader.TabActive.gameObject.SetActive(enable);
                tabHeader.TabInactive.gameObject.SetActive(!enable);
            }

            tabs[index].Show();
        }

        public UITabHeader GetTabHeader(Tab tab)
        {
            int idx = (int)tab;
            return tabHeaders.items[idx];
        }

        public bool HasAnyDataNotifications()
        {
            // Notification for Data tab is triggered if there are any unacknowledged OR "new" notifications
            // regardless of actual data notifications/item notifications.
            if (Game.State.HasAnyNotification("data") || Game.State.HasAnyNotification("item"))
                return true;
            return false;
        }

        private bool CanSwitchTabs()
        {
            if (Game.UI.Message.Visible)
                return false;
            if (Game.Director.IsSequenceRunning)
                return false;
            if (!Game.Player.ControlsEnabled)
                return false;
            return true;
        }

        public void OnCloseClicked()
        {
            _closeJustClicked = true;
        }

        void Update()
        {
            /**
             * Don't let the menu open/close if:
             * - we already have another menu open
             * - the savemenu is open
             * - the pause menu is open
             * - if there is a game event running
             */
            if (!Controls || Game.UI.ModalWindow.Visible || Game.UI.SaveLoad.Visible || Game.UI.PauseMenu.Visible
                || Game.Director.IsSequenceRunning)
                return;

            // With a Data tab open, the selection is not updated from here.
            if (this.Visible)
            {
                // Hand/Selection are out of view
                if (!Game.Director.IsSequenceRunning && Game.Player.ControlsEnabled)
                {
                    Game.UI.Cursor.HandOrItem = true;
                }
                // but menu commands can still move them around, so we update here
                if (currentTabIndex != (int)Tab.Data)
                {
                    Game.UI.Cursor.UpdateSelection();
                }

                UpdateScrolling();
            }


            // Allow to open/close menu with Menu key
            if (
                GameInput.GetButtonDown("Menu")
                && !Input.GetKey(KeyCode.LeftShift) && !Input.GetKey(KeyCode.RightShift)
                && !this.Visible
                && !Game.Director.IsSequenceRunning && Game.Player.ControlsMovementEnabled
                && Game.CurrentRoom.MenuEnabled
                )
            {
                Tab menuTabOpen = (Tab)currentTabIndex;
                if (menuTabOpen == Tab.Map && Game.State.HasToken(TokenMapDisabled))
                    menuTabOpen = Tab.Todo;
                this.Show(menuTabOpen);
            }
            // Standalone showing of the map screen
            else if (GameInput.GetButtonDown("Map") && !this.Visible
                && !Game.Director.IsSequenceRunning && Game.Player.ControlsMovementEnabled
                && !Game.State.HasToken(TokenMapDisabled))
            {
                this.Show(Tab.Map);
            }
            // Once visible, we can close it from all sorts of things (mouse as well)
            else if (this.Visible)
            {
                // Unscaled, so it counts while the game is paused.
                TimeVisible += Time.unscaledDeltaTime;

                // Closing needs the menu to have been visible for over 0.15s. OnSettingsHide
                // resets the timer, so the press that closes Settings does not also close this
                // menu.
                bool enableHint = !Game.UI.Message.Visible && !Game.UI.Settings.Visible
                    && Game.Player.ControlsEnabled && TimeVisible > 0.15f
                    && !Game.Director.IsSequenceRunning;

                if (CloseHint.activeSelf != enableHint)
                    CloseHint.SetActive(enableHint);

                if (enableHint)
                {
                    if (
                        GameInput.GetButtonDown("Pause")
                        || GameInput.GetButtonDown("Menu")
                        || GameInput.GetButtonDown("Inventory")
                        || GameInput.GetButtonDown("UICancel")
                        || GameInput.GetButtonDown("Map")
                        || _closeJustClicked
                        )
                    {
                        // When a closing trigger token is set, the trigger runs instead of hiding,
                        // and the menu stays open.
                        string closeTrigger = Game.State.GetToken(TokenClosingMenuTrigger);
                        if (!string.IsNullOrEmpty(closeTrigger))
                        {
                            Game.Trigger(closeTrigger);
                        }
                        else
                        {
                            this.Hide();
                            // Skip tab switching in the frame the menu starts hiding.
                            return;
                        }
                    }
                }

                // A close click made while the hint is hidden is dropped, not queued.
                _closeJustClicked = false;

                int tabShift = 0;
                if (CanSwitchTabs())
                {
                    // If both keys go down in one frame, TabNext wins.
                    if (GameInput.GetButtonDown("TabPrevious"))
                        tabShift = -1;

                    if (GameInput.GetButtonDown("TabNext"))
                        tabShift = +1;

                    if (tabShift != 0)
                    {
                        StepTabs(tabShift);
                    }
                }
            }
        }

        private void OnSettingsHide()
        {
            TimeVisible = 0f;
        }

        /// <summary>
        /// Skips tabs whose headers are hidden, then clamps. With a dream tape playing, stepping
        /// back from Data goes 1 and 0 (both hidden) to -1, which clamps back to Data, so nothing
        /// changes. The hover sound plays either way.
        /// </summary>
        private void StepTabs(int step)
        {
            Game.Audio.PlayUIHover();

            // Navigate to next tab in given direction
            int nextIndex = currentTabIndex;
            nextIndex += step;
            while (nextIndex >= 0
                && nextIndex < this.tabs.Count
                && !this.tabHeaders.getItem(nextIndex).gameObject.activeSelf)
            {
                nextIndex += step;
            }

            // Clamp to not show special diary tabs
            int minIndex = 0;
            if (Game.RoomList.IsDreamTapePlaying)
                minIndex = (int)Tab.Data;
            nextIndex = Mathf.Clamp(nextIndex, minIndex, this.tabs.Count - 1);

            // Don't switch the tab if there is none active.
            // Causes funky glitches.
            if (nextIndex != currentTabIndex)
            {
                this.ShowTab(nextIndex);
            }
        }

        private string _hintScroll;
        private void UpdateScrolling()
        {
            if (CurrentTab.ScrollingDisabled)
                return;

            if (CurrentTab.ScrollbarLeft != null || CurrentTab.ScrollbarRight != null)
            {
                Game.UI.Captions.AddControlHint(_hintScroll);
                // Time.deltaTime is scaled, so scroll speed follows Time.timeScale.
                float scrollDelta = (GameInput.GetScroll() * ScrollSpeed * Time.deltaTime);

                // has 2 scrollbars and mouse is on the right side of the screen,
                // use the right hand side bar.
                bool twoScrollBars = CurrentTab.ScrollbarLeft != null && CurrentTab.ScrollbarRight != null;
                Scrollbar bar = CurrentTab.ScrollbarLeft;
                if (twoScrollBars && Game.UI.Cursor.ScreenPosition.x > Screen.width / 2f)
                    bar = CurrentTab.ScrollbarRight;
                // for now, warp movement 1:1, so it feels like every tab has a one-page distance.
                // Intead of scrolling 1 pixel per 1 pixel the mouse moves.
                float nextValue = bar.value + scrollDelta * 1f * bar.size;
                bar.value = UnityEngine.Mathf.Clamp01(nextValue);
            }
        }
    }
}
