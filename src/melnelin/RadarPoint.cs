/*
 * Tracks whether a map location has been discovered (the player came near) and explored (the
 * player entered its zone). It saves both flags and blinks for two seconds when either one is
 * newly set. Start adds the point to its parent Room's RadarPoints list, loads the saved flags and
 * subscribes to the Location's zone-entered event. Update handles proximity discovery, and
 * OnLocationZoneEntered marks the point explored, sets a visit token and may fire the taxi-unlock
 * trigger.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Melnelin
{
    public class RadarPoint : MonoBehaviour, ISavable
    {
		public bool Discoverable = true;
		public bool ShowOnMap = true;
		public string RequireTag;
		public bool Discovered;
		public bool Explored;
		public Location Location;		

		float m_DiscoverDistance = 150f;
		/// <summary>
		/// A negative value means not blinking; Update counts up from 0 and resets to -1 once 2
		/// seconds have passed.
		/// </summary>
		float m_BlinkTimer = -1f;
		public bool isBlinking { get { return m_BlinkTimer >= 0f; } }

		GameObject ISavable.gameObject { get { return gameObject; } }
		Transform ISavable.transform { get { return transform; } }

		private string caption;

		void Start()
		{
			// Expects a Room above this object in the hierarchy; the list is created by whichever
			// point registers first.
			var container = GetComponentInParent<Room>();
			if (container.RadarPoints == null)
			{
				container.RadarPoints = new List<RadarPoint>();
			}
			container.RadarPoints.Add(this);

			Game.State.TryLoad(this);

			if (Location != null)
			{
				caption = Location.DisplayName;
				Location.OnZoneEntered += OnLocationZoneEntered;
			}
		}

		public void Discover()
		{
			Discovered = true;
			m_BlinkTimer = 0f;
			Game.State.Save(this);
		}


		public string GetCaption()
		{
			return caption;
		}


		void Update()
		{

			if (m_BlinkTimer >= 0f)
			{
				m_BlinkTimer += Time.deltaTime;
				if (m_BlinkTimer > 2f)
					m_BlinkTimer = -1f;
			}


			if (Discoverable && Location != null)
			{
				// If player did not happen to visit before discovering, check for proximity-based discovery
				if (!Discovered || !Explored)
				{
					// Proximity discovery waits until the room has run for more than 3 seconds,
					// then fires within 150 units of the player.
					if (Game.RoomTime > 3f)
					{
						var distance = Vector3.Distance(transform.position, Game.Player.transform.position);
						if (!Discovered && distance < m_DiscoverDistance)
						{
							Discovered = true;
							Debug.Log("" + name + " loc " + Location.name + " DISCOVERED =======================================");
							Game.UI.Status.Show(T.Fn("fn_radar_location_discovered"), UIStatus.StatusType.Info);
							Game.Audio.PlaySound("ui/newlocation_notification");
							m_BlinkTimer = 0f;
							Game.State.Save(this);
						}
					}
				}
			}
		}



		void OnLocationZoneEntered()
		{
			if (!Explored)
			{
				// The visited count is read before this point is marked and its token is set. The
				// trigger fires only if the count rose and now equals the required number; for
				// example, 4 before, 5 after and 5 required fires it.
				int mapLocationsVisited = 0;
				if (Game.CurrentRoom.IsOutdoors()) { mapLocationsVisited = Game.Drones.GetTaxiLocationsVisited().Count; }

				Explored = true;
				Debug.Log("" + name + " EXPLORED =======================================");

				if (Location != null)
				{
					var token = string.Format("visitedloc{0}", Location.ID);
					Game.State.SetToken(token);
				}

				m_BlinkTimer = 0f;

				Game.State.Save(this);


				if (Game.CurrentRoom.IsOutdoors() && Game.State.HasToken(Drones.TokenTaxi))
				{
					int exploredCount = Game.Drones.GetTaxiLocationsVisited().Count;
					int requiredCount = Game.Drones.GetTaxiLocationsRequired();

					// PROGRESS ADDED TO AUTO-FT
					bool triggerFT = mapLocationsVisited < exploredCount && exploredCount == requiredCount;

					Debug.Log(string.Format("visited {0} required {1}", exploredCount, requiredCount));

					if (triggerFT && Game.Player.ControlsMovementEnabled)
					{
						Game.Trigger(Drones.TriggerTaxiUnlocked, null, false, null, new List<List<string>>
						{
							new List<string> { "_REGION_", Game.RoomList.GetRegionName() }
						});
					}
				}
			}
		}


		public string GetSaveData(Transform parent)
		{
			var data = new List<string>();

			if (Discovered) { data.Add("discovered"); }
			if (Explored) { data.Add("explored"); }

			// Produces "discovered,explored", a single flag, or an empty string when neither flag
			// is set.
			return string.Join(",", data);
		}

		public void LoadData(string data, Transform parent)
		{
			// Loading can only set flags, never clear them, so flags already true stay true.
			if (data.Contains("discovered")) { Discovered = true; }
			if (data.Contains("explored")) { Explored = true; }
		}
	}
}
