/*
 * One end of a lift pair, where Target holds the other Lift. Entering this lift while it is
 * present and off cooldown plays the closing animation. It then marks the target JustArrived and
 * loads the target's location. The target sees that flag in Start or OnEnable and plays its
 * opening, then saves the current room name under PersistentID. On load, Present is true only when
 * that saved name matches the current room.
 */
using System.Collections;
using UnityEngine;

namespace Melnelin
{
    public class Lift : MonoBehaviour, ISavable
    {
        public Transform Target;
        public string PersistentID;
        public bool Present = true;
        public bool JustArrived { get; set; }

        private Animation liftAnimation;
        private float cooldownTimer;
        private bool started;

        private void Start()
        {
            liftAnimation = GetComponent<Animation>();
            // OnTriggerEnter2D ignores the player until this 0.4 s cooldown reaches zero.
            cooldownTimer = 0.4f;
            started = true;
            CheckPresentPersistence();
            // Applied after loading, so the animation matches the persisted presence.
            SetPresent(Present);
            CheckArrival();
        }

        void SetPresent(bool present)
        {
            Present = present;
            liftAnimation.Play(present ? "liftOpen" : "liftClosed");
        }

        private void OnEnable()
        {
            // OnEnable runs before Start on the first enable, when liftAnimation is not yet
            // fetched. The flag limits these checks to later re-enables.
            if (started)
            {
                CheckPresentPersistence();
                CheckArrival();
            }
        }

        private void Update()
        {
            // MoveTowards settles exactly on 0, which the equality test in OnTriggerEnter2D relies
            // on.
            cooldownTimer = Mathf.MoveTowards(cooldownTimer, 0, Time.deltaTime);
        }

        void CheckPresentPersistence()
        {
            Game.State.TryLoad(this, PersistentID, true);
        }

        void CheckArrival()
        {
            if (JustArrived)
            {
                JustArrived = false;
                Arrive();
            }
        }

        public void Arrive()
        {
            StartCoroutine(LiftOpening());
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // The player must be entering a present lift with movement enabled, after the room has
            // run for over a second. The cooldown must be over, and an arrival must not still be
            // pending.
            if (!JustArrived && cooldownTimer == 0 && Game.RoomTime > 1 && Present && other.gameObject == Game.Player.Controlled && Game.Player.ControlsMovementEnabled)
            {
                StartCoroutine(LiftClosing());
            }
        }

        IEnumerator LiftClosing()
        {
            Game.Player.ControlsEnabled = false;
            liftAnimation.Play("liftClosing");
            yield return new WaitForSeconds(3);
            // The flag is set on the target before loading, so the target's Start or OnEnable
            // plays its arrival.
            Target.GetComponent<Lift>().JustArrived = true;
            Present = false;
            Loading.LoadLocal(Target);
        }

        IEnumerator LiftOpening()
        {
            Present = true;
            Game.Player.ControlsEnabled = false;
            liftAnimation.Play("liftOpening");
            yield return new WaitForSeconds(3);
            // A 2 s cooldown after opening stops a player still inside from immediately triggering
            // a departure.
            cooldownTimer = 2;
            Game.Player.ControlsEnabled = true;
            Game.State.Save(this, PersistentID, false, true);
        }

        #region ISavable
        public string GetSaveData(Transform parent)
        {
            return Game.CurrentRoom.name;
        }

        public void LoadData(string data, Transform parent)
        {
            // If the saved room name equals the current one, e.g. both are "Deck2", the lift is
            // present; any other value makes it absent.
            Present = (data == Game.CurrentRoom.name);
        }
        #endregion
    }
}
