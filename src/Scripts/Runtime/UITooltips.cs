/*
 * Runs the HUD overlay layer. It fades the whole group with the menu state, shows one item popup
 * at a time, slides the cutscene stripes in and out, toggles a click blocker and a space-camera
 * overlay, and plays screen transitions whose animation events call back into the caller.
 * ParseInputs is a static helper that replaces _INPUT_name_ tokens with the display name of the
 * current binding.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Melnelin
{
    public class UITooltips : MonoBehaviour
    {
        public static string InputColor = "fff7c50f";
        public static string InputColorShort = "f7c50f";
        /// <summary>
        /// Matches _INPUT_, then letters, plus, minus or spaces, then _; group 2 holds the action
        /// name, e.g. _INPUT_Jump_ yields Jump.
        /// </summary>
        private static Regex InputActionRE = new Regex(@"(_INPUT_([A-Za-z\+\- ]+)_)");

        public Animation ItemReceivedAnimation;
        public RectTransform ItemReceivedContainer;

        public Animation Transition;
        public AnimationEventListener TransitionEventListener;

        [SerializeField]
        private Image CutsceneTopStripe;
        [SerializeField]
        private Image CutsceneBottomStripe;
        [SerializeField]
        private GameObject SequenceClickBlocker;
        [SerializeField]
        private GameObject SpaceCameraOverlay;

        private RectTransform rectTransform;

        private System.Action TransitionMidCallback;
        private System.Action TransitionEndCallback;

        private List<GameObject> _itemsReceived = new List<GameObject>();
        private CanvasGroup _canvasGroup;
        private bool _cutscene;
        private float _cutsceneTimer;

        private void Awake()
        {
            _canvasGroup = GetComponent<CanvasGroup>();
            rectTransform = GetComponent<RectTransform>();
            // Routes the transition clip's animation events to OnTransitionEvent, which fires the
            // stored callbacks.
            TransitionEventListener.onEvent = new AnimationEventListener.OnAnimationEventDelegate(OnTransitionEvent);
        }

        public void ShowItemReceived(Item item)
        {
            // Any earlier popup is destroyed first, so only one item shows at a time.
            ClearItems();
            _itemsReceived.Clear();

            ItemUI itemUI = ItemUI.Create(item, ItemReceivedContainer);
            // The clone is only a display copy, so its button is disabled.
            itemUI.GetComponent<Button>().interactable = false;
            itemUI.GetComponent<Button>().enabled = false;
            _itemsReceived.Add(itemUI.gameObject);
            // Received items remove themselves after 3 s; identified items stay until the next
            // ClearItems.
            Destroy(itemUI.gameObject, 3f);

            ItemReceivedAnimation.Play("itemReceivedPopup");
        }

        public void ShowItemIdentified(Item item)
        {
            ClearItems();
            _itemsReceived.Clear();

            ItemUI itemUI = ItemUI.Create(item, ItemReceivedContainer);
            itemUI.GetComponent<Button>().interactable = false;
            itemUI.GetComponent<Button>().enabled = false;
            _itemsReceived.Add(itemUI.gameObject);

            ItemReceivedAnimation.Play("itemIdentifiedPopup");
        }

        public void ClearItems()
        {
            foreach (GameObject item in _itemsReceived)
            {
                // Entries may already be destroyed by their timer, so each one is checked for null
                // first.
                if (item != null)
                {
                    item.SetActive(false);
                    Destroy(item);
                }
            }

            ItemReceivedAnimation.Play("itemHidePopup");
        }

        /// <summary>
        /// Cutscene stripes are suppressed while the food UI is open and in the credits and menu
        /// scenes, with scene names compared without regard to case.
        /// </summary>
        private bool IsCutsceneAllowed()
        {
            if (Game.UI != null)
            {
                if (Game.UI.Food != null)
                {
                    if (Game.UI.Food.Visible)
                    {
                        return false;
                    }
                }
            }

            if (Game.RoomList != null && Game.RoomList.SceneName != null)
            {
                if (Game.RoomList.SceneName.Equals(Loading.Credits, StringComparison.OrdinalIgnoreCase) ||
                    Game.RoomList.SceneName.Equals(Loading.Menu, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }

            return true;
        }

        private void Update()
        {
            // The layer is visible only with the GUI on and either the menu closed or the
            // save/load screen open.
            bool showTooltips = (!Game.UI.Menu.Visible || Game.UI.SaveLoad.Visible) && Game.SHOW_GUI;
            _canvasGroup.alpha = showTooltips ? 1 : 0;

            bool inCutscene = (!Game.Player.ControlsEnabled || Game.Director.isWaiting || Game.Director.IsSequenceRunning || Game.UI.Message.Visible) && IsCutsceneAllowed();

            // The timer rises at 1 per second toward 0.5 during a cutscene and falls at 2 per
            // second toward 0 otherwise, so entering takes 0.5 s and leaving takes 0.25 s.
            _cutsceneTimer = Mathf.MoveTowards(_cutsceneTimer, inCutscene ? 0.5f : 0f, Time.deltaTime * (inCutscene ? 1f : 2f));

            // The flag flips only when the timer reaches an end, which MoveTowards lands on
            // exactly, so shorter interruptions do not toggle the stripes.
            if (!_cutscene && _cutsceneTimer == 0.5f)
            {
                _cutscene = true;
            }

            if (_cutscene && _cutsceneTimer == 0)
            {
                _cutscene = false;
            }

            UpdateCutsceneStripes();

            bool showClickBlocker = Game.Director.IsSequenceRunning && !Game.UI.Food.Visible;
            // Both objects are toggled only when their state changes, not every frame.
            if (showClickBlocker != SequenceClickBlocker.activeSelf)
            {
                SequenceClickBlocker.SetActive(showClickBlocker);
            }

            bool showSpaceCameraOverlay = Game.Camera.SpaceCamera.Active;
            if (SpaceCameraOverlay.activeSelf != showSpaceCameraOverlay)
            {
                SpaceCameraOverlay.SetActive(showSpaceCameraOverlay);
            }
        }

        private void UpdateCutsceneStripes()
        {
            // During a cutscene the stripes move to y 0; otherwise they move to +40 and -40. Speed
            // is height over duration: 40 / 0.4 = 100 units per second entering and about 267
            // leaving, so a full move takes 0.4 s or 0.15 s.
            float targetValue      = _cutscene ? 0 : 1;
            float stripeDuration   = _cutscene ? 0.4f : 0.15f;
            float stripeHeight     = 40f;
            float intendedTopY     = stripeHeight * targetValue;
            float intendedBottomY  = -stripeHeight * targetValue;

            if (CutsceneTopStripe.rectTransform.anchoredPosition.y != intendedTopY)
            {
                CutsceneTopStripe.rectTransform.anchoredPosition = Vector2.MoveTowards(CutsceneTopStripe.rectTransform.anchoredPosition, Vector2.up * intendedTopY, Time.deltaTime / stripeDuration * stripeHeight);
            }
            if (CutsceneBottomStripe.rectTransform.anchoredPosition.y != intendedBottomY)
            {
                CutsceneBottomStripe.rectTransform.anchoredPosition = Vector2.MoveTowards(CutsceneBottomStripe.rectTransform.anchoredPosition, Vector2.up * intendedBottomY, Time.deltaTime / stripeDuration * stripeHeight);
            }
        }

        public void ShowTransition(Action midCallback = null, Action endCallback = null, bool expand = true)
        {
            Game.UI.SceneHUD.ClearZone();

            // A new transition replaces any callbacks still pending from an earlier one; callbacks
            // stay stored after firing.
            TransitionMidCallback = midCallback;
            TransitionEndCallback = endCallback;

            Transition.Play(expand ? "transitionExpand" : "transitionShrink");
        }

        private void OnTransitionEvent(string eventName)
        {
            if (eventName == "mid")
            {
                if (TransitionMidCallback != null)
                {
                    TransitionMidCallback();
                }
            }

            if (eventName == "end")
            {
                if (TransitionEndCallback != null)
                {
                    TransitionEndCallback();
                }
            }
        }

        /// <summary>
        /// Reports whether the transition clip is still playing.
        /// </summary>
        public bool IsTransitionRunning
        {
            get
            {
                return Transition.isPlaying;
            }
        }

        public static string ParseInputs(string input, string inputColor)
        {
            // Replaces every token in one pass, with each match resolved by RegexReplaceInput.
            input = InputActionRE.Replace(input, RegexReplaceInput);
            return input;
        }

        private static string RegexReplaceInput(Match m)
        {
            string action = m.Groups[2].Value;
            string display = GameInput.Instance.GetInputDisplayName(action);
            if (!string.IsNullOrEmpty(display))
            {
                return display;
            }

            // Names containing + or - return null instead of a colored fallback when no display
            // name exists.
            if (action.Contains("+") || action.Contains("-"))
            {
                return null;
            }

            // Any other unbound name is shown as the name itself in the short input color.
            return "<color=#" + InputColorShort + ">" + action + "</color>";
        }
    }
}
