/*
 * Keeps a TextMeshPro label within the width it had at Start by squashing it horizontally. Each
 * LateUpdate compares the text, the font and the text-size setting with their last values. It
 * recomputes the scale only when one of them has changed.
 */
using TMPro;
using UnityEngine;

namespace Melnelin
{
    public class TextLimits : MonoBehaviour
    {
        [SerializeField]
        private bool OverflowSquash;

        private TMP_Text _textfield;
        private RectTransform _rectTransform;

        private string _lastText;
        private TMP_FontAsset _lastFont;
        private int _lastFontSize;

        private float _defaultWidth;
        private float _defaultScale;

        bool _isSquashed;

        // Start is called before the first frame update
        void Start()
        {
            _textfield = GetComponent<TMP_Text>();
            _rectTransform = (RectTransform)transform;
            // The width and x scale captured here are the baseline that all squashing is measured
            // against.
            _defaultWidth = _rectTransform.rect.width;
            _defaultScale = _rectTransform.localScale.x;
        }

        void LateUpdate()
        {
            CheckUpdate();
        }

        void CheckUpdate()
        {
            TMP_FontAsset font = _textfield.font;
            int size = Game.Settings.GetSettingInt(Settings.Id.TextSize);
            if (_textfield.text.Equals(_lastText) && _lastFont == font && _lastFontSize == size)
            {
                return;
            }
            
            DoUpdate();
        }

        public void DoUpdate()
        {
            TMP_FontAsset font = _textfield.font;
            int size = Game.Settings.GetSettingInt(Settings.Id.TextSize);

            _lastText = _textfield.text;
            _lastFont = font;
            _lastFontSize = size;

            float width = _textfield.GetPreferredValues().x;
            // Text is also squashed when it wraps onto more than one line, even if its preferred
            // width fits.
            bool squash = width > _defaultWidth || _textfield.textInfo.lineCount > 1; ;

            // While squashed, the scale is recomputed on every change, because the new text's
            // width differs. When leaving the squash, the default scale is restored once.
            if (_isSquashed != squash || squash)
            {
                _isSquashed = squash;

                Vector3 scale = _rectTransform.localScale;
                // For example, with a default width of 200 and a preferred width of 250, the x
                // scale becomes 0.8.
                scale.x = squash ? _defaultWidth / width : _defaultScale;
                _rectTransform.localScale = scale;
            }
        }
    }
}
