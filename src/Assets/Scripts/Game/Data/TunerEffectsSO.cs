/*
 * Lists named tuner effects, each carrying a list of state names, on a ScriptableObject asset
 * created from the Data menu.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Melnelin
{
    [CreateAssetMenu(fileName = "TunerEffects", menuName = "Data/TunerEffects", order = 1)]
    public class TunerEffectsSO : ScriptableObject
    {
        [Serializable]
        public class TunerEffect
        {
            public string name;
            public List<string> states;
        }

        public List<TunerEffect> Effects;
    }
}
