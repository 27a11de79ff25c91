/*
 * Rotates this object about z in fixed steps when its handles are used. If the rotation is within
 * 5° of the limit for the clicked direction, a click plays a short nudge out and back. Otherwise
 * it turns one Step at Speed degrees per second, with player controls off and the ActiveTurning
 * objects shown instead of the InactiveTurning ones. A finished animated turn reports the
 * transform to Persistent.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace Melnelin
{
	public class Turnable : MonoBehaviour
	{
		public List<GameObject> ActiveTurning;
		public List<GameObject> InactiveTurning;
		public float Step = 90f;
		public float Speed = 45f;
		
		// Limit the roll. CW stops at AngleMin, CCW stops at AngleMax.
		public float AngleMin = -10000f;
		/// <summary>
		/// ±10000 act as no limit; only values inside that range are checked.
		/// </summary>
		public float AngleMax = 10000f;
		
		public Handle HandleCW;
		public Handle HandleCCW;
		public List<Handle> HandleCWSecondary;
		
		void Start()
		{
			if (HandleCW != null)
				HandleCW.OnInteractCallback += () => { OnTurnClicked(true);	};

			if (HandleCWSecondary != null) {
				for (int i = 0; i < HandleCWSecondary.Count; i++)
				{
					// Every secondary handle turns clockwise.
					HandleCWSecondary[i].OnInteractCallback += () => { OnTurnClicked(true);	};
				}
			}
				
			if (HandleCCW != null)
				HandleCCW.OnInteractCallback += () => {	OnTurnClicked(false); };
				
			SetActivesVisible(false);
		}
		
		/// Let the player turn the roll
		public void OnTurnClicked(bool cw)
		{
			float currentAngle = transform.eulerAngles.z;
			// Example: AngleMax 90, current z 88, turning CCW: DeltaAngle is 2, under 5, so the
			// turn is blocked. DeltaAngle handles the 0/360 wrap of eulerAngles.
			bool blocked = (!cw && AngleMax < 10000f && Mathf.Abs(Mathf.DeltaAngle(currentAngle, AngleMax)) < 5f) || (cw && AngleMin > -10000f && Mathf.Abs(Mathf.DeltaAngle(currentAngle, AngleMin)) < 5f);
			if (blocked)
				StartCoroutine(TurningBlocked(cw));
			else
				StartCoroutine(Turning(cw));
		}
		
		private IEnumerator TurningBlocked(bool cw)
		{
			// Control player
			Game.Player.ControlsEnabled = false;
			
			// Nudge
			float startAngle = transform.eulerAngles.z;
			float nudgeAngle = startAngle + (cw ? -1 : 1) * 10f;
			bool tweening = true;
			// A yoyo with two loops goes 10° out and back, ending on the start angle.
			DOTween.To(() => transform.eulerAngles.z, (a) => SetAngle(a), nudgeAngle, 0.2f).From(startAngle).SetLoops(2, LoopType.Yoyo).OnComplete(() => tweening = false);
			while (tweening) yield return new WaitForEndOfFrame();
			
			// Allow player control
			Game.Player.ControlsEnabled = true;
		}
		
		private IEnumerator Turning(bool cw)
		{
			// Control player
			Game.Player.ControlsEnabled = false;
			
			// Swap visible controls
			SetActivesVisible(true);
			
			// Turn until reaching goal
			float currentAngle = transform.eulerAngles.z;
			float targetAngle = currentAngle + (cw ? -1 : 1) * Step;
			// MoveTowardsAngle lands exactly on the target, so the loop ends; Step 90 at Speed 45
			// takes 2 seconds.
			while (Mathf.Abs(Mathf.DeltaAngle(currentAngle, targetAngle)) > 0f)
			{
				currentAngle = Mathf.MoveTowardsAngle(currentAngle, targetAngle, Time.deltaTime * Speed);
				SetAngle(currentAngle);
				yield return new WaitForEndOfFrame();
			}
			
			// Turn complete
			Persistent.OnTransformUpdated(transform);
			SetActivesVisible(false);
			
			// Allow player control
			Game.Player.ControlsEnabled = true;
		}
		
		/// Turn 1 step without waiting
		public void TurnInstant(bool cw)
		{
			float currentAngle = transform.eulerAngles.z;
			float targetAngle = currentAngle + (cw ? -1 : 1) * Step;
			// No limit check, no control lock and no Persistent update here.
			SetAngle(targetAngle);
		}
		
		private void SetAngle(float angle)
		{
			// Only z is replaced; x and y rotation are kept.
			Vector3 rotate = transform.eulerAngles;
			rotate.z = angle;
			transform.eulerAngles = rotate;
		}

		private void SetActivesVisible(bool visible)
		{
			for (int i = 0; i < ActiveTurning.Count; i++)
			{
				var active = ActiveTurning[i];
				if (active.activeSelf != visible)
					active.SetActive(visible);
			}

			for (int i = 0; i < InactiveTurning.Count; i++)
			{
				var inactive = InactiveTurning[i];
				if (inactive.activeSelf == visible)
					inactive.SetActive(!visible);
			}
		}
	}	
}
