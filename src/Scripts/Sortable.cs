/*
 * Makes an object removable by sorting. Sorting hides the object, shows its hidden contents and
 * saves the result as "off", which LoadData replays on the next load. Sort also fires a trigger
 * named after the object and may grant a reward.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Melnelin;

public class Sortable : MonoBehaviour, ISavable {
[SerializeField] private bool Reward = true;
[SerializeField] public List<GameObject> SortingActive;
[SerializeField] private List<GameObject> _contents;
public GameObject SortEffect;

private readonly string TriggerSorted = "sorted";
/// <summary>
/// A 0.4 chance, so roughly two in five sorts reward when Reward is on.
/// </summary>
private readonly float SortableRewardChance = 0.4f;

private bool _removed;

private void Start() {
	Game.State.TryLoad(this);
	// Contents stay hidden until the object is sorted, or loaded as already sorted.
	if (!_removed && _contents != null) {
		Utils.SetListActive(_contents, false);
	}
}

public void Sort() {
	SetRemoved();
	Game.State.Save(this);
	Game.Trigger(TriggerSorted + "_" + name);
	bool reward = Reward && UnityEngine.Random.value < SortableRewardChance;
	// A reward also needs an outdoor room, even when the roll succeeds.
	if (Game.CurrentRoom.IsOutdoors() && reward) {
		Game.Trigger("receive_sortable_reward");
	}
}

private void SetRemoved () {
	_removed = true;
	gameObject.SetActive(false);
	if (_contents != null) {
		Utils.SetListActive(_contents, true);
	}
}

GameObject ISavable.gameObject => base.gameObject;

Transform ISavable.transform => base.transform;

public string GetSaveData(Transform parent) {
	return _removed ? "off" : "on";
}

public void LoadData(string data, Transform parent) {
	// Any saved text containing "off" counts as sorted.
	if (data.Contains("off")) {
		SetRemoved();
	}
}
}
