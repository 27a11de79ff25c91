/*
 * Base for per-language random nickname generators: subclasses implement BuildNick and use
 * BuildFreqTable to weight their letters.
 */
using NaughtyAttributes;
using System.Collections.Generic;
using UnityEngine;

namespace Melnelin {
    [CreateAssetMenu(fileName = "NickGenerator", menuName = "Data/NickGenerator")]
    public abstract class NickGenerator : ScriptableObject {
        public abstract string BuildNick();

        /// <summary>
        /// Weights fall with list position: the first letter gets 1, the second 1/2 and the third
        /// 1/3, so the order of the source list sets how common each letter is.
        /// </summary>
        protected void BuildFreqTable(string[] letters, out string[] letterTable, out float[] freqTable) {
            letterTable = new string[letters.Length];
            freqTable = new float[letters.Length];
            for (int i = 0; i < letters.Length; i++) {
                letterTable[i] = letters[i];
                freqTable[i] = 1f / (i + 1);
            }
        }

        [Button("Generate Nicks", EButtonEnableMode.Always)]
        public void GenerateNames() {
            int count = 100;
            List<string> nicks = new List<string>();
            for (int i = 0; i < count; i++) {
                nicks.Add(this.BuildNick());
            }
            Debug.Log(string.Format("{0} generated {1} nicks.", this.name, count));
            System.IO.File.WriteAllLines(string.Format("{0}/{1}_{2}.txt", Application.persistentDataPath, this.name, count), nicks);
        }
    }
}
