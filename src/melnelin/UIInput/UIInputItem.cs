/*
 * Shows one input remapping row with its label and the current binding. It sends hover and click
 * events from its UIInputBinding to the base hover handler and to OnShowListener, which receives
 * the row.
 */
using UnityEngine;
using TMPro;

using Rewired;

namespace Melnelin
{
	public class UIInputItem: UISettingsItemBase
	{
		[SerializeField] private TMP_Text Label = null;
		[SerializeField] private UIInputBinding Binding = null;
		private InputRow _row = null;

		/// <summary>
		/// Holds the data for one remapping row: the action, the axis range, the mapped element and
		/// whether it belongs to keyboard and mouse or to a gamepad.
		/// </summary>
		public class InputRow
		{
			public InputAction action = null;
			public AxisRange range;
			public ActionElementMap aem = null;
			public string label = null;
			public bool keyboardMouse;
			public System.Action onRemapped = null;
		}


		void Awake()
		{
			Input = this;
			Binding.OnHoveredListener += ()=> {
                OnHoverListener();
            };
			Binding.OnClickedListener += ()=> {
                OnSubmitPressed();
            };
		}

		public System.Action<InputRow> OnShowListener;
		public override void OnSubmitPressed()
		{
			OnShowListener(_row);
		}

        public override void SetFocusActive(bool active)
        {
            Binding.SetFocusActive(active);
        }

		public void SetBinding(InputRow row)
		{
			// SetBinding must be called before UpdateValue, which reads _row.
			_row = row;
			Label.SetText(row.label ?? "");
			UpdateValue();
		}

		public void UpdateValue()
		{
			// The binding is looked up under the keyboard-and-mouse family or under the gamepad
			// family, depending on the row.
			GameInput.ControllerFamily family = _row.keyboardMouse ? GameInput.ControllerFamily.KeyboardMouse : GameInput.ControllerFamily.Gamepad;
			string label = GameInput.Instance.GetInputDisplayName(
				_row.action.name, _row.range, family, _row
			);
			Binding.SetValue(label);
		}
	}
}
