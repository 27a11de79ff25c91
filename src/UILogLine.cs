/*
 * References to one log row's labels and rect, set by UILog.
 */
using TMPro;
using UnityEngine;

namespace Melnelin
{
    public class UILogLine : MonoBehaviour
    {
        public TMP_Text characterName;
        public TMP_Text text;
        public RectTransform rectTransform;
    }
}
