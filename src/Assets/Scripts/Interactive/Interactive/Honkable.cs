/*
 * Responds to a honk by waiting Delay seconds, then invoking HonkedCallback, running HonkedTrigger
 * and spawning SpawnHonked at this object's position. The spawned copy is destroyed after
 * SpawnSustain seconds.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Melnelin
{
    public class Honkable : MonoBehaviour
    {
        public System.Action HonkedCallback;
        public string HonkedTrigger; // Trigger ran when car honked
        public GameObject SpawnHonked;
        public float Delay;
        public float MaxDistance;
        [SerializeField] private float SpawnSustain = 3;

        public void Honked()
        {
            StartCoroutine(HonkCoroutine(Delay));
        }

        System.Collections.IEnumerator HonkCoroutine(float delay)
        {
            // Controls are locked only when there is an actual wait, and they are restored before
            // the effects run; a zero delay leaves them untouched.
            if (delay > 0)
                Game.Player.ControlsEnabled = false;
            yield return new WaitForSeconds(delay);
            if (delay > 0)
                Game.Player.ControlsEnabled = true;
            if (HonkedCallback != null)
                HonkedCallback();
            if (!string.IsNullOrEmpty(HonkedTrigger))
                Game.Trigger(HonkedTrigger);
            
            if (SpawnHonked != null)
            {
                // The copy is parented to the current room rather than to this object.
                var o = SpawnHonked.duplicate(Game.CurrentRoom.transform);
                o.transform.position = transform.position;
                Destroy(o, SpawnSustain);
            }
        }
    }
}
