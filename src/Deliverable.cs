/*
 * A deliverable object whose presence depends on drone storage state. Data comes from the drone
 * asset list by id. Non-droppable items persist a picked-up flag, and droppable items despawn if
 * already stored. With AutoDespawn set, a stored item is removed on the next room change or once
 * it is off screen and no longer delivering. Each frame, the deliver or delivered animation clip
 * is chosen from the Delivering flag.
 */
using System;
using UnityEngine;

namespace Melnelin
{
	public class Deliverable : MonoBehaviour, ISavable
	{
		public bool AutoDespawn = true;

		public string DeliverableId;
		public bool Delivering;
		public float DespawnCooldown { get; set; }
		public bool JustDropped { get; set; }
		public bool PlayingCustom;
		public DeliverableData Data => _data;
		[SerializeField] private Animation _animation;
		[SerializeField] private AnimationClip _animationDeliver;
		[SerializeField] private AnimationClip _animationDelivered;

		private DeliverableData _data;

		private void Start()
		{
			_data = Game.Assets.DroneData.Deliverables.Find(x => x.Id == DeliverableId);

			// Try load state if item is not droppable
			if (_data != null && !_data.Droppable)
			{
				// A non-droppable item saves "1" before pickup, and loading that record despawns
				// it.
				Game.State.TryLoad(this);
			}
			// Despawn if its delivered
			else if (!JustDropped && Game.Drones.HasStored(DeliverableId))
			{
				Despawn();
				return;
			}

			// Stored items also despawn when the room changes. The handler is removed again in
			// Despawn and OnDestroy.
			if (AutoDespawn && Game.Drones.HasStored(DeliverableId))
			{
				Game.RoomList.OnBeforeRoomChanged += Despawn;
			}
		}

		private void Update()
		{
			if (DespawnCooldown > 0)
			{
				DespawnCooldown = Mathf.MoveTowards(DespawnCooldown, 0, Time.deltaTime);
			}

			if (_animation != null && !PlayingCustom)
			{
				// Clip choice follows Delivering unless a custom animation has taken over.
				AnimationClip newClip = Delivering ? _animationDeliver : _animationDelivered;
				if (_animation.clip == null || _animation.clip.name != newClip.name)
				{
					_animation.Play(newClip.name);
				}
			}

			// Despawn when on other side of screen and has been delivered
			if (AutoDespawn &&
				Game.Drones.HasStored(DeliverableId) && DespawnCooldown == 0 && !Delivering &&
				!Game.Camera.IsOnScreen(transform.position, 50) &&
				!Game.Player.transform.IsChildOf(transform))
			{
				string msg = T.Fn("fn_deliverable_returned").Replace("_NAME_", _data.GetName());
				Game.UI.Status.Show(msg, UIStatus.StatusType.Info);
				Despawn();
			}
		}

		public bool IsPickable()
		{
			// An item with a PickableIfToken can be picked up only once that token has been
			// gained.
			if (!String.IsNullOrEmpty(Data.PickableIfToken) && !Game.State.HasToken(Data.PickableIfToken))
			{
				return false;				
			}
			return true;
		}

		public void BeforePickedUp()
		{
			// Save state
			if (!_data.Droppable)
			{
				Game.State.Save(this);
			}
		}

        public void Despawn()
        {
			// Guards against despawning twice, for example from both the room-change event and
			// Update.
			if (gameObject == null || !gameObject.activeSelf)
			{
				return;
			}

			Debug.Log("Autodespawn delivereble " + name);
			Game.RoomList.OnBeforeRoomChanged -= Despawn;
			
			if (_data.Droppable)
			{
				// Droppable items are marked as no longer checked out, so they count as back in
				// storage.
				Game.Drones.SetCheckedOut(DeliverableId, false);
			}

            Destroy(gameObject);
        }

		private void OnDestroy()
		{
			Game.RoomList.OnBeforeRoomChanged -= Despawn;
		}

		public string GetSaveData(Transform parent)
		{
			// The record only needs to exist. Any saved value "1" means the item was taken.
			return "1";
		}

		public void LoadData(string data, Transform parent)
		{
			if (data == "1")
			{
				Despawn();
			}
		}

		GameObject ISavable.gameObject => gameObject;
		Transform ISavable.transform => transform;
	}
}
