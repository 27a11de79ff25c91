// The host's part for the languages: a second language (Czech), whose tables are laid out key by key in the
// order of the English ones as the sheet importer does (LanguageData.PushStringTable); the dialogue sheets of
// TextData, with each language's lines (InitDialogueTables, SetDialogueTable); each language's nick generator,
// fonts and localised item sprites; and the settings-driven font size and face of the status toast's text.
using System.Collections.Generic;
using System.IO;
using Melnelin;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;

namespace Example
{
	public static partial class GameScene
	{
		private class DialogueSheets
		{
			public List<DialogueSheet> Sheets;
		}

		private class DialogueSheet
		{
			public string name;
			public List<LanguageData.ParsedEntry> lines;
		}

		private static TMP_FontAsset Font(string name)
		{
			var font = ScriptableObject.CreateInstance<TMP_FontAsset>();
			font.name = name;
			return font;
		}

		private static void Languages(Game game)
		{
			game.m_TextData = Asset<TextData>("TextData");
			TMP_Text toast = game.ui.m_Status.NotificationPrefab.GetComponentInChildren<TMP_Text>(true);
			toast.font = Font("Pixel");
			UpdateBySettings size = toast.gameObject.AddComponent<UpdateBySettings>();
			size.ApplySettings(Settings.Id.TextSize, UpdateBySettings.ActionKind.SetFontSize);
			Set(size, "Values", new[] { 18f, 22f, 26f });
			toast.gameObject.AddComponent<UpdateBySettings>().ApplySettings(Settings.Id.Font, UpdateBySettings.ActionKind.SetFontFace);

			List<LanguageData> languages = Get<LanguageList>(game._TextStrings, "_languages").languages;
			if (languages.Count > 1)
				return; // the text asset of an earlier scene holds the languages already
			LanguageData english = languages[0];
			LanguageData czech = Asset<LanguageData>("Czech");
			List<LanguageData.Table> given = czech.StringTables;
			czech.StringTables = new List<LanguageData.Table>();
			foreach (LanguageData.Table table in english.StringTables)
				czech.PushStringTable(table.name, table.lines.ConvertAll(l => new LanguageData.ParsedEntry
				{
					key = l.key,
					text = l.text,
					translations = new[] { given.Find(t => t.name == table.name)?.lines.Find(x => x.key == l.key)?.text ?? "" }
				}));
			languages.Add(czech);

			var dialogue = JsonConvert.DeserializeObject<DialogueSheets>(File.ReadAllText(Path.Combine(DataFolder, "TextData.json")));
			foreach (LanguageData language in languages)
			{
				language.InitDialogueTables(dialogue.Sheets.Count);
				for (int i = 0; i < dialogue.Sheets.Count; i++)
					language.SetDialogueTable(i, dialogue.Sheets[i].name, dialogue.Sheets[i].lines);
			}

			Set(english, "_nickGenerator", Asset<NickGeneratorEnglish>("NickGeneratorEnglish"));
			Set(czech, "_nickGenerator", Asset<NickGeneratorCzech>("NickGeneratorCzech"));
			TMP_FontAsset dyslexic = Font("OpenDyslexic");
			english.fontDyslexic = czech.fontDyslexic = dyslexic;
			czech.fontPixel = Font("PixelLatinExt");
			czech.localizedItems = new List<Sprite> { Sprite.Placeholder("wrench") };
		}
	}
}
