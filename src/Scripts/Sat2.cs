/*
 * Drives a space station made of an elevator, two turntables and a spin mode. The elevator
 * (Movable) shuttles between a hub spot and an outer spot. A hub turntable picks one of two outer
 * tracks, and the arm turntables switch which outer door set is used. Each console flips a piece
 * of state, saves it through ISavable and then animates. Start loads the saved state and snaps
 * everything into place. UpdateDoor opens only the pair of doors matching the elevator position,
 * track and arm state, and MoveElevator closes them all first. While the "_satRotate" token is
 * set, the station spins through its Rigidbody2D, or through RotatePivot when the player is
 * parented to it.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;

namespace Melnelin;

public class Sat2 : MonoBehaviour, ISavable {

[SerializeField] private bool AllowRigidBodyRotation = true;
[SerializeField] private Transform Movable;
[SerializeField] private Transform MovablePositionHub;
[SerializeField] private Transform MovablePositionOuter;
[SerializeField] private Door DoorHub;
[SerializeField] private Door MovableDoorHub;
[SerializeField] private Door MovableDoorOuter;
[SerializeField] private List<Door> OuterDoors;
[SerializeField] private List<Door> OuterDoorsB;
[SerializeField] private Interactive MovableControls;
[SerializeField] private Interactive HubTurnControls;
[SerializeField] private Interactive ArmTurnControls;
[SerializeField] private Turnable HubTurnable;
[SerializeField] private List<Turnable> ArmTurnables;
[SerializeField] private Transform RotatePivot;
[SerializeField] private CinemachineVirtualCamera RotateCam;
[SerializeField] private GameObject ArmTurnCam;
[SerializeField] private string TriggerAfterTurnedArms;
[SerializeField] private bool DebugRotate;
[SerializeField] private GameObject[] ActiveWhenRotating;
[SerializeField] private string TurnArmToken;
private const string TokenSatRotate = "_satRotate";
/// <summary>
/// Target spin rate in degrees per second; _rotationSpeed ramps to it at 180 per second, so from
/// rest it takes about 0.19 s.
/// </summary>
private float RotateSpeed = 35f;
private bool _atHub;
/// <summary>
/// Only 0 or 1, used to index OuterDoors and OuterDoorsB.
/// </summary>
private int _trackIndex = 0;
private List<Door> _allDoors;
private bool _rotating;
private bool _armsTurned;
private float _rotationSpeed;
private Rigidbody2D _rigid;

private void Start () {
	_rigid = GetComponent<Rigidbody2D>();
	MovableControls.OnInteractCallback += OnElevatorControls;
	// Every door is kept here so MoveElevator can close them all before moving.
	_allDoors = new() {DoorHub, MovableDoorHub, MovableDoorOuter};
	_allDoors.AddRange(OuterDoors);
	if (OuterDoorsB != null && OuterDoorsB.Count > 0) {
		_allDoors.AddRange(OuterDoorsB);
	}
	foreach (var door in _allDoors) {
		// Doors are opened and closed only by this script, never by the player.
		door.NoInteraction = true;
	}
	if (HubTurnControls != null) {
		HubTurnControls.OnInteractCallback += OnHubTurnControls;
	}
	if (ArmTurnControls != null) {
		ArmTurnControls.OnInteractCallback += OnArmTurnControls;
	}
	if (ActiveWhenRotating != null) {
		Utils.SetListActive(new(ActiveWhenRotating), false);
	}	
	
	// Loading comes before UpdateState so the restored values are applied instantly rather than
	// animated.
	Game.State.TryLoad(this);
	UpdateState();
	UpdateDoor();
}

private void OnElevatorControls () {
	// State is flipped and saved before the move starts, so a save taken mid-move already holds
	// the destination.
	_atHub = !_atHub;
	SaveState();
	StartCoroutine(MoveElevator(_atHub));
}

/// <summary>
/// Used when the spin starts with the elevator at the hub; it leaves player controls alone.
/// </summary>
private void MoveElevatorFromHub () {
	_atHub = !_atHub;
	SaveState();
	StartCoroutine(MoveElevator(_atHub, false));
}

private void OnHubTurnControls () {
	// Toggles between track 0 and track 1.
	_trackIndex = (_trackIndex + 1) % 2;
	SaveState();
	Debug.Log($"Hub Turn track {_trackIndex}");
	HubTurnable.OnTurnClicked(_trackIndex == 0);
}

private void OnArmTurnControls() {
	// The arms cannot turn while the ship's hatch is docked.
	if (Game.Ship.DockHatch.IsDocked()) {
		Game.Trigger("sat_turn_arm_blocked");
		return;
	}
	
	if (!string.IsNullOrEmpty(TurnArmToken) && Game.State.HasToken(TurnArmToken)) {
		Game.Trigger(Game.State.GetToken(TurnArmToken));
		return;
	}
	
	_armsTurned = !_armsTurned;
	SaveState();
	StartCoroutine(TurnArms());
}

private IEnumerator TurnArms () {
	Game.Player.ControlsEnabled = false;
	ArmTurnCam.gameObject.SetActive(true);
	yield return new WaitForSeconds(0.3f);
	// The arm camera is on 0.3 s before the turn and about a second after it starts.
	foreach (var turnable in ArmTurnables) {
		turnable.OnTurnClicked(true);
	}
	yield return new WaitForSeconds(1f);
	ArmTurnCam.gameObject.SetActive(false);
	yield return new WaitForSeconds(1f);
	Game.Player.ControlsEnabled = true;
	if (!string.IsNullOrEmpty(TriggerAfterTurnedArms)) {
		Game.Trigger(TriggerAfterTurnedArms);
	}
}

private void Update() {
	
	// The token and the debug flag both start the spin.
	var rotating = Game.State.HasToken(TokenSatRotate) || DebugRotate;
	
	
	// This block only runs on the frame the spin state changes.
	if (_rotating != rotating) {
		_rotating = rotating;
		if (!rotating) {
			// Stopping snaps the pivot back to zero angle.
			RotatePivot.localEulerAngles = Vector3.zero;
		}
		if (ActiveWhenRotating != null) {
			Utils.SetListActive(new(ActiveWhenRotating), _rotating);
		}
		// While spinning, floors use only their root collider.
		var floors = GetComponentsInChildren<Floor>();
		foreach (var floor in floors) {
			floor.UseRootColliderOnly = _rotating;	
		}
	}
	
	if (RotateCam != null) {
		bool camShouldBeActive = false;
		// The rotate camera shows only while spinning and the controlled object's FloorAttachable
		// has no current floor; without a FloorAttachable it stays off.
		if (_rotating) {
			var fattach = Game.Player.Controlled.GetComponent<FloorAttachable>();
			if (fattach != null) {
				camShouldBeActive = fattach.CurrentFloor == null;
			}
		}
		if (camShouldBeActive != RotateCam.gameObject.activeSelf) {
			RotateCam.gameObject.SetActive(camShouldBeActive);
			if (RotateCam.Follow == null) {
				RotateCam.Follow = Game.Player.transform;
			}
		}
	}

	if (_rotating) {
		// While the speed is still zero and the elevator sits at the hub, it is sent outward, with
		// controls left on.
		if (_rotationSpeed == 0 && _atHub) {
			MoveElevatorFromHub();
		}
		// e.g. with deltaTime 0.02 the speed rises by 3.6 per frame until it reaches RotateSpeed.
		_rotationSpeed = Mathf.MoveTowards(_rotationSpeed, RotateSpeed, Time.deltaTime * 180f);						
	}
}

private void FixedUpdate() {
	if (_rotating) {
		// With the player parented to the station, the pivot is turned directly and the body's
		// spin is zeroed; otherwise the whole body spins.
		AllowRigidBodyRotation = !IsPlayerAboardStation();
		if (_rigid != null && AllowRigidBodyRotation) {
			_rigid.angularVelocity = _rotationSpeed;
		}
		else {						
			// Rotates about the world z axis by speed times frame time.
			RotatePivot.Rotate(Vector3.forward, _rotationSpeed * Time.deltaTime, Space.World);
			if (_rigid != null) {
				_rigid.angularVelocity = 0f;
			}
		}
	}
}

private bool IsPlayerAboardStation() {
	return Game.Player.transform.IsChildOf(transform);
}

private void UpdateDoor() {
	// The elevator's door on the side it now sits at.
	var mdoor = _atHub ? MovableDoorHub : MovableDoorOuter; 
	mdoor.SetOpen(true, false, false, true);
	var door = DoorHub;
	if (!_atHub) {
		// Away from the hub the outer door comes from the current track, taken from the B set once
		// the arms are turned.
		door = OuterDoors[_trackIndex];
		if (_armsTurned) {
			door = OuterDoorsB[_trackIndex];
		}
	}
	door.SetOpen(true, false, false, true);
}

private IEnumerator MoveElevator(bool targetHub, bool disableControls = true) {
	if (disableControls) {
		Game.Player.ControlsEnabled = false;
	}
	foreach (var door in _allDoors) {
		if (door.Open) {
			door.SetOpen(false, false, false, true);
		}
	}
	if (disableControls) {
		yield return new WaitForSeconds(0.1f);
	}
	var targetPosition = targetHub ? MovablePositionHub : MovablePositionOuter;
	var elevatorSpeed = 50f;
	// Moves at 50 units per second until within 0.05 of the target, one step per frame.
	while(Vector2.Distance(Movable.transform.localPosition, targetPosition.localPosition) > 0.05f) {
		Movable.transform.localPosition = Vector3.MoveTowards(Movable.transform.localPosition, targetPosition.localPosition, elevatorSpeed * Time.deltaTime);
		yield return new WaitForEndOfFrame();
	}
	if (disableControls) {
		yield return new WaitForSeconds(0.1f);
	}
	UpdateDoor();
	if (disableControls) {
		Game.Player.ControlsEnabled = true;
	}
}

private void UpdateState() {
	// Because of this guard, the hub is only turned when the saved track is 1, and then
	// TurnInstant receives false.
	if (_trackIndex > 0) {
		HubTurnable.TurnInstant(_trackIndex == 0);
	}
	var targetPosition = _atHub ? MovablePositionHub : MovablePositionOuter;
	Movable.transform.localPosition = targetPosition.localPosition;
	if (_armsTurned) {
		foreach (var turnable in ArmTurnables) {
			turnable.TurnInstant(true);
		}
	}
}

private void SaveState() {
	Game.State.Save(this);
}

public void LoadData (string dataString, Transform parent) {
	var data = Utils.JsonToDict(dataString);
	// "atHub" and "trackIndex" must be present; "armsTurned" is optional and keeps its default
	// when absent.
	_atHub = bool.Parse(data["atHub"]);
	_trackIndex = int.Parse(data["trackIndex"]);
	if (data.ContainsKey("armsTurned")) {
		_armsTurned = bool.Parse(data["armsTurned"]);
	}
}

public string GetSaveData(Transform parent) {
	var data = new SaveState.Dict();
	data.Add("atHub", (_atHub).ToString());
	data.Add("trackIndex", _trackIndex.ToString());
	// "armsTurned" is written only for stations that have arm controls.
	if (ArmTurnControls != null) {
		data.Add("armsTurned", _armsTurned.ToString());
	}
	return Utils.DictToJson(data);
}

GameObject ISavable.gameObject => base.gameObject;
Transform ISavable.transform => base.transform;
}
