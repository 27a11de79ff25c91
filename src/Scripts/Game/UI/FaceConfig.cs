/*
 * Holds a base face sprite and named emotion sprites set in the inspector, with no logic.
 */
using UnityEngine;

namespace Melnelin
{
    public class FaceConfig : MonoBehaviour
    {
        [System.Serializable]
        public class Emotion
        {
            public string name;
            public Sprite sprite;
        }

        public Sprite sprite;
        public Emotion[] m_Emotions;
    }
}
