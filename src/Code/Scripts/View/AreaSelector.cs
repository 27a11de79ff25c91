/*
 * Lets the player steer a circular area around their position to choose a drop, pickup or camp
 * spot, and separately flashes a blocked area as an error. ShowSelectable sets the labels and
 * starts SelectAreaCoroutine. That coroutine disables player controls, moves the area from
 * movement input each frame, clamps it to a border around the start point and tests whether it is
 * blocked. On confirm or cancel it hides itself and restores controls before calling back. Both
 * entry points stop running coroutines first, so a selection and the delayed error hide never
 * overlap.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;

namespace Melnelin
{
	public class AreaSelector : MonoBehaviour
	{
		public enum Purpose
		{
			Drop,
			Pickup,
			Camp
		}
		
		[SerializeField]
		private Transform WorldCameraMovable;

		[SerializeField]
		private WorldFixtureUI BorderMarker;
		
		[SerializeField]
		private WorldFixtureUI AreaMarkerScaled;

		[SerializeField, Space]
		private GameObject AreaAvailable;
		
		[SerializeField]
		private GameObject AreaBlocked;
		
		[SerializeField, Space]
		private GameObject Notification;
		
		[SerializeField]
		private GameObject MovableArrows;
	
		[SerializeField]
		private WorldFixtureUI CollisionMarker;

		[SerializeField]
		private TMP_Text CircleLabel;
		
		[SerializeField]
		private TMP_Text LowerLabel;
		
		[SerializeField]
		private float SelectAreaMoveSpeed = 15.0f;
		
		// Distance from player in world space
		[SerializeField]
		private float MaximumOriginDistance = 20.0f;

		/// <summary>
		/// Set only during a Pickup selection, to the nearest pickable Deliverable inside the
		/// circle; cleared when a new selection starts.
		/// </summary>
		private Deliverable _selectedPickable;
		
		public Deliverable SelectedPickable => _selectedPickable;

		public bool Visible => gameObject.activeSelf;

		public void ShowSelectable(Purpose purpose, float radius, Transform fixedPoint = null, Action<Vector3> onSelected = null, Action onCancelled = null, float maximumOriginDistance = 0)
		{
			StopAllCoroutines();
			
			_selectedPickable = null;
			
			gameObject.SetActive(true);
			
			switch (purpose)
			{
				case Purpose.Drop:
					CircleLabel.SetText(T.Fn("fn_area_drop_blocked"));
					LowerLabel.SetText(T.Fn("fn_area_drop_promptmovement"));
					break;
				case Purpose.Pickup:
					CircleLabel.SetText(T.Fn("fn_area_pickup_notarget"));
					LowerLabel.SetText(T.Fn("fn_area_pickup_promptmovement"));
					break;
				case Purpose.Camp:
					CircleLabel.SetText(T.Fn("fn_area_camp_blocked"));
					LowerLabel.SetText(T.Fn("fn_area_camp_promptmovement"));
					break;
			}

			// Zero means use the serialized limit plus half the radius: with the default 20 and a
			// radius of 4, the border lies 22 units from the player.
			if (maximumOriginDistance == 0)
			{
				maximumOriginDistance = MaximumOriginDistance + (radius / 2.0f);
			}
			
			StartCoroutine(SelectAreaCoroutine(purpose, radius, fixedPoint, maximumOriginDistance, onSelected, onCancelled));
		}

		private IEnumerator SelectAreaCoroutine(Purpose purpose, float radius, Transform fixedPoint, float maximumOriginDistance,
			Action<Vector3> onSelected = null, Action onCancelled = null)
		{
			// Controls stay off for the whole selection and come back only after the loop exits.
			Game.Player.ControlsEnabled = false;

			bool confirmed = false;

			Vector2 originPosition = Game.Player.transform.position;
			
			
			Notification.SetActive(true);
			MovableArrows.SetActive(true);
			
			BorderMarker.gameObject.SetActive(true);
			BorderMarker.WorldPosition = originPosition;
			BorderMarker.MaintainScale = maximumOriginDistance;

			Vector2 areaPosition = originPosition;
			bool blocked = false;
			Vector3 collisionPoint = Vector3.zero;

			string dropHint = T.Fn("fn_area_drop_hint") + " _INPUT_Action_";
			string pickupHint = T.Fn("fn_area_pickup_hint") + " _INPUT_Action_";
			string campHint = T.Fn("fn_area_camp_hint") + " _INPUT_Action_";
			string cancelHint = T.Fn("fn_area_cancel_hint") + " _INPUT_Cancel_";

			while (true)
			{
				// While a message is on screen the loop just waits, ignoring input and leaving the
				// area where it is.
				if (Game.UI.Message.Visible)
				{
					yield return new WaitForEndOfFrame();
					continue;
				}

				// input prompt
				if (!blocked)
				{
					switch (purpose)
					{
						case Purpose.Drop:
							Game.UI.Captions.AddControlHint(dropHint);
							break;
						case Purpose.Pickup:
							if (_selectedPickable != null)
							{
								// The hint gets the item's name in place of _ITEM_; with nothing
								// selected, no action hint is shown.
								Game.UI.Captions.AddControlHint(pickupHint.Replace("_ITEM_", _selectedPickable.Data.GetName()));
							}
							break;
						case Purpose.Camp:
							Game.UI.Captions.AddControlHint(campHint);
							break;
					}
				}
				Game.UI.Captions.AddControlHint(cancelHint);

				// Action on a blocked area only reports why it is blocked and keeps selecting; on
				// a free area it ends the loop as confirmed.
				if (GameInput.GetButtonDown("Action"))
				{
					if (blocked)
					{
						if (fixedPoint)
						{
							Game.Trigger("drone_drop_point_invalid");
						}
						else
						{
							switch (purpose)
							{
								case Purpose.Drop:
									Game.UI.Status.Show(T.Fn("fn_area_drop_blocked_msg"), UIStatus.StatusType.Warning);
									break;
								case Purpose.Pickup:
									Game.UI.Status.Show(T.Fn("fn_area_pickup_notarget_msg"), UIStatus.StatusType.Warning);
									break;
								case Purpose.Camp:
									Game.UI.Status.Show(T.Fn("fn_area_camp_blocked_msg"), UIStatus.StatusType.Warning);
									break;
							}
						}
					}
					else
					{
						confirmed = true;
						break;
					}
				}

				// Cancel calls onCancelled right away, before the selector hides and controls come
				// back.
				if (GameInput.GetButtonDown("Cancel") || GameInput.GetButtonDown("UI Screen Close"))
				{
					onCancelled?.Invoke();
					break;
				}

				Vector2 movement = GameInput.GetMovement();
				// Stick deflections below 0.05 are ignored. The center is kept within the border
				// minus the radius so the whole circle stays inside it: a border of 22 and a
				// radius of 4 allow 18 units from the start.
				if (movement.magnitude > 0.05f)
				{
					areaPosition += (movement * (SelectAreaMoveSpeed * Time.deltaTime));

					Vector2 originDistance = areaPosition - originPosition;
					originDistance = Vector2.ClampMagnitude(originDistance, maximumOriginDistance - radius);
					areaPosition = originPosition + originDistance;
				}

				WorldCameraMovable.transform.position = areaPosition;
				if (!WorldCameraMovable.gameObject.activeSelf)
				{
					WorldCameraMovable.gameObject.SetActive(true);
				}

				AreaMarkerScaled.WorldPosition = areaPosition;
				AreaMarkerScaled.MaintainScale = radius;

				// With a fixed point, the area is valid only while that point lies within the
				// radius of the area's center, and no collision marker is shown.
				if (fixedPoint != null)
				{
					blocked = Vector3.Distance(fixedPoint.position, areaPosition) > radius;
					
					CollisionMarker.gameObject.SetActive(false);
				}
				else
				{
					switch (purpose)
					{
						case Purpose.Drop:
						case Purpose.Camp:
							blocked = Utils.FindCircleCollision(areaPosition, radius, out collisionPoint);
							
							CollisionMarker.gameObject.SetActive(true);
							CollisionMarker.WorldPosition = collisionPoint;
							break;
						case Purpose.Pickup:
							// Only pickable items count, and an area with none is blocked.
							var itemsNear = Utils.GetNear<Deliverable>(areaPosition, radius);
							itemsNear.RemoveAll(x => !x.IsPickable());
							_selectedPickable = Utils.GetNearest(areaPosition, itemsNear);
							blocked = _selectedPickable == null;

							CollisionMarker.gameObject.SetActive(false);
							CollisionMarker.WorldPosition = collisionPoint;
							break;
					}
				}

				AreaAvailable.SetActive(!blocked);
				AreaBlocked.SetActive(blocked);

				yield return new WaitForEndOfFrame();
			}

			gameObject.SetActive(false);
			Game.Player.ControlsEnabled = true;

			// onSelected receives the final center and is skipped on cancel.
			if (!blocked && confirmed)
			{
				onSelected?.Invoke(areaPosition);
			}

			WorldCameraMovable.gameObject.SetActive(false);
		}

		/// <summary>
		/// Shows the error view only when the circle is blocked, and returns whether it was.
		/// </summary>
		public bool CheckCircleAreaCollisions(Vector3 origin, float radius, float errorVisibleDuration = 3.0f)
		{
			Vector3 collisionPoint = Vector3.zero;
			
			bool blocked = Utils.FindCircleCollision(origin, radius, out collisionPoint);
			if (blocked)
			{
				ShowCircleAreaCollisions(origin, radius, collisionPoint, errorVisibleDuration);
			}
			
			return blocked;
		}

		public void ShowCircleAreaCollisions(Vector2 origin, float radius, Vector2 collisionPoint, float errorVisibleDuration = 3.0f)
		{
			gameObject.SetActive(true);

			WorldCameraMovable.transform.position = origin;
			if (!WorldCameraMovable.gameObject.activeSelf)
			{
				WorldCameraMovable.gameObject.SetActive(true);
			}
			
			// Ends any running selection loop or earlier delayed hide, so the new error view alone
			// drives the markers.
			StopAllCoroutines();
			
			Game.Audio.PlaySound("ui/status_warning");
			
			BorderMarker.gameObject.SetActive(false);
			Notification.SetActive(false);
			MovableArrows.SetActive(false);

			AreaMarkerScaled.WorldPosition = origin;
			AreaMarkerScaled.MaintainScale = radius;

			AreaAvailable.SetActive(false);
			AreaBlocked.SetActive(true);

			CollisionMarker.WorldPosition = collisionPoint;
			CollisionMarker.gameObject.SetActive(true);
			
			// The error stays up for errorVisibleDuration seconds, three by default, then
			// HideDelayed hides it together with the movable camera.
			StartCoroutine(HideDelayed(errorVisibleDuration));
		}

		private IEnumerator HideDelayed(float delay)
		{
			yield return new WaitForSeconds(delay);
			
			WorldCameraMovable.gameObject.SetActive(false);
			gameObject.SetActive(false);
		}
	}
}
