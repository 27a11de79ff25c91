/*
 * Runs the player's ship in the current scene. It registers itself as Game.Ship, places itself on
 * the landing spot named by a per-region token, offers launch and fly-to choices from the
 * navigation console, and plays take-off and landing as coroutines. TakeOff either loads the map
 * or sets the "landing" token and loads a region scene. In that scene Awake and Start read the
 * token, flag the EVA suit to reset, clear the token and run Land. Other tokens in Game.State can
 * swap the menu or take-off for a named trigger.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;

namespace Melnelin;

public class MelnelinShip : MonoBehaviour
{

/// <summary>
/// While this token is set, the nav animation is hidden every frame and using the console only
/// fires "launch_no_coords".
/// </summary>
public const string TokenLaunchNoCoords = "launchNoCoords";
/// <summary>
/// Combined with the region ID, e.g. region 2 gives "shipLanding2"; the token's value is the entity
/// name of the spot the ship sits on.
/// </summary>
public const string TokenPrefixShipLanding = "shipLanding";
/// <summary>
/// When set, its value is fired as a trigger in place of the whole take-off sequence.
/// </summary>
public const string TokenTakeoffTrigger = "shipTakeOffTrigger";
/// <summary>
/// When set, its value is fired as a trigger in place of every other console behaviour.
/// </summary>
public const string TokenShipInteractTrigger = "shipInteractTrigger";

public GameObject AirlockParticles;
public Interactive NavInteractive;
public GameObject NavAnimation;
public Docking DockHatch;
public Door Door;
public GameObject EngineParticlesContainer;
public GameObject SmokeParticlesContainer;
public Animation ShipRoofAnimated;
public CinemachineVirtualCamera LaunchCamera;
[SerializeField] private Transform PlayerLandingPosition;
public Transform TaxiDrop;

/// <summary>
/// Set in Start only when the scene was entered by landing, and cleared at the end of Land; while
/// true, UpdateLandingPosition also teleports the player.
/// </summary>
private bool _hasJustLanded;

void Awake()
{
	Game.Ship = this;
	Game.Director.OnTokenSet += OnTokenSet;
	Door.SaveId = "shipDoor"; 
	// The "landing" token is still present here because Start clears it later, so the suit is
	// flagged to reset itself rather than keep its saved place.
	if (Game.State.HasToken("landing")) {
		ResetEVASuitPosition(true);
	}
}

void Start() {
	// Read before the token is cleared below; otherwise the player would not be teleported to
	// PlayerLandingPosition.
	_hasJustLanded = Game.State.HasToken("landing");
	UpdateLandingPosition();
	if (!Game.CurrentRoom.Space && AirlockParticles.activeSelf) {
		AirlockParticles.SetActive(false);
	}
	NavInteractive.OnInteractCallback = OnNavInteracted;
	// The token is cleared before landing so that a later reload of this scene does not play the
	// landing again.
	if (Game.State.HasToken("landing")) {
		Game.State.SetToken("landing", null);
		StartCoroutine(Land());
	}
}

private void Update() {
	var visible = !Game.State.HasToken(TokenLaunchNoCoords);
	if (NavAnimation.activeSelf != visible) {
		NavAnimation.SetActive(visible);
	}
}

private void OnTokenSet(string token) {
	// Any token with the prefix triggers a re-read, even one for another region;
	// UpdateLandingPosition then looks only at the current region's token.
	if (token.StartsWith(TokenPrefixShipLanding) && Game.Ship != null) {
		Game.Ship.UpdateLandingPosition();
	}
}

public void UpdateLandingPosition() {
	var spotToken = Game.State.GetToken(TokenPrefixShipLanding + Game.RoomList.RegionID);
	// A missing or empty spot token leaves the ship where the scene placed it.
	if (!string.IsNullOrEmpty(spotToken)) {
		var spot = Game.Director.getEntity(spotToken);
		transform.position = spot.transform.position; 
		Debug.Log("MOVING SHIP TO "+spot.name+" "+transform.position);
		if (_hasJustLanded) {
			Game.Player.Teleport(PlayerLandingPosition.position);
		}
	}
}

/// <summary>
/// With landing true the suit resets on its own start; with false its current state is saved before
/// the ship leaves.
/// </summary>
private void ResetEVASuitPosition(bool landing) {
	var objEVA = GameObject.Find("EVAsuit");
	if (objEVA != null) {
		var saveable = objEVA.GetComponent<Persistent>();
		if (saveable != null) {
			if (landing) {
				saveable.ResetOnStart = true;
			}
			else {
				saveable.Save(true);	
			}
		}
	}
}

private void DespawnSpeeder(bool landing) {
	// The speeder is hidden on both take-off and landing, but "NO_Speeder" is only recorded on
	// landing.
	Game.Director.hide("PERSISTENT_Speeder");
	if (landing) {
		Game.State.SetToken("NO_Speeder");
	}
}

private void OnNavInteracted()
{
	// Checks run in a fixed order: interact override, no-coordinates, carried machinery, docked
	// hatch, then the choice menu.
	if (Game.State.HasToken(TokenShipInteractTrigger)) {
		Game.Trigger(Game.State.GetToken(TokenShipInteractTrigger));
		return;
	}
	
	if (Game.State.HasToken(TokenLaunchNoCoords)) {
		Game.Trigger("launch_no_coords");
		return;
	}
	
	System.Collections.Generic.List<UIMessage.Option> options = new System.Collections.Generic.List<UIMessage.Option>();
	
	// Any Carrying component anywhere under the ship blocks launch.
	if (GetComponentInChildren<Carrying>() != null) {
		Game.Trigger("launch_machinery");
	}
	else if (DockHatch.IsDocked()) {
		Game.Trigger("launch_docked");
	}
	else {
		// The plain launch option calls TakeOff with regionID 0, which loads the map instead of a
		// region.
		options.Add(new() {
			text = T.Fn("fn_ship_launch"),
			action = () => StartCoroutine(TakeOff())
		});
		if (Game.CurrentRoom.IsOutdoors()) {
			// Regions 1 to 4 get a fly-to option when visited and not the current one; e.g. in
			// region 2 with regions 1 and 3 visited, two options are added.
			for (int i = 1; i <= 4; i++) {
				if (Game.RoomList.RegionID != i && Game.State.HasToken($"visitedRegion{i}")) {
					var regionName = RoomList.GetRegionName(i);
					// The loop variable is copied because all lambdas would otherwise share the
					// one i and see its final value.
					var regionID = i;
					var text = T.Fn("fn_ship_flyto").Replace("_REGION_", regionName);
					options.Add(new () {
						text = text,
						action = () => StartCoroutine(TakeOff(regionID))
					});	
				}
			}	
		}
		// This option has no action, so picking it only closes the message.
		options.Add(new() {
			text = T.Fn("fn_ship_nevermind"),
		});
		Game.UI.Message.Show("Ship: "+T.Fn("fn_ship_prompt"), null, new(){"jump"}, null, false, options);	
	}
}




private IEnumerator TakeOff(int regionID = 0) {
	if (Game.State.HasToken(TokenTakeoffTrigger)) {
		Game.Trigger(Game.State.GetToken(TokenTakeoffTrigger));
		yield break;
	}
	
	// Door and hatch are closed before launch so nothing stays open while the ship leaves.
	if (Door.Open) {
		Door.SetOpen(false, false, false, true);
	}
	if (DockHatch.GroundOpen) {
		DockHatch.SetGroundOpen(false, true, true);	
	}
	ResetEVASuitPosition(false);
	Game.Player.ControlsEnabled = false;
	
	ShipRoofAnimated.Play("shipRoofAppear");
	
	// Two seconds for the roof animation, then the take-off sequence runs and is polled every half
	// second until it ends.
	yield return new WaitForSeconds(2);
	Game.Trigger("launch_take_off");
	while(Game.Director.currentSequence != null) {
		yield return new WaitForSeconds(0.5f);
	}

	EngineParticlesContainer.SetActive(true);
	Game.Audio.PlaySound("event:/vehicles/ship/launch");
	var engineParticles = EngineParticlesContainer.GetComponentsInChildren<ParticleSystem>();
	// Stop, Clear and Play restart each particle system from empty, so no leftover particles show.
	foreach (var prt in engineParticles) {
		prt.Stop();
		prt.Clear();
		prt.Play();
	}
	yield return new WaitForSeconds(1);
	Game.Camera.Shake(3, 10);
	yield return new WaitForSeconds(1);
	SmokeParticlesContainer.SetActive(true);
	var smokeParticles = SmokeParticlesContainer.GetComponentsInChildren<ParticleSystem>();
	foreach (var prt in smokeParticles) {
		prt.Stop();
		prt.Clear();
		prt.Play();
	}	
	yield return new WaitForSeconds(2);
	DespawnSpeeder(false);
	LaunchCamera.enabled = true;
	// regionID 0 loads the map; otherwise "landing" is set so the destination scene's ship runs
	// Land.
	if (regionID == 0) {
		Loading.LoadRemote(Loading.Map);	
	}
	else {
		Game.State.SetToken("landing");
		Loading.LoadRemote($"Region{regionID}");	
	}
	yield return null;
}

private IEnumerator Land() {
	Debug.Log("LANDING ============= ");
	Game.Player.ControlsEnabled = false;
	LaunchCamera.enabled = true;
	ShipRoofAnimated.Play("shipRoofVisible");
	DespawnSpeeder(true);

	// In space rooms the shake, sound and particles are skipped and both containers are turned
	// off.
	if (!Game.CurrentRoom.Space) {
		Game.Camera.Shake(4, 2, 3);
		Game.Audio.PlaySound("event:/vehicles/ship/landing");
		SmokeParticlesContainer.SetActive(true);
		var smokeParticles = SmokeParticlesContainer.GetComponentsInChildren<ParticleSystem>();
		foreach (var prt in smokeParticles) {
			prt.Stop();
			prt.Clear();
			prt.Play();
		}
		EngineParticlesContainer.SetActive(true);
		var engineParticles = EngineParticlesContainer.GetComponentsInChildren<ParticleSystem>();
		foreach (var prt in engineParticles) {
			prt.Stop();
			prt.Clear();
			prt.Play();
		}
		// Engines stop after one second and smoke after two, so smoke outlasts the thrust.
		yield return new WaitForSeconds(1);
		foreach (var prt in engineParticles) {
			prt.Stop();
		}
		yield return new WaitForSeconds(1);
		foreach (var prt in smokeParticles) {
			prt.Stop();
		}
	}
	else {
		EngineParticlesContainer.SetActive(false);
		SmokeParticlesContainer.SetActive(false);
	}
	
	LaunchCamera.enabled = false;

	Game.Player.ControlsEnabled = true;
	// The roof only hides after any "launch_land" sequence has finished, although controls are
	// already back on.
	if (Game.Director.currentSequence == null) { // In case savestate was loaded
		Game.Trigger("launch_land");
		while (Game.Director.currentSequence != null) {
			yield return new WaitForSeconds(0.5f);
		}
	}
	ShipRoofAnimated.Play("shipRoofDisappear");
	// Clearing this stops later landing-token changes from teleporting the player again.
	_hasJustLanded = false;

}

}
