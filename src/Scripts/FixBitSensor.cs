/*
 * Randomises a sensor element once. The part's randomSeed picks an effect name, which is appended
 * to the tag in the first interaction of the bit's first state and to the hint word in its second
 * interaction. The matching colour tints the listed sprites.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


namespace Melnelin
{
    [RequireComponent(typeof(FixBit))]
    public class FixBitSensor : MonoBehaviour
    {
        [SerializeField]
        List<Image> coloredSprites;
        [SerializeField]
        List<Color> effectColors;
        [SerializeField]
        string[] effectNames;
        [SerializeField]
        string effectTag;

        private bool _inited;

        public void Init()
        {
            if (_inited)
            {
                return;
            }
            _inited = true;

            var bit = GetComponent<FixBit>();

            var part = GetComponentInParent<FixPart>();
            // effectColors is indexed by the same value. For example, effectTag "glow" with effect
            // "red" turns "#glow" into "#glowred".
            int rndColor = part.randomSeed % effectNames.Length;

            string effect = effectNames[rndColor];
            bit.m_States[0].interactions[0] = bit.m_States[0].interactions[0].Replace(
                    "#" + effectTag, "#" + effectTag + effect);
            bit.m_States[0].interactions[1] = bit.m_States[0].interactions[1].Replace(
                    "hint_" + effectTag, "hint_" + effectTag + effect);

            foreach (var spr in coloredSprites)
            {
                spr.color = effectColors[rndColor];
            }   
        }
    }
}
