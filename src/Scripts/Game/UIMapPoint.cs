/*
 * Map marker that forwards hover in and hover out to callbacks set by its owner. Both callbacks
 * are invoked without a null check, so they must be assigned before the point can be hovered.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Melnelin
{
	public class UIMapPoint : MonoBehaviour
	{
		public RectTransform RectTransform;
		public TMP_Text Label;
		public Image IconQuestion;
		public Image IconPoint;
		public Animation Animation;
		public Button Button;

		public Action OnHoveredCallback;
		public Action OnHoverOutCallback;

		public void OnHovered()
		{
			this.OnHoveredCallback();
		}

		public void OnHoverOut()
		{
			this.OnHoverOutCallback();
		}
	}
}
