/*
 * Builds nicknames of two to four syllables from comma-separated vowel and consonant lists set in
 * the inspector, so a single entry may be longer than one character. The frequency tables are
 * built on the first BuildNick call.
 */
using UnityEngine;

namespace Melnelin {
    [CreateAssetMenu(fileName = "NickGeneratorCzech", menuName = "Data/NickGeneratorCzech")]
    public class NickGeneratorCzech : NickGenerator {
        [SerializeField]
        private string _vowelList;
        [SerializeField]
        private string _consonantList;

        private string[] _vowels;
        private float[] _vowelsFreq;
        private string[] _consonants;
        private float[] _consonantsFreq;

        private void BuildFreqTables() {
            BuildFreqTable(_vowelList.Split(','), out _vowels, out _vowelsFreq);
            BuildFreqTable(_consonantList.Split(','), out _consonants, out _consonantsFreq);
        }

        public override string BuildNick() {
            string nick = "";
            // Random.Range with ints excludes the upper bound, which gives 2, 3 or 4 syllables.
            int syllableCount = UnityEngine.Random.Range(2, 5);
            if (_vowels == null || _vowels.Length == 0) {
                BuildFreqTables();
            }
            // Each retry appends to the existing nick instead of restarting, until the nick is
            // longer than two characters or ten tries have passed.
            for (int tries = 0; tries < 10; tries++) {
                for (int syllable = 0; syllable < syllableCount; syllable++) {
                    // Only the first pass can drop the leading consonant, with a 20% chance;
                    // retries always add one.
                    if (tries != 0 || UnityEngine.Random.value >= 0.2f) {
                        nick += Utils.randomItem(_consonants, _consonantsFreq);
                    }
                    nick += Utils.randomItem(_vowels, _vowelsFreq);
                    if (UnityEngine.Random.value < 0.5f) {
                        nick += Utils.randomItem(_consonants, _consonantsFreq);
                    }
                }
                if (nick.Length > 2) {
                    break;
                }
            }
            // Capitalises the first character when the nick has at least two.
            if (nick.Length > 1) {
                nick = nick.Substring(0, 1).ToUpper() + nick.Substring(1);
            }
            return nick;
        }
    }
}
