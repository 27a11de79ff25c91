/*
 * Lets a player-controlled vehicle sort nearby Sortable objects. Each frame, while it is the
 * controlled object and movement is enabled, it finds the nearest Sortable touching the detector,
 * shows a hint, marks the Sortable on the HUD and starts Sort when Action is pressed. Sort
 * disables controls and freezes physics, turns the vehicle to face the target and plays the
 * animation and effect. It then calls Sortable.Sort and restores physics and controls in steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Melnelin;

[RequireComponent(typeof(Drivable))] 
public class Sorting : MonoBehaviour {

[SerializeField] private Collider2D _sortableDetector;
[SerializeField] private Deliverable _deliverable;
[SerializeField] private AnimationClip _animationSort;
[SerializeField] private GameObject _sortEffect;

private Sortable _nearSortable;
/// <summary>
/// A fixed buffer of 100 hit records reused by GetColliding each frame.
/// </summary>
private UtilCollision.Record<Sortable>[] _sortableHitCache = new UtilCollision.Record<Sortable>[100];

private TextStrings.CachedText _sortHint;

private void Update () {
	if (Game.Player.ControlsMovementEnabled && Game.Player.Controlled == gameObject) {
		UpdateNearSortables();
		if (_nearSortable != null) {
			Game.UI.Captions.AddControlHint(T.Fn("fn_sorting_hint", "Action", ref _sortHint));
			Game.UI.SceneHUD.MarkObject = _nearSortable.gameObject; 
			if (GameInput.GetButtonDown("Action")) {
				StartCoroutine(Sort(_nearSortable));	
			}
		}
	}
}

private void UpdateNearSortables() {
	// Reset first so nothing stays targeted once the detector is clear.
	_nearSortable = null;
	var colliding = UtilCollision.GetColliding<Sortable>(_sortableDetector, _sortableHitCache, false);
	_nearSortable = Utils.GetNearest<Sortable>(_sortableDetector.transform.position, colliding);
}


private IEnumerator Sort(Sortable sortable) {
	Game.Player.ControlsEnabled = false;
	var alignRotateSpeed = 90f;
	var sortablePos = sortable.transform.position;
	var rigidBody = GetComponent<Rigidbody2D>();
	rigidBody.isKinematic = true;
	// The signed angle from up to the target; e.g. a target straight to the right gives -90.
	var pullbotTargetAngle = Vector2.SignedAngle(Vector2.up, sortablePos - transform.position);
	// Turns at 90 degrees per second until within 0.01, so a quarter turn takes about a second.
	while (Mathf.Abs(Mathf.DeltaAngle(rigidBody.rotation, pullbotTargetAngle)) > 0.01f) {
		var rot = Mathf.MoveTowardsAngle(rigidBody.rotation, pullbotTargetAngle, (Time.deltaTime * alignRotateSpeed));
		rigidBody.SetRotation(rot);
		yield return new WaitForEndOfFrame();
	}
	Utils.SetListActive(sortable.SortingActive, true);
	_deliverable.PlayingCustom = true;
	GetComponent<Animation>().Play(_animationSort.name);
	yield return new WaitForSeconds(1f);
	var effect = _sortEffect;
	// A Sortable's own effect overrides the default one.
	if (sortable.SortEffect != null) {
		effect = sortable.SortEffect;
	}
	var ef = Utils.duplicate(effect, transform, false);
	ef.transform.position = sortable.transform.position;
	// The effect is destroyed after 3 s, matching the wait below.
	Destroy(ef, 3);
	yield return new WaitForSeconds(3f);
	sortable.Sort();
	// Physics is restored only after Sort has hidden the object.
	rigidBody.isKinematic = false;
	yield return new WaitForSeconds(.5f);
	_deliverable.PlayingCustom = false;
	Utils.SetListActive(sortable.SortingActive, false);
	yield return new WaitForSeconds(.05f);
	Game.Player.ControlsEnabled = true;
}




}
