/*
 * Gives an Image a sprite from Sprites, picked from the parent part's seed when there is one so
 * the same seed always shows the same sprite.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Melnelin
{
    public class FixRandomImage : MonoBehaviour
    {
        [SerializeField]
        Sprite[] Sprites;

        void Start()
        {
            FixPart part = GetComponentInParent<FixPart>();
            int index = 0;
            if (part != null)
            {
                // For example, seed 742 with 3 sprites selects index 1.
                index = part.randomSeed % Sprites.Length;
            }
            else
            {
                index = Random.Range(0, Sprites.Length);
            }
            GetComponent<Image>().sprite = Sprites[index];
        }
    }
}
