/*
 * Stores one language's translated text as a ScriptableObject, together with its fonts, localized
 * sprites and nick generator. ParsedEntry rows become string tables, matched by name, or dialogue
 * tables, set by index. Each line is baked into this asset's language, with right-to-left shaping
 * applied when the flag is set. GetString and GetDialogue read lines by table and line index and
 * return null for -1 or for a line past the end. Two inspector buttons write reports to
 * persistentDataPath: one lists lines matching an s/a/b/c pattern, and the other diffs this asset
 * against another LanguageData.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using NaughtyAttributes;

namespace Melnelin {
    [CreateAssetMenu(fileName = "LanguageData", menuName = "Data/LanguageData")]
    public class LanguageData : ScriptableObject {

        /// <summary>
        /// One imported row holding the English text and the translations for other languages.
        /// </summary>
        public class ParsedEntry {
            public string key;
            public string text;
            public string[] translations;

            public string Get(TextStrings.Language language, LanguageData settings) {
                if (language == TextStrings.Language.English) {
                    return text;
                } else {
                    // Translations start at enum value 2, so a language with value 3 reads
                    // translations[1]; an array that is too short gives null instead of throwing.
                    int index = (int)language - 2;
                    if (translations.Length > index) {
                        string translation = translations[index];
                        // Only non-empty translations are reshaped for right-to-left display.
                        if (!string.IsNullOrEmpty(translation) && settings.isRightToLeft) {
                            translation = settings.GetRTLFixed(translation);
                        }
                        return translation;
                    }
                    return null;
                }
            }
        }

        [Serializable]
        public class Entry {
            public string key;
            public string text;
        }

        [Serializable]
        public class Table {
            public string name;
            public List<Entry> lines = new List<Entry>();
        }
        public TextStrings.Language language;
        public TMP_FontAsset fontPixel;
        public TMP_FontAsset fontDyslexic;
        public List<Table> StringTables = new List<Table>();
        public List<Table> DialogueTables = new List<Table>();
        public List<Sprite> localizedItems;
        public List<Sprite> localizedTapeCases;

        /// <summary>
        /// One buffer is reused by every GetRTLFixed call and cleared before each use.
        /// </summary>
        private RTLTMPro.FastStringBuilder _rtlText = new RTLTMPro.FastStringBuilder(2048);

        [SerializeField]
        private bool _isRightToLeft;
        [SerializeField]
        private bool _isFarsi;
        [SerializeField]
        private bool _isPublic;
        [SerializeField]
        private NickGenerator _nickGenerator;
        /// <summary>
        /// Reference language that CompareTo diffs against.
        /// </summary>
        [SerializeField]
        private LanguageData _compareTo;

        public bool isRightToLeft {
            get {
                return _isRightToLeft;
            }
        }

        public bool isPublic {
            get {
                return _isPublic;
            }
        }

        public NickGenerator NickGenerator {
            get {
                return _nickGenerator;
            }
        }

        /// <summary>
        /// Finds the table by name or appends a new one, then replaces all its lines with text
        /// resolved for this asset's language.
        /// </summary>
        public void PushStringTable(string tableName, List<ParsedEntry> lines) {
            var table = this.StringTables.Find(x => x.name == tableName);
            if (table == null) {
                table = new Table() { name = tableName };
                this.StringTables.Add(table);
            }
            table.lines.Clear();
            table.lines.AddRange(lines.ConvertAll(x => new Entry() { key = x.key, text = x.Get(this.language, this) }));
        }

        /// <summary>
        /// Resets the dialogue list to tableCount empty tables; SetDialogueTable indexes into this
        /// list, so this must run first.
        /// </summary>
        public void InitDialogueTables(int tableCount) {
            this.DialogueTables.Clear();
            for (int i = 0; i < tableCount; i++) {
                this.DialogueTables.Add(new Table());
            }
        }

        public void SetDialogueTable(int index, string tableName, List<ParsedEntry> lines) {
            var table = this.DialogueTables[index];
            table.name = tableName;
            table.lines.Clear();
            table.lines.AddRange(lines.ConvertAll(x => new Entry() { key = x.key, text = x.Get(this.language, this) }));
        }

        public string GetString(int tableIndex, int lineIndex) {
            return this.Get(true, tableIndex, lineIndex);
        }

        public string GetDialogue(int tableIndex, int lineIndex) {
            return this.Get(false, tableIndex, lineIndex);
        }

        public string Get(bool stringTable, int tableIndex, int lineIndex) {
            // -1 marks a missing index and yields null without a warning.
            if (tableIndex == -1 || lineIndex == -1) {
                return null;
            }
            var tableList = stringTable ? this.StringTables : this.DialogueTables;
            // Only a table index past the end is logged; a line index past the end returns null
            // without a log.
            if (tableIndex >= tableList.Count) {
                Debug.LogWarning(string.Format("Missing table {0}", tableIndex));
                return null;
            }
            var table = tableList[tableIndex];
            if (lineIndex < table.lines.Count) {
                return table.lines[lineIndex].text;
            } else {
                return null;
            }
        }

        /// <summary>
        /// Shapes the text with RTLTMPro, honouring the Farsi flag, and reverses the builder before
        /// returning its contents.
        /// </summary>
        private string GetRTLFixed(string input) {
            this._rtlText.Clear();
            RTLTMPro.RTLSupport.FixRTL(input, this._rtlText, this._isFarsi, true, false);
            this._rtlText.Reverse();
            return this._rtlText.ToString();
        }

        [Button("Find broken gender lines", EButtonEnableMode.Always)]
        public void FindBrokenLines() {
            List<Table> tables = new List<Table>();
            tables.AddRange(this.DialogueTables);
            tables.AddRange(this.StringTables);
            List<string> list = new List<string>();
            foreach (var table in tables) {
                list.AddRange(this.FindBrokenLines(table));
            }
            System.IO.File.WriteAllLines(Application.persistentDataPath + string.Format("/FixFox_brokenLines_{0}.txt", this.language), list);
        }

        private List<string> FindBrokenLines(Table table) {
            // Matches s/a/b/c ending at the next " s/" or at the end of the line; the report shows
            // the three groups.
            var checkRE = new System.Text.RegularExpressions.Regex("s\\/([^\\/]*)\\/([^\\/]*)\\/([^\\/]*)( s\\/|$)");
            int lineIndex = 0;
            List<string> lines = new List<string>();
            foreach (var entry in table.lines) {
                // Null text is matched as empty, so it yields no matches.
                var matches = checkRE.Matches(entry.text ?? "");
                foreach (System.Text.RegularExpressions.Match trueMatch in matches) {
                    // A match counts only if no s/ appears earlier in the text, so at most the
                    // first pattern of each line is reported.
                    if (trueMatch.Success && !entry.text.Substring(0, trueMatch.Index).Contains("s/")) {
                        string line = string.Format("{0} Line {1} (key {2}): {3} | {4} | {5}", table.name, lineIndex, entry.key, trueMatch.Groups[1].Value, trueMatch.Groups[2].Value, trueMatch.Groups[3].Value);
                        Debug.Log(line);
                        lines.Add(line);
                    }
                }
                lineIndex++;
            }
            return lines;
        }

        [Button("Compare to", EButtonEnableMode.Always)]
        public void CompareTo() {
            List<string> diffLines = new List<string>();
            diffLines.AddRange(this.CompareTables(true, this.StringTables, this._compareTo));
            diffLines.AddRange(this.CompareTables(false, this.DialogueTables, this._compareTo));
            // The output file is named after this asset, and each diff line is table|key|other
            // text.
            System.IO.File.WriteAllLines(Application.persistentDataPath + "/" + this.name + "_diff.txt", diffLines);
        }

        /// <summary>
        /// Walks this asset's tables by index and looks up each key in the same-index table of
        /// compareData. A difference is collected only when the other asset has non-empty text;
        /// empty text there and missing keys are only logged.
        /// </summary>
        private List<string> CompareTables(bool isStringTable, List<Table> tables, LanguageData compareData) {
            var diffLines = new List<string>();
            for (int tableIndex = 0; tableIndex < tables.Count; tableIndex++) {
                var table = tables[tableIndex];
                for (int lineIndex = 0; lineIndex < table.lines.Count; lineIndex++) {
                    var currentEntry = (isStringTable ? this.StringTables : this.DialogueTables)[tableIndex].lines[lineIndex];
                    var compareEntry = (isStringTable ? compareData.StringTables : compareData.DialogueTables)[tableIndex].lines.Find(x => x.key == currentEntry.key);
                    if (compareEntry == null) {
                        Debug.Log("missing compare " + table.name + " key " + currentEntry.key);
                    } else {
                        if (!string.Equals(currentEntry.text, compareEntry.text)) {
                            if (!string.IsNullOrEmpty(compareEntry.text)) {
                                diffLines.Add(table.name + "|" + currentEntry.key + "|" + compareEntry.text);
                            } else {
                                Debug.Log("updated " + table.name + " key " + currentEntry.key + " '" + currentEntry.text + "' > '" + compareEntry.text + "' ");

                            }
                        }
                    }
                }
            }
            return diffLines;
        }
    }
}
