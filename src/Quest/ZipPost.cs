/*
 * One end of a zipline, linked to its partner through SetOther. Its beam shows only while both
 * posts' stations are working. Interact requires a working station, the coathanger item and a
 * working partner, then offers a ride choice. Ride moves the player from this Cap to the partner's
 * Cap over 5 seconds along SpeedCurve, drawing a travel beam and particles. It then places the
 * player at the partner post, resets the walk camera and returns to WALK state.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using Cinemachine;

namespace Melnelin
{
	public class ZipPost : Interactive
	{
		public AnimationCurve SpeedCurve;

		[SerializeField]
		private ZipStation _station;

		[SerializeField]
		private Transform _travelBeam = null;

		[SerializeField]
		private Transform _travelParticles = null;

		[SerializeField]
		private Transform _beam;

		ZipPost _other;

		Location _location;

		public Location Location { get => _location; }
		public ZipPost Other { get => _other; }
		public ZipStation Station { get => _station; }

		public Transform Cap;

		private void Awake()
		{
			this._location = GetComponentInParent<Location>();
		}

		private void Update()
		{
			UpdateBeam();
		}

		void UpdateBeam()
        {
			// Re-evaluated every frame, so the beam follows either station breaking or activating.
			this._beam.gameObject.SetActive(IsWorking() && this._other!= null && this._other.IsWorking());
        }

		public override void Interact()
        {
			base.Interact();

			// Checks run in order: own station, then gear, then partner. Each failure triggers its
			// own event and stops.
			if (!IsWorking())
            {
				Game.Trigger("zip_offline");
				return;
            }

			if (!Game.Player.HasItem("coathanger"))
			{
				Game.Trigger("zip_gear_missing");
				return;
			}

			if (!_other.IsWorking())
            {
				var otherLocation = _other.Location.DisplayName;
				// Sets a token built from "loc" and the partner's Location ID, then substitutes
				// the partner's name for _LOCATION_ in the event.
				Game.State.SetToken("loc" + _other.Location.ID);
				Game.Trigger("zip_target_inactive", null, false, null, new List<List<string>>()
				{
					new List<string>() { "_LOCATION_", otherLocation },
				});
				return;
            }

			string travelMessage = T.Fn("fn_zip_zipto").Replace("_LOCATION_", _other.Location.DisplayName);
            // Only the first option has an action, starting the ride; the other option has none.
            Game.UI.Message.Show("Zip Lynn: " + T.Fn("fn_zip_prompt"), null, null, null, false, new List<UIMessage.Option>()
			{
				new UIMessage.Option() { text = travelMessage, action = StartRide },
				new UIMessage.Option() { text = T.Fn("fn_zip_nevermind") }
			});
		}

		public bool IsWorking()
        {
			return _station.IsWorking();
        }

		/// <summary>
		/// _other is used without null checks in Interact and Ride, so this must run before a ride.
		/// It also turns this Cap to face the partner.
		/// </summary>
		public void SetOther(ZipPost post)
        {
			this._other = post;
			Vector2 dir = post.Cap.transform.position - this.Cap.transform.position;
			this.Cap.up = dir.normalized;
		}

		void StartRide()
        {
			StartCoroutine(Ride());
		}

		IEnumerator Ride()
         {
			Game.Player.ControlsEnabled = false;
			Game.Player.AnimationName = "drive";
			Game.Player.SwitchState(Player.State.ZIP);

			// The direction is computed once, and the beam keeps it for the whole ride.
			Vector3 direction = (_other.Cap.position - Cap.position).normalized;

			Game.Player.Controlled.transform.position = Cap.transform.position;
			Game.Player.RotationPivot.up = direction;

			Game.Audio.PlaySound("event:/vehicles/machine_activate");
			Game.Audio.PlaySound("event:/vehicles/zipline_ride");

			yield return new WaitForSeconds(0.5f);

			float rideDuration = 5f;

			float ratio = 0;

			_travelParticles.gameObject.SetActive(true);
			_travelBeam.gameObject.SetActive(true);
			float travelBeamLength = 160;

			Game.Camera.Shake(3f, 5f, 0.5f);

			while (ratio < 1)
			{
				// Ratio advances by deltaTime / 5 per frame, reaching 1 after about 5 s.
				// SpeedCurve turns it into the lerp factor, shaping acceleration along the line.
				ratio = Mathf.MoveTowards(ratio, 1, Time.deltaTime/rideDuration);
				Game.Player.Controlled.transform.position = Vector3.Lerp(Cap.position, _other.Cap.position, SpeedCurve.Evaluate(ratio));

				_travelParticles.position = Game.Player.Controlled.transform.position;

				// The beam spans up to 80 units behind and ahead of the player, clamped at each
				// Cap by MoveTowards. It is positioned at the rear end and stretched in y to the
				// span length.
				var from = Vector3.MoveTowards(Game.Player.Controlled.transform.position, Cap.position, travelBeamLength/2);
				var to = Vector3.MoveTowards(Game.Player.Controlled.transform.position, _other.Cap.position, travelBeamLength / 2);

				_travelBeam.position = from;
				_travelBeam.up = direction.normalized;
				var dist = (to - from).magnitude;
				_travelBeam.localScale = new Vector3(1, dist, 1);

				yield return new WaitForEndOfFrame();
			}

			Game.Audio.PlaySound("event:/vehicles/machine_deactivate");
			_travelParticles.gameObject.SetActive(false);
			_travelBeam.gameObject.SetActive(false);

			// The landing spot is the partner post's own position, not its Cap.
			Game.Player.Controlled.transform.position = _other.transform.position;

			// The walk camera is moved onto the player and toggled off and on. Cinemachine is then
			// told of the warp so it does not pan across the distance.
			Game.Camera.WalkCamera.transform.position = Game.Player.Controlled.transform.position;
			Game.Camera.WalkCamera.enabled = false;
			Game.Camera.WalkCamera.enabled = true;
			Game.Camera.WalkCamera.OnTargetObjectWarped(Game.Player.Controlled.transform, Vector3.zero);

			Game.Player.SwitchState(Player.State.WALK);
			Game.Camera.CurrentCamera.OnTargetObjectWarped(Game.Player.Controlled.transform, Vector3.zero);

			Game.Player.AnimationName = "idle";
			Game.Player.ControlsEnabled = true;
			Game.Trigger("zip_station_after_ride");
		}
	}
}
