/*
 * Drives one row of the settings panel. SetKind binds the row to a settings item, loads its stored
 * integer value, and builds either the slider range or the list of choice strings.
 * UpdateValueLabel then mirrors that value into the slider, label and arrow buttons. Arrow clicks,
 * submit and slider drags all change the shared _value, and most kinds write it straight back
 * through Game.Settings. Resolution rows instead hold the new value as pending, show ApplyPopup
 * while it differs from the stored one, and save only when submit is pressed. SetKind must run
 * before any other member, since all of them read _itemData.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Melnelin
{
    public class UISettingsItem : UISettingsItemBase
    {
        public TMP_Text Label;
        public GameObject Volume;
        public GameObject Enum;
        public TMP_Text EnumLabel;
        public TMP_Text SliderLabel;
        public Slider SliderVolume;
        public GameObject Focus;
        public GameObject StepLeft;
        public GameObject StepRight;
        public GameObject ApplyPopup;

        /// <summary>
        /// Invoked with the step on every accepted arrow or submit change; it is called without a
        /// null check, so it must be assigned before the row is used.
        /// </summary>
        public Action<int> OnStepListener;
        public Action OnRefreshCategory;

        private SettingsPanelSO.SettingsItem _itemData;
        /// <summary>
        /// Choice strings for the list kinds; _value indexes into this array, so each list kind
        /// keeps _value within its bounds before UpdateValueLabel reads it.
        /// </summary>
        private string[] _values;
        private int _value;
        /// <summary>
        /// Cleared while SetKind reconfigures the slider, so a change event the slider raises
        /// during setup is not saved as a user edit.
        /// </summary>
        private bool _acceptValueChanges = true;
        private List<Resolution> _resolutions;
        private List<TextStrings.Language> _languages;
        private int _sliderMin;
        private int _sliderMax;
        private int _sliderStep;

        private void Awake()
        {
            // Lets code holding a UISettingsItemBase reach this concrete row through Setting.
            Setting = this;
        }

        public override void SetFocusActive(bool active)
        {
            Focus.SetActive(active);
            // Only resolution rows have a pending value, so only they show or hide the apply popup
            // with focus.
            if (!IsValueAlwaysApplied())
            {
                if (active)
                {
                    UpdatePopup();
                }
                else
                {
                    ApplyPopup.SetActive(false);
                }
            }
        }

        public override void OnSubmitPressed()
        {
            if (!IsValueAlwaysApplied())
            {
                // A zero step leaves the index unchanged but forces the pending resolution to be
                // saved.
                OnStepClicked(0, true);
            }
        }

        /// <summary>
        /// Resolution is the one kind whose change is not saved immediately.
        /// </summary>
        private bool IsValueAlwaysApplied()
        {
            if (_itemData.kind == SettingsPanelSO.SettingsItemKind.Resolution)
            {
                return false;
            }
            return true;
        }

        public override void OnStepClicked(int step)
        {
            OnStepClicked(step, false);
        }

        public void OnStepClicked(int step, bool forceApply = false)
        {
            switch (_itemData.kind)
            {
                case SettingsPanelSO.SettingsItemKind.SliderVolume:
                case SettingsPanelSO.SettingsItemKind.Sensitivity:
                    // Slider kinds move by whole increments and clamp; e.g. volume at 95 with step
                    // 1 becomes 100, and a further step stays at 100.
                    _value += step * _sliderStep;
                    _value = Mathf.Clamp(_value, _sliderMin, _sliderMax);
                    break;
                case SettingsPanelSO.SettingsItemKind.Enum:
                case SettingsPanelSO.SettingsItemKind.Resolution:
                    // Out-of-range steps return before the click sound, save and listener, so
                    // nothing reacts at the ends of the list.
                    if (_value + step < 0 || _value + step >= _values.Length)
                    {
                        return;
                    }
                    _value = _value + step;
                    break;
                case SettingsPanelSO.SettingsItemKind.EnumLooped:
                case SettingsPanelSO.SettingsItemKind.Languages:
                    // Wraps in both directions; with 3 values, index 0 and step -1 gives (0 - 1 +
                    // 3) % 3 = 2.
                    _value = (_value + step + _values.Length) % _values.Length;
                    break;
            }

            Game.Audio.PlayUIClick();

            // Resolution rows reach this point without saving unless forceApply came from
            // OnSubmitPressed.
            if (IsValueAlwaysApplied() || forceApply)
            {
                SaveValue();
            }

            OnStepListener.Invoke(step);
            UpdateValueLabel();
            // Runs after the save, so the popup disappears once the pending value matches the
            // stored one.
            UpdatePopup();
            OnValueChangedByUser();
        }

        public void OnHovered()
        {
            OnHoverListener.Invoke();
        }

        /// <summary>
        /// Slider drags save immediately for every kind, bypassing the pending logic, then invoke
        /// the hover listener.
        /// </summary>
        public void OnSliderValueChanged()
        {
            if (!_acceptValueChanges)
            {
                return;
            }

            // The slider can hold fractional values, so they are rounded before storing.
            _value = Mathf.RoundToInt(SliderVolume.value);
            SaveValue();
            UpdateValueLabel();
            OnHoverListener.Invoke();
        }

        private void SaveValue()
        {
            Game.Settings.SetSettingInt(_itemData.id, _value);
            bool applyToScreen = false;
            // Only fullscreen and resolution changes ask Save to apply the screen mode as well.
            switch (_itemData.id)
            {
                case Settings.Id.Fullscreen:
                case Settings.Id.ScreenResolution:
                    applyToScreen = true;
                    break;
            }
            Game.Settings.Save(applyToScreen);
        }

        public void SetKind(SettingsPanelSO.SettingsItem itemData)
        {
            _itemData = itemData;

            // Slider kinds show the Volume group; all other kinds show the Enum group.
            bool isVolume = _itemData.kind == SettingsPanelSO.SettingsItemKind.SliderVolume || _itemData.kind == SettingsPanelSO.SettingsItemKind.Sensitivity;
            Volume.SetActive(isVolume);
            Enum.SetActive(!isVolume);

            _value = Game.Settings.GetSettingInt(_itemData.id);

            _acceptValueChanges = false;
            switch (_itemData.kind)
            {
                case SettingsPanelSO.SettingsItemKind.SliderVolume:
                    _sliderMin = 0;
                    _sliderMax = 100;
                    _sliderStep = 5;
                    SliderVolume.minValue = _sliderMin;
                    SliderVolume.maxValue = _sliderMax;
                    break;
                case SettingsPanelSO.SettingsItemKind.Sensitivity:
                    _sliderMin = -10;
                    _sliderMax = 10;
                    _sliderStep = 1;
                    SliderVolume.minValue = _sliderMin;
                    SliderVolume.maxValue = _sliderMax;
                    break;
                case SettingsPanelSO.SettingsItemKind.Enum:
                case SettingsPanelSO.SettingsItemKind.EnumLooped:
                    // Enum choices come from a '|'-separated string; a stored index past the end
                    // is clamped to the last entry.
                    _values = itemData.values.Split('|');

                    if (_value >= _values.Length)
                    {
                        _value = _values.Length - 1;
                    }
                    break;
                case SettingsPanelSO.SettingsItemKind.Resolution:
                    _resolutions = new List<Resolution>(Settings.GetScreenResolutions());
                    // Each resolution is shown as width x height @refresh rate, e.g. 1920 x 1080
                    // @60; the stored value is an index into this list and is clamped into range.
                    _values = _resolutions.ConvertAll(x => string.Format("{0} x {1} @{2}", x.width, x.height, x.refreshRate)).ToArray();
                    if (_value >= _values.Length)
                    {
                        _value = _values.Length - 1;
                    }
                    if (_value < 0 && _values.Length > 0)
                    {
                        _value = 0;
                    }
                    break;
                case SettingsPanelSO.SettingsItemKind.Languages:
                    // Drops null language slots; languages at or after X_TEST are removed unless
                    // DebugMenu.DEBUG_KEYS is set.
                    _languages = Game.Text.languages.FindAll(x => x != null).ConvertAll(x => x.language);
                    if(!DebugMenu.DEBUG_KEYS)
                    {
                        _languages = _languages.FindAll(x => x < TextStrings.Language.X_TEST);
                    }
                    _values = new string[_languages.Count];
                    for (int i = 0; i < _languages.Count; i++)
                    {
                        TextStrings.Language lang = _languages[i];
                        string str = lang.ToString();
                        if (lang < TextStrings.Language.X_TEST)
                        {
                            // Each regular language is named by reading the same UI entry in that
                            // language itself; languages at or after X_TEST, and any language with
                            // no entry, keep their enum name.
                            var entry = Game.Text.Get("ui_settings_lng_self", TextStrings.Category.UI, false);
                            if (entry != null)
                            {
                                str = entry.Get(lang, false);
                            }
                        }
                        _values[i] = str;
                    }

                    if (_value >= _values.Length)
                    {
                        _value = _values.Length - 1;
                    }
                    if (_value < 0 && _values.Length > 0)
                    {
                        _value = 0;
                    }
                    break;
            }
            // Re-enabled before UpdateValueLabel, which uses SetValueWithoutNotify and so cannot
            // trigger a save.
            _acceptValueChanges = true;

            UpdateValueLabel();
        }

        /// <summary>
        /// Arrows are hidden at the ends of a bounded range; looped enums keep both arrows visible.
        /// </summary>
        private void UpdateValueLabel()
        {
            bool left = true;
            bool right = true;

            switch (_itemData.kind)
            {
                case SettingsPanelSO.SettingsItemKind.SliderVolume:
                case SettingsPanelSO.SettingsItemKind.Sensitivity:
                    // SetValueWithoutNotify keeps this refresh from re-entering
                    // OnSliderValueChanged.
                    SliderVolume.SetValueWithoutNotify(_value);
                    left = _value > _sliderMin;
                    right = _value < _sliderMax;
                    SliderLabel.SetText(_value.ToString());
                    break;
                case SettingsPanelSO.SettingsItemKind.Enum:
                case SettingsPanelSO.SettingsItemKind.EnumLooped:
                case SettingsPanelSO.SettingsItemKind.Resolution:
                case SettingsPanelSO.SettingsItemKind.Languages:
                    if (_itemData.kind != SettingsPanelSO.SettingsItemKind.EnumLooped)
                    {
                        left = _value > 0;
                        right = _value < _values.Length - 1;
                    }

                    // The raw entry is the fallback text; for resolution and language rows it is
                    // also the final text.
                    string v = _values[_value];
                    if (_itemData.kind != SettingsPanelSO.SettingsItemKind.Resolution && _itemData.kind != SettingsPanelSO.SettingsItemKind.Languages)
                    {
                        // Plain enums take their displayed text from a localized comma-separated
                        // list. For example, id Fullscreen reads key
                        // ui_settings_fullscreen_values, and index 1 picks its second item. An
                        // index beyond that list logs a warning and keeps the raw value.
                        string valuesKey = "ui_settings_" + _itemData.id.ToString().ToLower() + "_values";
                        string valuesStr = T.UI(valuesKey);
                        string[] values = valuesStr.Split(',');
                        if (_value >= values.Length)
                        {
                            Debug.LogWarning(string.Format("Wrong index {0} from values {1} of {2}", _value, valuesStr, _itemData.id.ToString()));
                        }
                        else
                        {
                            v = values[_value];
                        }
                    }

                    string value = T.Capitalize(v);
                    EnumLabel.SetText(value);
                    break;
            }

            StepLeft.SetActive(left);
            StepRight.SetActive(right);
        }

        private void UpdatePopup()
        {
            // Shown only for a resolution row whose pending value differs from the stored setting.
            bool show = !IsValueAlwaysApplied() && Game.Settings.GetSettingInt(_itemData.id) != _value;
            ApplyPopup.SetActive(show);
        }

        private void OnValueChangedByUser()
        {
            // Items flagged refreshCategory ask the owner to rebuild the category after a user
            // change; the listener is optional here.
            if (_itemData.refreshCategory && OnRefreshCategory != null)
            {
                OnRefreshCategory.Invoke();
            }
        }
    }
}
