/*
 * Runs the full-screen inventory: horizontally scrolling item decks, an item carried by the
 * cursor, and a "use area" at the top screen edge where dropping that item selects, uses or equips
 * it. Show reads the hint texts, parses an optional selection filter and starts
 * TransitionCoroutine, which rebuilds the decks and plays the show animation; Hide plays the hide
 * animation through the same coroutine. Each frame Update moves the deck container toward
 * _currentDeckIndex, shows control hints, and pages decks from buttons or from the cursor resting
 * at a side edge. The decks, HoldingItem, selectItemFilter and the deck indices are shared by
 * these methods, and IsItemUntouchable decides which items the active filter lets the player take.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace Melnelin
{
	public class UIInventory : MonoBehaviour
	{
		public bool TransitionInProgress => this._transitionInProgress;

		public bool Visible { get; private set; }

		public Item HoldingItem { get; set; }

		private UIItemDeck CurrentDeck
		{
			get
			{
				// Deck indices run from _leftmostDeckIndex upward, so subtracting it gives the
				// list position; with 3 decks (leftmost -1) and current index 0 this returns
				// _decks[1]. The index must lie within the built range or this throws.
				return this._decks[this._currentDeckIndex - this._leftmostDeckIndex];
			}
		}

		private void Awake()
		{
			// The template is hidden so that only its duplicates made in ShowDecks appear; the
			// content stays hidden until the first transition turns it on.
			this.deckTemplate.gameObject.SetActive(false);
			this.Content.SetActive(false);
		}

		private void Start()
		{
			Game.Director.OnTokenSet += this.OnTokenSet;
		}

		/// <summary>
		/// A "inventoryForceOpen" token opens the inventory with no filter or callbacks;
		/// "inventoryDeck" moves to the deck stored in that state token. int.Parse throws if the
		/// stored value is not an integer.
		/// </summary>
		private void OnTokenSet(string tokenName)
		{
			if (tokenName != null)
			{
				if (tokenName != "inventoryForceOpen")
				{
					if (tokenName != "inventoryDeck")
					{
						return;
					}
					this._currentDeckIndex = int.Parse(Game.State.GetToken("inventoryDeck"));
					return;
				}
				else
				{
					this.Show(null, null, false, null);
				}
			}
		}

		public void Show(string selectItem = null, Action<Item> onItemSelected = null, bool confiscating = false, Action onManualClosed = null)
		{
			// When the repair or food screen is open, the carried item is kept so it can be handed
			// to that screen.
			if (!this.UnderActive)
			{
				this.HoldingItem = null;
			}
			this.OnItemSelected = onItemSelected;
			this.OnManualClosed = onManualClosed;
			this._useCaption = string.Empty;
			// The hint texts are re-read from the text table on every Show; the "_INPUT_" markers
			// are appended to them.
			this._hintSupply = T.Fn("fn_inventory_supply_hint") + " _INPUT_Supply_";
			this._hintPickup = T.Fn("fn_inventory_pickup_hint") + " _INPUT_Action_";
			this._hintPutdown = T.Fn("fn_inventory_putdown_hint") + " _INPUT_Action_";
			this._hintClose = T.Fn("fn_inventory_close_hint") + " _INPUT_Inventory_";
			this._hintItemNotidentified = T.Fn("fn_inventory_item_notidentified");
			this._hintItemEquip = T.Fn("fn_inventory_item_equip");
			this._hintItemSelect = T.Fn("fn_inventory_item_select");
			this._hintItemUse = T.Fn("fn_inventory_item_use");
			// The greedy first group makes the split happen at the last colon: "caption:#tag"
			// gives filter "#tag" and caption "caption". If no colon is present, the filter and
			// caption are not changed here.
			Regex regex = new Regex("(.*):([^:]+)$");
			if (string.IsNullOrEmpty(selectItem))
			{
				this.selectItemFilter = null;
			}
			else if (regex.IsMatch(selectItem))
			{
				Match match = regex.Match(selectItem);
				this.selectItemFilter = match.Groups[2].Value;
				this._useCaption = match.Groups[1].Value;
				// A caption containing an underscore is treated as a text key and is replaced by
				// its translation when the lookup finds an entry.
				if (this._useCaption.Contains("_"))
				{
					TextStrings.Entry entry = Game.Text.Get(this._useCaption, TextStrings.Category.UNDEFINED, true);
					if (entry != null)
					{
						this._useCaption = entry.Get(TextStrings.Language.UNDEFINED, false);
					}
				}
			}
			this.TractorBeamShimmer.SetActive(confiscating);
			this.TractorBeamItem.SetActive(false);
			this._piratesHelp = Game.State.HasToken("piratesHelp");
			this.UseAreaAnimation.gameObject.SetActive(false);
			Game.UI.SceneHUD.ClearZone();
			this.UpdateUseArea();
			Game.Audio.PlaySound("items/lifting_a_bag", null);
			base.StartCoroutine(this.TransitionCoroutine(true, confiscating));
			this._leftEdgePageBlocked = false;
			this._rightEdgePageBlocked = false;
		}

		public ItemUI CreateItem(Item item, Transform itemContainer)
		{
			Vector2 sizeDelta = this.m_Container.sizeDelta;
			ItemUI itemUI = ItemUI.Create(item, itemContainer);
			itemUI.name = "item_" + item.id;
			// A position of exactly (0,0) counts as unplaced. The item gets a random spot within
			// half the container size on each axis, written back to the item so it stays there
			// later.
			if (item.x == 0f && item.y == 0f)
			{
				item.x = UnityEngine.Random.Range(-0.5f, 0.5f) * sizeDelta.x;
				item.y = UnityEngine.Random.Range(-0.5f, 0.5f) * sizeDelta.y;
			}
			itemUI.RectTransform.anchoredPosition = new Vector2(item.x, item.y);
			itemUI.Selectable.onClicked = new GuiSelectable.DelegateOnAction(this.OnItemClicked);
			string text = item.GetCaption().ToUpper();
			if (!item.IsMissingIdentification())
			{
				text = text + "\n" + item.data.FullCaption;
			}
			itemUI.Selectable.m_Caption = text;
			if (!item.data.IsMissingIdentification())
			{
				return itemUI;
			}
			// While a selection filter is active and the repair screen is closed, unidentified
			// items keep their normal look.
			if (!string.IsNullOrEmpty(this.selectItemFilter) && !Game.UI.Fix.Visible)
			{
				return itemUI;
			}
			itemUI.SetUnidentified();
			return itemUI;
		}

		private void ClearAllDecks()
		{
			foreach (UIItemDeck deck in this._decks)
			{
				deck.gameObject.SetActive(false);
				UnityEngine.Object.Destroy(deck.gameObject);
			}
			this._decks.Clear();
		}

		private void ShowDecks()
		{
			this.ClearAllDecks();
			int decks = 1;
			if (Game.State.HasToken("inventoryDecks"))
			{
				decks = int.Parse(Game.State.GetToken("inventoryDecks"));
			}
			this._leftmostDeckIndex = 0;
			if (decks > 0)
			{
				// Centres the decks on index 0: 3 decks gives ceil(-1.5) = -1, so indices -1, 0,
				// 1; 4 decks gives -2, so indices -2 to 1. With 0 decks nothing is built.
				this._leftmostDeckIndex = Mathf.CeilToInt(-decks * 0.5f);
			}
			for (int i = 0; i < decks; i++)
			{
				UIItemDeck deck = Utils.duplicate(this.deckTemplate.gameObject, this.deckContainer, false).GetComponent<UIItemDeck>();
				deck.name = string.Format("Deck_{0}", i + this._leftmostDeckIndex);
				this._decks.Add(deck);
				((RectTransform)deck.transform).anchoredPosition = (this._leftmostDeckIndex + i) * this.DeckStride * Vector2.right;
				deck.IsItemUntouchableCallback = new UIItemDeck.IsItemUntouchableDelegate(this.IsItemUntouchable);
				deck.ShowItems(i + this._leftmostDeckIndex);
			}
			// The drop area is offered only while an item is carried.
			this.DropArea.gameObject.SetActive(this.HoldingItem != null);
		}

		public void OnItemClicked(GuiSelectable selectable)
		{
			this.CurrentDeck.OnItemClicked(selectable);
		}

		public void PickupItem(string itemID)
		{
			this.CurrentDeck.PickupItem(itemID);
		}

		/// <summary>
		/// Only sets the target index; UpdateDeckScroll then scrolls there and nothing here checks
		/// the range.
		/// </summary>
		public void ShowDeckContainingItem(Item item)
		{
			this._currentDeckIndex = item.deck;
		}

		public bool IsScrollingDecks()
		{
			// Deck 1 is in view when the container x is -780. Any gap over 0.1 counts as still
			// scrolling.
			float target = -this._currentDeckIndex * this.DeckStride;
			return Mathf.Abs(this.deckContainer.anchoredPosition.x - target) > 0.1f;
		}

		/// <summary>
		/// Pulls the item's UI toward (0,400), on top of its siblings, with the tractor-beam effect
		/// following it. It returns true once within 5 units, and also when no visible UI exists
		/// for the item, so a caller looping until true will not wait forever.
		/// </summary>
		public bool ItemMoveTowardsTop(Item item, float delta)
		{
			ItemUI itemUI = this.CurrentDeck.Items.Find((ItemUI x) => x.gameObject.activeSelf && x.Data == item);
			if (itemUI == null)
			{
				return true;
			}
			if (itemUI.RectTransform == null)
			{
				return true;
			}
			itemUI.transform.SetAsLastSibling();
			Vector2 top = new Vector2(0f, 400f);
			itemUI.RectTransform.anchoredPosition = Vector2.MoveTowards(itemUI.RectTransform.anchoredPosition, top, delta);
			itemUI.ShadowVisible = false;
			if (!this.TractorBeamItem.activeSelf)
			{
				this.TractorBeamItem.SetActive(true);
			}
			this.TractorBeamItem.transform.position = itemUI.transform.position;
			return Vector2.Distance(itemUI.RectTransform.anchoredPosition, top) < 5f;
		}

		private void UpdateDeckScroll()
		{
			float target = -this._currentDeckIndex * this.DeckStride;
			Vector2 anchoredPosition = this.deckContainer.anchoredPosition;
			// Moves at five strides per second, so moving one deck takes 0.2 seconds.
			anchoredPosition.x = Mathf.MoveTowards(anchoredPosition.x, target, Time.deltaTime * this.DeckStride * 5f);
			this.deckContainer.anchoredPosition = anchoredPosition;
		}

		private void UpdateScrollTooltips()
		{
			bool controlsFree = !Game.Director.IsSequenceRunning && Game.Player.ControlsEnabled && !Game.UI.Message.Visible;
			bool canScrollLeft = controlsFree && this._currentDeckIndex > this._leftmostDeckIndex;
			bool canScrollRight = controlsFree && this._currentDeckIndex < this._leftmostDeckIndex + this._decks.Count - 1;
			this.scrollTooltipLeft.SetActive(canScrollLeft);
			this.scrollTooltipRight.SetActive(canScrollRight);
		}

		private void Update()
		{
			if (this.Visible)
			{
				this.UpdateDeckScroll();
				this.UpdateScrollTooltips();
			}
			// Scrolling and tooltips still update during transitions, but input is ignored while
			// hidden, while controls are disabled, during a director sequence or while a message
			// is shown.
			if (!this.Visible || !Game.Player.ControlsEnabled || Game.Director.IsSequenceRunning || Game.UI.Message.Visible)
			{
				return;
			}
			this.UpdateUseArea();
			if (this.Visible)
			{
				// Calling for supplies needs the "piratesHelp" token read at Show and empty hands
				// outside the repair and food screens.
				if (this._piratesHelp && !this.UnderActive && this.HoldingItem == null)
				{
					Game.UI.Captions.AddControlHint(this._hintSupply);
					if (GameInput.GetButtonDown("Supply"))
					{
						this.CallSupply(0);
					}
				}
				if (Game.UI.Cursor.HoveredGameObject != null && this.CurrentDeck.Items.Exists((ItemUI x) => x.gameObject == Game.UI.Cursor.HoveredGameObject))
				{
					Game.UI.Captions.AddControlHint(this._hintPickup);
				}
				else if (this.HoldingItem != null)
				{
					Game.UI.Captions.AddControlHint(this._hintPutdown);
				}
				if (GameInput.GetButtonDown("TabPrevious"))
				{
					this.StepDeck(-1);
				}
				if (GameInput.GetButtonDown("TabNext"))
				{
					this.StepDeck(1);
				}
			}
			Game.UI.Cursor.HandOrItem = true;
			bool atTopEdge = false;
			bool atLeftEdge = false;
			bool atRightEdge = false;
			float edgeMargin = 10f;
			// Edge checks only run while an item is carried and no transition is running. Screen y
			// grows upward, so a y within 10 pixels of the screen height is the top edge.
			if (this.HoldingItem != null && !this.TransitionInProgress)
			{
				if (Game.UI.Cursor.ScreenPosition.y > Screen.height - edgeMargin)
				{
					atTopEdge = true;
				}
				if (Game.UI.Cursor.ScreenPosition.x < edgeMargin)
				{
					atLeftEdge = true;
				}
				if (Game.UI.Cursor.ScreenPosition.x > Screen.width - edgeMargin)
				{
					atRightEdge = true;
				}
			}
			bool closed = false;
			// After each edge page turn, that side is blocked for 0.5 seconds, so a cursor resting
			// at the edge turns one page per half second instead of one per frame.
			if (atLeftEdge && !this._leftEdgePageBlocked)
			{
				this._leftEdgePageBlocked = true;
				base.StartCoroutine(this.DelayedCall(delegate()
				{
					this._leftEdgePageBlocked = false;
				}, 0.5f));
				this.StepDeck(-1);
			}
			if (atRightEdge && !this._rightEdgePageBlocked)
			{
				this._rightEdgePageBlocked = true;
				base.StartCoroutine(this.DelayedCall(delegate()
				{
					this._rightEdgePageBlocked = false;
				}, 0.5f));
				this.StepDeck(1);
			}
			if (atTopEdge && !Game.Director.IsSequenceRunning && !this.TransitionInProgress && !closed && this.Visible)
			{
				// An unidentified item cannot go to the repair or food screen. The cursor is moved
				// halfway down the screen so it leaves the top edge and the event does not fire
				// again on the next frame.
				if (this.UnderActive && this.HoldingItem.IsMissingIdentification())
				{
					Vector2 screenPosition = Game.UI.Cursor.ScreenPosition;
					screenPosition.y /= 2f;
					Game.UI.Cursor.SetScreenPosition(screenPosition);
					Game.Trigger("try_use_unidentified", null, false, null, null);
				}
				else if (this.UnderActive || this.IsHoldingSelectedItem())
				{
					// The selection callback runs before Hide, while HoldingItem is still set.
					if (this.IsHoldingSelectedItem() && this.OnItemSelected != null)
					{
						this.OnItemSelected(this.HoldingItem);
					}
					closed = true;
					this.Hide();
				}
				else if (this.IsHoldingUsableItem() && this.OnItemSelected == null)
				{
					Game.Player.UseItem(this.HoldingItem);
					closed = true;
					this.Hide();
				}
				else if (this.IsHoldingEquipableItem() && this.OnItemSelected == null)
				{
					Game.Player.EquipItem(this.HoldingItem);
					// An optional state token names a trigger that fires after any equip.
					if (Game.State.HasToken(UIInventory.TriggerEquippedItemToken))
					{
						Game.Trigger(Game.State.GetToken(UIInventory.TriggerEquippedItemToken), null, false, null, null);
					}
					closed = true;
					this.Hide();
				}
			}
			// Nothing more is handled once the inventory has closed this frame or is
			// mid-transition.
			if (this.TransitionInProgress || closed || !this.Visible)
			{
				return;
			}
			if (this.HoldingItem == null || this.UnderActive)
			{
				Game.UI.Captions.AddControlHint(this._hintClose);
			}
			if (!GameInput.GetButtonDown("UI Screen Close") && !GameInput.GetButtonDown("Inventory"))
			{
				return;
			}
			// The close buttons always work under the repair or food screen except when carrying
			// an unidentified item. Elsewhere they only work with empty hands, so a carried item
			// must be put down first.
			if (this.UnderActive)
			{
				if (this.HoldingItem != null && this.HoldingItem.IsMissingIdentification())
				{
					Game.Trigger("try_use_unidentified", null, false, null, null);
					return;
				}
				closed = true;
				this.Hide();
				if (this.OnManualClosed != null)
				{
					this.OnManualClosed();
				}
			}
			else if (this.HoldingItem == null)
			{
				closed = true;
				this.Hide();
				if (this.OnManualClosed != null)
				{
					this.OnManualClosed();
				}
			}
		}

		private IEnumerator DelayedCall(Action action, float delay)
		{
			yield return new WaitForSeconds(delay);
			action();
			yield break;
		}

		public void Hide()
		{
			// Under the repair or food screen the carried item stays on the cursor, highlighted,
			// for that screen to receive; otherwise it is removed from the cursor.
			if (Game.UI.Cursor.HoldingItemUI != null)
			{
				if (this.UnderActive)
				{
					Game.UI.Cursor.HoldingItemUI.SetSpriteOffset();
					Game.UI.Cursor.HoldingItemUI.SetForcedHighlight(true, false);
				}
				else
				{
					Game.UI.Cursor.ClearHoldingItem();
				}
			}
			Game.Audio.PlaySound("player/stand_up", null);
			// Closing reuses the transition coroutine with show false; Visible drops to false only
			// after its 0.3 s delay.
			base.StartCoroutine(this.TransitionCoroutine(false, false));
		}

		private void UpdateUseArea()
		{
			// Label priority is selection mode, then the repair or food screen, then usable, then
			// equipable. When none of these applies, SetEdgeLabel is not called at all.
			bool selecting = this.Visible && !string.IsNullOrEmpty(this.selectItemFilter);
			bool holdingUsable = this.IsHoldingUsableItem();
			bool holdingEquipable = this.IsHoldingEquipableItem();
			EdgeLabelType type = EdgeLabelType.None;
			string text = this._useCaption;
			if (holdingUsable || selecting || this.UnderActive || holdingEquipable)
			{
				type = EdgeLabelType.Caption;
				if (selecting)
				{
					// In selection mode with empty hands, the label keeps the Caption type and the
					// caption parsed in Show.
					if (this.HoldingItem != null)
					{
						if (this.IsHoldingSelectedItem())
						{
							type = EdgeLabelType.Insert;
						}
						else
						{
							type = EdgeLabelType.Invalid;
						}
					}
				}
				else if (this.UnderActive)
				{
					if (this.HoldingItem != null && this.HoldingItem.IsMissingIdentification())
					{
						type = EdgeLabelType.Invalid;
						text = this._hintItemNotidentified;
					}
					else if (this.HoldingItem != null)
					{
						type = EdgeLabelType.Insert;
						text = this._hintItemEquip.Replace("_ITEM_", this.HoldingItem.data.Caption.ToUpper());
					}
					else
					{
						text = this._hintItemSelect;
					}
				}
				else if (holdingUsable)
				{
					text = this._hintItemUse.Replace("_ITEM_", this.HoldingItem.data.Caption.ToUpper());
					type = EdgeLabelType.Insert;
				}
				else if (holdingEquipable)
				{
					text = this._hintItemEquip.Replace("_ITEM_", this.HoldingItem.data.Caption.ToUpper());
					type = EdgeLabelType.Insert;
				}
				Game.UI.Captions.SetEdgeLabel(text, type);
			}
		}

		/// <summary>
		/// Returns false when the active filter lets the player take the item. With no filter every
		/// item can be taken.
		/// </summary>
		private bool IsItemUntouchable(Item item)
		{
			if (string.IsNullOrEmpty(this.selectItemFilter))
			{
				return false;
			}
			// For "TRADE" and "DONATE" a non-quest item with positive drop tier qualifies. Once
			// the trade-basics token is set, only tier 1 still passes here, and higher tiers fall
			// through to the later checks.
			if ((this.selectItemFilter == "TRADE" || this.selectItemFilter == "DONATE") && item.data.DropTier > 0 && !item.data.IsQuest && (!Game.State.HasToken(Trader.TokenTradeBasics) || item.data.DropTier <= 1))
			{
				return false;
			}
			// The filter matches an exact item id, "*" for anything, "TX" for non-quest items with
			// positive drop tier, or "NONIDENTIFIED" for unidentified items.
			if (item.id == this.selectItemFilter || this.selectItemFilter == "*" || ((this.selectItemFilter == "TX" && item.data.DropTier > 0 && !item.data.IsQuest) || (this.selectItemFilter == "NONIDENTIFIED" && item.IsMissingIdentification())))
			{
				return false;
			}
			if (string.IsNullOrEmpty(this.selectItemFilter) || !this.selectItemFilter.StartsWith("#"))
			{
				return true;
			}
			// A tag filter such as "#a,#b" requires every listed tag. The first character of each
			// comma piece is stripped, so each piece needs its own '#'.
			string[] tags = this.selectItemFilter.Split(new char[]
			{
				','
			});
			for (int i = 0; i < tags.Length; i++)
			{
				if (!item.HasTag(tags[i].Substring(1)))
				{
					return true;
				}
			}
			return false;
		}

		private bool IsHoldingSelectedItem()
		{
			return this.HoldingItem != null && !string.IsNullOrEmpty(this.selectItemFilter) && !this.IsItemUntouchable(this.HoldingItem);
		}

		private bool IsHoldingUsableItem()
		{
			// Direct use is offered only outside the repair and food screens and only when no
			// selection filter is active.
			return !this.UnderActive && ((this.HoldingItem != null && this.HoldingItem.IsUsable()) && string.IsNullOrEmpty(this.selectItemFilter));
		}

		private bool IsHoldingEquipableItem()
		{
			return this.HoldingItem != null && this.HoldingItem.IsEquipable();
		}

		public void OnDropClicked()
		{
			this.OnItemDropped();
		}

		public void OnItemDropped()
		{
			this.CurrentDeck.OnItemDropped();
		}

		public void SetAllItemsInteractive(bool interactive, bool allowDrop)
		{
			this.CurrentDeck.SetAllItemsInteractive(interactive);
			this.DropArea.gameObject.SetActive(allowDrop);
		}

		/// <summary>
		/// A step of 0 only clamps the current index. When the cursor holds nothing, items become
		/// interactive again and the drop area is hidden through the shared inventory instance.
		/// </summary>
		public void StepDeck(int step = 0)
		{
			this._currentDeckIndex += step;
			this._currentDeckIndex = Mathf.Clamp(this._currentDeckIndex, this._leftmostDeckIndex, this._leftmostDeckIndex + this._decks.Count - 1);
			if (Game.UI.Cursor.HoldingItemUI == null)
			{
				Game.UI.Inventory.SetAllItemsInteractive(true, false);
			}
		}

		private bool UnderActive
		{
			get
			{
				return Game.UI.Fix.Visible || Game.UI.Food.Visible;
			}
		}

		/// <summary>
		/// Visible is set to true even while hiding, so Update keeps scrolling during the
		/// animation. Controls are locked for 0.3 s and then restored to the value captured at the
		/// start, and only then does Visible take its final value.
		/// </summary>
		private IEnumerator TransitionCoroutine(bool show, bool confiscating = false)
		{
			if (!this.UnderActive)
			{
				this.HoldingItem = null;
			}
			bool controlsOriginal = Game.Player.ControlsEnabled;
			Game.Player.ControlsEnabled = false;
			this.Visible = true;
			this._transitionInProgress = true;
			this.Content.SetActive(true);
			this.ContentAnimation.Play(show ? this.ContentAnimationShow.name : this.ContentAnimationHide.name);
			if (show)
			{
				// Decks are destroyed and rebuilt on every show, so item positions and deck count
				// reflect the current state.
				this.ShowDecks();
				if (confiscating)
				{
					// When items are being confiscated, the player cannot move any of them or drop
					// anything.
					this.SetAllItemsInteractive(false, false);
				}
			}
			yield return new WaitForSeconds(0.3f);
			Game.Player.ControlsEnabled = controlsOriginal;
			this.Visible = show;
			this._transitionInProgress = false;
			yield break;
		}

		public bool IsVisibleFullscreen
		{
			get
			{
				return this.Visible && !this._transitionInProgress;
			}
		}

		private void CallSupply(int page = 0)
		{
			bool hasToken = Game.State.HasToken("factionsJoined");
			Game.Director.music(hasToken ? "order_pirates" : "pirates");
			// Offers items one drop tier above the current loot tier, with the item named by the
			// "extraSupply" token, if any, placed first.
			int tier = Game.RoomList.LootTier + 1;
			List<GameData.Item> items = Game.Data.Data.Items.FindAll((GameData.Item x) => x.DropTier == tier);
			string token = Game.State.GetToken("extraSupply");
			if (!string.IsNullOrEmpty(token))
			{
				items.Insert(0, Game.Data.GetItemData(token));
			}
			List<UIMessage.Option> itemOptions = new List<UIMessage.Option>();
			foreach (GameData.Item item in items)
			{
				// The id is copied to a local so each option's closure keeps its own item.
				string id = item.id;
				itemOptions.Add(new UIMessage.Option
				{
					text = T.Fn("fn_inventory_supply_getitem").Replace("_ITEM_", item.Caption),
					action = delegate()
					{
						this.Hide();
						Game.Ambushes.SupplyItem(id);
					}
				});
			}
			List<UIMessage.Option> options = new List<UIMessage.Option>();
			// With large text, 3 items are shown per page instead of 5. Passing CallSupply as the
			// paging callback re-opens this message at the chosen page.
			int itemsPerPage = 5;
			if (Game.Settings.GetSettingInt(Settings.Id.TextSize) == (int)UIData.TextSize.Large)
			{
				itemsPerPage = 3;
			}
			options.AddRange(UIOptPaging.ShowPagedOptions(itemOptions, page, CallSupply, itemsPerPage, false));
			options.Add(new UIMessage.Option
			{
				text = T.Fn("fn_supply_nevermind"),
				action = delegate()
				{
					// Declining the offer resets the music that was started above.
					Game.Director.music("");
				}
			});
			string regionName = Game.RoomList.GetRegionName();
			string text = "Pirate Captain: " + T.Fn("fn_supply_prompt");
			text = text.Replace("_REGION_", regionName);
			Game.UI.Message.Show(text, null, null, null, false, options, true);
		}

		private const string TriggerEquippedItemToken = "triggerEquippedItem";

		public Animation ContentAnimation;

		public AnimationClip ContentAnimationShow;

		public AnimationClip ContentAnimationHide;

		public GameObject Content;

		public Button DropArea;

		public Animation UseAreaAnimation;

		public RectTransform m_Container;

		[SerializeField]
		private RectTransform deckContainer;

		[SerializeField]
		private UIItemDeck deckTemplate;

		[SerializeField]
		private GameObject scrollTooltipLeft;

		[SerializeField]
		private GameObject scrollTooltipRight;

		public GameObject TractorBeamShimmer;

		public GameObject TractorBeamItem;

		private Action<Item> OnItemSelected;

		private Action OnManualClosed;

		private string selectItemFilter;

		private string _useCaption;

		/// <summary>
		/// Horizontal distance in UI units between neighbouring decks, used both for placing decks
		/// and for scrolling.
		/// </summary>
		private readonly float DeckStride = 780f;

		private List<UIItemDeck> _decks = new List<UIItemDeck>();

		/// <summary>
		/// Index of the deck in view, counted from the centred numbering, not the list position.
		/// </summary>
		private int _currentDeckIndex;

		private int _leftmostDeckIndex;

		/// <summary>
		/// Set while the 0.5 s cooldown after an edge page turn is running.
		/// </summary>
		private bool _leftEdgePageBlocked;

		private bool _rightEdgePageBlocked;

		private bool _piratesHelp;

		private bool _transitionInProgress;

		private string _hintSupply;

		private string _hintPickup;

		private string _hintPutdown;

		private string _hintClose;

		private string _hintItemNotidentified;

		private string _hintItemEquip;

		private string _hintItemSelect;

		private string _hintItemUse;
	}
}
