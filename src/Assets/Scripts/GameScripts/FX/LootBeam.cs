/*
 * Lets the player loot a full resource container in range. Each frame, while it sits under the
 * controlled character and movement is enabled, it finds the nearest full container overlapping
 * its collider, marks it in the HUD and shows a hint. On the Action button it either fires the
 * container's stored loot-token trigger or runs Loot. Loot shows a targeting beam, interacts with
 * the container, waits for controls to return, then retracts the beam and fires an after-loot
 * trigger.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

namespace Melnelin{

	public class LootBeam : MonoBehaviour {

        private Collider2D _collider;
        private ResourceContainer _nearStash =  null;
        private bool _active;
        private TextStrings.CachedText _hintLoot;
		[SerializeField] private TargetingBeam _beam;

		/// <summary>
		/// Buffer for overlap results, passed to UtilCollision.GetColliding on every
		/// UpdateNearStash call and sized for 100 records.
		/// </summary>
		private UtilCollision.Record<ResourceContainer>[] _resourceContainerHitCache = new UtilCollision.Record<ResourceContainer>[100];

        public bool Active { get { return _active; } }

        private void Awake() {
            _collider = GetComponent<Collider2D>();
            _beam.gameObject.SetActive(false);
        }

		private void Update () {
            if (transform.IsChildOf (Game.Player.Controlled.transform) && Game.Player.ControlsMovementEnabled) {
                UpdateNearStash();
                if (HasNearStash) {
                    Game.UI.Captions.AddControlHint(T.Fn("fn_loot_hint", "Action", ref _hintLoot));

                    if (GameInput.GetButtonDown("Action")) {
                        if (Game.State.HasToken(_nearStash.LootToken)) {
                            Game.Trigger(Game.State.GetToken(_nearStash.LootToken));
                        } else {
                            StartCoroutine(Loot());
                        }
                    }
                }
            }
		}

        public bool HasNearStash {
            get {
                return _nearStash != null;
            }
        }
        private void UpdateNearStash() {
			List<ResourceContainer> containers = UtilCollision.GetColliding<ResourceContainer>(_collider, _resourceContainerHitCache);
			containers = containers.FindAll( x => x.IsFull );
			_nearStash = Utils.GetNearest<ResourceContainer>(transform.position, containers);

            if (_nearStash != null) {
                Game.UI.SceneHUD.MarkObject = _nearStash.gameObject;
                string label = _nearStash.GetLabel().ToUpper();
                Game.UI.SceneHUD.MarkObjectLabel = label;
            }
        }

        private IEnumerator Loot() {
            _active = true;

            Game.Player.ControlsEnabled = false;
            _beam.gameObject.SetActive(true);
            _beam.Reverse = false;
            _beam.Target = _nearStash.gameObject;
            // The name is captured now because Update can recompute _nearStash while this
            // coroutine waits. The final trigger is built from it: a stash named crate1 fires
            // after_crate1_lootbeamed.
            string stashName = _nearStash.name;

            _nearStash.Interact();

            // Controls are re-enabled elsewhere when the interaction started above ends; until
            // then the beam stays on.
            while(!Game.Player.ControlsEnabled) {
                yield return new WaitForEndOfFrame();
            }

            _beam.Reverse = true;
            yield return new WaitForSeconds(0.5f);
            _beam.gameObject.SetActive(false);

            _active = false;
            Game.Trigger("after_" + stashName + "_lootbeamed");
        }
	}

}
