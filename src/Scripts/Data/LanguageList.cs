/*
 * ScriptableObject listing the available LanguageData assets.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using NaughtyAttributes;

namespace Melnelin {
    [CreateAssetMenu(fileName = "LanguageList", menuName = "Data/LanguageList")]
    public class LanguageList : ScriptableObject {
        public List<LanguageData> languages;
    }
}
