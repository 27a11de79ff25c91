/*
 * Launcher driven by a Pullable. Starting a pull activates a dedicated camera and plays a spring
 * sound. Release runs Shoot, which disables the pullable and retracts it to its resting position.
 * It then spawns a ball under the Location, or under the room if there is none, and launches it
 * along SpawnPosition.up. Player controls stay locked while the ball is active, and the player may
 * cancel it. Afterwards it waits, deactivates the camera, destroys the ball, restores controls,
 * fires after_junkball and re-enables the pullable.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using Cinemachine;

namespace Melnelin
{
	public class WreckingEmitter : MonoBehaviour
	{
		[SerializeField]
		private Pullable Pullable;
		[SerializeField]
		private GameObject BallPrefab;
		[SerializeField]
		private Transform SpawnPosition;
		[SerializeField]
		private CinemachineVirtualCamera CMCamera;

		Wrecking _ball = null;
		Location _location;

		Vector3 _defaultPosition;

		TextStrings.CachedText _hintCancel;

		private void Start()
		{
			_location = this.GetComponentInParent<Location>();
			// The rest position captured here is the target the retract loop moves back to.
			_defaultPosition = this.Pullable.root.localPosition;

			Pullable.OnPullStarted += OnPullStarted;
			Pullable.OnAfterPulled += AfterPulled;

			// The camera is placed 50 units back on z from the Location centre.
			if (_location != null)
				CMCamera.transform.position = _location.transform.position + new Vector3(0,0,-50);
			CMCamera.transform.rotation = Quaternion.identity;
		}

		private void OnPullStarted()
        {
			CMCamera.gameObject.SetActive(true);
			Game.Audio.PlaySound("scenes/Junkyard/spring_load");
        }

		private void AfterPulled()
        {
			this.StartCoroutine(Shoot());
        }

		IEnumerator Shoot()
		{
			this.Pullable.Disabled = true;
			float retractSpeed = 10f;

			// The root retracts at 10 units per second until it is within 0.01 of rest.
			while (Vector2.Distance(this.Pullable.root.localPosition, _defaultPosition) > 0.01f)
            {
				this.Pullable.root.localPosition = Vector3.MoveTowards(this.Pullable.root.localPosition, _defaultPosition, Time.deltaTime * retractSpeed);
				yield return new WaitForEndOfFrame();
			}

			Transform parent = Game.CurrentRoom.transform;
			if(_location != null)
            {
				parent = _location.transform;
            }

			var ballObj = Utils.duplicate(this.BallPrefab, parent, false);
			ballObj.transform.position = SpawnPosition.transform.position;
			ballObj.transform.rotation = Quaternion.identity;
			_ball = ballObj.GetComponent<Wrecking>();
			_ball.StartDirection = SpawnPosition.up;
			
			Game.Audio.PlaySound("scenes/Junkyard/ball_release");

			_ball.Shoot();

			bool cancelBall = false;
			// The loop ends when the ball deactivates itself through Wrecking.Destroy or when the
			// player cancels.
			while (_ball.gameObject.activeSelf)
			{
				// Controls are forced off again every frame, in case something else re-enables
				// them mid-flight.
				if (Game.Player.ControlsEnabled)
				{
					Game.Player.ControlsEnabled = false;
				}

				if (!cancelBall)
				{
					string phrase = T.Fn("fn_wrecking_cancel", "Cancel", ref _hintCancel);
					// The hint is added each frame while the ball flies and the player has not
					// cancelled.
					Game.UI.Captions.AddControlHint(phrase);

					if (GameInput.GetButtonDown("Cancel"))
					{
						cancelBall = true;
					}

					if(cancelBall)
                    {
						_ball.Destroy();
						break;
					}
				}

				yield return new WaitForEndOfFrame();
				if (_ball == null) break;
			}

			if (_ball != null) _ball.gameObject.SetActive(false);

			// This sound plays whether the ball ended by itself or was cancelled.
			Game.Audio.PlaySound("scenes/Junkyard/ball_cancel");


			yield return new WaitForEndOfFrame();

			if (cancelBall)
            {
				// Both outcomes wait one second before cleanup.
				yield return new WaitForSeconds(1f);
            }
            else
            {
				yield return new WaitForSeconds(1f);
			}

			if (CMCamera != null)
			{
				CMCamera.Follow = null;
				CMCamera.gameObject.SetActive(false);
			}
			// The ball object is destroyed only here; Wrecking.Destroy merely deactivates it.
			if (_ball != null) Destroy(_ball.gameObject);
			_ball = null;

			Game.Player.ControlsEnabled = true;
			Game.Trigger("after_junkball");
			this.Pullable.Disabled = false;
		}
	}
}
