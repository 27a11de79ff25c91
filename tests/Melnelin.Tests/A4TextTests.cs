/*
 * Exercises the game's text layer through xUnit facts that run on the live engine loop. It covers
 * string lookup by key, category and language; switching language from the settings menu;
 * localising story lines by tag; per-language tables; editor export buttons; nickname generators;
 * and text components driven by settings. Each test starts after the constructor has advanced ten
 * frames. Tests that change a language or setting advance more frames before asserting, so
 * components can pick up the change. Small helpers fetch language data, read the first state log
 * entry and switch to Czech.
 */
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using static Melnelin.TextStrings;

namespace Melnelin.Tests
{
	/// <summary>A4: texts, languages and nicknames, run on the engine loop.</summary>
	public class A4TextTests : GameTest
	{
		/// <summary>
		/// Runs ten engine frames before every test, so the game loop is already going when
		/// assertions start.
		/// </summary>
		public A4TextTests() => Frames(10);

		private static LanguageData Lang(Language l) => Game.Text.GetLanguage(l);

		/// <summary>
		/// Reads the first entry of the state log, which the story test compares with the status
		/// line it expects.
		/// </summary>
		private static string LastStatus => Game.State.log[0].Text;

		private static void Czech() => Game.Text.SetCurrentLanguage(Language.Czech);

		// A4.1
		[Fact]
		public void StringsByTrimmedKeyInCategoryAndLanguage()
		{
			TextStrings t = Game.Text;
			// The key is passed with surrounding spaces, so this passes only if lookup trims keys
			// before matching.
			Assert.Equal("Scroll", t.GetText(" ui_scroll ", Category.UI));
			Assert.Equal(4, t.GetAll("ui_saveload_ago_", Category.UI).Count);
			Entry e = t.Get("ui_saveload_ago");
			Assert.Equal(("X-Saved", "XXXXX"), (e.Get(Language.X_TEST), e.Get(Language.XXXX)));
			// Asking in a category that lacks the key returns null and logs the key's name.
			Assert.Contains("Missing entry ui_scroll", Log(() => Assert.Null(t.Get("ui_scroll", Category.Fn))));
			Czech();
			Assert.Equal("Posunout", T.UI("ui_scroll"));
			// Czech has no text for this entry, so Get with no language returns the English text
			// and logs the gap.
			Assert.Contains("Missing text ui_saveload_ago lng Czech", Log(() => Assert.Equal("Saved", e.Get())));
		}

		// A4.2
		[Fact]
		public void LanguageSettingSwitchesTextsCachesAndSprites()
		{
			// The cache is filled while English is current; the later Get checks that it
			// recomputes after the language changes.
			var cache = new CachedText();
			Assert.Equal("Scroll", cache.Get(() => T.UI("ui_scroll")));
			Press(GameInput.Pause);
			Click(Example.GameScene.Get<ButtonGroup>(Game.UI.PauseMenu, "Buttons").Buttons[2].buttonRoot);
			UISettingsItem row = Game.UI.Settings.GetComponentsInChildren<UISettingsItem>()[0];
			// The first settings row is the language picker; one step right moves English to Czech
			// and relabels the row in that language.
			Click(row.StepRight);
			Assert.Equal((Language.Czech, "ČEŠTINA"), (CurrentLanguage, row.EnumLabel.text));
			Assert.Same(Lang(Language.Czech), CurrentLanguageData);
			Assert.Equal("Posunout", cache.Get(() => T.UI("ui_scroll")));
			Assert.Equal("wrench", new Item("wrench").GetVariantSprite().name);
		}

		/// <summary>
		/// Capitalize follows the current language's culture: Turkish maps i to dotted İ, while
		/// English gives plain I.
		/// </summary>
		[Theory]
		[InlineData(Language.English, "ISTANBUL")]
		[InlineData(Language.Turkish, "İSTANBUL")]
		public void CapitalizeInTheLanguagesCulture(Language l, string text)
		{
			Game.Text.SetCurrentLanguage(l);
			Assert.Equal(text, T.Capitalize("istanbul"));
		}

		// A4.3
		[Fact]
		public void StoryLineLocalisedByItsTagInTheSequenceSheet()
		{
			Czech();
			// The trailing tag _hello is the line's key in the camp sheet.
			Story("=== hi ===\nSTATUS: Hello there. # _hello", "camp");
			Game.Trigger("hi");
			// Three frames let the trigger run the knot and post the status before it is read.
			Frames(3);
			Assert.Equal("Ahoj.", LastStatus);
		}

		[Fact]
		public void InkfileTokenPicksTheSheetAndAMissingLineKeepsTheOriginal()
		{
			Czech();
			Game.Director.CurrentSequenceName = "other";
			// With the inkfile token set, the camp sheet is used even though the sequence is named
			// other; face(happy) lacks the underscore and is not taken as the key.
			Game.State.SetToken("inkfile", "camp");
			Assert.Equal("Ahoj.", Game.TextData.LocalizeLine("Hello there.", new() { "face(happy)", "_hello" }));
			// An unknown key is logged with its underscore stripped, and the line comes back
			// unchanged.
			Assert.Contains("Missing line nope in camp", Log(() => Assert.Equal("Bye.", Game.TextData.LocalizeLine("Bye.", new() { "_nope" }))));
			Game.State.RemoveToken("inkfile");
			Assert.Equal("Hello there.", Game.TextData.LocalizeLine("Hello there.", new() { "_hello" }));
			// Traced: "Old Bot" is lower-cased, spaces become underscores, and name_ is prefixed,
			// giving name_old_bot.
			Assert.Equal("name_old_bot", TextData.GetCharacterNameKey("Old Bot"));
		}

		// A4.4
		[Fact]
		public void LanguageTablesByIndexAndRightToLeftEntries()
		{
			LanguageData en = Lang(Language.English);
			Assert.Equal(("Scroll", "Hello there."), (en.GetString(1, 0), en.GetDialogue(0, 0)));
			// Negative or too-large indexes each give null; the ?? chain yields null only if all
			// three do.
			Assert.Null(en.GetString(-1, 0) ?? en.GetString(1, 9999) ?? en.GetDialogue(0, -1));
			Assert.Contains("Missing table 99", Log(() => Assert.Null(en.GetString(99, 0))));
			var persian = ScriptableObject.CreateInstance<LanguageData>();
			Example.GameScene.Set(persian, "_isRightToLeft", true);
			Example.GameScene.Set(persian, "_isFarsi", true);
			var entry = new LanguageData.ParsedEntry { text = "Room 12", translations = new string[11] };
			// Translations are indexed by language value minus two.
			entry.translations[(int)Language.Persian - 2] = "اتاق 12";
			// English gives the entry's own text; Farsi data is expected to rewrite the digits as
			// Persian digits; Dutch has no slot filled and gives null, not a fallback.
			Assert.Equal(("Room 12", "اتاق ۱۲", null), (entry.Get(Language.English, en), entry.Get(Language.Persian, persian), entry.Get(Language.Dutch, persian)));
		}

		// A4.5
		[Fact]
		public void EditorButtonsWriteBrokenLinesDiffAndNicks()
		{
			var data = ScriptableObject.CreateInstance<LanguageData>();
			data.language = Language.Czech;
			data.StringTables.Add(new LanguageData.Table { name = "Fn", lines = { new LanguageData.Entry { key = "ok", text = "Byl s/a/o/i/ tam" }, new LanguageData.Entry { key = "bad", text = "Byl jsi s/ona/on/oni" } } });
			// Only the bad line is written out: table, zero-based line index, key and its slash
			// groups joined by " | ".
			data.FindBrokenLines();
			Assert.Equal(new[] { "Fn Line 1 (key bad): ona | on | oni" }, File.ReadAllLines(Path.Combine(DataPath, "FixFox_brokenLines_Czech.txt")));
			LanguageData en = Lang(Language.English);
			Example.GameScene.Set(en, "_compareTo", Lang(Language.Czech));
			// Each entry whose text differs is written as category|key|Czech text.
			en.CompareTo();
			Assert.Equal(new[] { "UI|ui_scroll|Posunout", "UI|ui_settings_lng_self|Čeština", "camp|hello|Ahoj." }, File.ReadAllLines(Path.Combine(DataPath, "English_diff.txt")));
			en.NickGenerator.GenerateNames();
			// All 100 generated nicknames in the file must be distinct.
			Assert.Equal(100, File.ReadAllLines(Path.Combine(DataPath, "NickGeneratorEnglish_100.txt")).Distinct().Count());
		}

		// A4.6
		[Fact]
		public void RandomisedBotIsNamedByTheLanguagesNickGenerator()
		{
			var go = new GameObject("Bot");
			// Kept inactive while the bot is added and wired, so its startup runs only at
			// SetActive(true), with fields already filled.
			go.SetActive(false);
			go.transform.SetParent(Game.CurrentRoom.transform, false);
			go.AddComponent<Bot>().m_Randomized = true;
			Example.Wiring.Fill(go);
			go.SetActive(true);
			Frames(1);
			Assert.Matches("^[A-Z][eaoiuytnshrdlcmwfgpbvk]{2,}$", go.name);
		}

		[Theory]
		[InlineData(Language.English, "^[A-Z][eaoiuytnshrdlcmwfgpbvk]{2,9}$")]
		[InlineData(Language.Czech, "^(K|L|M|N|P|R|S|T|V|Z|D|J|B|H|Ch|Š|Č|Ř|Ž|A|E|I|O|U|Y|Á|É|Í|Ou)(a|e|i|o|u|y|á|é|í|k|l|m|n|p|r|s|t|v|z|d|j|b|h|ch|š|č|ř|ž){2,}$")]
		public void NicksAreCapitalisedSyllablesLongerThanTwoLetters(Language l, string pattern)
		{
			// A fixed seed makes the hundred nicks repeatable.
			UnityEngine.Random.InitState(7);
			for (int i = 0; i < 100; i++)
				Assert.Matches(pattern, Lang(l).NickGenerator.BuildNick());
		}

		[Fact]
		public void KoreanNicksAreOneToFourComposedSyllables()
		{
			UnityEngine.Random.InitState(7);
			var korean = ScriptableObject.CreateInstance<NickGeneratorKorean>();
			string[] nicks = Enumerable.Range(0, 100).Select(_ => korean.BuildNick()).ToArray();
			Assert.All(nicks, n => Assert.Matches("^[\uAC00-\uD7A3]{1,4}$", n));
			// With seed 7, the hundred nicks must include every length from one to four.
			Assert.Equal(new[] { 1, 2, 3, 4 }, nicks.Select(n => n.Length).Distinct().OrderBy(x => x));
		}

		// A4.7
		[Fact]
		public void StatusTextTakesFontSizeAndFaceFromSettings()
		{
			Game.Settings.SetSettingInt(Settings.Id.TextSize, 2);
			Game.UI.Status.Show("Big");
			TMP_Text text = Game.UI.Status.GetComponentInChildren<TMP_Text>();
			Assert.Equal((26f, "Pixel"), (text.fontSize, text.font.name));
			Game.Settings.SetSettingInt(Settings.Id.Font, 1);
			// The face changes on the next frame, so the test waits before reading it.
			Frames(1);
			Assert.Equal("OpenDyslexic", text.font.name);
			Game.Settings.SetSettingInt(Settings.Id.Font, 0);
			Czech();
			Frames(1);
			// Czech under the default font setting is expected to use the Latin-extended pixel
			// face.
			Assert.Equal("PixelLatinExt", text.font.name);
		}

		[Fact]
		public void RightToLeftLanguageAlignsTextRightAndScaleAndHeightFollowTheirSetting()
		{
			var persian = ScriptableObject.CreateInstance<LanguageData>();
			persian.language = Language.Persian;
			Example.GameScene.Set(persian, "_isRightToLeft", true);
			Game.Text.languages.Add(persian);
			Game.Text.SetCurrentLanguage(Language.Persian);
			var label = new GameObject("Label", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
			label.transform.SetParent(Game.UI.transform, false);
			// Starts left-aligned; after a frame under a right-to-left language it must be
			// right-aligned and marked right-to-left.
			label.horizontalAlignment = HorizontalAlignmentOptions.Left;
			label.gameObject.AddComponent<UpdateBySettings>().ApplySettings(Settings.Id.Font, UpdateBySettings.ActionKind.SetFontFace);
			var scale = label.gameObject.AddComponent<UpdateBySettings>();
			scale.ApplySettings(Settings.Id.TextSize, UpdateBySettings.ActionKind.SetScale);
			// Values is indexed by the TextSize setting, so index 0 picks scale 0.8 and, below,
			// height 30.
			Example.GameScene.Set(scale, "Values", new[] { 0.8f, 1f, 1.2f });
			var height = label.gameObject.AddComponent<UpdateBySettings>();
			height.ApplySettings(Settings.Id.TextSize, UpdateBySettings.ActionKind.SetHeight);
			Example.GameScene.Set(height, "Values", new[] { 30f, 40f, 50f });
			Game.Settings.SetSettingInt(Settings.Id.TextSize, 0);
			Frames(1);
			Assert.True(label.isRightToLeftText);
			Assert.Equal((HorizontalAlignmentOptions.Right, 0.8f, 30f), (label.horizontalAlignment, label.transform.localScale.x, ((RectTransform)label.transform).sizeDelta.y));
		}

		// A4.8
		[Fact]
		public void LongLabelIsSquashedToItsWidthAndRestored()
		{
			var label = new GameObject("Label", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
			label.transform.SetParent(Game.UI.transform, false);
			((RectTransform)label.transform).sizeDelta = new Vector2(100, 20);
			// The expected x scale is box width over preferred width; a text 250 wide in this
			// 100-wide box gives 0.4.
			label.gameObject.AddComponent<TextLimits>();
			label.text = "A label far too long for its box";
			Frames(1);
			Assert.Equal(100f / label.GetPreferredValues().x, label.transform.localScale.x, 3);
			label.text = "A label far, far longer still than its box can hold";
			Frames(1);
			Assert.Equal(100f / label.GetPreferredValues().x, label.transform.localScale.x, 3);
			label.text = "Short";
			Frames(1);
			// Once the text fits its box, the x scale returns to 1.
			Assert.Equal(1f, label.transform.localScale.x);
		}
	}
}
