/*
 * Moves the player in a straight line to a target point, such as a ledge. In Auto mode it needs no
 * interaction and starts when the player's own body enters the trigger while walking with movement
 * enabled. Otherwise it becomes a normal interaction with a default label. During the climb
 * controls are off, and the WALK state and controls are restored on arrival.
 */
using UnityEngine;

namespace Melnelin
{
	public class Climbable : Interactive
	{
		public bool Auto = true;
		public Transform Target;

		private Vector3 ClimbTargetPosition;
		private bool Climbing;
		
		private void Start()
		{
			if (Auto)
			{
				// Auto climbs start from the trigger, so the interaction prompt is turned off.
				NoInteraction = true;
				return;
			}

			OnInteractCallback = StartClimb;
			
			if (string.IsNullOrEmpty(Label))
			{
				Label = T.Fn("fn_climb");
			}

			// Interactable
			InteractAnimation = AnimationType.Face;
		}

		private void OnTriggerEnter2D(Collider2D other)
		{
			if (!Auto)
			{
				return;
			}

			// Fires only when the controlled object is the player's own body, not some other
			// controlled object.
			if (other.gameObject == Game.Player.Controlled && Game.Player.Controlled == Game.Player.gameObject)
			{
				if (Game.Player.CurrentState == Player.State.WALK && Game.Player.ControlsMovementEnabled)
				{
					StartClimb();
				}
			}
		}

		private void StartClimb()
		{
			Game.Player.SwitchState(Player.State.CLIMB);
			Climbing = true;
			Game.Player.ControlsEnabled = false;
			ClimbTargetPosition = Target.transform.position;
			// point
			float angle = Utils.Vector2Angle(ClimbTargetPosition - transform.position);
			Game.Player.RotationPivot.eulerAngles = new Vector3(0, 0, -angle);
		}
		
		private void Update()
		{
			if (Climbing)
			{
				float speed = 8f;
				// Moves at 8 units per second and finishes within 0.1 units of the target.
				var target = Vector3.MoveTowards(Game.Player.transform.position, ClimbTargetPosition, Time.deltaTime * speed);
				Game.Player.transform.position = target;

				if (Vector3.Distance(target, ClimbTargetPosition) < 0.1f)
				{
					Climbing = false;
					Game.Player.ControlsEnabled = true;
					Game.Player.SwitchState(Player.State.WALK);
				}
			}
		}
	}
}
