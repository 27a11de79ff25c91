/*
 * Tunnels that turn to face away from the player when honked, pick an exit and carry the player
 * through. A honk, or the honkNow token naming this object, works only when the tunnel is on
 * screen. It aims the tunnel along the player-to-tunnel line, raises and opens it, and picks the
 * nearest candidate tunnel within 35° of that direction. The tunnel lowers and closes itself after
 * 3 seconds. Entering its trigger makes the next Update jump: a room target loads a room, an enter
 * trigger runs the director, otherwise the chosen exit tunnel, or this one, places the player 5
 * units out. Each tunnel stays in the room's tunnel list from Start to OnDestroy.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using DG.Tweening;
using UnityEngine;

namespace Melnelin
{
	public class Tunnel : MonoBehaviour
	{
		[SerializeField] bool _scaleSelf = true;
		[SerializeField] Honkable _honkable;
		[SerializeField] Animator _animator;
		[SerializeField] public GameObject _audioUp;
		[SerializeField] public GameObject _audioDown;
		/// <summary>
		/// When non-empty, exits are chosen only from this list instead of the whole room.
		/// </summary>
		[SerializeField] List<Tunnel> _destinations;
		[SerializeField] Transform _roomTarget;
		[SerializeField] GameObject _wayMarker;
		[SerializeField] GameObject _nowayMarker;
		[SerializeField] string _enterTrigger;

		bool _justEntered;
		/// <summary>
		/// Counts down to zero in Update; Honked only acts when it is exactly zero.
		/// </summary>
		float _turnCooldown;
		
		float _upTimer;	
		Vector2 _targetDirection;
		bool _up;
		bool _open;
		
		Tunnel _targetTunnel;
		
		void Start()
		{
			Game.CurrentRoom.Tunnels.Add(this);
			_honkable.HonkedCallback += Honked;
			_targetDirection = transform.up;
			
			SetOpen(false);
			// Starts lowered, instantly and silently, so no tween or sound plays on load.
			SetUp(false, true, false);
            
            Game.Director.OnTokenSet += OnTokenSet;
		}
        
        private void OnTokenSet(string token) {
            // Honked still applies its own on-screen and cooldown checks.
            if (token == "honkNow" && Game.State.GetToken("honkNow") == name) {
                Honked();
            }
        }
        
        private void OnDestroy() {
			Game.CurrentRoom.Tunnels.Remove(this);
			// Director may already be gone during teardown.
			if (Game.Director != null)
                Game.Director.OnTokenSet -= OnTokenSet;
        }
		
		private void SetUp(bool up, bool instant = false, bool sound = true)
		{
			_up = up;
			_upTimer = 0f;
			float scale = up ? 1f : .3f;
			
			// Look inside
			if (up)
			{
				// The exit is chosen when raising and kept in _targetTunnel; Jump uses whatever
				// was last stored.
				_targetTunnel = FindTarget();
				if (_wayMarker != null)
					{
						bool haveTarget = _targetTunnel != null;
						_wayMarker.SetActive(haveTarget);
						// _nowayMarker is expected to be set whenever _wayMarker is.
						_nowayMarker.SetActive(!haveTarget);
					}
			}
			else if (_wayMarker != null)
			{
				_wayMarker.SetActive(false);
				_nowayMarker.SetActive(false);	
			}
			
			// Tween
			if (_scaleSelf)
			{
				if (instant)
					transform.localScale = Vector3.one * scale;
				else
					transform.DOScale(scale, .1f);
			}
			
			// SFX
			if (sound)
			{
				var audioObject = up ? _audioUp : _audioDown;
                Debug.Log($"Audio up {up}");
				// Switching the object off and on again re-runs its enable-time behaviour.
				audioObject.SetActive(false);
				audioObject.SetActive(true);
			}
		}

		private void SetOpen(bool open)
		{
			_open = open;
			_animator.SetBool("open", open);
		}

		private void OnTriggerEnter2D(Collider2D collider) {
			if (Game.Player.Controlled == collider.gameObject)
				_justEntered = true;
		}

		private void Update()
		{
			// Trigger entry only sets a flag; the jump itself runs in Update.
			if (_justEntered) { Jump(); _justEntered = false; }

			if (_turnCooldown > 0f)
				_turnCooldown = Mathf.MoveTowards(_turnCooldown, 0f, Time.deltaTime);
				
			// Smooth targetdir
			if (Vector3.Dot(transform.up, _targetDirection) < 1f)
			{
				float speed = 10f;
				// Turns at up to 10 radians per second toward _targetDirection.
				transform.up = Vector3.RotateTowards(transform.up, _targetDirection, Time.deltaTime * speed, 1f);
			}
			
			if (_up) {
				_upTimer += Time.deltaTime;
				// A raised tunnel stays up for 3 seconds, then closes and lowers with sound.
				if (_upTimer > 3f) {
					SetOpen(false);
					SetUp(false, false, true);
				}
			}
		}

		// Move player to after the tunnel
		public void Leave(Vector3 direction)
		{
			StartCoroutine(Leaving(direction));
		}

		private IEnumerator Leaving(Vector3 direction)
		{
			float distance = 5f;	// How far the player will travel
			
			// Control player
			Vector3 targetPos = transform.position + direction * distance;
			// The player's displacement is passed to the camera so it warps along with the player.
			Vector3 movement = targetPos - Game.Player.Controlled.transform.position;	
			Game.Player.Teleport(targetPos);
			Game.Camera.CurrentCamera.OnTargetObjectWarped(Game.Player.Controlled.transform, movement);
			
			// The exit faces against the travel direction, back toward where the player came from.
			_targetDirection = -direction.normalized;
			SetUp(true, false, false);
			SetOpen(true);
            
            Game.Player.ControlsEnabled = false;
    		// The player is hidden and uncontrollable for 0.4 s while the exit stays open.
    		Game.Player.Controlled.transform.gameObject.SetActive(false);
			yield return new WaitForSeconds(.4f);
			Game.Player.Controlled.transform.gameObject.SetActive(true);
			Game.Player.ControlsEnabled = true;
			SetOpen(false);
		}

		public void Honked()
		{	
			if (!Game.Camera.IsOnScreen(transform.position)) { return; }
			
			if (_turnCooldown == 0f)
			{
				// Direction from player to tunnel, so the tunnel ends up pointing away from the
				// player.
				Vector3 diff = transform.position - Game.Player.Controlled.transform.position;
				_targetDirection = diff.normalized;
				
				SetUp(true, false, true);
				SetOpen(true);
			}
		}

		public bool HasFixedDestinations() {
			return _destinations != null && _destinations.Count > 0;
		}

		/// Find the closest tunnel
		Tunnel FindTarget()
		{
			var tunnelList = Game.CurrentRoom.Tunnels;
			if (HasFixedDestinations())
                tunnelList = _destinations;
			
			var targets = new List<Tunnel>();
			
			Debug.Log(name + " " + transform.position + " jump " +_targetDirection);
			foreach (var tunnel in tunnelList)
			{
				if (tunnel == this) continue;
				
				// Random tunnels can be exited if they look in the last same direction or have a fixed destination
				if (!HasFixedDestinations() && tunnel.HasFixedDestinations()) continue;
				
				// Filter by direction
				Vector3 ext = tunnel.transform.position - transform.position;
				float angle = Mathf.Abs(Vector2.Angle(ext, _targetDirection));	// How much of the target does the tunnel see?
				Debug.Log(name + " " + transform.position + " NEAR T " + tunnel.transform.position + " dir " + ext + " angle " + angle);
				// Example: tunnel at (0,0) facing (0,1); one at (1,5) is about 11° off and
				// qualifies, one at (5,5) is 45° off and does not.
				if (angle < 35f) {
					targets.Add(tunnel);
					Debug.Log("<< OK!");
				}
			}

			if (targets.Count == 0) {
				Debug.Log(">> NO EXIT");
				return null;
			}
			
			// Find nearest
			float nearestDistance = Mathf.Infinity;
			Tunnel nearest = null;
			for (int i = 0; i < targets.Count; i++)
			{
				float dist = Vector2.Distance(transform.position, targets[i].transform.position);
				if (dist < nearestDistance) {
					nearest = targets[i];
					nearestDistance = dist;
				}
			}
			Debug.Log($">> EXIT {nearest.transform.position}" );
			return nearest;
		}

		private void Jump()
		{	
			// Travel sfx
			var longJump = _targetTunnel != null || _roomTarget != null || !string.IsNullOrEmpty(_enterTrigger);
			Game.Audio.PlaySound(longJump ? "event:/vehicles/tunnel_long" : "event:/vehicles/tunnel_short");
			
			// Jump room
			if (_roomTarget != null)
			{
				Game.Player.ControlsEnabled = false;
				// Room loading takes precedence over the enter trigger and any exit tunnel;
				// controls are left disabled here.
				Loading.LoadLocal(_roomTarget);
				return;
			}
			
			// Call Director
			if (!string.IsNullOrEmpty(_enterTrigger)) {
				Game.Trigger(_enterTrigger);
				return;
			}
			
			// Jump inside (fallback to self if no target so player has something to do at least)
			var targetTunnel = _targetTunnel;
			if (targetTunnel == null)
			{
				targetTunnel = this;
				Game.UI.Status.Show(T.Fn("fn_tunnel_noexit"), UIStatus.StatusType.Warning);
			}
			targetTunnel.Leave(_targetDirection);
		}
	}
}
