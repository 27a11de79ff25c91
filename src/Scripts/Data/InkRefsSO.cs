/*
 * ScriptableObject holding a list of Ink script text assets.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melnelin {
    [CreateAssetMenu(fileName = "InkRefs", menuName = "Data/InkRefs", order = 1)]
    public class InkRefsSO : ScriptableObject {
        public List<TextAsset> Inks;
    }
}
