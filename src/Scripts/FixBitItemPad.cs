/*
 * Shows an item placed on a puzzle element and reports whether it meets the element's item
 * condition m_Item. Placing an item, either as an Item or as a saved "id_variant" string, swaps
 * the sprites and toggles the valid and invalid indicator objects. GetBrokenCount lets FixBit
 * count a wrong item as a break.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


namespace Melnelin
{
    public class FixBitItemPad : MonoBehaviour
    {
        public string m_Item;

        [SerializeField]
        List<Image> _itemImages;
        [SerializeField]
        List<GameObject> _showValid;
        [SerializeField]
        public List<GameObject> _showInvalid;
        [SerializeField]
        List<Sprite> _specialItemSprites;

        Item m_CurrentItem;
        private bool _inited;

        /// <summary>
        /// Runs once. A sticker pad uses its part's randomSeed: below 250, it places a sticker
        /// whose variant is the seed modulo the variant count and sets its bit to the "item" state
        /// without saving. For example, seed 137 with 4 variants gives variant 1. Otherwise the pad
        /// is hidden.
        /// </summary>
        public void Init()
        {
            if (_inited)
            {
                return;
            }
            _inited = true;
            if (m_Item.Contains("sticker"))
            {
                var part = GetComponentInParent<Melnelin.FixPart>();
                if (part.randomSeed < 250)
                {
                    var itemData = Game.Data.GetItemData("sticker");
                    int randVariant = part.randomSeed % itemData.SpriteVariants.Count;
                    Item item = new Item(itemData.id, true);
                    item.variant = randVariant;
                    OnItemPlaced(item);
                    GetComponent<Melnelin.FixBit>().setState("item", false);

                }
                else
                {
                    gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Splits "id_variant" at '_', so "sticker_2" gives id "sticker" and variant 2. An id
        /// without '_' uses variant 0, and a non-integer second part throws.
        /// </summary>
        public void OnItemPlaced(string id)
        {
            int variant = 0;
            if (id.Contains("_"))
            {
                var arr = id.Split('_');
                id = arr[0];
                variant = int.Parse(arr[1]);
            }
            Item item = new Item(id, true);
            item.variant = variant;
            OnItemPlaced(item);
        }

        public void OnItemPlaced(Item item)
        {
            if (item != null)
            {
                // prefer a special sprite, fall back to the item's variant sprite
                Sprite sprite = null;
                if (_specialItemSprites != null && _specialItemSprites.Count > 0)
                {
                    sprite = _specialItemSprites.Find(x => x.name == item.id);
                }
                if (sprite == null)
                {
                    sprite = item.GetVariantSprite();
                }


                foreach (var itemImage in _itemImages)
                {
                    itemImage.sprite = sprite;
                    itemImage.SetNativeSize();
                }
            }

            // A null item clears the current item but leaves the sprites unchanged; the indicators
            // then follow IsItemValid for a null id.
            string id = null;
            m_CurrentItem = item;
            if (item != null)
            {
                id = item.id;
            }


            var valid = Melnelin.FixBit.IsItemValid(m_Item, id);
            Utils.SetListActive(_showValid, valid);
            Utils.SetListActive(_showInvalid, !valid);
        }

        public Item currentItem
        {
            get
            {
                return m_CurrentItem;
            }
        }


        /// <summary>
        /// An empty pad is never broken.
        /// </summary>
        public int GetBrokenCount()
        {
            if (m_CurrentItem != null)
            {
                if (!Melnelin.FixBit.IsItemValid(m_Item, m_CurrentItem.id))
                {
                    return 1;
                }
            }

            return 0;
        }
    }
}
