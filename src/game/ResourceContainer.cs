/*
 * Loot container that decides at Start how many items it will hold, but picks the items only on
 * first interaction, using the room's loot tier at that moment. When Refill is off, a touched
 * state is loaded at Start and saved after interaction, so an emptied container stays empty across
 * loads. A loot token stored for the current scene replaces looting with a story trigger.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melnelin
{
	public class ResourceContainer : Container, ISavable
	{
		public int m_Size = 1;

		public bool m_AllowEmpty;

		public bool Refill = true;

		[SerializeField]
		private bool AddAmbush = true;

		[SerializeField]
		private GameObject _fullActive;

		[SerializeField]
		private Sprite SkinTouched;

		[SerializeField]
		private bool _lootBeamOnly;

		public bool ShowSparkle;

		public int TierBonus;

		private GameObject Sparkle;

		private SpriteRenderer sprite;

		private bool touched;

		private float touchCooldown;

		private bool isFull;

		private int _itemCount;

		private string _lootToken;

		public string LootToken => _lootToken;

		public bool IsFull => isFull;

		private void Start()
		{
			sprite = GetComponent<SpriteRenderer>();
			// Items preset on the container count as full and skip the random count.
			isFull = Items.Count > 0;
			if (!Refill)
			{
				Game.State.TryLoad(this, null, false);
			}
			if (Items.Count == 0 && !touched)
			{
				// Random.Range with ints excludes the maximum, so an m_Size of 3 yields 1 to 3
				// items, or 0 to 3 when empty is allowed.
				_itemCount = Random.Range(m_AllowEmpty ? 0 : 1, m_Size + 1);
				isFull = _itemCount > 0;
			}
			_lootToken = "loot" + Game.CurrentRoom.gameObject.scene.name + "Trigger";
			UpdateSkin();
		}

		public override void Interact()
		{
			// While the scene's loot token is set, interacting only fires the stored trigger and
			// leaves the contents alone.
			if (Game.State.HasToken(_lootToken))
			{
				Game.Trigger(Game.State.GetToken(_lootToken));
			}
			else
			{
				if (_lootBeamOnly && !Game.Player.IsDriving)
				{
					Debug.Log("Loot skipped, lootbeam only.");
					return;
				}
				// Items are generated only once, while the container is still marked full and has
				// no items yet.
				if (isFull && (Items == null || Items.Count == 0))
				{
					FillItems();
				}
				isFull = false;
				base.Interact();
				// Stops the sparkle from reappearing for 15 seconds.
				touchCooldown = 15f;
				if (Sparkle != null)
				{
					Object.Destroy(Sparkle);
				}
				touched = true;
				if (!Refill)
				{
					Game.State.Save(this, null, false, false);
				}
				UpdateSkin();
			}
		}

		private void FillItems()
		{
			Items = new List<string>();
			int dropTier = Game.RoomList.LootTier + TierBonus;
			for (int i = 0; i < _itemCount; i++)
			{
				addItem(dropTier);
			}
		}

		protected override void OnEmptied()
		{
			if (AddAmbush)
			{
				bool isEnabled = Game.Ambushes.IsAmbushEnabled();
				Game.Ambushes.AddLoot(isEnabled);
			}
		}

		private void addItem(int dropTier)
		{
			// A tier without a drop adds nothing, so the container can end up with fewer items
			// than its rolled count.
			GameData.Item dropByTier = Game.Data.GetDropByTier(dropTier, null);
			if (dropByTier != null)
			{
				Items.Add(dropByTier.id);
			}
		}

		private void Update()
		{
			if (touchCooldown > 0f)
			{
				touchCooldown = Mathf.MoveTowards(touchCooldown, 0f, Time.deltaTime);
			}
			// The exact comparison with zero works because MoveTowards lands on zero. Once a
			// despawned sparkle is destroyed, Unity's null check lets a new one spawn on an
			// untouched container.
			if (ShowSparkle && touchCooldown == 0f && isFull && Game.Camera.IsOnScreen(base.transform.position, 0f) && !touched && Sparkle == null)
			{
				Sparkle = Utils.duplicate(Game.IconData.m_ItemSparklePrefab, base.transform, false);
				Sparkle.transform.position = base.transform.position;
				Despawner despawner = Sparkle.AddComponent<Despawner>();
				despawner.m_DespawnDelay = 5f;
			}
		}

		private void UpdateSkin()
		{
			if (sprite != null)
			{
				sprite.color = Utils.LerpColorAlpha(sprite.color, touched ? 0.3f : 1f, 1f);
			}
			if (_fullActive != null)
			{
				_fullActive.SetActive(isFull);
			}
			if (SkinTouched != null && touched)
			{
				SpriteRenderer childSprite = GetComponentInChildren<SpriteRenderer>();
				if (childSprite != null)
				{
					childSprite.sprite = SkinTouched;
				}
			}
		}

		/// <summary>
		/// Saving happens only after interaction, so this fixed marker is all that is needed to
		/// restore the touched state.
		/// </summary>
		public string GetSaveData(Transform parent)
		{
			return "touched";
		}

		public void LoadData(string data, Transform parent)
		{
			if (data.Contains("touched"))
			{
				touched = true;
				isFull = false;
				Disable();
			}
		}
	}
}
