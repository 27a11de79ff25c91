/*
 * Base behaviour for one page of the game menu. Show plays short entry tweens on whichever slide
 * and pop targets are assigned, then sizes the left and right panels from the tab's own width.
 * UILog and UIMap override Show and call this version first.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Melnelin
{
    public class UIGameMenuTab : MonoBehaviour
    {
        /// <summary>
        /// Upper bound for each side panel's width; narrower tabs let panels shrink below it.
        /// </summary>
        private const float MaxPanelWidth = 378f;

        public RectTransform DefaultSelectable;
        public RectTransform SlideFromLeft;
        public RectTransform SlideFromRight;
        public RectTransform PanelLeft;
        public RectTransform PanelRight;
        public RectTransform PopFromCenter;
        public Scrollbar ScrollbarLeft;
        public Scrollbar ScrollbarRight;

        public bool ScrollingDisabled { get; set; }

        /// <summary>
        /// From() starts each tween at the given offset or scale and animates back to the value set
        /// in the scene; SetUpdate(true) runs it independent of Time.timeScale.
        /// </summary>
        public virtual void Show()
        {
            // Trigger general entry animations
            if (this.SlideFromLeft != null)
                this.SlideFromLeft.DOAnchorPosX(-30f, 0.1f).From().SetUpdate(true);
            if (this.SlideFromRight != null)
                this.SlideFromRight.DOAnchorPosX(30f, 0.1f).From().SetUpdate(true);
            if (this.PopFromCenter != null)
                this.PopFromCenter.DOScale(0.95f, 0.1f).From().SetUpdate(true);

            // Fixed panel width for content. Allow a maximum width,
            // but if the screen is smaller, allow content to shrink.
            float panelWidth = this.GetComponent<RectTransform>().rect.width / 2f;
            // Example: a tab 800 wide gives 400 - 25 = 375, under the cap; a tab 1000 wide gives
            // 475, which is clamped to 378.
            panelWidth -= 25f;
            panelWidth = Mathf.Min(panelWidth, UIGameMenuTab.MaxPanelWidth);
            this.SetPanelWidth(this.PanelLeft, panelWidth);
            this.SetPanelWidth(this.PanelRight, panelWidth);
        }

        /// <summary>
        /// A null panel is skipped so a tab may leave either side unassigned; only the width
        /// component of sizeDelta changes.
        /// </summary>
        private void SetPanelWidth(RectTransform panel, float width)
        {
            if (panel == null)
                return;
            var size = panel.sizeDelta;
            size.x = width;
            panel.sizeDelta = size;
        }

        public bool IsVisible
        {
            get { return this.gameObject.activeSelf; }
        }
    }
}
