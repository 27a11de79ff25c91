/*
 * Holds the settings of a food puzzle, including its drop mark, drag container, localized titles,
 * colour and the containers in m_EatToComplete.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Melnelin
{
    public class FoodPuzzle : MonoBehaviour
    {
        public RectTransform m_DropMark;
        public bool m_AllowIntro = true;
        public RectTransform m_DragContainer;

        [Localized]
        public string m_Title;
        [Localized]
        public string m_SubTitle;
        public Color m_Color;

        public FoodContainer[] m_EatToComplete;
    }
}
