/*
 * Counts down drill hits on an obstacle and shows the step visual for each hit. When the last hit
 * lands, it hides itself, reveals _contents, saves "off", fires "drilled_" plus its name, and
 * sometimes gives loot. Loading saved "off" data puts it back in the removed state.
 */
using UnityEngine;

namespace Melnelin
{
    public class Drillable : MonoBehaviour, ISavable
    {
        UnityEngine.GameObject ISavable.gameObject => gameObject;
        UnityEngine.Transform ISavable.transform => transform;

        private readonly string TriggerDrilled = "drilled";
        private readonly float DrillableRewardChance = 0.5f;

        [SerializeField]
        private int _steps = 3;

        [SerializeField]
        private GameObject _contents;

        [SerializeField]
        private GameObject[] _stepContents;

        private bool _removed;

        private int _stepsRemaining;

        void Start()
        {
            // The count is reset before TryLoad, and a saved removed state then comes back through
            // LoadData.
            _stepsRemaining = _steps;
            Game.State.TryLoad(this);
            // _contents stays hidden until the obstacle is removed.
            if (!_removed && _contents != null)
                _contents.SetActive(false);
        }

        public void Drill()
        {
            _stepsRemaining--;

            // current is the number of hits done. With _steps 3, the first hit leaves 2 remaining
            // and current 1, so only _stepContents[1] is active.
            int current = _steps - _stepsRemaining;
            if (_stepContents != null)
                for (int i = 0; i < _stepContents.Length; i++)
                    if (_stepContents[i] != null)
                        _stepContents[i].SetActive(i == current);

            if (_stepsRemaining == 0)
            {
                SetRemoved();
                Game.State.Save(this);
                Game.Trigger(TriggerDrilled + "_" + name);

                // Chance of receiving a loot drop
                bool reward = Random.value < DrillableRewardChance;
                if (Game.CurrentRoom.IsOutdoors() && !Game.Director.IsSequenceRunning && reward)
                {
                    int tier = Game.RoomList.LootTier;
                    var drop = Game.Data.GetDropByTier(tier, null, true);
                    Game.Player.AddItem(drop.id, true);
                    Game.Trigger("receive_drillable_reward");
                }
            }
        }

        private void SetRemoved()
        {
            _removed = true;
            gameObject.SetActive(false);
            if (_contents != null)
                _contents.SetActive(true);
        }

        public string GetSaveData(Transform parent)
        {
            if (!_removed)
                return "on";
            else
                return "off";
        }

        public void LoadData(string data, Transform parent)
        {
            // Any data containing "off" restores the removed state, and anything else leaves the
            // obstacle in place.
            if (data.Contains("off"))
                SetRemoved();
        }
    }
}
