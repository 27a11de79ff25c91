/*
 * Generates a random nickname of one to four Hangul syllables. For each syllable, BuildNick draws
 * an initial consonant, a vowel and an optional final from weighted lists. HangulCombiner then
 * joins the three jamo into one precomposed syllable using the standard Unicode Hangul formula.
 * The three static lookup tables that give each jamo its position in that formula are built lazily
 * on the first HangulCombiner call and shared by all instances.
 */
using System.Collections.Generic;
using UnityEngine;
using Melnelin;

namespace Melnelin
{
    [CreateAssetMenu(fileName = "NickGeneratorKorean", menuName = "Data/NickGeneratorKorean")]
    public class NickGeneratorKorean : NickGenerator
    {
        static Dictionary<char, int> KorDictTop;
        static Dictionary<char, int> KorDictVwl;
        static Dictionary<char, int> KorDictBtm;

        public override string BuildNick()
        {
            string nick = "";
            // Integer Random.Range excludes its upper bound, so this yields 1 to 4 syllables.
            int syllables = Random.Range(1, 5);
            
            // Each symbol array is paired by position with the weight array after it, so both must
            // keep the same length and order. Every symbol must also exist in the matching KorDict
            // table, or HangulCombiner returns a space, a lone jamo or a syllable without a final
            // instead.
            string[] tops =
            {
                "ㅌ","ㅇ","ㄴ","ㅅ","ㅎ","ㄹ","ㄷ","ㅁ","ㅍ","ㄱ","ㅂ","ㅋ","ㅈ","ㅊ"
            };
            float[] topsProb =
            {
                .255f,.252f,.127f,.085f,.064f,.051f,.042f,.028f,.023f,.021f,.018f,.016f,.015f,.003f
            };

            string[] vowels =
            {
                "ㅔ","ㅏ","ㅣ","ㅜ","ㅡ","ㅗ","ㅐ","ㅓ","ㅕ"
            };
            float[] vowelsProb =
            {
                .37f,.189f,.127f,.095f,.076f,.064f,.064f,.009f,.006f
            };

            string[] vowelsComb =
            {
                "ㅞ","ㅘ","ㅖ","ㅝ","ㅟ","ㅚ","ㅑ","ㅠ","ㅛ","ㅢ"
            };
            float[] vowelsCombProb =
            {
                .313f,.158f,.111f,.106f,.079f,.059f,.058f,.041f,.039f,.036f
            };

            string[] btms =
            {
                "ㅅ","ㄴ","ㅇ","ㄹ","ㄱ","ㅁ","ㅂ"
            };
            float[] btmsProb =
            {
                .439f,.219f,.11f,.088f,.055f,.049f,.04f
            };

            // Records whether the previous syllable got a final consonant, which lowers the odds
            // of giving the next one a final.
            bool lastWasConsonant = false;

            for (int i = 0; i < syllables; i++)
            {
                char[] components = new char[3];

                components[0] = Utils.randomItem(tops, topsProb)[0];
                // About 97.4% of syllables get a simple vowel; the rest draw from the compound
                // vowel list.
                components[1] = (Random.value < .974f) ? Utils.randomItem(vowels, vowelsProb)[0] : Utils.randomItem(vowelsComb, vowelsCombProb)[0];
                // A final is added with 50% odds, or 10% right after a syllable that had one. A
                // space means no final and maps to index 0 in KorDictBtm.
                components[2] = (Random.value < (lastWasConsonant?.1f:.5f)) ? Utils.randomItem(btms, btmsProb)[0] : ' ';

                lastWasConsonant = (components[2] != ' ');
                nick += HangulCombiner(components[0], components[1], components[2]);
            }

            return nick;
        }

        static void KorDictInit()
        {
            KorDictTop = new Dictionary<char, int>() {
            { 'ㄱ', 0x00 },
            { 'ㄲ', 0x01 },
            { 'ㄴ', 0x02 },
            { 'ㄷ', 0x03 },
            { 'ㄸ', 0x04 },
            { 'ㄹ', 0x05 },
            { 'ㅁ', 0x06 },
            { 'ㅂ', 0x07 },
            { 'ㅃ', 0x08 },
            { 'ㅅ', 0x09 },
            { 'ㅆ', 0x0A },
            { 'ㅇ', 0x0B },
            { 'ㅈ', 0x0C },
            { 'ㅉ', 0x0D },
            { 'ㅊ', 0x0E },
            { 'ㅋ', 0x0F },
            { 'ㅌ', 0x10 },
            { 'ㅍ', 0x11 },
            { 'ㅎ', 0x12 }};

            KorDictVwl = new Dictionary<char, int>() {
            { 'ㅏ', 0x00 },
            { 'ㅐ', 0x01 },
            { 'ㅑ', 0x02 },
            { 'ㅒ', 0x03 },
            { 'ㅓ', 0x04 },
            { 'ㅔ', 0x05 },
            { 'ㅕ', 0x06 },
            { 'ㅖ', 0x07 },
            { 'ㅗ', 0x08 },
            { 'ㅘ', 0x09 },
            { 'ㅙ', 0x0A },
            { 'ㅚ', 0x0B },
            { 'ㅛ', 0x0C },
            { 'ㅜ', 0x0D },
            { 'ㅝ', 0x0E },
            { 'ㅞ', 0x0F },
            { 'ㅟ', 0x10 },
            { 'ㅠ', 0x11 },
            { 'ㅡ', 0x12 },
            { 'ㅢ', 0x13 },
            { 'ㅣ', 0x14 }};

            KorDictBtm = new Dictionary<char, int>() {
            { ' ', 0x00 },
            { 'ㄱ', 0x01 },
            { 'ㄲ', 0x02 },
            { 'ㄳ', 0x03 },
            { 'ㄴ', 0x04 },
            { 'ㄵ', 0x05 },
            { 'ㄶ', 0x06 },
            { 'ㄷ', 0x07 },
            { 'ㄹ', 0x08 },
            { 'ㄺ', 0x09 },
            { 'ㄻ', 0x0A },
            { 'ㄼ', 0x0B },
            { 'ㄽ', 0x0C },
            { 'ㄾ', 0x0D },
            { 'ㄿ', 0x0E },
            { 'ㅀ', 0x0F },
            { 'ㅁ', 0x10 },
            { 'ㅂ', 0x11 },
            { 'ㅄ', 0x12 },
            { 'ㅅ', 0x13 },
            { 'ㅆ', 0x14 },
            { 'ㅇ', 0x15 },
            { 'ㅈ', 0x16 },
            { 'ㅊ', 0x17 },
            { 'ㅋ', 0x18 },
            { 'ㅌ', 0x19 },
            { 'ㅍ', 0x1A },
            { 'ㅎ', 0x1B }};
        }

        /// <summary>
        /// Returns one precomposed syllable. A top that is not an initial consonant gives the vowel
        /// alone if it is a space, and a space otherwise. An unknown vowel gives the top jamo
        /// unchanged, and an unknown final is treated as none.
        /// </summary>
        static char HangulCombiner(char top, char vwl, char btm = ' ')
        {
            if (KorDictTop == null)
                KorDictInit();

            int TopIndex;
            if (!KorDictTop.TryGetValue(top, out TopIndex))
            {
                if (top == ' ')
                    return vwl;
                else
                    return ' ';
            }

            int VwlIndex;
            if (!KorDictVwl.TryGetValue(vwl, out VwlIndex))
                return top;

            int BtmIndex;
            if (!KorDictBtm.TryGetValue(btm, out BtmIndex))
                BtmIndex = 0;

            // Each initial spans 21 medials times 28 finals. Example: ㅌ (16), ㅔ (5) and no final
            // (0) give 16*588 + 5*28 + 0 + 0xAC00 = 53580, which is 0xD14C.
            int calc = (TopIndex * 21 * 28) + (VwlIndex * 28) + (BtmIndex + 0xAC00);
            return (char)calc;
        }
    }
}
