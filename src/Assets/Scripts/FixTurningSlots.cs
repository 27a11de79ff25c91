/*
 * Turns the slot holder by 180 degrees with a two-part animation, and restores that turn from a
 * saved "1"/"0" state without animating.
 */
using System.Collections;
using UnityEngine;

namespace Melnelin
{
    public class FixTurningSlots : MonoBehaviour
    {
        [SerializeField]
        Animation TurnAnimation;
        [SerializeField]
        RectTransform Turnable;

        bool _turning;
        bool _turned;

        public void OnTurnClicked()
        {
            // Clicks during a running turn are ignored, so a turn cannot be restarted midway.
            if (_turning) return;

            StartCoroutine(Turning());

        }

        public void LoadState(string state)
        {
            _turned = state == "1";
            this.Turnable.localEulerAngles = new Vector3(0, 0, _turned ? 180 : 0);
        }

        IEnumerator Turning()
        {
            _turning = true;

            Game.Player.ControlsEnabled = false;
            // The new state is saved right away, before the animation ends, and player controls
            // stay off until it stops playing.
            TurnAnimation.Play(_turned ? "slotsTurnSecondHalf" : "slotsTurnFirstHalf");
            _turned = !_turned;

            // save changed state.
            Game.UI.Fix.SaveBitState(this.gameObject, _turned ? "1" : "0");

            while (TurnAnimation.isPlaying)
            {
                yield return new WaitForEndOfFrame();
            }

            _turning = false;
            Game.Player.ControlsEnabled = true;
        }
    }
}
