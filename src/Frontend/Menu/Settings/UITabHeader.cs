/*
 * Holds references to one tab header's active and inactive visuals, labels, notification dot and
 * button, which UISettings sets and toggles.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Melnelin
{
	public class UITabHeader : MonoBehaviour
	{
		public int Index { get; set; }

		public RectTransform TabActive;

		public RectTransform TabInactive;

		public TMP_Text label;

		public TMP_Text labelInactive;

		public NotificationDot Notification;

		public Button Button;

		public delegate void OnTabClickedDelegate(int index);
	}
}
