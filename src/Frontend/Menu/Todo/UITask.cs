/*
 * Displays one task line: the text is uppercased, input tokens are formatted by UITooltips, and
 * leading and trailing underscores are trimmed.
 */
using TMPro;
using UnityEngine;

namespace Melnelin
{
	public class UITask : MonoBehaviour
	{
		public TMP_Text label;

		public void SetData(UITodo.TaskData data)
		{
			string text = data.Task.ToUpper();
			text = UITooltips.ParseInputs(text, UITooltips.InputColor);
			text = text.Trim(new char[1] { '_' });
			label.SetText(text);
		}
	}
}
