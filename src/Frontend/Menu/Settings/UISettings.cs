/*
 * Builds the settings screen and drives it from mouse, keyboard and gamepad input. Each distinct
 * category in SettingsData becomes a tab. Choosing a tab refills one scroll list with pooled
 * setting rows, and on the Controls tab it also adds pooled binding rows read from the Rewired
 * player's maps. ShowCategory rebuilds _items from scratch, so the focus index used by Update and
 * by hover callbacks always points into the tab that is showing. Update reads UI input each frame,
 * but skips it while a modal window is open or just after the remapper closes.
 */
using System;
using System.Collections.Generic;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Melnelin
{
	public class UISettings : MonoBehaviour
	{
		public UITabHeader CategoryHeaderInstance;

		public UISettingsItem ItemInstance;

		public RectTransform GroupHeaderInstance;

		public UIInputItem InputItemInstance;

		public RectTransform ControllerWarning;

		public SettingsPanelSO SettingsData;

		public GameObject[] CategoryDecors;

		[SerializeField]
		private InputRemapper InputRemapper;

		[SerializeField]
		private ScrollRect ScrollRect;

		[SerializeField]
		private Scrollbar Scrollbar;

		private PoolGameObjects<UITabHeader> _categoryHeaders;

		/// <summary>
		/// Distinct categories in order of first appearance in SettingsData.Items. A tab index, a
		/// header index and a CategoryDecors index all refer to the same entry here.
		/// </summary>
		private List<SettingsPanelSO.SettingsCategory> _categories;

		private int _currentTabIndex;

		private PoolGameObjects<UISettingsItem> _settingItems;

		private PoolGameObjects<RectTransform> _groupHeaders;

		private PoolGameObjects<UIInputItem> _inputItems;

		/// <summary>
		/// Focusable rows of the current tab in display order: setting rows first, then input rows
		/// on the Controls tab. Hover callbacks capture positions in this list, so it is rebuilt
		/// whole whenever a tab is redrawn.
		/// </summary>
		private List<UISettingsItemBase> _items;

		/// <summary>
		/// Position in _items of the focused row. ShowTab resets it to 0, while a redraw of the
		/// same tab keeps it.
		/// </summary>
		private int _currentItemIndex;

		/// <summary>
		/// Repeat timer passed by ref to GetAxisRepeating. Both directions of the horizontal axis
		/// share this one timer.
		/// </summary>
		private float _pressTimeHorizontal;

		private float _pressTimeVertical;

		/// <summary>
		/// Control hint text for resetting bindings. It is built in ShowCategory for the Controls
		/// tab, and Update only shows it while that tab is active.
		/// </summary>
		private string _inputResetHint;

		[SerializeField]
		private float FocusScrollMargin = 15f;

		[SerializeField]
		private float ScrollSpeed = 0.5f;

		public Action OnHideEvent;

		private TextStrings.CachedText _scrollHint;

		public bool Visible => base.gameObject.activeSelf;

		private void Awake()
		{
			_categoryHeaders = new PoolGameObjects<UITabHeader>(CategoryHeaderInstance);
			_settingItems = new PoolGameObjects<UISettingsItem>(ItemInstance);
			_groupHeaders = new PoolGameObjects<RectTransform>(GroupHeaderInstance);
			_inputItems = new PoolGameObjects<UIInputItem>(InputItemInstance);
			_categories = new List<SettingsPanelSO.SettingsCategory>();
			_items = new List<UISettingsItemBase>();
			// Example: items whose categories are A, B, A give two tabs, A then B.
			for (int i = 0; i < SettingsData.Items.Count; i++)
			{
				SettingsPanelSO.SettingsItem settingsItem = SettingsData.Items[i];
				if (!_categories.Contains(settingsItem.category))
				{
					_categories.Add(settingsItem.category);
				}
			}
		}

		private void Start()
		{
			// These handlers are removed in OnDestroy, so the panel stops receiving events once it
			// is destroyed.
			ReInput.ControllerConnectedEvent += OnControllerConnected;
			ReInput.ControllerDisconnectedEvent += OnControllerDisconnected;
		}

		private void OnDestroy()
		{
			ReInput.ControllerConnectedEvent -= OnControllerConnected;
			ReInput.ControllerDisconnectedEvent -= OnControllerDisconnected;
		}

		private void OnControllerConnected(ControllerStatusChangedEventArgs args)
		{
			RefreshGamepadTab();
		}

		private void OnControllerDisconnected(ControllerStatusChangedEventArgs args)
		{
			RefreshGamepadTab();
		}

		private void RefreshGamepadTab()
		{
			// Redraws only when the panel is open on the Controls tab and the preferred input is 1
			// rather than the keyboard/mouse value 0. Only then do the listed rows, or the
			// controller warning, depend on which joysticks are connected.
			if (Visible && _categories[_currentTabIndex] == SettingsPanelSO.SettingsCategory.Controls && Game.Settings.GetSettingInt(Settings.Id.PreferredInput) == 1)
			{
				ShowCategory(_currentTabIndex);
			}
		}

		public void Show()
		{
			base.gameObject.SetActive(true);
			UpdateTabs();
		}

		private void UpdateTabs()
		{
			_categoryHeaders.hideAll();
			UITabHeader tabHeader = null;
			// Headers are placed straight after the template in order. With the template at
			// sibling 2, headers 0, 1 and 2 go to 3, 4 and 5.
			int siblingIndex = CategoryHeaderInstance.transform.GetSiblingIndex();
			for (int i = 0; i < _categories.Count; i++)
			{
				tabHeader = _categoryHeaders.getItem(i);
				tabHeader.transform.SetSiblingIndex(siblingIndex + i + 1);
				tabHeader.gameObject.SetActive(true);
				// The key is the category name lowercased; a category X gives
				// "ui_settings_category_x". The same key is set as the tooltip action on both
				// labels.
				string textKey = "ui_settings_category_" + _categories[i].ToString().ToLower();
				string caption = T.UI(textKey);
				tabHeader.label.GetComponent<UITooltip>().action = textKey;
				tabHeader.labelInactive.GetComponent<UITooltip>().action = textKey;
				tabHeader.label.SetText(caption);
				tabHeader.labelInactive.SetText(caption);
				tabHeader.Index = i;
				// A header fetched again on a later Show can still carry the listener from before.
				// Clearing it first stops a single click from calling OnTabClicked more than once.
				tabHeader.Button.onClick.RemoveAllListeners();
				// A per-iteration copy, so each closure keeps its own tab index instead of sharing
				// the loop variable.
				int tabIndex = i;
				tabHeader.Button.onClick.AddListener(delegate
				{
					OnTabClicked(tabIndex);
				});
				tabHeader.Notification.gameObject.SetActive(false);
			}
			// Rebuilds the header row's layout immediately, so header sizes are correct in this
			// frame before tab 0 opens.
			LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)tabHeader.transform.parent);
			ShowTab(0);
		}

		public void OnTabClicked(int index)
		{
			Game.Audio.PlayUIHover();
			ShowTab(index);
		}

		private void ShowTab(int index)
		{
			_currentTabIndex = index;
			for (int i = 0; i < _categories.Count; i++)
			{
				// Only the chosen header shows its active visual; every other header shows the
				// inactive one.
				bool active = index == i;
				UITabHeader tabHeader = _categoryHeaders.getItem(i);
				tabHeader.TabActive.gameObject.SetActive(active);
				tabHeader.TabInactive.gameObject.SetActive(!active);
			}
			// Switching tabs always starts at the first row and does not move the cursor.
			_currentItemIndex = 0;
			ShowCategory(index, autofocus: false);
		}

		public void Hide()
		{
			base.gameObject.SetActive(false);
			OnHideEvent?.Invoke();
		}

		public void OnBackClicked()
		{
			Hide();
		}

		private void Update()
		{
			Game.UI.Cursor.SetNoSnap();
			Game.UI.Cursor.HandOrItem = true;
			// Input is ignored for 0.3 s of unscaled time after the remapper hides. This keeps the
			// press that ended remapping from being handled again here.
			bool remapperJustHidden = Time.unscaledTime - InputRemapper.TimeHidden < 0.3f;
			if (!Game.UI.ModalWindow.Visible && !remapperJustHidden)
			{
				if (GameInput.GetButtonDown("UI Screen Close"))
				{
					Hide();
				}
				int tabStep = 0;
				if (GameInput.GetButtonRepeating("TabPrevious"))
				{
					tabStep = -1;
				}
				// TabNext is checked last, so if both buttons repeat in the same frame the step is
				// +1.
				if (GameInput.GetButtonRepeating("TabNext"))
				{
					tabStep = 1;
				}
				if (tabStep != 0)
				{
					StepTabs(tabStep);
				}
				int valueStep = 0;
				// Left gives -1 and right gives +1; if both fire, +1 wins. The step goes to the
				// focused row through StepValue.
				if (GameInput.GetAxisRepeating("UIHorizontal", positive: false, ref _pressTimeHorizontal))
				{
					valueStep = -1;
				}
				if (GameInput.GetAxisRepeating("UIHorizontal", positive: true, ref _pressTimeHorizontal))
				{
					valueStep = 1;
				}
				if (valueStep != 0)
				{
					StepValue(valueStep);
				}
				// Guarded because _items can be empty, for example on a Controls tab that shows
				// only the controller warning.
				if (GameInput.GetButtonDown("UISubmit") && _items != null && _currentItemIndex < _items.Count)
				{
					_items[_currentItemIndex].OnSubmitPressed();
				}
				int itemStep = 0;
				// Row indices grow downwards, so a positive (up) vertical axis moves focus to the
				// previous row and a negative one to the next. If both fire, +1 wins.
				if (GameInput.GetAxisRepeating("UIVertical", positive: true, ref _pressTimeVertical))
				{
					itemStep = -1;
				}
				if (GameInput.GetAxisRepeating("UIVertical", positive: false, ref _pressTimeVertical))
				{
					itemStep = 1;
				}
				if (itemStep != 0)
				{
					StepItem(itemStep);
				}
				// The reset shortcut works only on the Controls tab, and only when HasControlMaps
				// reports maps for the device type chosen by the preferred input.
				if (_categories != null && _currentTabIndex < _categories.Count && _categories[_currentTabIndex] == SettingsPanelSO.SettingsCategory.Controls)
				{
					bool keyboardMouse = Game.Settings.GetSettingInt(Settings.Id.PreferredInput) == 0;
					if (Game.Settings.HasControlMaps(keyboardMouse))
					{
						Game.UI.Captions.AddControlHint(_inputResetHint);
						if (GameInput.GetButtonDown("ResetDefaults"))
						{
							string textKey = "ui_input_reset_keyboardmouse";
							if (!keyboardMouse)
							{
								textKey = "ui_input_reset_gamepad";
							}
							// The callback captures the device type chosen at the moment of the
							// press. It resets those bindings and then redraws the tab.
							Game.UI.ModalWindow.Show(T.UI(textKey), T.UI("ui_settings_input_reset"), T.UI("ui_settings_input_reset_no"), delegate
							{
								ResetControls(keyboardMouse);
							});
						}
					}
				}
				// Scrolling sits inside the guard, so it also pauses while a modal is open or the
				// remapper has just closed.
				UpdateScrolling();
			}
			// Runs every frame, even when input handling above was skipped.
			Game.UI.Cursor.UpdateSelection();
		}

		private void ResetControls(bool keyboardMouse)
		{
			InputRemapper.ResetControls(keyboardMouse);
			// Redraws with the default autofocus and keeps _currentItemIndex, so focus stays on
			// the same row position.
			ShowCategory(_currentTabIndex);
		}

		private void StepTabs(int step)
		{
			Game.Audio.PlayUIHover();
			// There is no wrap-around. On the first tab a step of -1 clamps back to 0 and nothing
			// redraws, but the hover sound has already played.
			int nextIndex = _currentTabIndex + step;
			nextIndex = Mathf.Clamp(nextIndex, 0, _categories.Count - 1);
			if (nextIndex != _currentTabIndex)
			{
				ShowTab(nextIndex);
			}
		}

		private void StepValue(int step)
		{
			if (_currentItemIndex < _items.Count)
			{
				_items[_currentItemIndex].OnStepClicked(step);
			}
		}

		private void StepItem(int step)
		{
			// Clamped to the list bounds, so focus stops at the first and last rows instead of
			// wrapping.
			int nextIndex = Mathf.Clamp(_currentItemIndex + step, 0, _items.Count - 1);
			if (nextIndex != _currentItemIndex)
			{
				FocusItem(nextIndex);
			}
		}

		private void FocusItem(int index, bool sound = true, bool autofocus = true)
		{
			// The sound plays only when focus really changes, so refocusing the same row stays
			// silent.
			if (sound && _currentItemIndex != index)
			{
				Game.Audio.PlayUIHover();
			}
			_currentItemIndex = index;
			for (int i = 0; i < _items.Count; i++)
			{
				bool focused = index == i;
				_items[i].SetFocusActive(focused);
				if (focused)
				{
					// Gets the offset that brings the row within FocusScrollMargin of the
					// viewport, then shifts the content by it.
					Vector2 scrollOffset = Utils.ScrollContentToView(ScrollRect, (RectTransform)_items[i].transform, FocusScrollMargin);
					ScrollRect.content.anchoredPosition += scrollOffset;
					if (autofocus)
					{
						// After a scroll, the canvases are forced to update so UItoScreen reads
						// the row's new position. When nothing moved, this costly update is
						// skipped.
						if (scrollOffset.magnitude > Mathf.Epsilon)
						{
							Canvas.ForceUpdateCanvases();
						}
						Vector2 screenPosition = Utils.UItoScreen(Vector2.zero, (RectTransform)_items[i].FocusPoint);
						Game.UI.Cursor.SetScreenPosition(screenPosition);
					}
				}
			}
		}

		private void ShowCategory(int index, bool autofocus = true)
		{
			// _items is cleared together with the pools, so no stale row can be focused or stepped
			// during the refill.
			_items.Clear();
			_settingItems.hideAll();
			_groupHeaders.hideAll();
			_inputItems.hideAll();
			for (int i = 0; i < CategoryDecors.Length; i++)
			{
				// Shows only the decor whose index matches the tab index.
				CategoryDecors[i].SetActive(i == index);
			}
			List<SettingsPanelSO.SettingsItem> items = SettingsData.Items.FindAll((SettingsPanelSO.SettingsItem x) => x.category == _categories[index]);
			ControllerWarning.gameObject.SetActive(false);
			if (_categories[index] == SettingsPanelSO.SettingsCategory.Controls && Game.Settings.GetSettingInt(Settings.Id.PreferredInput) == 0)
			{
				// The vibration setting is hidden while keyboard/mouse is the preferred input.
				items.RemoveAll((SettingsPanelSO.SettingsItem x) => x.id == Settings.Id.Vibration);
			}
			int itemCount = 0;
			for (int j = 0; j < items.Count; j++)
			{
				SettingsPanelSO.SettingsItem item = items[j];
				// Hidden items do not consume an index, so itemCount stays equal to _items.Count.
				if (!IsItemVisible(item))
				{
					continue;
				}
				UISettingsItem settingItem = null;
				try
				{
					settingItem = _settingItems.GetNextItem();
					settingItem.gameObject.SetActive(true);
					string textKey = "ui_settings_" + item.id.ToString().ToLower();
					settingItem.Label.GetComponent<UITooltip>().action = textKey;
					settingItem.Label.SetText(T.UI(textKey));
					// itemCount only grows after a successful add, so this captured value is the
					// row's position in _items.
					int currentItemIndex = itemCount;
					settingItem.SetKind(item);
					settingItem.OnHoverListener = delegate
					{
						FocusItem(currentItemIndex, sound: true, autofocus: false);
					};
					settingItem.OnStepListener = delegate
					{
						FocusItem(currentItemIndex, sound: true, autofocus: false);
					};
					if (item.refreshCategory)
					{
						// Rows flagged refreshCategory redraw the whole tab when they change.
						// Focus stays on the same index.
						settingItem.OnRefreshCategory = delegate
						{
							ShowCategory(index);
						};
					}
					else
					{
						// Set to null instead of left alone, so a row taken from the pool keeps no
						// handler from an earlier fill.
						settingItem.OnRefreshCategory = null;
					}
					// Moving each row last keeps the on-screen order the same as the order in
					// _items.
					settingItem.transform.SetAsLastSibling();
					_items.Add(settingItem);
					itemCount++;
				}
				catch (Exception ex)
				{
					// A row that throws is logged and hidden, and its index is not used; the
					// remaining rows are still built.
					Debug.Log("Error: UI Setting item skipped " + ex);
					if (settingItem != null)
					{
						settingItem.gameObject.SetActive(false);
					}
				}
			}
			if (_categories[index] == SettingsPanelSO.SettingsCategory.Controls)
			{
				_inputResetHint = T.UI("ui_input_reset");
				// Appends the token naming the ResetDefaults action, which is the button Update
				// checks for the reset.
				_inputResetHint += " _INPUT_ResetDefaults_";
				bool keyboardMouse = Game.Settings.GetSettingInt(Settings.Id.PreferredInput) == 0;
				// Input rows are appended after the setting rows, so their _items indices follow
				// on from itemCount.
				ShowInputItems(keyboardMouse);
			}
			// The cursor moves to the focused row only when autofocus is requested and a gamepad
			// is in use. Tab switches pass false, so they never move it.
			FocusItem(_currentItemIndex, sound: false, autofocus && GameInput.IsUsingGamepad);
		}

		private bool IsItemVisible(SettingsPanelSO.SettingsItem item)
		{
			// Only Resolution and Languages items can be hidden; every other kind is always shown.
			switch (item.kind)
			{
			case SettingsPanelSO.SettingsItemKind.Resolution:
			{
				Resolution[] screenResolutions = Settings.GetScreenResolutions();
				if (screenResolutions == null || screenResolutions.Length == 0)
				{
					return false;
				}
				break;
			}
			case SettingsPanelSO.SettingsItemKind.Languages:
				return DebugMenu.LOCALIZATION_ENABLED;
			}
			return true;
		}

		private void ShowInputItems(bool keyboardMouse)
		{
			Debug.Log(string.Format("inputs keyboard {0}", keyboardMouse));
			// When the gamepad is preferred but no joystick is connected, only the warning is
			// shown, placed last, and no input rows are built.
			if (!keyboardMouse && ReInput.controllers.joystickCount == 0)
			{
				ControllerWarning.gameObject.SetActive(true);
				ControllerWarning.transform.SetAsLastSibling();
				return;
			}
			Rewired.Player player = GameInput.Instance.rewiredPlayer;
			ReInput.players.GetPlayer(0);
			List<ControllerMap> maps = new List<ControllerMap>();
			if (keyboardMouse)
			{
				// Takes the first map in the "Default" category for controller id 0. For
				// keyboard/mouse, the mouse and keyboard maps are merged into one list.
				maps.Add(player.controllers.maps.GetFirstMapInCategory(ControllerType.Mouse, 0, "Default"));
				maps.Add(player.controllers.maps.GetFirstMapInCategory(ControllerType.Keyboard, 0, "Default"));
			}
			else
			{
				maps.Add(player.controllers.maps.GetFirstMapInCategory(ControllerType.Joystick, 0, "Default"));
			}
			List<ActionElementMap> actionMaps = new List<ActionElementMap>();
			for (int i = 0; i < maps.Count; i++)
			{
				actionMaps.AddRange(maps[i].AllMaps);
			}
			// Sorting by action id keeps the rows in action order and puts every binding of one
			// action next to each other.
			actionMaps.Sort((ActionElementMap x, ActionElementMap y) => x.actionId.CompareTo(y.actionId));
			foreach (InputCategory userAssignableActionCategory in ReInput.mapping.UserAssignableActionCategories)
			{
				if (userAssignableActionCategory.name.Equals("Debug"))
				{
					continue;
				}
				// A header is added for each non-Debug category, even if it ends up with no rows.
				RectTransform groupHeader = _groupHeaders.GetNextItem();
				groupHeader.gameObject.SetActive(true);
				string caption = T.UI("ui_input_" + userAssignableActionCategory.name.ToLowerInvariant());
				groupHeader.GetComponentInChildren<TMP_Text>().SetText(caption);
				groupHeader.transform.SetAsLastSibling();
				List<InputAction> categoryActions = new List<InputAction>(ReInput.mapping.UserAssignableActionsInCategory(userAssignableActionCategory.id));
				// Keeps the bindings whose action belongs to this category. An action bound to
				// several elements yields several rows.
				List<ActionElementMap> categoryMaps = actionMaps.FindAll((ActionElementMap x) => categoryActions.Exists((InputAction a) => a.id == x.actionId));
				for (int j = 0; j < categoryMaps.Count; j++)
				{
					ActionElementMap aem = categoryMaps[j];
					InputAction action = categoryActions.Find((InputAction x) => x.id == aem.actionId);
					if (!action.userAssignable)
					{
						continue;
					}
					AxisRange range;
					string descriptiveName;
					string textKey;
					if (action.type == InputActionType.Axis)
					{
						// For an axis, the pole the element drives sets the row's range and picks
						// the positive or negative descriptive name as the text key. Other actions
						// always use Positive and are keyed by the action name.
						if (aem.axisContribution == Pole.Positive)
						{
							range = AxisRange.Positive;
							descriptiveName = action.positiveDescriptiveName;
						}
						else
						{
							range = AxisRange.Negative;
							descriptiveName = action.negativeDescriptiveName;
						}
						textKey = descriptiveName;
					}
					else
					{
						range = AxisRange.Positive;
						descriptiveName = action.descriptiveName;
						textKey = action.name;
					}
					// Spaces are removed and the name lowercased: a name "Open Map" becomes
					// "ui_input_openmap".
					textKey = "ui_input_" + textKey.ToLowerInvariant().Replace(" ", "");
					string label = T.UI(textKey);
					CreateInputItem(action, range, label, keyboardMouse);
				}
			}
		}

		private void CreateInputItem(InputAction action, AxisRange range, string label, bool keyboardMouse)
		{
			UIInputItem nextItem = _inputItems.GetNextItem();
			nextItem.gameObject.SetActive(true);
			// onRemapped points at this row's own UpdateValue, so a remap refreshes the row that
			// started it.
			UIInputItem.InputRow binding = new UIInputItem.InputRow
			{
				action = action,
				keyboardMouse = keyboardMouse,
				label = label,
				range = range,
				onRemapped = nextItem.UpdateValue
			};
			nextItem.SetBinding(binding);
			nextItem.transform.SetAsLastSibling();
			// Read before the Add, so the value equals the row's position in _items.
			int itemIndex = _items.Count;
			_items.Add(nextItem);
			nextItem.OnHoverListener = delegate
			{
				FocusItem(itemIndex, sound: true, autofocus: false);
			};
			nextItem.OnShowListener = InputRemapper.ShowInputListener;
		}

		private void UpdateScrolling()
		{
			if (Scrollbar.gameObject.activeSelf)
			{
				Game.UI.Captions.AddControlHint(T.UI("ui_scroll", "UI Scroll", ref _scrollHint));
				// Worked example: scroll 1, ScrollSpeed 0.5 and a 0.02 s frame give 0.01. With a
				// Scrollbar.size of 0.4, the value moves by 0.004, and the result is clamped to
				// 0..1. Longer content has a smaller size and so scrolls by smaller value steps.
				float scrollDelta = GameInput.GetScroll() * ScrollSpeed * Time.unscaledDeltaTime;
				float nextValue = Scrollbar.value + scrollDelta * 1f * Scrollbar.size;
				Scrollbar.value = Mathf.Clamp01(nextValue);
			}
		}
	}
}
