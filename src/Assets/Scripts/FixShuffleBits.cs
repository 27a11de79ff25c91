/*
 * Rearranges the Bits among their own starting positions in an order derived from the parent
 * part's seed, so the same seed gives the same layout.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Melnelin
{
    public class FixShuffleBits : MonoBehaviour
    {
        [SerializeField]
        RectTransform[] Bits;

        void Start()
        {
            FixPart part = GetComponentInParent<FixPart>();
            List<Vector3> positions = new List<Vector3>(Bits.Length);
            for (int i = 0; i < Bits.Length; i++)
            {
                positions.Add(Bits[i].anchoredPosition);
            }

            int step = part.randomSeed;
            int stepDef = step;

            // random select available positions
            for (int i = 0; i < Bits.Length; i++)
            {
                // With seed 7 and 3 bits, the steps are 14, 21 and 28, giving indices 2, 1 and 0
                // into the shrinking list: bit 0 takes position 2, bit 1 position 1, bit 2
                // position 0. A seed of 0 leaves every bit in place.
                step = (step + stepDef) % 1000;
                int idx = step % positions.Count;
                Bits[i].anchoredPosition = positions[idx];
                positions.RemoveAt(idx);
            }
        }
    }

}
