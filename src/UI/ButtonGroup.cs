using DG.Tweening;
using Rewired;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using static DG.Tweening.DOTweenModuleUI;

namespace Melnelin
{
    /// <summary>
    /// Builds a vertical or horizontal list of pooled buttons from ButtonData. Axis input and mouse
    /// hover move one shared focus index, and submit or click runs the focused entry's onClicked.
    /// </summary>
    public class ButtonGroup : MonoBehaviour
    {
        public class ButtonData
        {
            public string label;
            public Action onClicked;
            public GameObject buttonRoot;
            public GameObject focus;
            public TextStrings.Entry labelEntry;
        }

        public Action<int> OnButtonClicked;

        [SerializeField]
        private Vector2 AutofocusCursorOffset = Vector2.zero;
        [SerializeField]
        private bool Vertical = true;
        [SerializeField]
        private bool AllowModal;
        [SerializeField]
        private bool AllowSettings;
        [SerializeField]
        private bool AllowSaveLoad;
        [SerializeField]
        private Button MenuButtonTemplate;

        private int _currentItemIndex;
        private float _pressTime;

        private PoolGameObjects<Button> _buttons;
        private ButtonData[] _buttonData;
        public ButtonData[] Buttons { get { return _buttonData; } } 
    
        /// <summary>
        /// Makes a new pool on every call, and writes buttonRoot and focus back into each
        /// ButtonData, which FocusItem needs. The template needs an EventTrigger and a child named
        /// "focus", or this throws.
        /// </summary>
        public void CreateButtons(ButtonData[] buttonData)
        {
            _buttons = new PoolGameObjects<Button>(MenuButtonTemplate);
            _buttonData = buttonData;

            _buttons.hideAll(0);

            for (int i = 0; i < _buttonData.Length; i++)
            {
                Button b = _buttons.GetNextItem();
                ButtonData data = _buttonData[i];
                // A per-iteration copy, so the hover lambda gets this button's index and not the
                // shared loop variable.
                int buttonIndex = i;

                b.gameObject.SetActive(true);
                b.GetComponentInChildren<TMP_Text>(true).SetText(data.label);

                b.onClick.AddListener(new UnityEngine.Events.UnityAction(() =>
                {
                    OnButtonClickedHandler(data);
                }));

                EventTrigger eventTrigger = b.GetComponent<EventTrigger>();
                EventTrigger.Entry entry = new EventTrigger.Entry();
                entry.eventID = EventTriggerType.PointerEnter;
                entry.callback.AddListener((eventData) => { FocusItem(buttonIndex, true, false); });
                eventTrigger.triggers.Add(entry);

                data.buttonRoot = b.gameObject;
                data.focus = b.transform.Find("focus").gameObject;
            }

            // Unlike OnButtonClickedHandler, this path skips the controller check; Update uses it
            // for keyboard submit.
            OnButtonClicked = (buttonIndex) =>
            {
                _buttonData[buttonIndex].onClicked();
            };

            // No hover sound for the first focus.
            FocusItem(0, false);
        }

        public void UpdateButtonsContent()
        {
            for (int i = 0; i < _buttonData.Length; i++)
            {
                Button b = _buttons.getItem(i);
                ButtonData data = _buttonData[i];
                if (data.labelEntry != null)
                {
                    b.GetComponentInChildren<TMP_Text>(true).SetText(data.labelEntry.Get(TextStrings.Language.UNDEFINED, false));
                }
            }
        }

        /// <summary>
        /// Keyboard activation is handled in Update through UISubmit, so ignoring it here keeps one
        /// key press from running onClicked twice.
        /// </summary>
        void OnButtonClickedHandler(ButtonData buttonData)
        {
            if (GameInput.LastActiveControllerType != ControllerType.Mouse 
                && GameInput.LastActiveControllerType != ControllerType.Joystick)
            {
                return;
            }

            buttonData.onClicked();
        }

        private void Update()
        {
            if (!AllowModal && Game.UI.ModalWindow.Visible)
            {
                return;
            }

            if (!AllowSettings && Game.UI.Settings.Visible)
            {
                return;
            }

            if (!AllowSaveLoad && Game.UI.SaveLoad.Visible)
            {
                return;
            }

            string axisName = Vertical ? "UIVertical" : "UIHorizontal";

            // The same axis direction maps to opposite index steps in vertical and horizontal
            // lists.
            int dir = Vertical ? 1 : -1;

            int step = 0;
            if (GameInput.GetAxisRepeating(axisName, true, ref _pressTime))
            {
                step = -dir;
            }
            // Both reads share _pressTime; if both report in one frame, this one wins.
            if (GameInput.GetAxisRepeating(axisName, false, ref _pressTime))
            {
                step = dir;
            }
            if (step != 0)
            {
                StepItem(step);
            }

            if (GameInput.GetButtonDown("UISubmit")
                && GameInput.LastActiveControllerType == ControllerType.Keyboard)
            {
                Game.Audio.PlayUIClick();
                OnButtonClicked(_currentItemIndex);
            }
        }

        private void StepItem(int step)
        {
            // No wrap-around: stepping past either end leaves the focus where it is and plays no
            // sound.
            int i = Mathf.Clamp(_currentItemIndex + step, 0, _buttonData.Length - 1);
            if (i != _currentItemIndex)
            {
                FocusItem(i, true, true);
            }
        }

        /// <summary>
        /// The hover sound plays only when the index changes. An index outside the array hides
        /// every focus marker. autofocus also moves the cursor onto the chosen button, offset by
        /// AutofocusCursorOffset.
        /// </summary>
        public void FocusItem(int index, bool sound = true, bool autofocus = false)
        {
            if (sound && _currentItemIndex != index)
            {
                Game.Audio.PlayUIHover();
            }
            _currentItemIndex = index;

            for (int i = 0; i < _buttonData.Length; i++)
            {
                bool show = index == i;
                _buttonData[i].focus.SetActive(show);

                if (show && autofocus)
                {
                    Vector2 pos = Utils.UItoScreen(AutofocusCursorOffset, (RectTransform)_buttonData[i].buttonRoot.transform);
                    Game.UI.Cursor.SetScreenPosition(pos);
                }
            }
        }
    }
}
