/*
 * A dig spot removed after a set number of Dig calls. Each call shows the matching step visual. On
 * the final step the spot hides itself, reveals its contents, saves the removed state, fires an
 * optional trigger and may give a random "puzzle" item. TryDig lets an event keyed on the time
 * period and location refuse the dig.
 */
using UnityEngine;

namespace Melnelin
{
	public class Diggable : MonoBehaviour, ISavable
	{
        [SerializeField] private GameObject contents;
        [SerializeField] private GameObject[] _stepContents;
		[SerializeField] private int steps = 3;
		[SerializeField] private string FinishedTrigger;
        private bool _removed;
		/// <summary>
		/// Reset from steps on every Start, so partial progress is not saved; only full removal is.
		/// </summary>
		private int _stepsRemaining;
		private Location _location;

		private readonly float DiggableRewardChance = 0.5f;

		private void Start()
		{
			_stepsRemaining = steps;
			Game.State.TryLoad(this);

			if (!_removed && contents != null)
			{
				contents.SetActive(false);
			}

            _location = GetComponentInParent<Location>();
		}

		public bool TryDig()
		{
			if (_location == null)
			{
				return true;
			}

			string period = Game.Time.currentPeriod.ToString().ToLowerInvariant();
			int id = _location.ID;

			// For example, period Morning at location 3 fires "dig_morning_loc3". A handled
			// trigger blocks the dig.
			if (Game.Trigger($"dig_{period}_loc{id}"))
			{
				return false;
			}

			return true;
		}

		public void Dig()
		{
			_stepsRemaining--;
			// With steps = 3, the first dig gives step 1, which activates only _stepContents[1].
			// The third gives step 3.
			int step = steps - _stepsRemaining;
			if (_stepContents != null)
			{
				for (int i = 0; i < _stepContents.Length; i++)
				{
					if (_stepContents[i] != null)
					{
						// False, true, false etc
						_stepContents[i].SetActive(i == step);
					}
				}
			}

			if (_stepsRemaining == 0)
			{
				SetRemoved();
				Game.State.Save(this);

				if (!string.IsNullOrEmpty(FinishedTrigger))
				{
					Game.Trigger(FinishedTrigger);
				}

				// 50% reward
				bool reward = UnityEngine.Random.value < DiggableRewardChance;
                if (Game.CurrentRoom.IsOutdoors() && !Game.Director.IsSequenceRunning && reward)
				{
					var rand = Game.Data.Data.Items.FindAll(x => x.TagList.Contains("puzzle"));
					var item = Utils.randomItem(rand);
					Game.Player.AddItem(item.id, true);
					Game.Trigger("receive_diggable_reward");
				}
			}
		}

		private void SetRemoved()
        {
            _removed = true;
			gameObject.SetActive(false);

			if (contents != null)
			{
            	contents.SetActive(true);
			}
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
			// Only a saved "off" restores the removed state. Otherwise the spot stays diggable
			// with full steps.
			if (data.Contains("off"))
			{
				SetRemoved();
			}
		}

        GameObject ISavable.gameObject => gameObject;
        Transform ISavable.transform => transform;
	}
}
