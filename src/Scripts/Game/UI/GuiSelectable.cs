/*
 * Routes taps, hover and hold-to-click completion on a UI element to callbacks set by its owner,
 * and supplies the element's caption. OnTapped and OnClicked both invoke onClicked, while
 * OnTouchHover reports selection through onSelected. In Update, a hold-to-click element fires
 * OnClicked once when the shared cursor reports a finished hold on this transform. The caption
 * comes from the getCaption callback, a text lookup, or the raw field.
 */
using System;
using UnityEngine;

namespace Melnelin
{
    public class GuiSelectable : MonoBehaviour
    {
        public delegate void DelegateOnSelected(GuiSelectable selectable, bool selected);
        public delegate void DelegateOnAction(GuiSelectable selectable);
        public delegate string DelegateCaption();

        public DelegateOnSelected onSelected;
        public DelegateOnAction onClicked;
        public DelegateCaption getCaption;

        private UnityEngine.UI.Button Button;

        [Localized] public string m_Caption;
        public bool m_Snap = true;
        public int dataIndex = 0;
        [SerializeField] private Transform SnapTo;
        public enum Direction { UP, DOWN, LEFT, RIGHT };
        /// <summary>
        /// Falls back to this object's own transform when SnapTo is not assigned, so the gizmo and
        /// callers get a point even without a configured target.
        /// </summary>
        public Transform SnapPoint { get { return SnapTo != null ? SnapTo : this.transform; } }

        /// <summary>
        /// When true, clicks come from the cursor's hold gesture checked in Update, and
        /// getCaptionString also registers this transform as the cursor's hold circle.
        /// </summary>
        public bool holdToClick = false;

        void Awake()
        {
            this.Button = this.GetComponent<UnityEngine.UI.Button>();
        }

        public void OnTapped()
        {
            Debug.Log("TAP " + this.name);
            if (this.onClicked != null)
            {
                Debug.Log("TAP onClicked " + this.name);

                this.onClicked.Invoke(this);
            }
        }

        void Update()
        {
            if (!this.holdToClick) return;
            // Reacts only while the cursor's holding circle is on this element. PendingHoldDone is
            // cleared before OnClicked, so one finished hold gives exactly one click.
            if (Game.UI.Cursor.DisplayedHoldingCircle == this.transform)
            {
                if (Game.UI.Cursor.PendingHoldDone)
                {
                    Game.UI.Cursor.PendingHoldDone = false;
                    this.OnClicked();
                }
            }
        }

        // get caption from lambda or from text entry
        public string getCaptionString()
        {
            // Asking for the caption has a side effect: a hold-to-click element sets itself as the
            // cursor's HoldCircle.
            if (this.holdToClick)
            {
                Game.UI.Cursor.HoldCircle = this.transform;
            }
            // A set getCaption callback takes precedence over m_Caption.
            if (this.getCaption != null)
                return this.getCaption();
            // A caption containing an underscore is treated as a text key and looked up in the
            // UNDEFINED category. For example, "menu_ok" is looked up, while "OK" is returned as
            // written.
            if (this.m_Caption.Contains("_"))
                return Game.Text.GetText(m_Caption, TextStrings.Category.UNDEFINED);
            return this.m_Caption;
        }

        #region GuiSelectable
        public void OnTouchHover()
        {
            Debug.Log("HOVER " + this.name);
            if (this.onSelected != null)
                this.onSelected(this, true);
        }

        public void OnClicked()
        {
            if (this.onClicked != null)
            {
                this.onClicked.Invoke(this);
            }
        }
        #endregion

        #region Audio
        public void OnSoundHover()
        {
            Game.Audio.PlayUIHover();
        }
        public void OnSoundClick()
        {
            Game.Audio.PlayUIClick();
        }
        #endregion
        #region Events
        void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawSphere(this.SnapPoint.TransformPoint(Vector3.zero), 0.4f);
        }
        #endregion
    }
}
