/*
 * Holds the HUD slot objects and owns the one ItemUI shown for the equipped item. SetEquipped
 * destroys the current view when the item changes and, for a non-null item, creates a
 * non-interactive, highlighted view under the container, so passing null clears both.
 */
using UnityEngine;

namespace Melnelin
{
	public class UIEquipSlots : MonoBehaviour
	{
		public GameObject SlotSpeeder;
		public RectTransform SlotSpeederIcon;
		public GameObject SlotEquip;
		[SerializeField] private GameObject EquipItemContainer;
		public GameObject SlotDrones;
		public RectTransform SlotDronesIcon;

		private ItemUI _itemUI;
		private Item _item;

		public ItemUI ItemUI => _itemUI;
		public Item Item => _item;

		public void SetEquipped(Item item)
		{
			if (_itemUI != null && _item != item)
			{
				_itemUI.gameObject.SetActive(false);
				Destroy(_itemUI.gameObject);
				_itemUI = null;
				_item = null;
			}

			if (item != null)
			{
				_itemUI = ItemUI.Create(item, EquipItemContainer.transform);
				_itemUI.SetInteractive(false);
				_itemUI.SetForcedHighlight(true, true);
				_item = item;
			}
		}
	}
}
