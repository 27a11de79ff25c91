/*
 * Describes the items shown in the settings UI, each tied to a Settings.Id with a category, a
 * control kind, a value list and a default. Settings.AddDefaults walks Items and parses each
 * defaultValue as an integer for any id the player has no value for.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Melnelin
{
    [CreateAssetMenu(fileName = "SettingsPanel", menuName = "Data/SettingsPanel", order = 1)]
    public class SettingsPanelSO : ScriptableObject
    {
        public enum SettingsCategory
        {
            General,
            Audio,
            Graphics,
            Controls
        }

        public enum SettingsItemKind
        {
            SliderVolume,
            Enum,
            EnumLooped,
            Resolution,
            Sensitivity,
            Languages
        }

        [Serializable]
        public class SettingsItem
        {
            public string name;

            public Settings.Id id;
            public SettingsCategory category;
            public SettingsItemKind kind;
            public string values;
            public string defaultValue;
            public bool refreshCategory;
        }

        public List<SettingsItem> Items;
    }
}
