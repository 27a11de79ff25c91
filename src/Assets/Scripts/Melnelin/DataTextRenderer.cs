/*
 * Renders an article made of a title, an optional image and a list of paragraph strings, each
 * paragraph cloned from a hidden template. A paragraph starting with "tags:" becomes a TagGroup of
 * comma-separated tags. One starting with "play:" becomes a button paragraph whose click passes
 * its knot name to PlayKnotCallback. Any other paragraph is plain text. Each ShowText call
 * destroys the previous call's clones and then forces a layout and canvas rebuild.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Melnelin
{
    public class DataTextRenderer : MonoBehaviour
    {
        [SerializeField] private TMP_Text DataTitle;
        [SerializeField] private GameObject DataImageBlock;

        [SerializeField] private GameObject DataParagraphTemplate;
        [SerializeField] private GameObject DataTagsGroupTemplate;
        [SerializeField] private GameObject DataParagraphPlayTemplate;

        /// <summary>
        /// Clones created by the last ShowText call, kept so the next call can remove them.
        /// </summary>
        private List<GameObject> _paragraphs = new List<GameObject>();

        public Action<string> PlayKnotCallback { get; set; }

        public void ShowText(string title, Sprite sprite, List<string> paragraphsText)
        {
            DataTitle.SetText(title);

            DataImageBlock.SetActive(sprite != null);
            // Takes the second Image in the block's hierarchy, inactive ones included;
            // GetComponentsInChildren lists the block's own Image first if it has one.
            DataImageBlock.GetComponentsInChildren<Image>(true)[1].sprite = sprite;

            // clean up old data
            foreach (var paragraph in _paragraphs)
            {
                // The clone is deactivated before Destroy so it leaves the layout at once, because
                // Destroy only takes effect at the end of the frame.
                paragraph.SetActive(false);
                Destroy(paragraph);
            }
            _paragraphs.Clear();

            // The templates stay hidden; only their clones are shown.
            DataParagraphTemplate.SetActive(false);
            DataTagsGroupTemplate.SetActive(false);
            DataParagraphPlayTemplate.SetActive(false);

            // show data
            foreach (var paragraphText in paragraphsText)
            {
                // special command 'tags'
                if (paragraphText.StartsWith("tags:"))
                {
                    // For example, "tags:forest,river" gives ["forest","river"]. Spaces after
                    // commas are kept as part of the tag.
                    var tags = new List<string>(paragraphText.Substring(5).Split(','));
                    var tagGroup = Utils.duplicate(DataTagsGroupTemplate).GetComponent<TagGroup>();
                    tagGroup.ShowTags(tags);
                    _paragraphs.Add(tagGroup.gameObject);
                    continue;
                }

                // regular paragraph
                string text = paragraphText;

                GameObject template = DataParagraphTemplate;

                string playKnot = null;
                if (paragraphText.StartsWith("play:"))
                {
                    // The format is play:knot|text, e.g. "play:intro|Listen" gives knot "intro"
                    // and text "Listen". A play paragraph needs the '|', and any text after a
                    // second '|' is dropped.
                    string[] splitted = paragraphText.Split('|');
                    playKnot = splitted[0].Substring(5);
                    template = DataParagraphPlayTemplate;
                    text = splitted[1];
                }

                var paragraph = Utils.duplicate(template);
                // Input placeholders are expanded before the rich-text conversion.
                text = UITooltips.ParseInputs(text, UITooltips.InputColor);
                text = TextType.GetRichText(text);

                paragraph.GetComponentInChildren<TMP_Text>().SetText(text);

                _paragraphs.Add(paragraph);

                if (playKnot != null)
                {
                    // The lambda captures this iteration's playKnot. PlayKnotCallback is read only
                    // at click time, so it can be assigned after ShowText.
                    paragraph.GetComponentInChildren<Button>().onClick.AddListener(() =>
                    {
                        PlayKnotCallback(playKnot);
                    });
                }
            }

            // Lets settings-dependent children refresh for the new content.
            foreach (var image in GetComponentsInChildren<UpdateBySettings>())
            {
                image.CheckUpdate();
            }

            _pendingUpdates = 1;
            UpdateLayout();
        }

        private int _pendingUpdates = 0;

        // Update after new data
        private void UpdateLayout()
        {
            // Rebuilds the layout synchronously, so the new paragraphs have correct sizes within
            // this frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(this.transform as RectTransform);
            Canvas.ForceUpdateCanvases();
        }
    }
}
