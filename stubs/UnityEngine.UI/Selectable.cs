// Stand-in for UnityEngine.UI controls (Unity UI package): Selectable, Button, Slider, Scrollbar and
// ScrollRect as state holders with real events.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[Serializable]
	public struct ColorBlock
	{
		public Color highlightedColor;
		public Color disabledColor;
	}

	public class Selectable : UIBehaviour
	{
		public bool interactable = true;
		public ColorBlock colors = new ColorBlock
		{
			highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
			disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f)
		};
	}

	public class Button : Selectable
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick = new ButtonClickedEvent();

		/// <summary>What a pointer click does: onClick, while the button is active and interactable.</summary>
		public void OnPointerClick(PointerEventData eventData)
		{
			if (isActiveAndEnabled && interactable)
				onClick.Invoke();
		}
	}

	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float> { }

		[SerializeField] private float m_MinValue;
		[SerializeField] private float m_MaxValue = 1f;
		[SerializeField] private bool m_WholeNumbers;
		[SerializeField] private float m_Value;

		public SliderEvent onValueChanged = new SliderEvent();

		public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, true); } }
		public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, true); } }
		public bool wholeNumbers { get => m_WholeNumbers; set { m_WholeNumbers = value; Set(m_Value, true); } }

		/// <summary>Clamped to minValue..maxValue, rounded when wholeNumbers; a change raises onValueChanged.</summary>
		public float value { get => m_Value; set => Set(value, true); }

		public void SetValueWithoutNotify(float input) => Set(input, false);

		private void Set(float input, bool notify)
		{
			float v = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
			if (m_WholeNumbers)
				v = Mathf.Round(v);
			if (v == m_Value)
				return;
			m_Value = v;
			if (notify)
				onValueChanged.Invoke(v);
		}
	}

	public class Scrollbar : Selectable
	{
		[SerializeField] private float m_Value;
		[SerializeField] private float m_Size = 0.2f;

		/// <summary>The scroll position, 0..1.</summary>
		public float value { get => m_Value; set => m_Value = Mathf.Clamp01(value); }

		/// <summary>The handle's share of the bar, 0..1.</summary>
		public float size { get => m_Size; set => m_Size = Mathf.Clamp01(value); }
	}

	public class ScrollRect : UIBehaviour
	{
		public RectTransform content;
		public RectTransform viewport;
	}
}
