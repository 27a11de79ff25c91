/*
 * Drives a top-down Rigidbody2D body. FixedUpdate reads player movement input, or heads for
 * AutoTarget, and rotates the body toward that direction. It accelerates only when roughly facing
 * that way, caps speed, then brakes harder the more the velocity drifts sideways. Standing in a
 * SlipperyArea swaps in that area's turn and braking values and plays slip particles. Update uses
 * the movementInput stored by the physics step to flag travel and pace footstep sounds. While the
 * player controls this object and the menu is open, velocity is held at zero.
 */
using UnityEngine;
using DG.Tweening;

namespace Melnelin
{
	public class Steering : MonoBehaviour
	{
		static float Angle(Vector3 p1, Vector3 p2) {
			float xDiff = p2.x - p1.x;
			float yDiff = p2.y - p1.y;
			return Mathf.Atan2(yDiff, xDiff) * Mathf.Rad2Deg;
		}

		public float Speed = 20f;
		public float Turn = 20f;
		public float BreakDampTime = 5f;
		public float BreakDriftTime = 1f;
		public bool TravelMusic = true;
		/// <summary>
		/// Seconds between footstep sounds; halved when boosting.
		/// </summary>
		public float m_StepPeriod = 1f;	
		public bool PlanetAllowed = true;
		public bool SpaceAllowed = true;
		/// <summary>
		/// Largest angle in degrees between facing and input at which the body still accelerates;
		/// acceleration also fades toward it.
		/// </summary>
		public float MaxBoostAngle = 25f;

		public ParticleSystem m_DriveParticles;
		[SerializeField] private ParticleSystem SlipParticles;
		[SerializeField] private LootBeam LootBeam;
		public FMODUnity.StudioEventEmitter DriveAudioEmitter;
		public bool m_ParticlesDriveActive;

		public bool CanBoost;

		[FMODUnity.EventRef] public string AudioStep;
		public Transform AutoTarget;

		private Rigidbody2D m_RigidBody;
		private bool m_DriveRunning;
		private float stepTimer;
		private float m_DragDefault;
		private float m_DragAngularDefault;
		/// <summary>
		/// Buffer of 50 records reused each physics step by GetFirstColliding when looking for a
		/// slippery area under the collider.
		/// </summary>
		private UtilCollision.Record<SlipperyArea>[] _slipperyHitCache = new UtilCollision.Record<SlipperyArea>[50];
		private Collider2D _collider;

		public float maxSpeedLimit { get; set; }
		
		private void Start()
		{
			m_RigidBody = GetComponent<Rigidbody2D>();
			_collider = GetComponent<Collider2D>();

			if (m_DriveParticles != null)
				m_DriveParticles.Stop();

			if (SlipParticles != null)
				SlipParticles.Stop();

			if (m_RigidBody != null) {
				m_DragDefault = m_RigidBody.drag;
				m_DragAngularDefault = m_RigidBody.angularDrag;
			}
		}

		private Vector2 movementInput;
		private void Update()
		{
			// Starting Hover audio
			bool isRunning = movementInput.magnitude > 0.2f && Game.Player.ControlsMovementEnabled && IsControlled;

            // Update the is travel flag for travel music and ambience to detect
            if (isRunning && TravelMusic)
            {
                // Only ever set to true here.
                Game.Player.Travelling = true;
            }

			if (!string.IsNullOrEmpty(AudioStep))
			{
				// Resetting the timer while idle makes the first step sound play as soon as
				// movement resumes.
				if (!isRunning)
					stepTimer = 0f;
				
				if (stepTimer > 0f)
					stepTimer -= Time.deltaTime;
				
				if (isRunning && stepTimer <= 0f)
				{
					// bigger and louder steps if boost
					bool boost = CanBoost && GameInput.GetButton("Run");
					// Example: m_StepPeriod 1 gives a step every second when walking and every 0.5
					// s when boosting.
					stepTimer = m_StepPeriod * (boost ? .5f : 1f);
					Game.Audio.PlaySound(AudioStep);
				}
			}
		}

		public bool driveRunning
		{
			get { return m_DriveRunning; }
		}
		
		private bool IsControlled { get {
			return Game.Player.Controlled == gameObject;
		}}
		
		private void FixedUpdate()
		{
			if (IsControlled && Game.UI.Menu.Visible)
			{
				m_RigidBody.velocity = Vector2.zero;
				return;
			}
			
			bool shootingBeam = LootBeam != null && LootBeam.Active;
			Vector2 inputRelative = Vector2.zero;
			movementInput = Vector2.zero;
			float inputMagnitude = 1f;
			
			// Get vector
			if (Game.Player.ControlsMovementEnabled && IsControlled)
			{
                inputRelative = GameInput.GetMovement();
				// Input is dropped while the loot beam is active; velocity is also zeroed further
				// down.
				if (shootingBeam)
					inputRelative = Vector2.zero;
				movementInput = inputRelative;
				Game.Camera.movementVelocity = movementInput;

				if (CanBoost && GameInput.GetButton("Run")) {
					// Boost doubles both the target speed and the speed cap.
					inputMagnitude = 2f;
				}
			}
			
			// AutoTarget overrides player input even when controls are off, steering at 2.5 times
			// Speed until within 0.1 units.
			if (AutoTarget != null && !Game.UI.Inventory.Visible) {
				// use input to steer toward target
				Vector3 dirTarget = AutoTarget.transform.position - transform.position;
				if (dirTarget.magnitude > 0.1f) {
					inputRelative = dirTarget.normalized;
					movementInput = inputRelative;
					inputMagnitude = 2.5f;
				}
			}
			
			// Drive/NotDrive
			m_DriveRunning = false;
			SlipperyArea slippery = _collider.GetFirstColliding(_slipperyHitCache, false);
	        float breakTime = BreakDampTime;
	        float driftTime = BreakDriftTime;
			float turnSpeed = Turn;
	        if (slippery != null) {
				turnSpeed = slippery.Turn;
		        breakTime = slippery.BreakDampTime;
		        driftTime = slippery.BreakDriftTime;
	        }
	        
	        Vector2 forward = transform.up.normalized;
			forward.Normalize();
			if(inputRelative.magnitude > 0.2f)
			{
				// goal direction
			    float angle = Vector2.SignedAngle (inputRelative.normalized, forward);
	            
				// Rotate to goal direction
				float rotateAmount = -angle * turnSpeed;
				// Turn rate is proportional to the remaining angle, so rotation eases out: with
				// Turn 20 and a 30° error it turns 600°/s, slowing as the error shrinks.
				m_RigidBody.rotation += rotateAmount * Time.deltaTime;

                // Drive forward if aligned
				float maxBoostAngle = MaxBoostAngle;
				float driveAngleBreak = 100f;
                if (Mathf.Abs (angle) < maxBoostAngle) {
	                // Acceleration fades linearly with misalignment: angle 10 with MaxBoostAngle
	                // 25 gives aligned 0.6, so velocity moves at most 60 units/s toward forward *
	                // Speed * inputMagnitude.
	                float aligned = 1f - Mathf.Abs (angle) / maxBoostAngle;
                	m_DriveRunning = true;
					m_RigidBody.velocity = Vector2.MoveTowards(m_RigidBody.velocity, forward * Speed * inputMagnitude, aligned * Time.deltaTime * driveAngleBreak);
				}
			}

			// Limit final velocity (used for breaking)
			float capSpeed = Speed * inputMagnitude;
			if (capSpeed > 0f) {
				if (m_RigidBody.velocity.magnitude > capSpeed) {
					// The cap follows the current inputMagnitude, so releasing boost cuts speed to
					// the unboosted limit at once.
					m_RigidBody.velocity = m_RigidBody.velocity.normalized * capSpeed;
				}
			}
			
			if (shootingBeam)
				m_RigidBody.velocity = Vector2.zero;
			
			// Break
	        float drift = Vector2.Angle (m_RigidBody.velocity.normalized, forward);
			// Braking adds a damping term and a drift term; Lerp clamps drift/70, so drift beyond
			// 70° counts fully. Example: Speed 20, drift 35°, driftTime 1 and breakTime 5 give
			// 0.55*20 + 4 = 15 units/s of deceleration.
			float driftFactor = Mathf.Lerp(.1f, 1f, drift / 70f) * Speed / driftTime;
			float dampFactor = Speed / breakTime;
	        m_RigidBody.velocity = Vector2.MoveTowards(m_RigidBody.velocity, Vector2.zero, Time.deltaTime * (driftFactor + dampFactor));			

			// Having or not particles
			bool moving = m_RigidBody.velocity.magnitude > .1f;
			// Play or Stop is called only when the playing state has to change, not every step.
			if (m_DriveParticles != null && m_DriveParticles.isPlaying != moving) {
				if (moving)
					m_DriveParticles.Play();
				else
					m_DriveParticles.Stop();
			}
			

			// Slipping while in in slippery and roughly going-where-we-want
			bool slipping = m_RigidBody.velocity.magnitude > .1f && slippery != null && inputRelative.magnitude > 0.2f;
			if (SlipParticles != null && SlipParticles.isPlaying != slipping) {
				if (slipping)
					SlipParticles.Play();
				else
					SlipParticles.Stop();
			}
			
			// Audio
            if (DriveAudioEmitter)
            {
				// The audio speed parameter follows input magnitude, not the body's velocity.
				DriveAudioEmitter.SetParameter("Speed", movementInput.magnitude);
			}
		}
	}
}
