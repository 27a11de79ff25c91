// Stand-in for RTLTMPro (right-to-left text for TextMesh Pro): a plain builder, and FixRTL reversing the
// characters of a right-to-left line (no letter shaping) and, unless numbers are preserved, writing its digits
// as Farsi or Arabic-Indic ones.
using System.Text;

namespace RTLTMPro
{
	public class FastStringBuilder
	{
		private readonly StringBuilder m_Builder;

		public FastStringBuilder(int capacity) { m_Builder = new StringBuilder(capacity); }

		internal void Append(char c) => m_Builder.Append(c);

		public void Clear() => m_Builder.Clear();

		public void Reverse()
		{
			for (int i = 0, j = m_Builder.Length - 1; i < j; i++, j--)
				(m_Builder[i], m_Builder[j]) = (m_Builder[j], m_Builder[i]);
		}

		public override string ToString() => m_Builder.ToString();
	}

	public static class RTLSupport
	{
		/// <summary>Appends the input's characters to the output in reverse order, digits as Farsi or Arabic-Indic ones unless preserved.</summary>
		public static void FixRTL(string input, FastStringBuilder output, bool farsi = true, bool fixTextTags = true, bool preserveNumbers = false)
		{
			for (int i = input.Length - 1; i >= 0; i--)
			{
				char c = input[i];
				if (!preserveNumbers && c >= '0' && c <= '9')
					c = (char)((farsi ? '\u06F0' : '\u0660') + (c - '0'));
				output.Append(c);
			}
		}
	}
}
