/*
 * Shows a yes/no confirmation and runs the caller's action for the chosen answer. Show creates the
 * two buttons once; on every call it sets the question, labels and callbacks, so the one window is
 * reused and each call replaces the previous callbacks. Either answer hides the window before
 * running its callback. While the window is active, Update sets the cursor's snap container to the
 * window and treats UICancel as No.
 */
using DG.Tweening;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Melnelin
{
    public class ModalWindow : MonoBehaviour
    {
        public TMP_Text QuestionText;
        public RectTransform Window;

        [SerializeField] private ButtonGroup Buttons;

        private Action OnYes, OnNo;
        private bool _buttonsCreated = false;

        public void Show(string question, string yes, string no, Action onYes, Action onNo = null)
        {
            this.gameObject.SetActive(true);
            if (!this._buttonsCreated)
            {
                this._buttonsCreated = true;
                // No is index 0 and Yes is index 1; the label assignments below and the initial
                // focus rely on this order.
                this.Buttons.CreateButtons(new ButtonGroup.ButtonData[] {
                    new ButtonGroup.ButtonData(){label = "No", onClicked = this.OnNoClicked},
                    new ButtonGroup.ButtonData(){label = "Yes", onClicked = this.OnYesClicked}
                });
            }

            this.Buttons.UpdateButtonsContent();
            
            // Turns written backslash-n pairs in the question into real line breaks.
            this.QuestionText.SetText(question.Replace("\\n", "\n"));
            this.Buttons.Buttons[1].buttonRoot.GetComponentInChildren<TMP_Text>().SetText(yes);
            this.Buttons.Buttons[0].buttonRoot.GetComponentInChildren<TMP_Text>().SetText(no);

            this.OnYes = onYes;
            this.OnNo = onNo;

            this.Window.DOScaleY(1f, 0.2f).From(0.7f, true);

            // Focus starts on No, at index 0.
            this.Buttons.FocusItem(0, false, true);
		}

		public bool Visible => this.gameObject.activeSelf;

        public void OnYesClicked()
        {
            // Hiding first lets the callback show the window again with a new question without it
            // being hidden right after.
            this.gameObject.SetActive(false);
            if (this.OnYes != null)
                this.OnYes();
        }

        public void OnNoClicked()
        {
            this.gameObject.SetActive(false);
            if (this.OnNo != null)
                this.OnNo();
        }

        void Update()
        {
            Game.UI.Cursor.HandOrItem = true;
            Game.UI.Cursor.SetSnapContainer(this.transform);

            if (GameInput.GetButtonUp("UICancel"))
            {
                this.OnNoClicked();
            }

            Game.UI.Cursor.UpdateSelection();
        }
    }
}
