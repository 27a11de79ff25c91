using System;
using static Melnelin.TextStrings;

namespace Melnelin
{
	/// <summary>
	/// Short access to the TextStrings categories. A text is never null: a missing key
	/// gives the key itself (and TextStrings' warning), an empty key an empty text.
	/// </summary>
	public static class T
	{
		private static string Text(string key, Category category)
		{
			if (string.IsNullOrEmpty(key))
				return "";
			return TextStrings.Instance.Get(key, category)?.Get() ?? key;
		}

		private static Entry EntryOrNull(string key, Category category) => TextStrings.Instance.Get(key, category, true);

		/// <summary>A text followed by the glyph token of an input action, cached per language.</summary>
		private static string WithInput(Func<string> text, string inputAction, ref CachedText cache)
		{
			cache ??= new CachedText();
			return cache.Get(() => text() + " _INPUT_" + inputAction + "_");
		}

		public static string Fn(string key) => Text(key, Category.Fn);

		public static string Fn(string key, string inputAction, ref CachedText cache) => WithInput(() => Fn(key), inputAction, ref cache);

		/// <summary>One of the texts whose keys start with <paramref name="key"/>, chosen by <paramref name="variant"/>.</summary>
		public static string Fn(string key, int variant)
		{
			var all = TextStrings.Instance.GetAll(key, Category.Fn);
			return all.Count == 0 ? Fn(key) : all[variant % all.Count].Get();
		}

		public static Entry FnE(string key) => EntryOrNull(key, Category.Fn);

		public static string UI(string key) => Text(key, Category.UI);

		public static string UI(string key, string inputAction, ref CachedText cache) => WithInput(() => UI(key), inputAction, ref cache);

		public static Entry UIE(string key) => EntryOrNull(key, Category.UI);

		public static string Obj(string key) => Text(key, Category.Obj);

		public static Entry ObjE(string key) => EntryOrNull(key, Category.Obj);

		public static Entry NaE(this string key) => EntryOrNull(key, Category.Names);

		/// <summary>The whole text in capitals, in the current language's culture.</summary>
		public static string Capitalize(string text) => TextStrings.Instance.Capitalize(text);
	}
}
