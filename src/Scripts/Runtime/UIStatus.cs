/*
 * Shows transient colored notifications. Show clones a hidden template, sizes it to the text,
 * flashes it in the status color, fades it out after a delay and then destroys it. statusList
 * holds the texts currently on screen, so repeats can be suppressed until their fade ends. Each
 * status is also logged to the game state, plays a sound for its type and ducks the music.
 */
using DG.Tweening;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Melnelin
{
    public class UIStatus : MonoBehaviour
    {
        public enum StatusType
        {
            Info,
            Success,
            Warning,
        }

        public Color StatusInfoColor = Color.white;
        public Color StatusSuccessColor = Color.white;
        public Color StatusWarningColor = Color.white;

        public GameObject NotificationPrefab;

        public class Status
        {
            public string text;
            public StatusType type;
        }

        /// <summary>
        /// Entries are removed only in the fade-out completion callback, so a text stays blocked
        /// for about 5 seconds (3.5 s delay plus 1.5 s fade).
        /// </summary>
        private List<Status> statusList = new List<Status>();

        private void Awake()
        {
            // The template stays inactive; only its duplicates are shown.
            NotificationPrefab.SetActive(false);
        }

        public void Show(string status, StatusType statusType = StatusType.Info, bool allowRepeat = false)
        {
            // The raw string is the dedupe key, since it is compared before input tokens and rich
            // text are parsed.
            if (!allowRepeat && statusList.Exists(x => x.text == status))
                return;

            Status statusItem = new Status()
            {
                text = status,
                type = statusType,
            };

            statusList.Add(statusItem);

            Color color = Color.white;
            bool alert = false;
            string sfx = null;

            switch (statusItem.type)
            {
                case StatusType.Info:
                    sfx = "ui/status_info";
                    color = StatusInfoColor;
                    alert = true;
                    break;
                case StatusType.Success:
                    sfx = "ui/status_success";
                    color = StatusSuccessColor;
                    alert = true;
                    break;
                case StatusType.Warning:
                    sfx = "ui/status_warning";
                    color = StatusWarningColor;
                    alert = true;
                    break;
            }

            var item = Utils.duplicate(NotificationPrefab);
            // New notifications go first among their siblings, ahead of older ones.
            item.transform.SetAsFirstSibling();

            float timer = 3.5f;
            var TF_Status = item.GetComponentInChildren<TextMeshProUGUI>();
            status = UITooltips.ParseInputs(status, UITooltips.InputColor);
            status = TextType.GetRichText(status);
            foreach (var updater in TF_Status.GetComponentsInChildren<UpdateBySettings>())
            {
                updater.CheckUpdate();
            }
            TF_Status.SetText(status);
            TF_Status.ForceMeshUpdate();

            // Width is the larger of 316 and the text's preferred width plus 10; e.g. a preferred
            // width of 400 gives 410.
            float minWidth = TF_Status.GetPreferredValues().x;
            var rt = (RectTransform)item.transform;
            float width = 316f;
            Vector2 size = rt.sizeDelta;
            size.x = Mathf.Max(width, minWidth + 10f);
            rt.sizeDelta = size;

            TF_Status.color = color;
            Image image = item.GetComponentInChildren<Image>();
            // The background starts in the status color and tweens back to its template color
            // after 0.35 s.
            Color spareColor = image.color;
            image.color = color;

            // SetUpdate(true) runs these tweens on unscaled time, so they still play and finish
            // while Time.timeScale is zero.
            item.transform.DOScale(1f, 0.15f).From(0.1f, true).SetUpdate(true);
            image.DOColor(spareColor, 0.5f).SetDelay(0.35f).SetUpdate(true);
            item.GetComponent<CanvasGroup>().DOFade(0f, 1.5f).SetDelay(timer).SetUpdate(true).OnComplete(delegate
            {
                statusList.Remove(statusItem);
                item.SetActive(false);
                Destroy(item);
            });

            // The logged text is the processed rich-text version, not the raw input.
            Game.State.AddLogStatus(status);
            Game.Audio.PlaySound(sfx);
            if (alert)
            {
                Game.Audio.SetMusicDuck();
            }
        }
    }
}
