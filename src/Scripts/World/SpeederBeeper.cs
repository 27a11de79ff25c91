/*
 * Calls the player's speeder to their side. After signal, outdoor and free-space checks, it fades
 * to black, clears the "NO_Speeder" token, and loads the persistent "Speeder" into the current
 * room half a unit above the player's pivot with a random heading. It then saves the speeder,
 * fades back, and may fire a follow-up trigger. On an interior floor, or in a room with no grid,
 * the player counts as indoors, except in the Temple scene's Entrance room.
 */
using System.Collections;
using System.Globalization;
using UnityEngine;

namespace Melnelin
{
    public class SpeederBeeper : MonoBehaviour
    {
        private const string NoBeeperSignalToken = "NoBeeperSignal";
        private const string TriggerSpeederCalledToken = "triggerCallSpeeder";

        public void Beep()
        {
            StartCoroutine(BeepCoroutine());
        }

        private bool IsOutside()
        {
            if (Game.Player.CurrentFloor != null)
            {
                return false;
            }
            if (Game.RoomList.SceneName == "Temple" && Game.CurrentRoom.name == "Entrance")
            {
                return true;
            }
            if (Game.CurrentRoom.Grid == null)
            {
                return false;
            }
            return true;
        }

        private IEnumerator BeepCoroutine()
        {
            if (Game.State.HasToken(NoBeeperSignalToken))
            {
                Game.Trigger("beeper_no_signal");
                yield break;
            }
            if (!IsOutside())
            {
                Game.Trigger("beeper_not_outside");
                yield break;
            }
            // The spot must have a 1-unit circle clear of collisions, checked with the second
            // value 3; otherwise "beeper_more_space" fires.
            Vector3 spawnPosition = Game.Player.RotationPivot.TransformPoint(Vector3.up * 0.5f);
            if (Game.UI.AreaSelector.CheckCircleAreaCollisions(spawnPosition, 1f, 3f))
            {
                Game.Trigger("beeper_more_space");
                yield break;
            }
            Game.Player.ControlsEnabled = false;
            Game.UI.FadeBlackIn(1f);
            yield return new WaitForSeconds(1f);
            Game.State.RemoveToken("NO_Speeder");
            var machineRoomName = Game.CurrentRoom.GetSceneRoomName();
            // Persistent parameters are joined as "x,y,angle,room" with the invariant culture, so
            // decimals always use a dot and the commas stay delimiters; the integer Random.Range
            // gives an angle from 0 to 359.
            Persistent speeder = Game.CurrentRoom.LoadPersistent("Speeder", string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", spawnPosition.x, spawnPosition.y, Random.Range(0, 360), machineRoomName), Game.CurrentRoom.transform);
            speeder.transform.SetParent(Game.CurrentRoom.transform);
            speeder.Save(false);
            Game.UI.FadeBlackOut(1f);
            yield return new WaitForSeconds(0.5f);
            Game.Player.ControlsEnabled = true;
            // The token's value, not its name, is the trigger to fire, so other code can choose
            // what happens after a summon.
            if (Game.State.HasToken(TriggerSpeederCalledToken))
            {
                Game.Trigger(Game.State.GetToken(TriggerSpeederCalledToken));
            }
        }
    }
}
