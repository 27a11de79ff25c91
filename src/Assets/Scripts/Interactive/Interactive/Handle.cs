/*
 * Switch that flips Active, pushes that state to every dock and persists it as "on" or "off".
 * Interacting runs DelayedSwitch with player controls locked. That routine optionally shows
 * SwitchCamera, plays a sound, fires a trigger and sets a token, then flips and saves the state.
 * It also reports an unlocked door or waits, calls the lift, and finally restores the camera and
 * controls. Without AllowToggle, turning on sets NoInteraction, and Update swaps the ShowActive
 * and ShowToggled objects to match.
 */
using NaughtyAttributes;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Melnelin
{
    public class Handle : Interactive, ISavable
    {
        public List<Docking> Docks;
        public Lift Lift;
        public bool Active;
        public GameObject SwitchCamera;
        public bool AllowToggle;
        public List<GameObject> ShowActive;
        public List<GameObject> ShowToggled;
        public string triggerInteractActivated;
        public Door Door;
        public string TokenActivated;

        public float ToggleDelay = 2;

        void Start()
        {
            // Links the door back to this handle as its controlling switch.
            if (Door != null)
                Door.ControlSwitch = this;

            // TryLoad can overwrite Active through LoadData before SetState applies it, so a saved
            // state replaces the inspector value.
            Game.State.TryLoad(this);
            
            SetState(Active, true);

            // SetState above has already set NoInteraction for a handle that loaded as active
            // without AllowToggle, so such a handle gets no map point.
            if (!NoInteraction)
                MapPoint.Create(this, GetLabel(), T.Fn("fn_map_handle_description"));
        }

        public override void Interact()
        {
            base.Interact();

            // base.Interact has already invoked the callback; when one is assigned, the switch
            // sequence is skipped entirely.
            if (OnInteractCallback != null)
                return; // Callback exists, skip all animations etc.
            
            StartCoroutine(DelayedSwitch(SwitchCamera));
        }

        IEnumerator DelayedSwitch(GameObject camera)
        {
            Game.Player.ControlsEnabled = false;
            // The switch camera is shown for 2 s before the switch acts.
            if (camera != null)
            {
                camera.SetActive(true);
                yield return new WaitForSeconds(2);
            }

            Game.Audio.PlaySound("scenes/SaltyDesert/switch");
            Game.Trigger(triggerInteractActivated);

            if (!string.IsNullOrEmpty(TokenActivated))
                Game.State.SetToken(TokenActivated);
            
            // Flipping to active without AllowToggle also disables further interaction through
            // SetState.
            SetState(!Active);
            Game.State.Save(this);

            // With a door, the unlock status names it and there is no extra wait; without one, the
            // routine pauses for ToggleDelay seconds.
            if (Door != null)
            {
                var text = T.Fn("fn_door_unlocked");
                text = text.Replace("_DOORTYPE_", Door.GetLabel());
                Game.UI.Status.Show(text);
            } else 
                yield return new WaitForSeconds(ToggleDelay);

            // Get the lift up to first deck, if we just enabled power on second deck
            if (Lift != null && !Lift.Present)
                Lift.Arrive();

            if (camera != null)
            {
                // The camera is hidden, and controls come back 2 s later.
                camera.SetActive(false);
                yield return new WaitForSeconds(2);
            }
            Game.Player.ControlsEnabled = true;
        }

        void SetState(bool active, bool instant = false)
        {
            // This method only ever sets NoInteraction and never clears it, even when toggling
            // back off.
            if (active && !AllowToggle)
                NoInteraction = true;
            Active = active;
            foreach (var dock in Docks)
                dock.SetActive(Active);
        }

        void Update()
        {
            // Runs every frame: ShowActive is visible while the handle is interactable, and
            // ShowToggled is visible once it is not.
            ShowActive.SetListActive(!NoInteraction);
            ShowToggled.SetListActive(NoInteraction);
        }

        #region ISavable
        public string GetSaveData(Transform parent)
        {
            if (!Active)
                return "off";
            else
                return "on";
        }

        public void LoadData(string data, Transform parent)
        {
            // Any value other than "on", including an empty string, loads as inactive.
            Active = (data == "on");
        }
        #endregion
    }
}
