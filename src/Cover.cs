/*
 * A cover object that hides its contents until it is interacted with. Removing it hides the cover,
 * shows the contents and saves the removed state ("off"). On load, that state is restored before
 * Start decides whether to hide the contents.
 */
using UnityEngine;

namespace Melnelin
{
	public class Cover : Interactive, ISavable
	{
		[SerializeField] private GameObject Contents;
		private bool _removed;

		private void Start()
		{
			// Loading can call SetRemoved, so the contents are hidden only for a cover still in
			// place.
			Game.State.TryLoad(this);

			if (!_removed)
			{
				Contents.SetActive(false);
			}
		}
        
        public override void Interact()
        {
            base.Interact();

			SetRemoved();
			Game.State.Save(this);
        }
        
		public string GetSaveData(Transform parent)
		{
			if (!_removed)
			{
				return "on";
			}
			else
			{
				return "off";
			}
		}

		public void LoadData(string data, Transform parent)
		{
			// Any saved string containing "off" counts as removed. "on" leaves the cover as
			// placed.
			if (data.Contains("off"))
			{
				SetRemoved();
			}
		}

		private void SetRemoved()
        {
            _removed = true;
			gameObject.SetActive(false);
            Contents.SetActive(true);
        }

        GameObject ISavable.gameObject => gameObject;
        Transform ISavable.transform => transform;
	}
}
