/*
 * Runs the pause menu. It opens on pause input, Escape, a visible Steam overlay or a gamepad
 * disconnect, while movement or a sequence is active, and closes on pause or screen-close input.
 * Start builds four buttons and keeps the save button so Show can restyle it against the current
 * save blocker each time the menu opens. Hiding is deferred to the end of the frame, with _hiding
 * preventing stacked coroutines.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;

namespace Melnelin
{
    public class UIPauseMenu : MonoBehaviour
    {
        public TMP_Text LastSaveInfo;
        public TMP_Text VersionLabel;
        private Button _saveButton;
        private TMP_Text _saveButtonLabel;
        public TMP_Text SaveBlockerMessage;

        public GameObject content;
        public RectTransform defaultSelectable;
        public Color ButtonColorNormal;
        public Color ButtonColorDisabled;

        [SerializeField] private ButtonGroup Buttons;
        private float _displayTimer;
        private bool _hiding;
        private string _saveBlockerMessage;

        public bool Visible => content.activeSelf;

        void Start()
        {
			var buttonList = new List<ButtonGroup.ButtonData>
			{
				new ButtonGroup.ButtonData {labelEntry = T.UIE("ui_pause_resume"), onClicked = OnContinueClicked},
				new ButtonGroup.ButtonData {labelEntry = T.UIE("ui_pause_save"), onClicked = OnSaveClicked},
				new ButtonGroup.ButtonData {labelEntry = T.UIE("ui_pause_settings"), onClicked = OnSettingsClicked},
				new ButtonGroup.ButtonData {labelEntry = T.UIE("ui_pause_quit"), onClicked = OnQuitClicked}
			};
            Buttons.CreateButtons(buttonList.ToArray());
            // Finds the save button by delegate equality with OnSaveClicked, not by position.
            int saveIndex = new List<ButtonGroup.ButtonData>(Buttons.Buttons).FindIndex(x => x.onClicked == OnSaveClicked);
            ButtonGroup.ButtonData saveButton = Buttons.Buttons[saveIndex];
            _saveButton = saveButton.buttonRoot.GetComponent<Button>();
            _saveButtonLabel = _saveButton.GetComponentInChildren<TMP_Text>(true);

            Game.UI.Settings.OnHideEvent += OnSettingsHide;
        }

        void Update()
        {
			if (Visible)
			{
				// Unscaled time keeps counting while game time is paused.
				_displayTimer += Time.unscaledDeltaTime;
			}
			else
			{
				_displayTimer = 0f;
			}
			
			// While these windows are open, the timer is reset and no pause input is handled.
			if (Game.UI.ModalWindow.Visible || Game.UI.SaveLoad.Visible || Game.UI.Menu.Visible)
			{
				_displayTimer = 0;
				return;
			}
			
			// Keeping the timer at 0 under settings means closing the pause menu needs 0.3 s after
			// settings close.
			if (Game.UI.Settings.Visible)
			{
				_displayTimer = 0;
			}
			else
			{
				Game.UI.Cursor.SetSnapContainer(transform);
			}

			if ((Game.Player.ControlsMovementEnabled || Game.Director.IsSequenceRunning) && !Game.IsReportFormShown && !Visible && 
			    (GameInput.GetButtonDown("Pause") || Input.GetKeyDown(KeyCode.Escape) || Game.Stats.IsSteamOverlayVisible() || GameInput.HasActiveGamepadJustDisconnected))
				Show();
            
            // The 0.3 s guard stops the press that opened the menu this frame from closing it
            // again.
            if (GameInput.GetButtonDown("Pause") || GameInput.GetButtonDown("UI Screen Close"))
                if (_displayTimer > 0.3f && Visible)
                    Hide();
            
			if (Visible)
			{
				Game.UI.Cursor.HandOrItem = true;
			}
        }

		private void Show()
		{
			_displayTimer = 0;
			_hiding = false;
			_saveBlockerMessage = Game.SaveGame.GetSaveBlocker();
			SaveBlockerMessage.SetText(_saveBlockerMessage);
			// A non-empty blocker turns the save highlight red and gives the label the disabled
			// colour.
			var canSave = string.IsNullOrEmpty(_saveBlockerMessage);
			content.SetActive(true);
			var colors = _saveButton.colors;
			colors.highlightedColor = canSave ? Color.white : Color.red;
			_saveButton.colors = colors;
			_saveButtonLabel.color = canSave ? ButtonColorNormal : ButtonColorDisabled;
			VersionLabel.text = Game.BUILD_VERSION;
			Buttons.UpdateButtonsContent();
			
			Buttons.FocusItem(0, false, true);
		}

		private void OnSettingsHide()
		{
			Buttons.UpdateButtonsContent();
		}

        void Hide()
        {
            if (!_hiding)
            {
                StartCoroutine(DelayedHide());
            }
        }

        IEnumerator DelayedHide()
        {
            _hiding = true;
            // Content stays active until the end of the current frame.
            yield return new WaitForEndOfFrame();
            content.SetActive(false);
            _hiding = false;
        }
        
        public void OnContinueClicked()
        {
			// Ignored while a modal window is open.
			if (Game.UI.ModalWindow.Visible)
				return;
			
            Hide();
        }

        public void OnSettingsClicked()
        {
            Game.UI.Settings.Show();
        }

        public void OnQuitClicked()
        {
			if (Game.UI.ModalWindow.Visible)
				return;

            Game.UI.ModalWindow.Show(T.UI("ui_pause_quitprompt"),T.UI("ui_pause_quitconfirm"),T.UI("ui_pause_quitcancel"), DoQuit,CancelQuit);
        }
        
        public void OnSaveClicked()
        {
            // When saving is blocked, the blocker text is shown as a warning instead.
            if (string.IsNullOrEmpty(_saveBlockerMessage))
            {
                Game.UI.SaveLoad.Show(true);    
            }
            else
            {
                Game.UI.Status.Show(_saveBlockerMessage, UIStatus.StatusType.Warning);
            }
        }

        void CancelQuit()
        {
        }

        void DoQuit()
        {
            Loading.LoadRemote(Loading.Menu, null, Loading.Purpose.Normal, null);
        }
    }

}
