/*
 * Localizes ink dialogue lines. Each TextSheet is named after an ink file and holds TextLine keys.
 * Initialize stamps every line with its sheet and line index, which TextLine.Get later uses to
 * pull the translated string from the matching LanguageData through TextStrings. LocalizeLine
 * picks the sheet from the running sequence, or from an inkfile token, and takes the key from a
 * tag that starts with an underscore.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melnelin
{
    [CreateAssetMenu(fileName = "TextData", menuName = "Data/Text Data", order = 2)]
    public class TextData : ScriptableObject
    {
        [SerializeField] LanguageList _languages;

        /// <summary>
        /// Name of the game-state token whose value, when set, replaces the current sequence name
        /// as the sheet to search.
        /// </summary>
        const string TokenInkfile = "inkfile";
        public enum DiffAction { Update, Add, Delete, Manual }

        [System.Serializable]
        public class TextLine
        {
            public string key;
            public string hash;

            public string prefix;

            /// <summary>
            /// Both stay -1 until Initialize runs, so TextData.Initialize must be called before any
            /// line's Get.
            /// </summary>
            int _tableIndex = -1;
            int _lineIndex = -1;

            public void Initialize(int tableIndex, int lineIndex)
            {
                _tableIndex = tableIndex;
                _lineIndex = lineIndex;
            }

            string GetLocalized (TextStrings.Language language)
            {
                return TextStrings.Instance.GetLanguage(language).GetDialogue(_tableIndex, _lineIndex);
            }

            /// <summary>
            /// UNDEFINED means the current language. An empty result falls back to English with a
            /// warning unless allowNull is set.
            /// </summary>
            public string Get(TextStrings.Language language = TextStrings.Language.UNDEFINED, bool allowNull=false)
            {
                if (language == TextStrings.Language.UNDEFINED)
                    language = TextStrings.CurrentLanguage;
                string txt = null;
                switch (language)
                {
                    case TextStrings.Language.X_TEST:
                        txt = "X-" + GetLocalized(TextStrings.Language.English);
                        break;

                    case TextStrings.Language.XXXX:
                        // Replaces every character except space, asterisk, period and exclamation
                        // mark, so "Hi there!" becomes "XX XXXXX!".
                        txt = System.Text.RegularExpressions.Regex.Replace(GetLocalized(TextStrings.Language.English), @"[^ *.!]","X");
                        break;

                    default:
                        txt = GetLocalized(language);
                        break;
                }

                if (!allowNull && string.IsNullOrEmpty(txt))
                {
                    Debug.LogWarning(string.Format("Missing text {0} lng {1}",key, language));
                    txt = GetLocalized(TextStrings.Language.English);
                }
                return txt;
            }
        }

        [System.Serializable]
        public class TextSheet
        {
            public string name;
            public List<TextLine> lines;

            public void Initialize(int tableIndex)
            {
                for (int i = 0; i < lines.Count; i++)
                {
                    lines[i].Initialize(tableIndex, i);
                }
            }
        }

        [System.Serializable]
        public class TextSheetImportData
        {
            public string objType;
            public string payload;
        }

        public List<TextSheet> Sheets;
        public bool DebugOff;

        /// <summary>
        /// Lowercases the name and swaps spaces for underscores, so "Old Man" gives "name_old_man".
        /// </summary>
        public static string GetCharacterNameKey(string characterName)
        {
            return "name_" + characterName.ToLower().Replace(" ", "_");
        }       

        public void Initialize()
        {
            for (int i = 0; i < Sheets.Count; i++)
            {
                Sheets[i].Initialize(i);
            }
        }

        [System.Serializable]
        public class Diff
        {
            public string sheet;
            public DiffAction action;
            public TextLine local = new TextLine();
            public TextLine cloud = new TextLine();
        }

        public string LocalizeLine(string message, List<string> tags)
        {
            if (tags != null)
            {
                // Localization
                string localizationLine = tags.Find(x => x.StartsWith("_"));
                if (localizationLine != null)
                {
                    string inkName = Game.Director.CurrentSequenceName;
                    string tagInkfile = Game.State.GetToken(TokenInkfile);
                    if (!string.IsNullOrEmpty(tagInkfile))
                        inkName = tagInkfile;
                  
                    TextSheet sheet = Sheets.Find(x => x.name == inkName);
                    // If no sheet has that name, the original message is returned without a log. A
                    // missing key inside a found sheet is logged as an error and also keeps the
                    // original.
                    if (sheet != null)
                    {
                        // Drops the leading underscore, so the tag "_a12" looks up the key "a12".
                        string lineCode = localizationLine.Substring(1);
                        TextLine line = sheet.lines.Find(x => x.key == lineCode);
                        
                        if (line == null)
                        {
                            Debug.LogError(string.Format("Missing line {0} in {1}", lineCode, inkName));
                        }
                        else
                        {
                            message = line.Get(TextStrings.Language.UNDEFINED);
                        }
                    }
                }
            }
            return message;
        }
    }    
}
