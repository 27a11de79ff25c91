/*
 * Drives the equip dock: each frame, Update shows or hides the keyboard slot set according to the
 * player's permissions and pushes the cached item into it when the two differ. UpdateEquippedItem
 * refreshes that cached item from the game state, and the next Update rebuilds the slot's item
 * view. OnSlotUsed and UseEquippedItem give feedback through DOTween bumps: a short 30-unit bump
 * on success, or a longer -50-unit shake when using the item fails.
 */
using DG.Tweening;
using UnityEngine;

namespace Melnelin
{
	public class UIEquip : MonoBehaviour
	{
		[SerializeField] private UIEquipSlots SlotsKeyboard;

		public Item EquippedItem => _item;

		public enum SlotPosition
		{
			Top = 0,
			Right = 1,
			Bottom = 2,
		}

		private UIEquipSlots _slots;

		private Item _item;

		private const float shakeSuccessOffset = 30;
		private const float shakeFailOffset = -50;

		private void Start()
		{
			this.SlotsKeyboard.gameObject.SetActive(false);
		}

		private void Update()
		{
			var allowed = Game.Player.IsEquipDockAllowed;
			if (this.SlotsKeyboard.gameObject.activeSelf != allowed)
			{
				this.SlotsKeyboard.gameObject.SetActive(allowed);
			}


			// _slots is only assigned here, so OnSlotUsed and UseEquippedItem depend on Update
			// having run at least once.
			_slots = SlotsKeyboard;
			if (_slots.Item != _item)
			{
				_slots.SetEquipped(_item);
			}

			if (allowed)
			{
				_slots.SlotDrones.SetActive(Game.Player.IsDronePagerAllowed);
				_slots.SlotEquip.SetActive(Game.Player.IsItemEquipped && Game.Player.IsItemEquipUseAllowed);
				_slots.SlotSpeeder.SetActive(Game.Player.IsScooterBeeperAllowed);
			}
		}

		public void UpdateEquippedItem()
		{
			// An empty or missing id leaves null, which makes the next Update clear the slot.
			Item equippedItem = null;
			var equipped = Game.State.EquippedItem;
			if (!string.IsNullOrEmpty(equipped))
			{
				equippedItem = Game.Player.GetItem(equipped);
			}
			_item = equippedItem;
		}

		public void OnSlotUsed(SlotPosition slotPosition)
		{
			switch (slotPosition)
			{
				case SlotPosition.Top:
					// DOKill(true) completes any running tween first, so repeated uses don't stack
					// offsets.
					_slots.SlotDronesIcon.DOKill(true);
					_slots.SlotDronesIcon.DOLocalMoveY(shakeSuccessOffset, 0.1f)
						.From().SetLoops(2, LoopType.Yoyo).SetRelative(true);
					break;
				case SlotPosition.Right:
					_slots.ItemUI.RectTransform.DOKill(true);
					_slots.ItemUI.RectTransform.DOLocalMoveX(shakeSuccessOffset, 0.1f)
						.From().SetLoops(2, LoopType.Yoyo).SetRelative(true);
					break;
				case SlotPosition.Bottom:
					_slots.SlotSpeederIcon.DOKill(true);
					_slots.SlotSpeederIcon.DOLocalMoveY(shakeSuccessOffset, 0.1f)
						.From().SetLoops(2, LoopType.Yoyo).SetRelative(true);
					break;
			}
		}

		public void UseEquippedItem()
		{
			if (_slots.ItemUI != null)
			{
				if (_slots.ItemUI.OnUsedEquipped())
				{
					this.OnSlotUsed(SlotPosition.Right);
				}
				else
				{
					_slots.ItemUI.RectTransform.DOKill(true);
					_slots.ItemUI.RectTransform.DOLocalMoveX(shakeFailOffset, 0.1f)
						.From().SetLoops(4, LoopType.Yoyo).SetRelative(true);
				}
			}
		}
	}
}
