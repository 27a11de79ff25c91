/*
 * Relays clicks and hovers from its UI element to the listener delegates. It also shows a text
 * label and a focus highlight.
 */
using UnityEngine;
using TMPro;

namespace Melnelin
{
	public class UIInputBinding: MonoBehaviour
	{
		[SerializeField] private TMP_Text Label = null;
		[SerializeField] private GameObject Focus = null;
		public System.Action OnClickedListener;
        public System.Action OnHoveredListener;

        public void SetFocusActive(bool active)
        {
            Focus.SetActive(active);
        }

        public void OnClicked()
        {
			// A listener must be attached first; UIInputItem attaches both in Awake.
			this.OnClickedListener();
        }

        public void OnHovered()
        {
			this.OnHoveredListener();
        }

		public void SetValue(string label)
		{
			Label.SetText(label);
		}
	}
}
