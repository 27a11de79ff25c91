// Stand-in for TextMesh Pro (TMPro): text components as state holders.
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : MaskableGraphic
	{
		public string text { get; set; } = "";
	}

	public class TextMeshProUGUI : TMP_Text { }
}
