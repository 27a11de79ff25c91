/*
 * Builds nicknames of two to four syllables in which each character of the inspector's vowel and
 * consonant strings is one letter, weighted by its position. The tables are built on the first
 * BuildNick call.
 */
using System.Linq;
using UnityEngine;

namespace Melnelin {
    [CreateAssetMenu(fileName = "NickGeneratorEnglish", menuName = "Data/NickGeneratorEnglish")]
    public class NickGeneratorEnglish : NickGenerator {
        [SerializeField]
        private string _vowelList;
        [SerializeField]
        private string _consonantList;

        private string[] _vowels;
        private float[] _vowelsFreq;
        private string[] _consonants;
        private float[] _consonantsFreq;

        private void BuildFreqTables() {
            BuildFreqTable(_vowelList.ToCharArray().Select(c => c.ToString()).ToArray(), out _vowels, out _vowelsFreq);
            BuildFreqTable(_consonantList.ToCharArray().Select(c => c.ToString()).ToArray(), out _consonants, out _consonantsFreq);
        }

        public override string BuildNick() {
            string nick = "";
            int syllableCount = UnityEngine.Random.Range(2, 5);
            if (_vowels == null || _vowels.Length == 0) {
                BuildFreqTables();
            }
            // Counts consecutive consonants so that no more than two run together; the count
            // carries across retries and resets only when a vowel is added.
            int consonantCount = 0;
            for (int tries = 0; tries < 10; tries++) {
                for (int syllable = 0; syllable < syllableCount; syllable++) {
                    // A consonant is added 80% of the time while under the limit, and a vowel 90%
                    // of the time, so a syllable can add nothing at all.
                    if (UnityEngine.Random.value < 0.8f && consonantCount < 2) {
                        nick += Utils.randomItem(_consonants, _consonantsFreq);
                        consonantCount++;
                    }
                    if (UnityEngine.Random.value < 0.9f) {
                        nick += Utils.randomItem(_vowels, _vowelsFreq);
                        consonantCount = 0;
                    }
                }
                // Retries append to the same nick until it passes two characters; after ten tries
                // a shorter nick is returned as it is.
                if (nick.Length > 2) {
                    break;
                }
            }
            if (nick.Length > 1) {
                nick = nick.Substring(0, 1).ToUpper() + nick.Substring(1);
            }
            return nick;
        }
    }
}
