/*
 * Describes a draggable food object with its eating effects and links to containers, and caches
 * its RectTransform.
 */
using UnityEngine;
using FMODUnity;

namespace Melnelin
{
    public class FoodItem : MonoBehaviour
    {

        public ParticleSystem m_EatParticles;

        [EventRef]
        public string m_EatSound;
        public FoodItem m_AfterEatItem;
        public bool m_Consumable = true;
        public bool m_DestroyOnConsumed = true;
        /// <summary>
        /// FoodContainer.getCaption compares this with itself to tell whether the dragged food came
        /// from that container.
        /// </summary>
        public FoodContainer m_Container;
        public FoodContainer DroppableTo;

        RectTransform m_RectTransform;

        public void Awake()
        {
            m_RectTransform = GetComponent<RectTransform>();
        }

        /// <summary>
        /// Stays null until Awake has run.
        /// </summary>
        public RectTransform rectTransform
        {
            get { return m_RectTransform; }
        }

    }
}
