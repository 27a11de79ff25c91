/*
 * Applies an integer game setting to this object. It can use the setting to choose a rect height,
 * font size or uniform scale from Values, or to choose a font for the current language.
 * CheckUpdate runs at Start and on every frame. It calls DoUpdate only when the setting index
 * changes, or, for font face, when the language changes. The components it needs are looked up
 * once, on the first check, based on Action.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI.Extensions;

namespace Melnelin
{
    public class UpdateBySettings : MonoBehaviour
    {
        public enum ActionKind
        {
            SetHeight,
            SetFontSize,
            SetScale,
            SetFontFace
        }

        [SerializeField]
        private Settings.Id SourceSetting;
        [SerializeField]
        private ActionKind Action;
        [SerializeField]
        private float[] Values;

        private RectTransform _rectTransform;
        private TMP_Text _TMPtext;
        private TMP_FontAsset _fontDefault;
        private HorizontalAlignmentOptions _alignmentDefault;
        private TextStrings.Language _lastLanguage;

        /// <summary>
        /// The starting value of -1 ensures the first check always applies the setting.
        /// </summary>
        private int _currentSettingIndex = -1;

        private bool _inited;

        void Start()
        {
            CheckUpdate();
        }

        void Update()
        {
            CheckUpdate();
        }

        /// <summary>
        /// The components are cached from Action only on the first CheckInit. So this must run
        /// before the first CheckUpdate for a different Action to have the components it needs.
        /// </summary>
        public void ApplySettings(Settings.Id sourceSetting, ActionKind action)
        {
            SourceSetting = sourceSetting;
            Action = action;
        }
        
        void CheckInit()
        {
            if (_inited)
            {
                return;
            }
            _inited = true;
            
            switch (Action)
            {
                case ActionKind.SetHeight:
                    _rectTransform = GetComponent<RectTransform>();
                    break;
                case ActionKind.SetFontSize:
                case ActionKind.SetFontFace:
                    _TMPtext = GetComponent<TMP_Text>();
                    // The font and alignment the text has at init are kept as the defaults that
                    // font-face switching returns to.
                    _fontDefault = _TMPtext.font;
                    _alignmentDefault = _TMPtext.horizontalAlignment;
                    break;
            }
        }

        public void CheckUpdate()
        {
            CheckInit();
            int index = Game.Settings.GetSettingInt(SourceSetting);

            bool update = _currentSettingIndex != index;
            if (Action == ActionKind.SetFontFace && _lastLanguage != TextStrings.CurrentLanguage)
            {
                _lastLanguage = TextStrings.CurrentLanguage;
                update = true;
            }

            if (update)
            {
                _currentSettingIndex = index;
                DoUpdate();
            }
        }

        private void DoUpdate()
        {
            float value = 0;
            // An index beyond the end of Values gives 0.
            if (Action != ActionKind.SetFontFace && Values.Length > _currentSettingIndex)
            {
                value = Values[_currentSettingIndex];
            }
            switch (Action)
            {
                case ActionKind.SetHeight:
                    Vector2 sd = _rectTransform.sizeDelta;
                    sd.y = value;
                    _rectTransform.sizeDelta = sd;
                    break;
                case ActionKind.SetFontSize:
                    _TMPtext.fontSize = value;
                    break;
                case ActionKind.SetScale:
                    transform.localScale = Vector3.one * value;
                    break;
                case ActionKind.SetFontFace:
                    TextStrings.Language currentLang = TextStrings.CurrentLanguage;
                    LanguageData l = Game.Text.GetLanguage(currentLang);
                    // For the font face, index 0 selects the pixel font and index 1 the dyslexic
                    // font.
                    TMP_FontAsset[] fonts =
                    {
                        l.fontPixel,
                        l.fontDyslexic
                    };
                    switch (currentLang)
                    {
                        case TextStrings.Language.English:
                        case TextStrings.Language.X_TEST:
                        case TextStrings.Language.XXXX:
                            // For these languages, the pixel choice is the label's own font from
                            // init, not the language's pixel font.
                            fonts[0] = _fontDefault;
                            break;
                    }

                    TMP_FontAsset font = fonts[_currentSettingIndex];
                    _TMPtext.isRightToLeftText = l.isRightToLeft;
                    _TMPtext.font = font;
                    // Right-to-left languages turn Left alignment into Right. All other
                    // alignments, and all left-to-right languages, keep the default captured at
                    // init.
                    HorizontalAlignmentOptions align = (l.isRightToLeft && _alignmentDefault == HorizontalAlignmentOptions.Left)
                        ? HorizontalAlignmentOptions.Right : _alignmentDefault;
                    _TMPtext.horizontalAlignment = align;
                    break;
            }
        }
    }
}
