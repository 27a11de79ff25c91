/*
 * Holds the string tables and the list of per-language data, and tracks the current language for
 * all text lookup. Entries are found by key, optionally only in the table named after a Category.
 * Each Entry resolves its text from the LanguageData by the table and line index set in
 * InitializeTables. The static Instance comes from Game.Text; on first access it defaults the
 * language to English and initializes the tables. Settings changes the language through
 * SetCurrentLanguage, and the two dev languages mark or mask the English text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using System.Text.RegularExpressions;

namespace Melnelin
{
    [CreateAssetMenu(fileName = "TextStrings", menuName = "Data/Text Strings", order = 2)]
    public class TextStrings : ScriptableObject
    {
        public enum Category { UNDEFINED, Items, UI, DataPoints, FixTags, DataCategories, Locations, Fn, Names, Obj }

        public enum Language
        {
            UNDEFINED,
            English,
            Czech,
            Turkish,
            German,
            French,
            Slovak,
            ChineseSimplified,
            Korean,
            Polish,
            PortugueseBrazil,
            Russian,
            Persian,
            Spanish,
            SpanishLatam,
            Japanese,
            Finnish,
            Indonesian,
            Dutch,

            // Dev
            X_TEST = 1000,
            XXXX,
        }

        [System.Serializable]
        public class Entry
        {
            public string key;

            /// <summary>
            /// Both are -1 until InitializeTables runs. The first Instance access runs it when
            /// Game.Text is the asset owning this entry, and that access is evaluated in
            /// GetLocalized before these fields are read.
            /// </summary>
            int _tableIndex = -1;
            int _lineIndex = -1;

            public void Initialize(int tableIndex, int lineIndex)
            {
                _tableIndex = tableIndex;
                _lineIndex = lineIndex;
            }

            string GetLocalized(Language language)
            {
                return TextStrings.Instance.GetLanguage(language).GetString(_tableIndex, _lineIndex);
            }

            public string Get(Language language = Language.UNDEFINED, bool allowNull = false)
            {
                if (language == Language.UNDEFINED)
                    language = CurrentLanguage;
                string txt = null;
                switch (language)
                {
                    case Language.X_TEST:
                        txt = "X-" + GetLocalized(Language.English);
                        break;

                    case Language.XXXX:
                        // Same masking as dialogue lines, but slash and comma are also kept, so
                        // "Yes, go/back" becomes "XXX, XX/XXXX".
                        txt = Regex.Replace(GetLocalized(Language.English), @"[^ *.!/,]", "X");
                        break;
                    default:
                        txt = GetLocalized(language);
                        break;
                }

                if (!allowNull && string.IsNullOrEmpty(txt))
                {
                    Debug.LogWarning(string.Format("Missing text {0} lng {1}", key, language));
                    txt = GetLocalized(Language.English);
                }
                return txt;
            }
        }

        [Serializable]
        public class StringTable
        {
            public string name;
            public List<Entry> lines;

            public void Initialize(int tableIndex)
            {
                for (int i=0;i<lines.Count;i++)
                {
                    lines[i].Initialize(tableIndex, i);
                }
            }
        }

        public StringTable[] Tables;
        public List<LanguageData> languages { get { return _languages.languages; } }
        [SerializeField] LanguageList _languages;
        /// <summary>
        /// Static, so every Entry and CachedText sees the same language. It changes only through
        /// SetCurrentLanguage or the first Instance access.
        /// </summary>
        public static Language CurrentLanguage { get; private set; }
        static TextStrings _Instance;
        public static LanguageData CurrentLanguageData { get { return Instance._currentLanguageData; } }
        LanguageData _currentLanguageData;

        public static TextStrings Instance
        {
            get
            {
                if(_Instance == null)
                {
                    _Instance = Game.Text;

                    // English is chosen only when nothing has set a language yet, so a language
                    // applied earlier by Settings survives the first access.
                    if(CurrentLanguage == Language.UNDEFINED)
                    {
                        CurrentLanguage = Language.English;
                        _Instance.SetCurrentLanguage(CurrentLanguage);
                    }

                    _Instance.InitializeTables();
                }
                return _Instance;
            }
        }

        public void SetCurrentLanguage(Language language)
        {
            CurrentLanguage = language;
            // Null when the languages list has no entry for this language; CurrentLanguageData
            // then returns that null.
            _currentLanguageData = GetLanguage(language);
        }

        public void InitializeTables()
        {
            for (int i = 0; i < Tables.Length; i++)
            {
                Tables[i].Initialize(i);
            }
        }

        public LanguageData GetLanguage(Language language)
        {
            return languages.Find(x => x != null && x.language == language);
        }

        public string GetText(string key, Category tableId = Category.UNDEFINED)
        {   
            Entry entry = Get(key, tableId);
            if (entry != null)
                return entry.Get();
            return null;
        }
        public StringTable GetTable(Category tableId)
        {
            for (int i = 0; i < Tables.Length; i++)
            {
                StringTable table = Tables[i];
                // Tables match by the Category name, so Category.UI finds a table named "UI". With
                // no match the result is null, and GetAll needs the table to exist.
                if (table.name.Equals(tableId.ToString()))
                {
                    return table;
                }
            }
            return null;
        }
        public List<Entry> GetAll(string prefix, Category tableId)
        {
            return GetTable(tableId).lines.FindAll(x => x.key.StartsWith(prefix));
        }

        public Entry Get(string key, Category tableId = Category.UNDEFINED, bool skipWarning = false)
        {

            for (int i = 0; i < Tables.Length; i++)
            {
                StringTable table = Tables[i];
                // UNDEFINED searches every table in array order and returns the first key match.
                // Only the search key is trimmed, so " ok " finds "ok", but a stored key with
                // spaces never matches.
                if (tableId == Category.UNDEFINED || table.name.Equals(tableId.ToString()))
                {
                    Entry entry = table.lines.Find(x => x.key.Equals(key.Trim()));
                    if (entry != null)
                    {
                        return entry;
                    }
                }
            }
            if (!skipWarning)
                Debug.LogWarning("Missing entry " + key);

            return null;
        }

        public Sprite GetItemSprite(string itemID)
        {
            // Null when the current language has no data; otherwise the first sprite whose asset
            // name equals the id.
            return Instance.GetLanguage(CurrentLanguage)?.localizedItems.Find(x => x.name.Equals(itemID));
        }

        public Sprite GetTapeCase(string id)
        {
            return Instance.GetLanguage(CurrentLanguage)?.localizedTapeCases.Find(x => x.name.Equals(id));
        }

        CultureInfo _languageCultureInfo;
        TextStrings.Language _languageCulture;

        public string Capitalize(string s)
        {
            // Chooses the culture for uppercasing: Turkish uses tr-TR so that i becomes dotted
            // capital İ, and every other language uses the invariant culture.
            if (_languageCulture != CurrentLanguage)
            {
                _languageCultureInfo = CultureInfo.InvariantCulture;
                if (CurrentLanguage == Language.Turkish)
                    _languageCultureInfo = new CultureInfo("tr-TR");
            }
            return s.ToUpper(_languageCultureInfo);
        }

        public class CachedText
        {
            public Language cachedLanguage;
            public string cachedText;

            /// <summary>
            /// Calls the callback only when the requested language differs from the one last
            /// cached. The cache starts at UNDEFINED, so while the current language is still
            /// UNDEFINED the first call returns null without calling the callback.
            /// </summary>
            public string Get(Func<string> updateTextCallback, Language language = Language.UNDEFINED)
            {
                if (language == Language.UNDEFINED)
                    language = CurrentLanguage;

                if (cachedLanguage != language)
                {
                    cachedLanguage = language;
                    cachedText = updateTextCallback.Invoke();
                }
                return cachedText;
            }
        }
    }   
}
