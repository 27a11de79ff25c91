/*
 * Menu tab that renders the saved log as a list of pooled line objects. Each Show resets the tab's
 * position and rebuilds up to a fixed number of entries from the game state's log. Each entry has
 * its tags stripped, input placeholders and rich text applied, and is styled by its kind. The
 * scrollbar value is then reset to 0.
 */
using System;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Melnelin
{
    public class UILog : UIGameMenuTab
    {
        public UILogLine logLineTemplate;
        public VerticalLayoutGroup lineLayout;

        [SerializeField]
        private Scrollbar _scrollbar;

        private PoolGameObjects<UILogLine> lines;

        /// <summary>
        /// Upper limit on how many log entries are rendered per Show.
        /// </summary>
        private int lineDisplaySize = 150;
        private int lineCount;

        /// <summary>
        /// Zero or negative count of entries beyond the display limit; e.g. 200 entries give min(0,
        /// -200 + 150) = -50, while 100 entries give 0.
        /// </summary>
        private int topScrollLimit;

        /// <summary>
        /// Matches any angle-bracket tag, so only the markup is removed and the text between tags
        /// stays.
        /// </summary>
        private Regex StripTagsRe = new Regex(@"(<[^>]+>)");

        void Awake()
        {
            lines = new PoolGameObjects<UILogLine>(logLineTemplate);
        }

        public override void Show()
        {
            base.Show();

            // Clears any offset left on the tab's rect before the lines are laid out.
            this.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

            ShowLines();
            _scrollbar.value = 0f;
        }

        private void ShowLines()
        {
            // Every pooled line goes through hideAll before reuse; only the first range.Count
            // items are re-activated below.
            lines.hideAll();

            // Get lines
            lineCount = Game.State.log.Count;

            UILogLine item;
            SaveState.LogLine logLine;
            // Takes the first amount entries from index 0 and reverses them, so entries [a, b, c]
            // display as c, b, a; an empty log yields no lines.
            var start = 0;
            var amount = Mathf.Min(lineDisplaySize, lineCount);
            var range = Game.State.log.GetRange(start, amount);
            range.Reverse();

            for (int i = 0; i < range.Count; i++)
            {
                item = lines.getItem(i);
                logLine = range[i];

                item.gameObject.SetActive(true);
                item.characterName.text = logLine.Name;

                var lineText = logLine.Text;
                // Acronym tags are for filtering data, shouldn't be displayed.
                // Strip <acro ...>acronym</acro>, but keep the actual text.
                lineText = StripTagsRe.Replace(lineText, "");
                // These run after tag stripping, so tags produced by these steps are kept.
                lineText = UITooltips.ParseInputs(lineText, inputColor: UITooltips.InputColor);
                lineText = TextType.GetRichText(lineText);
                item.text.SetText(lineText);

                // Spoken is left-aligned upright and Status right-aligned italic; other kinds keep
                // whatever alignment and style the reused pooled item last had.
                switch (logLine.Kind)
                {
                    case SaveState.LogLineKind.Spoken:
                        {
                            item.text.alignment = TextAlignmentOptions.Left;
                            item.text.fontStyle &= ~FontStyles.Italic;
                            break;
                        }
                    case SaveState.LogLineKind.Status:
                        {
                            item.text.alignment = TextAlignmentOptions.Right;
                            item.text.fontStyle |= FontStyles.Italic;
                            break;
                        }
                    default:
                        break;
                }

                // Rebuilding each line now lets the layout group rebuilt below see its final
                // height in the same frame.
                LayoutRebuilder.ForceRebuildLayoutImmediate(item.rectTransform);
            }
            LayoutRebuilder.ForceRebuildLayoutImmediate(lineLayout.GetComponent<RectTransform>());

            // Calculate scroll limit
            topScrollLimit = Mathf.Min(0, -lineCount + lineDisplaySize);
        }
    }
}
