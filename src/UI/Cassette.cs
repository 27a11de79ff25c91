/*
 * Shows one save slot as a cassette in a UI list. SetData fills the titles, the playtime and the
 * description, and picks a random cover sprite and grey tint. Hovering tweens the scale between
 * 0.95 and 1 and toggles the focus highlight. ShowFull opens the front cover with DOTween, and
 * ReturnToSlot reparents the cassette and closes it again. After SetDisabled, clicks and hovers
 * are ignored and the read-only marker is shown.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using static Melnelin.Stats.Stat;

namespace Melnelin
{
    public class Cassette : MonoBehaviour
    {
        /// <summary>
        /// Resting scale; hovering tweens up to full size.
        /// </summary>
        private const float UnfocusedScale = 0.95f;

        [SerializeField]
        private TMPro.TMP_Text TopTitle;
        [SerializeField]
        private TMPro.TMP_Text FrontTitle;
        [SerializeField]
        private TMPro.TMP_Text LabelHours;
        [SerializeField]
        private TMPro.TMP_Text LabelMinutes;
        [SerializeField]
        private TMPro.TextMeshProUGUI TextDescription;
        [SerializeField]
        private Button CaseButton;
        [SerializeField]
        private GameObject TopCover;
        [SerializeField]
        private GameObject FrontCover;
        [SerializeField]
        private GameObject Focus;
        [SerializeField]
        private GameObject ReadOnly;
        [SerializeField]
        private Image Cover;
        [SerializeField]
        private Sprite[] CoverSprites;

        /// <summary>
        /// Invoked on click unless the cassette is disabled.
        /// </summary>
        public Action OnClickedListener;

        private SaveSlotData _slot;
        public SaveSlotData Slot { get { return _slot; } }

        private bool _disabled = false;

        void Awake()
        {
            // The front cover starts hidden and centred, so ShowFull and ReturnToSlot always
            // animate from a known position.
            FrontCover.SetActive(false);
            FrontCover.transform.localPosition = Vector3.zero;
        }

        public void SetDisabled()
        {
            CaseButton.interactable = false;
            _disabled = true;
            ReadOnly.SetActive(true);
        }

        void Start()
        {
            transform.localScale = UnfocusedScale * Vector3.one;
        }

        public void SetData(CassetteCaseData coverData, SaveSlotData slotData)
        {
            if (coverData == null)
            {
                Debug.LogWarning("Missing CassetteData data for scene " + slotData.NextScene);
            }

            _slot = slotData;
            // The brightness is random between 0.5 and 1, so cassettes sharing a sprite still look
            // different.
            Cover.sprite = Utils.randomItem(CoverSprites);

            float x = UnityEngine.Random.Range(0.5f, 1.0f);
            Cover.color = new Color(x, x, x, 0.9f);

            // The title comes from the slot's Title, then its Caption, then a localized key built
            // from the case label. For example, "Blue Tape" looks up "ui_case_blue_tape". If none
            // of these exist, the title is set to null.
            string title = null;
            if (slotData != null && !string.IsNullOrEmpty(slotData.Title))
            {
                title = slotData.Title;
            } 
            else if (slotData != null && !string.IsNullOrEmpty(slotData.Caption))
            {
                title = slotData.Caption;
            }
            else if (coverData != null && !string.IsNullOrEmpty(coverData.CaseLabel))
            {
                title = T.UI("ui_case_"+coverData.CaseLabel.ToLower().Replace(" ", "_"));
            }

            TopTitle.SetText(title);
            FrontTitle.SetText(title);

            if (slotData != null)
            {
                // Playtime is in seconds. For example, 3725 gives 1 hour and 125 seconds left
                // over, which is 2 minutes, shown as "01" and "02". PadLeft only pads up to two
                // digits, so 100 hours stays "100".
                int totalHours = Mathf.FloorToInt(slotData.Playtime / 3600);
                int remainingMinutes = Mathf.FloorToInt((slotData.Playtime % 3600) / 60);

                if (LabelHours != null)
                {
                    LabelHours.SetText(totalHours.ToString().PadLeft(2, '0'));
                }
                if (LabelMinutes != null)
                {
                    LabelMinutes.SetText(remainingMinutes.ToString().PadLeft(2, '0'));
                }
                if (TextDescription != null)
                {
                    TextDescription.SetText(slotData.Description);
                }
            }
        }
        
        public void ShowFull()
        {
            TopCover.SetActive(false);
            FrontCover.SetActive(true);
            // The cover grows vertically from 0.2 to 1 in 0.1 seconds. It also swings back upright
            // from a random tilt of up to 20 degrees either way.
            FrontCover.transform.DOScaleY(1, 0.1f).From(0.2f);
            FrontCover.transform.DOLocalRotate(Vector3.zero, 0.3f).From(Vector3.forward * UnityEngine.Random.Range(-20f, 20f));
            Focus.SetActive(false);
        }

        public void ReturnToSlot(GameObject slot, bool animate = true, Action onCompleted = null)
        {
            Focus.SetActive(false);
            TopCover.SetActive(true);
            // The cassette is reparented before moving, so the move tween targets the slot's
            // centre.
            transform.SetParent(slot.transform);

            if (animate)
            {
                // Closing the cover takes 0.15 seconds, which is shorter than the 0.2-second move,
                // so the cover is already hidden when onCompleted runs.
                FrontCover.transform.DOScaleY(0.2f, 0.15f).OnComplete(() =>
                {
                    FrontCover.SetActive(false);
                });

                transform.DOLocalMove(Vector3.zero, 0.2f).OnComplete(() =>
                {
                    // The position is set exactly once the tween ends, so any tweening leftovers
                    // do not shift it.
                    transform.localPosition = Vector3.zero;

                    if (onCompleted != null)
                    {
                        onCompleted();
                    }
                });
            } 
            else
            {
                transform.localPosition = Vector3.zero;
                FrontCover.SetActive(false);

                if (onCompleted != null)
                {
                    onCompleted();
                }
            }
        }

        public void OnClicked()
        {
            if (_disabled)
            {
                return;
            }

            if (OnClickedListener != null)
            {
                OnClickedListener();
            }
        }

        public void OnHovered(bool hovered)
        {
            if (_disabled)
            {
                return;
            }

            if (hovered)
            {
                Game.Audio.PlaySound("items/cassette/tape_hover");
            }
            // The scale tween runs on every hover change, while the sound plays only on hover-in.
            transform.DOScale(hovered ? 1f : UnfocusedScale, 0.1f);
            Focus.SetActive(hovered);
        }
    }
}
