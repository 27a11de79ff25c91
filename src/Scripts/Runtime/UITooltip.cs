/*
 * Keeps a text field showing an input-aware tooltip. The action field is either literal text or,
 * when a category is set, the key of a localized entry. Input tokens are resolved through
 * UITooltips.ParseInputs. Update rebuilds the text when the input device, the remap version or the
 * language changes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Melnelin
{
    public class UITooltip : MonoBehaviour
    {
        [TextArea]
        public string action;
        public TextStrings.Category stringCategory;

        private TMP_Text textfield;

        int _mapVersion = -1;
        private bool inputGamepad;
        private TextStrings.Entry _entry;
        private TextStrings.Language _lastLanguage;

        private void Start()
        {
            textfield = GetComponent<TMP_Text>();

            if (stringCategory != TextStrings.Category.UNDEFINED && !string.IsNullOrEmpty(action))
            {
                _entry = Game.Text.Get(action, stringCategory);
            }

            UpdateText();
        }

        void Update()
        {
            bool updateText = false;

            if (string.IsNullOrEmpty(action))
            {
                return;
            }

            if (GameInput.IsUsingGamepad != inputGamepad || _mapVersion != InputRemapper.MapVersion)
            {
                updateText = true;
            }

            // Language changes matter only for localized entries; literal text needs no rebuild.
            if (_entry != null && _lastLanguage != TextStrings.CurrentLanguage)
            {
                updateText = true;
            }

            if (updateText)
            {
                UpdateText();
            }
        }

        private void UpdateText()
        {
            // These cached values are what Update compares against to decide when to rebuild.
            _lastLanguage = TextStrings.CurrentLanguage;
            _mapVersion = InputRemapper.MapVersion;
            inputGamepad = GameInput.IsUsingGamepad;

            string str = action;
            if (_entry != null)
            {
                str = _entry.Get(TextStrings.Language.UNDEFINED);
            }
            str = UITooltips.ParseInputs(str, UITooltips.InputColor);
            // Turns literal backslash-n sequences from the source text into real line breaks.
            str = str.Replace("\\n", "\n");
            textfield.SetText(str);
        }
    }
}
