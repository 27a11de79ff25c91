/*
 * A breakable object whose wrecked state persists. Hit removes it, plays a crash sound, gives a
 * 50% chance of a drop from the current region's reward tier, and saves the object. On load, saved
 * data "1" hides it again.
 */
using UnityEngine;
using NaughtyAttributes;

namespace Melnelin
{

	public class Wreckable : MonoBehaviour, ISavable
    {
        GameObject ISavable.gameObject => gameObject;
        Transform ISavable.transform => transform;

        private void Start()
        {
            Game.State.TryLoad(this);
        }
		public void Hit()
        {
            gameObject.SetActive(false);

            // Destroy is deferred to the end of the frame, so the save below can still reference
            // this object.
            Destroy(this.gameObject);

            Game.Audio.PlaySound("scenes/Junkyard/trash_destroyed");

            int tier = GameData.GetRegionRewardTier(Game.RoomList.RegionID);
            GameData.Item drop = Game.Data.GetDropByTier(tier);

            // Random.value lies in 0..1, so the drop is granted in roughly half of the hits.
            if (Random.value > 0.5f)
            {
                Game.Player.AddItem(drop.id);
            }

            Game.State.Save(this);
        }

        public void LoadData(string dataString, Transform parent)
        {
            if (dataString == "1")
            {
                gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Always "1": a record exists only once Hit has saved it, so any loaded record means the
        /// object was wrecked.
        /// </summary>
        public string GetSaveData(Transform parent)
        {
            return "1";
        }
    }
}
