/*
 * Drives a single crowd bot over its parent's WalkPath with a three-state machine. While idle, a
 * bot turns toward a random look point and counts down a timer. When the timer runs out, a bot
 * that follows no one may pick a random target node and walk its path waypoint by waypoint. A
 * follower instead copies its leader's target and speed whenever the leader walks. Talking, as
 * reported by the Bot component, overrides both states and is checked after each frame's state
 * update.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melnelin
{
	public class BotWalk : MonoBehaviour
	{
		public enum State
		{
			Idle,
			Walk,
			Talking,
		}

		/// <summary>
		/// Leader assigned by BotGenerator.CreateGroups. When it is set, this bot never picks its
		/// own targets.
		/// </summary>
		public BotWalk Following;
		public Vector2 FollowOffset { get; set; }
        public State CurrentState { get { return _currentState; } }
		public float WalkSpeed { get { return _walkSpeed; } }
		public Vector3 TargetPosition { get { return _targetPosition; } }

		private WalkPath _path;
		private Vector3 _targetPosition;
		/// <summary>
		/// The node the bot last headed for. It is the start of the next path search and is
		/// excluded as the next target.
		/// </summary>
		private WalkPath.PathNode _lastTarget;
		private float _idleTimer;

		private float _walkSpeed;
		private float _turnSpeed = 180f;
		private float _currentTurnSpeed;
		private Vector3 _velocity;
       	private Animator _animator;

		private State _currentState;
		private Vector3 _lookTargetPosition;
		private List<WalkPath.PathNode> _pathNodes;
		private Bot _bot;
        /// <summary>
        /// Remembers the clip last played, so Play("walk") is not called again on every walking
        /// frame.
        /// </summary>
        private string _lastAnimation;

		private void Start()
		{
			_path = GetComponentInParent<WalkPath>();
            _bot = GetComponent<Bot>();
			_walkSpeed = Random.Range(1f, 4f);
			NPCFidget fidget = GetComponentInChildren<NPCFidget>();
			if (fidget != null)
			{
                fidget.enabled = false;
			}
            _animator = GetComponent<Bot>().HandFeetAnimator;
			// Initialises the start node from position, since a bot has walked no path yet.
			_lastTarget = _path.GetNearestNode(transform.position);

			SwitchState(State.Idle);

			// SwitchState already set a 1–3 s timer. This overrides it so that about 70% of bots
			// decide on their first idle frame.
			if (Random.value < 0.3f)
			{
				_idleTimer = Random.Range(1f, 3f);
			}
			else
			{
				_idleTimer = 0f;	
			}
        }
        private void Update()
        {
			UpdateState();
        }

		private void UpdateState()
		{
			switch (_currentState)
			{
				case State.Idle:
					// Clearing the path here means that a Talking state which began while idle
					// returns to Idle afterwards.
					_pathNodes = null;
					_idleTimer = Mathf.MoveTowards(_idleTimer, 0, Time.deltaTime);
					_animator.speed = 1;
					LookTowards(_lookTargetPosition);

					if (Following != null && Following.CurrentState == State.Walk)
					{
						SwitchState(State.Walk);
					}
					else if (_idleTimer == 0)
					{
						// Dont move followers
						if (Random.value > 0.6f && Following == null)
						{
							PickTarget();
							SwitchState(State.Walk);
						}
						else
						{
							SwitchState(State.Idle);
						}
					}

					break;
				case State.Walk:
					if (_lastAnimation != "walk")
					{
                    	_lastAnimation = "walk";
						_animator.Play("walk");
					}

					float speed = _walkSpeed;
					if (Following != null)
					{
						Vector3 pos = Following.TargetPosition + (Vector3)FollowOffset;
						speed = Following.WalkSpeed;
						// Followers pass followPath = false, so they go idle on reaching the
						// leader's target instead of taking waypoints from their own path list.
						WalkTowardsTarget(pos, Following.WalkSpeed, false);
					}
                    else
					{
						WalkTowardsTarget(_targetPosition, _walkSpeed);						
					}
					// For example, a bot at speed 1.5 animates at half rate.
					_animator.speed = speed / 3f; // 3f = normal walk speed
					break;
				case State.Talking:

					break;
			}
			
			// If state has changed, switch to talking
			if (_bot.IsTalking)
			{
				// Talking is entered from any state. On leaving, a bot with a path still in
				// progress resumes walking.
				if (_currentState != State.Talking)
				{
					SwitchState(State.Talking);
				}
			}
			else if (_currentState == State.Talking)
			{
				if (_pathNodes != null)
				{
					SwitchState(State.Walk);
				}
				else
				{
					SwitchState(State.Idle);
				}
			}
		}

        private void OnDisable()
        {
			// Resetting this makes the next Walk frame call Play again after the object is
			// re-enabled.
			_lastAnimation = "idle";
        }

		private void SwitchState(State state)
		{
			_currentState = state;
			switch (_currentState)
			{
				case State.Idle:
					_idleTimer = Random.Range(1f, 3f);
					// Start looking in random direction
					Vector3 lookDirFree = Quaternion.Euler(0, 0, Random.Range(-90, 90)) * transform.up;
					_lookTargetPosition = transform.position + lookDirFree;
					_animator.Play("idle");
					_lastAnimation = "idle";
					break;
				case State.Walk:
					_animator.Play("walk");
					_lastAnimation = "walk";
					break;
				case State.Talking:
					_animator.Play("idle");
					_lastAnimation = "idle";
					break;
			}
		}

		private Vector3 GetNodePosition(WalkPath.PathNode node)
		{
			return _path.transform.TransformPoint(node.Position);
		}

		private void LookTowards(Vector3 target)
		{
			float angle = -Utils.Vector2Angle((target - transform.position).normalized);
			Vector3 euler = transform.eulerAngles;
			// Smoothed turn with a 0.2 s smoothing time, limited to _turnSpeed degrees per second.
			euler.z = Mathf.SmoothDampAngle(euler.z, angle, ref _currentTurnSpeed, 0.2f, _turnSpeed);
	 		transform.eulerAngles = euler;
		}
		
		private void WalkTowardsTarget(Vector3 target, float speed, bool followPath = true)
		{
			if (transform == null)
			{
				return;
			}

			LookTowards(target);

			// SmoothDamp with a 1 s smoothing time, capped at speed units per second.
			transform.position = Vector3.SmoothDamp(transform.position, target, ref _velocity, 1f, speed);

			// Arriving within 1 unit counts as reached. An empty path list ends the walk, and
			// otherwise the next node is taken.
			if (Vector3.Distance(transform.position, target) < 1f)
			{
				// Follow path
				if (!followPath || (_pathNodes != null && _pathNodes.Count == 0))
				{
					SwitchState(State.Idle);
				}
				else
				{
					SetNextWaypoint();
				}
			}
		}

		private void PickTarget()
		{
			WalkPath.PathNode target = Utils.randomItem<WalkPath.PathNode>(
				_path.Nodes.FindAll(x => x.Target && x != _lastTarget)
			);

			int target_index = _path.Nodes.IndexOf(target);
			// The path begins at _lastTarget, so the bot walks from the node it last aimed at, not
			// from where it stands.
			_pathNodes = _path.FindPath(_lastTarget, target);
			_lastTarget = target;

			SetNextWaypoint();
		}

		private void SetNextWaypoint()
		{
			WalkPath.PathNode n = _pathNodes[0];
			// Waypoints are consumed from the front. When the list empties, WalkTowardsTarget
			// switches the bot to Idle on arrival.
			_pathNodes.RemoveAt(0);

			// Target position
			_targetPosition = GetNodePosition(n);
			// Aims at a random point within 90% of the node's radius, so bots heading to the same
			// node spread out.
			_targetPosition += Quaternion.Euler(0, 0, Random.Range(0, 360)) * Vector3.up * Random.Range(0, n.Radius * 0.9f);
		}
	}
}
