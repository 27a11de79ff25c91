/*
 * Displays one UIData.Point as a clickable list entry. SetContent copies the point's icon, name,
 * count, colours and frame state into the serialized widgets and wires the button, after which
 * clicks and selection lead back to the point's handlers. Awake caches the parent ScrollRect and
 * the GuiSelectable, which OnSelected and SetContent depend on. OnSelected runs the click handler,
 * scrolls the entry fully into view and moves the game cursor onto it. OnCloseClicked forwards to
 * the point's close handler.
 */
using System;
using Melnelin;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Melnelin
{
    /// <summary>
    /// Shows a single collection point entry.
    /// </summary>
    public class DataPointView : MonoBehaviour
    {
        public NotificationDot Notification;

        [SerializeField] private Button Button;
        [SerializeField] private Image Icon;
        [SerializeField] private TMP_Text Text;
        [SerializeField] private TMP_Text Count;
        [SerializeField] private Image Background;
        [SerializeField] private Image Frame;

        /// <summary>
        /// Holds the last point passed to SetContent. Select and OnCloseClicked call its handlers,
        /// so SetContent must run before either of them.
        /// </summary>
        private UIData.Point _data;

        public UIData.Point Data
        {
            get { return _data; }
        }

        private ScrollRect _scrollRect;
        private GuiSelectable _selectable;

        private void Awake()
        {
            _scrollRect = GetComponentInParent<ScrollRect>();

            _selectable = GetComponent<GuiSelectable>();
        }

        public void SetContent(UIData.Point data)
        {
            _data = data;

            // The object name is the point name with spaces removed, e.g. "Old Mill" becomes
            // "pointOldMill".
            name = "point" + data.Name.Replace(" ", "");

            // background
            if (Background != null)
            {
                Background.color = data.BackgroundColor;
                // The plain background and the frame never show together: a framed point hides the
                // background.
                Background.enabled = !data.ShowFrame;
            }

            // icon
            Icon.sprite = data.Icon;
            Icon.enabled = data.Icon != null;

            // item count viewer
            if (Count != null)
            {
                Count.SetText(data.Count.ToString());
            }

            // name label
            Text.enabled = true;
            // Without ShowTextAlways the label only appears when there is no icon, so an icon
            // takes the place of the name.
            if (!data.ShowTextAlways)
            {
                Text.enabled = data.Icon == null;
            }

            if (Text.enabled)
            {
                Text.SetText(TextType.GetRichText(data.Name));
            }

            // frame
            Frame.gameObject.SetActive(data.ShowFrame);

            // notification
            Notification.SetDot(false);
            // The dot is cleared first. A point with a clear-notification handler then gets
            // ForceActive, which NotificationDot.Update turns back on in its next frame.
            Notification.ForceActive = data.ClearNotificationHandler != null;

            // explicitly set caption so we don't show localizer symbols
            _selectable.m_Caption = data.HoverName;

            // selection callback
            Button.onClick.RemoveAllListeners();
            Button.onClick.AddListener(() =>
            {
                Select(true);
            });
        }

        public void OnSelected()
        {
            // Passes false, so the click handler runs without handing the selection back to the
            // event system.
            Select(false);

            // make sure this surface item is fully visible inside its parents
            Vector2 contentMove = Utils.ScrollContentToView(_scrollRect, (RectTransform)transform, 15f);
            _scrollRect.content.anchoredPosition += contentMove;
            // Canvases are rebuilt only when the content actually moved, so the item position read
            // below is current.
            if (contentMove.magnitude > Mathf.Epsilon)
            {
                Canvas.ForceUpdateCanvases();
            }

            // update cursor position (make cursor follow this selected item)
            Vector2 canvasPosition = Utils.UItoScreen(Vector2.zero, (RectTransform)transform);
            Game.UI.Cursor.SetScreenPosition(canvasPosition);
        }

        public void Select(bool setSelected = false)
        {
            _data.ClickHandler();

            if (setSelected)
            {
                // Only button clicks pass true, which makes this button the event system's current
                // selection.
                GameInput.EventSystem.SetSelectedGameObject(Button.gameObject);
            }
        }

        public void OnCloseClicked()
        {
            _data.CloseClickHandler();
        }
    }
}
