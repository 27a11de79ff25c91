/*
 * Runs the in-scene HUD: a zone title that types in and hides itself, a stamina meter that follows
 * the player, portrait popups with per-animation cooldowns, pooled deliverable markers, and an
 * interaction marker with a label. Other code sets MarkObject and MarkObjectLabel;
 * UpdateMarkedObject reads them in LateUpdate and then clears them, so they must be set again each
 * frame to keep the marker shown. Screen positions come from Utils.WorldToUIposition with the
 * scene camera and this object's RectTransform.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Melnelin
{
    public class SceneHUD : MonoBehaviour
    {
        [SerializeField] TMP_Text InteractiveLabel, InteractiveLabelDots;
        [SerializeField] Image InteractiveLabelBackground;
        [SerializeField] RectTransform InteractiveMarker;
        [SerializeField] Animation PopupContainer;
        [SerializeField] Animator PopupPortrait;
        [SerializeField] CanvasGroup StaminaCanvasGroup;
        [SerializeField] Image StaminaFill;
		[SerializeField] TMP_Text ZoneLabel;
		[SerializeField] Animation ZoneAnimation;
        [SerializeField] UIDeliverableMarker DeliverableMarkerTemplate;
        
        RectTransform rectTransform, popupRectTransform;
        /// <summary>
        /// Animations shown recently, with the time left before they may show again.
        /// </summary>
        List<ItemTime> popupCooldowns;
        /// <summary>
        /// World anchor for the current popup; null means the player.
        /// </summary>
        Transform popupTarget;
        /// <summary>
        /// Zone title waiting to be shown; UpdateZone compares it with the label's current text.
        /// </summary>
        string ZoneText;
        /// <summary>
        /// Seconds the zone label has been fully shown; more than 4 triggers hiding.
        /// </summary>
        float zoneLabelTimer;

        public GameObject MarkObject { get; set; }
        public string MarkObjectLabel { get; set; }

        /// <summary>
        /// Mark from the previous frame, used to play the sound only when the mark changes.
        /// </summary>
        GameObject _lastMarkedObject;
        PoolGameObjects<UIDeliverableMarker> _deliverableMarkers;

        void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            popupRectTransform = PopupContainer.GetComponent<RectTransform>();
            popupCooldowns = new List<ItemTime>();
            _deliverableMarkers = new PoolGameObjects<UIDeliverableMarker>(DeliverableMarkerTemplate);
            // Starts with no zone shown.
            ClearZone();
        }

        void Update()
        {
            UpdateZone();
            UpdateStamina();
        }

        void UpdateZone()
        {
            //Is the text changing?
            if (ZoneText != ZoneLabel.text)
            {
                //Should the whole area be visible?
                if (!string.IsNullOrEmpty(ZoneText) && !ZoneAnimation.gameObject.activeSelf)
                {
                    ZoneAnimation.gameObject.SetActive(true);
                }
                //Currently shown? We need smooth transition
                if (ZoneLabel.gameObject.activeSelf && !ZoneAnimation.isPlaying)
                {
                    ZoneAnimation.Play("zoneHide");
                }
                //Currently hidden? Just swap text
                if (!ZoneLabel.gameObject.activeSelf && !ZoneAnimation.isPlaying)
                {
                    // An empty title is only taken once the label has been shown for more than 4
                    // seconds.
                    if (!string.IsNullOrEmpty(ZoneText) || zoneLabelTimer > 4)
                    {
                        ZoneLabel.text = ZoneText;
                        zoneLabelTimer = 0;
                        // Resetting visible characters restarts the type-in effect below.
                        ZoneLabel.maxVisibleCharacters = 0;
                        ZoneAnimation.Play("zoneShow");
                    }
                }
            }
            //Always hide after some time
            if (ZoneLabel.gameObject.activeSelf && !ZoneAnimation.isPlaying)
            {
                zoneLabelTimer += Time.deltaTime;
                if (zoneLabelTimer > 4)
                {
                    ZoneAnimation.Play("zoneHide");
                }
            }
            //Animate text display effect
            if (ZoneLabel.gameObject.activeSelf && ZoneLabel.text.Length > 0 && ZoneLabel.maxVisibleCharacters < 100)
            {
                ZoneLabel.maxVisibleCharacters++;
            }
            // The zone label is disabled while the menu is open, and only written when that
            // changes.
            bool shouldShowHUD = !Game.UI.Menu.Visible;
            if (ZoneLabel.enabled != shouldShowHUD)
            {
                ZoneLabel.enabled = shouldShowHUD;
            }
        }

        public void ClearZone()
        {
            ZoneText = string.Empty;
            ZoneAnimation.gameObject.SetActive(false);
            ZoneLabel.gameObject.SetActive(false);
        }

        public void ShowZone(string zoneText)
        {
            // Turns a literal "/n" in the text into a line break.
            zoneText = zoneText.Replace("/n", "\n");
            ZoneText = zoneText;
        }

        void UpdateStamina()
        {
            // Shown only while stamina is limited and charging below 100; alpha moves 1 per
            // second, so a full fade takes one second.
            bool staminaVisible = Game.Player.StaminaLimitCharging && Game.Player.Stamina < 100;
            float opacityRef = staminaVisible ? 1 : 0;
            StaminaCanvasGroup.alpha = Mathf.MoveTowards(StaminaCanvasGroup.alpha, opacityRef, Time.deltaTime);
            if (staminaVisible)
            {
                // Maps stamina on a 0 to 100 scale to fillAmount's 0 to 1.
                StaminaFill.fillAmount = Game.Player.Stamina / 100;
            }
        }

        public void ShowPopup(string animation, bool allowCooldownSkip = true, Transform target = null)
        {
            // Stored before the coroutine starts; LateUpdate uses it to place the popup.
            popupTarget = target;
            
            StartCoroutine(Popup(animation, allowCooldownSkip));
        }

        IEnumerator Popup(string animation, bool allowCooldownSkip)
        {
            // With allowCooldownSkip true, an animation still on cooldown is skipped; false shows
            // it regardless.
            if (popupCooldowns.Exists(x => x.item == animation) && allowCooldownSkip)
            {
                yield break;
            }
            Debug.Log("PORTRAIT POPUP " + animation);
            PopupContainer.gameObject.SetActive(true);
            PopupContainer.Play("popupPortraitShow");
            PopupPortrait.gameObject.SetActive(true);
            PopupPortrait.Play(animation, 0);
            // Waits half a second before polling, then until the portrait state's normalized time
            // reaches 1, one full play.
            yield return new WaitForSeconds(0.5f);
            while (PopupPortrait.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f)
            {
                yield return new WaitForEndOfFrame();
            }
            PopupContainer.Play("popupPortraitHide");
            yield return new WaitForSeconds(0.2f);
            PopupContainer.gameObject.SetActive(false);
            // Keeps one cooldown entry per animation.
            popupCooldowns.RemoveAll(p => p.item == animation);
            popupCooldowns.Add(new ItemTime { item = animation, time = float.PositiveInfinity }); //Always show someone's portrait only once
        }

        public bool IsPopupVisible { get { return PopupContainer.gameObject.activeSelf; } }
        
        Vector3 _markedWorldPosition = Vector3.zero;

        void LateUpdate()
        {
            UpdateMarkedObject();

            if (IsPopupVisible)
            {
                Transform trans = popupTarget;
                // Popups without a target follow the player.
                if(trans == null) { trans = Game.Player.transform; }
                popupRectTransform.anchoredPosition = Utils.WorldToUIposition(trans.position, rectTransform, Game.Camera.SceneCamera);
            }

            foreach (ItemTime pc in popupCooldowns)
            {
                // Infinite cooldowns never reach zero, so those entries stay; finite ones expire
                // here.
                pc.time -= Time.deltaTime;
            }
            popupCooldowns.RemoveAll(p => p.time <= 0);

            ((RectTransform)StaminaCanvasGroup.transform).anchoredPosition =
                Utils.WorldToUIposition(Game.Player.transform.position,
                                        rectTransform,
                                        Game.Camera.SceneCamera);
        }

        public void ShowDeliverables(List<Deliverable> deliverables)
        {
            for (int i = 0; i < deliverables.Count; i++)
            {
                // Marker i is reused from the pool for deliverable i; the count used is then
                // passed to hideAll.
                UIDeliverableMarker marker = _deliverableMarkers.getItem(i);
                marker.SetDeliverable(deliverables[i]);
                marker.gameObject.SetActive(true);
            }
            _deliverableMarkers.hideAll(deliverables.Count);
        }

        void UpdateMarkedObject()
        {
            GameObject newObject = null;
            string newObjectLabel = string.Empty;
			bool waitingForChannelEnd = false;
			// A changed or newly set mark plays a pop sound.
			if (MarkObject != null)
			{
				if (_lastMarkedObject != MarkObject)
				{
					//Play marking sound
					Game.Audio.PlaySound("ui/pop");
				}
                newObject = MarkObject;
				newObjectLabel = MarkObjectLabel;
				// A trailing "..." turns on the dots graphic instead; Replace removes every "..."
				// in the label.
				if (newObjectLabel.EndsWith("..."))
				{
					waitingForChannelEnd = true;
					newObjectLabel = newObjectLabel.Replace("...", "");
				}
			}
            // Nothing is marked while the item-received animation plays.
            if (Game.UI.Tooltips.ItemReceivedAnimation.isPlaying)
            {
                newObjectLabel = string.Empty;
                newObject = null;
            }

            if (newObject != null)
            {
                // Remembered so a hiding marker stays at the last marked spot while it shrinks.
                _markedWorldPosition = newObject.transform.position;
            }
            //Marker visibility control
            if (InteractiveMarker.gameObject.activeSelf != (newObject != null))
            {
                if (newObject != null)
                {
                    //Just appeared
                    InteractiveMarker.gameObject.SetActive(true);
                    // Appearing scales from 0.5 to 1 in 0.2 seconds; hiding shrinks to 0.5 and
                    // then deactivates.
                    InteractiveMarker.transform.DOScale(1, 0.2f).From(0.5f, true);
                }
				else
				{
					//Just hid
					InteractiveMarker.transform.DOScale(0.5f, 0.2f).OnComplete(() =>
					{
						InteractiveMarker.gameObject.SetActive(false);
				});
				}
            }
            // Resets the label so the next one types in from zero characters, grows from size 10
            // and fades its background in.
            if (string.IsNullOrEmpty(newObjectLabel) && InteractiveLabelBackground.enabled)
            {
                InteractiveLabel.maxVisibleCharacters = 0;
                InteractiveLabel.fontSize = 10;
                InteractiveLabelDots.enabled = false;
                InteractiveLabelBackground.enabled = false;
                InteractiveLabelBackground.color = new Color(0, 0, 0, 0);
            }
            if (InteractiveMarker.gameObject.activeSelf)
            {
                InteractiveMarker.anchoredPosition =
                    Utils.WorldToUIposition(_markedWorldPosition,
                                            rectTransform,
                                            Game.Camera.SceneCamera);
                //Now adjust text marker
                if (!string.IsNullOrEmpty(newObjectLabel))
                {
                    InteractiveLabel.text = newObjectLabel;
                    InteractiveLabelBackground.enabled = true;
                    // Grows 60 points per second, so from 10 to 16 in 0.1 seconds.
                    InteractiveLabel.fontSize = Mathf.MoveTowards(InteractiveLabel.fontSize, 16, 60 * Time.deltaTime);
                    InteractiveLabelDots.enabled = waitingForChannelEnd;
                    // The background is the label size plus 15 units in width and height.
                    InteractiveLabelBackground.rectTransform.sizeDelta = InteractiveLabel.rectTransform.sizeDelta + Vector2.one * 15;
                    // Background alpha eases toward 0.65.
                    InteractiveLabelBackground.color = Utils.LerpColorAlpha(InteractiveLabelBackground.color, 0.65f, Time.deltaTime * 0.8f);
                    if (InteractiveLabel.maxVisibleCharacters < 100)
                    {
                        InteractiveLabel.maxVisibleCharacters++;
                    }
                    // Above y 105 the background's y is made negative, otherwise positive: a
                    // background y of 40 becomes -40 when flipped.
                    bool flip = InteractiveMarker.anchoredPosition.y > 105;
                    Vector2 fromPivot = InteractiveLabelBackground.rectTransform.anchoredPosition;
                    fromPivot.y = Mathf.Abs(fromPivot.y) * (flip ? -1 : 1);
                    InteractiveLabelBackground.rectTransform.anchoredPosition = fromPivot;
                }
            }
            // Keeps the raw MarkObject, even when the item animation suppressed it this frame.
            _lastMarkedObject = MarkObject;
            MarkObject = null;
            MarkObjectLabel = string.Empty;
        }

        /// <summary>
        /// Time is mutable so LateUpdate can count it down in place.
        /// </summary>
        class ItemTime
        {
            public string item;
            public float time;
        }

    }
}
