/*
 * Lets the controlled character pick up and drop Carriable objects. Each frame it sets the empty
 * or carrying skin. While this object is the player-controlled one and movement is enabled, it
 * finds the nearest carriable in the pickup zone, shows the matching control hint and toggles on
 * the Action button. Carried objects are reparented under the carry point and returned to this
 * object's parent on drop.
 */
using FMODUnity;
using UnityEngine;

namespace Melnelin
{
	public class Carrying : MonoBehaviour
	{
        [EventRef]
		public string AudioPickup;
        [EventRef]
		public string AudioDrop;
		
		public Transform m_CarryPosition;
		public GameObject m_SkinEmpty;
		public GameObject m_SkinCarry;

		public Collider2D PickupZone;
        [SerializeField]
        private bool SameFloorOnly = true;

		/// <summary>
		/// Nearest pickable object this frame. It stays null while something is already carried,
		/// because the search is skipped then.
		/// </summary>
		private Carriable m_NearCarriable;
		private Carriable m_Carried;
		
        private TextStrings.CachedText _hintPickup;
        private TextStrings.CachedText _hintDrop;
		
		/// <summary>
		/// Preallocated result buffer passed to every collision query.
		/// </summary>
		private UtilCollision.Record<Carriable>[] _carriableHitCache = new UtilCollision.Record<Carriable>[100];

		private void Update()
		{
			if (m_SkinEmpty != null)
			{
				m_SkinEmpty.SetActive(m_Carried == null);
			}
			
			if (m_SkinCarry != null)
			{
				m_SkinCarry.SetActive(m_Carried != null);
			}
			
			if (Game.Player.ControlsMovementEnabled && Game.Player.Controlled == gameObject)
			{
				updateNearCarriables();

				// Can drop
				if (m_Carried != null)
				{
					Game.UI.Captions.AddControlHint(T.Fn("fn_carry_drop_hint", "Action", ref _hintDrop));
					
				}
				// Can pick up
				else if (m_NearCarriable != null)
				{
					Game.UI.Captions.AddControlHint(T.Fn("fn_carry_pickup_hint", "Action", ref _hintPickup));
					// Highlights the object that would be picked up.
					Game.UI.SceneHUD.MarkObject = m_NearCarriable.gameObject;
				}

				// Pick up / drop
				if (GameInput.GetButtonDown("Action"))
				{
					CarryToggle();				
				}
			}
		}

		public void CarryToggle()
		{
			// Drop
			if (m_Carried != null)
			{
				// The drop sound plays here, in addition to the vibration in carry.
				Game.Audio.PlaySound(AudioDrop);
				carry(null);		
			}
			// Pickup
			else if (m_NearCarriable != null)
			{
				if (m_Carried == null)
				{
					Game.Audio.PlaySound(AudioPickup);
					carry(m_NearCarriable);
					// Fires an event named after the object, for example "Crate_lifted" for an
					// object named Crate.
					Game.Trigger(m_NearCarriable.name + "_lifted");
				}
			}
		}
		
		public bool IsCarrying()
		{
			return m_Carried != null;
		}

		private void updateNearCarriables()
		{
			Carriable nearest = null;
			float minDistance = float.PositiveInfinity;
			var list = UtilCollision.GetColliding(PickupZone, _carriableHitCache);

			if (m_Carried == null)
			{
				for (int i = 0; i < list.Count; i++)
				{
					Carriable carriable = list[i];
					if (carriable == null)
					{
						continue;
					}

					// skip if different floor
					Floor floor = GetComponentInParent<Floor>();
					bool space = Game.CurrentRoom.Space;
					if (space && SameFloorOnly && carriable.GetComponentInParent<Floor>() != floor)
					{
						continue;
					}

					float d = Vector2.Distance(transform.position, carriable.transform.position);
					if (d < minDistance)
					{
						minDistance = d;
						nearest = carriable;
					}
				}
			}
			
			m_NearCarriable = nearest;
		}

		private void carry(Carriable carriable)
		{
			if (m_Carried != null)
			{
				GameInput.Vibrate(0.4f, 0.15f);
				
				// Release
				m_Carried.transform.parent = transform.parent;
				Persistent.OnTransformUpdated(m_Carried.transform);
				m_Carried = null;
			}
			
			if (carriable != null)
			{
				GameInput.Vibrate(0.4f, 0.15f);
				
				// Pickup
				m_Carried = carriable;
				m_Carried.transform.parent = m_CarryPosition;
				// The object snaps to the carry point with no local rotation. Its own PickupSound
				// plays in addition to AudioPickup.
				m_Carried.transform.position = m_CarryPosition.position;
				m_Carried.transform.localEulerAngles = Vector3.zero;

				if (!string.IsNullOrEmpty(m_Carried.PickupSound))
				{
					Game.Audio.PlaySound(m_Carried.PickupSound);
				}
			}
		}
	}
}
