/*
 * Marks a deliverable in the world with a label, switching between a marked and a focused look.
 * SetDeliverable fills in the label, anchors the fixture at the deliverable's position and starts
 * unfocused. Update focuses the marker only while the area selector is visible and has this
 * deliverable selected, and touches the objects only when that state flips.
 */
using TMPro;
using UnityEngine;

namespace Melnelin
{
	public class UIDeliverableMarker : MonoBehaviour
	{
		public WorldFixtureUI Fixture;
		public GameObject Marked;
		public GameObject Focused;
		public TMP_Text Label;

		private bool _focused;

		private Deliverable _deliverable;

		public void SetDeliverable(Deliverable deliverable)
		{
			Label.SetText(deliverable.Data.GetName());
			_deliverable = deliverable;
			this.Fixture.WorldPosition = deliverable.transform.position;
			this.SetFocused(false);
		}

		public void SetFocused(bool focused)
		{
			Marked.SetActive(!focused);
			Focused.SetActive(focused);
			_focused = focused;
		}

		private void Update()
		{
			var newFocus = false;
			if (Game.UI.AreaSelector.Visible && Game.UI.AreaSelector.SelectedPickable == _deliverable)
			{
				newFocus = true;
			}

			if (_focused != newFocus)
			{
				_focused = newFocus;
				SetFocused(_focused);
			}
		}
	}
}
