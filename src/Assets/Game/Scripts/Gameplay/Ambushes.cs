/*
 * Counts the repair jobs and stash lootings done outdoors each day in Game.State, and turns a full
 * count into an ambush. Update polls once per second. When the order's fix limit or the pirates'
 * loot limit is reached, Ambush runs as a coroutine. It resets that count, plays story triggers,
 * spawns the faction vehicle, takes items from the inventory and then hands control back. The
 * counts are cleared whenever the day number rises. SupplyItemCoroutine reuses the pirate vehicle
 * and the same wait-for-sequence pattern for a scripted delivery.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Melnelin
{
    public class Ambushes : MonoBehaviour
    {

        public GameObject PirateAmbushPrefab;
        public GameObject OrderAmbushPrefab;

        /// <summary>
        /// While the state holds this token, IsAmbushEnabled is false and Update skips both the
        /// ambush check and the daily reset.
        /// </summary>
        private readonly string TopicAmbushesOff = "ambushesOff";

        /// <summary>
        /// When false, DoAmbushStartCheck never starts an ambush, though counts still rise.
        /// </summary>
        public bool AmbushesChecked = true;

        /// <summary>
        /// When false, AddFix and AddLoot stop raising the daily counts, but stats are still
        /// recorded.
        /// </summary>
        public bool CountTracked = true;

        /// <summary>
        /// The remaining count shown to the player is limit minus done. With 10 and 3 stashes
        /// looted, GetPirateStashCount gives 7.
        /// </summary>
        public int PirateDailyLimit = 10;
        public int OrderDailyLimit = 6;

        /// <summary>
        /// Timer counts down to zero and is then reset to CheckInterval, so the checks run about
        /// once per second rather than every frame.
        /// </summary>
        private float Timer;
        private float CheckInterval = 1f;

        /// <summary>
        /// Set by Ambush once the vehicle sequence really begins, so the periodic check does not
        /// start a second ambush on top of it.
        /// </summary>
        private bool AmbushInProgress = false;
        public bool IsAmbushInProgress
        {
            get { return AmbushInProgress; }
        }

        /// <summary>
        /// Only counts while IsOutside holds. The status line reports the fixes left before the
        /// order arrives, for example limit 6 with 4 done shows 2. The WILD_JOBS stat depends only
        /// on countAchievement and being outside.
        /// </summary>
        public void AddFix(bool ambushEnabled, bool countAchievement)
        {
            if (!IsOutside())
            {
                return;
            }

            if (CountTracked & ambushEnabled)
            {
                Game.State.DailyFixCount++;
                PlayRadioNoise();
                Debug.Log("FIXES " + Game.State.DailyFixCount);
                int OrderFixCount = Game.Ambushes.GetOrderFixCount();
                string msg = Utils.Numerable(OrderFixCount, T.Fn("fn_ambush_fix"), T.Fn("fn_ambush_fixes")).Replace("_COUNT_",OrderFixCount.ToString());
                Game.UI.Status.Show(msg, UIStatus.StatusType.Info);
            }

            if (countAchievement)
            {
                Game.Stats.AddStat(Stats.Stat.WILD_JOBS);
            }
        }

        /// <summary>
        /// Works like AddFix for pirate stashes. Once outside, STASHES_LOOTED is always added,
        /// whether or not the count is tracked.
        /// </summary>
        public void AddLoot(bool ambushEnabled)
        {
            if (!IsOutside())
            {
                return;
            }

            if (CountTracked & ambushEnabled)
            {
                Game.State.DailyLootCount++;
                PlayRadioNoise();
                Debug.Log("LOOTS " + Game.State.DailyLootCount);
                int PirateLootCount = Game.Ambushes.GetPirateStashCount();
                string msg = Utils.Numerable(PirateLootCount, T.Fn("fn_ambush_stash"), T.Fn("fn_ambush_stashes")).Replace("_COUNT_", PirateLootCount.ToString());
                Game.UI.Status.Show(msg, UIStatus.StatusType.Info);
            }

            Game.Stats.AddStat(Stats.Stat.STASHES_LOOTED);
        }

        /// <summary>
        /// Outside means a room with a Grid. The Temple scene's Entrance room is a named exception
        /// that counts as outside without one.
        /// </summary>
        private bool IsOutside()
        {
            if (Game.RoomList.SceneName == "Temple" && Game.CurrentRoom.name == "Entrance") { 
                return true;
            }
            if (Game.CurrentRoom.Grid != null) {
                return true;
            }
            return false;
        }

        private void ResetCounts()
        {
            Game.State.DailyFixCount = 0;
            Game.State.DailyLootCount = 0;
        }

        public void ResetCountPirates()
        {
            Game.State.DailyLootCount = 0;
        }

        public int GetPirateStashCount()
        {
            return PirateDailyLimit - Game.State.DailyLootCount;
        }

        public void ResetCountOrder()
        {
            Game.State.DailyFixCount = 0;
        }

        public int GetOrderFixCount()
        {
            return OrderDailyLimit - Game.State.DailyFixCount;
        }

        /// <summary>
        /// Spawns the radio animation at the player and destroys it after 5 seconds, so the effects
        /// do not pile up.
        /// </summary>
        private void PlayRadioNoise()
        {
            Game.Audio.PlaySound("vehicles/radio/radio_crackle");
            GameObject obj = Instantiate<GameObject>(Game.Assets.RadioOutAnimation);
            obj.transform.position = Game.Player.transform.position;
            Destroy(obj, 5f);
        }

        public bool IsAmbushEnabled()
        {
            return !Game.State.HasToken(TopicAmbushesOff);
        }

        /// <summary>
        /// Timer starts at 0, so the first enabled frame checks at once. While ambushes are off the
        /// timer is frozen.
        /// </summary>
        void Update()
        {
            if (IsAmbushEnabled())
            {
                Timer = Mathf.MoveTowards(Timer, 0, Time.deltaTime);
                if (Timer == 0)
                {
                    Timer = CheckInterval;
                    DoAmbushStartCheck();
                    CheckAmbushReset();
                }
            }
        }

        /// <summary>
        /// Compares with greater-than, so counts reset once per new day. A day number that stays
        /// the same or goes back does nothing.
        /// </summary>
        private void CheckAmbushReset()
        {
            int today = Game.Time.Day;
            if (today > Game.State.LastDayAmbushesChecked)
            {
                Game.State.LastDayAmbushesChecked = today;
                ResetCounts();
            }
        }

        /// <summary>
        /// The player must be able to move, must not be on a Floor and must be in a Grid room. The
        /// order limit is tested first, so if both limits are reached the order ambush wins and the
        /// loot count waits for a later check.
        /// </summary>
        private void DoAmbushStartCheck()
        {
            if (AmbushesChecked &&
                Game.Player.ControlsMovementEnabled &&
                Game.Player.CurrentFloor == null &&
                Game.CurrentRoom.Grid != null &&
                !AmbushInProgress)
            {
                if (Game.State.DailyFixCount >= OrderDailyLimit)
                {
                    StartAmbush(false);
                }
                else
                {
                    if (Game.State.DailyLootCount >= PirateDailyLimit)
                    {
                        StartAmbush(true);
                    }
                }
            }
        }

        public void StartAmbush(bool pirates)
        {
            StartCoroutine(Ambush(pirates));
        }

        /// <summary>
        /// The count reset and ambush tally happen before the scene check. If the scene-specific
        /// trigger reports true, the coroutine stops there: no vehicle, no item loss, and
        /// AmbushInProgress stays false.
        /// </summary>
        IEnumerator Ambush(bool pirate)
        {
            if (pirate)
            {
                Game.State.DailyLootCount = 0;
                Game.State.PirateAmbushes++;
            }
            else
            {
                Game.State.DailyFixCount = 0;
                Game.State.OrderAmbushes++;
            }
            string factionSuffix = (pirate ? "pirates" : "order");
            if (Game.Trigger("ambush_" + factionSuffix + "_" + Game.RoomList.SceneName))
            {
                yield break;
            }

            // Each wait loop polls the director every half second until its current sequence ends,
            // so dialogue finishes before the next step.
            AmbushInProgress = true;
            Game.Player.ControlsEnabled = false;
            GameObject prefab = pirate ? PirateAmbushPrefab : OrderAmbushPrefab;
            Debug.Log("STARTING AMBUSH " + prefab.name);

            Game.Trigger("ambush_start_" + factionSuffix);
            while (Game.Director.currentSequence != null)
            {
                yield return new WaitForSeconds(0.5f);
            }

            // The vehicle is parented to the current room and placed on the player.
            GameObject ambush = Utils.duplicate(prefab, Game.CurrentRoom.transform, false);
            ambush.transform.position = Game.Player.transform.position;
            if (pirate)
            {
                Game.Camera.Shake(20.0f, 1.0f, 2.0f);
            } else
            {
                Game.Camera.Shake(15.0f, 2.0f, 2.0f);
            }
            GameInput.Vibrate(0.5f, 2);
            yield return new WaitForSeconds(3.5f);

            Game.Trigger("ambush_arrived_" + factionSuffix);
            while (Game.Director.currentSequence != null)
            {
                yield return new WaitForSeconds(0.5f);
            }

            // Pirates wait 2 seconds after extraction starts and the order waits 6.
            ambush.GetComponent<Animation>().Play("StartExtraction");
            yield return new WaitForSeconds(pirate ? 2 : 6);
            Game.Player.ControlsEnabled = false;

            Game.UI.Inventory.Show();
            yield return new WaitForSeconds(1f);

            // A bribe is the first non-quest item tagged sticker for pirates or puzzle for the
            // order, and only that item is taken. Random.Range with ints excludes the upper bound,
            // so maxTaken is 1 to 3.
            string bribeTag = pirate ? "sticker" : "puzzle";
            Item bribe = Game.State.inventory.Find(x => !x.data.IsQuest && x.data.TagList.Contains(bribeTag));
            int maxTaken = UnityEngine.Random.Range(1, 4);

            List<Item> confiscatingItems;

            if (bribe != null)
            {
                confiscatingItems = new List<Item>() { bribe };

                Game.Trigger("ambush_bribe_" + factionSuffix);
                while (Game.Director.currentSequence != null)
                {
                    yield return new WaitForSeconds(0.5f);
                }
            }
            else
            {
                // Without a bribe, all non-quest items are shuffled and cut to maxTaken. For
                // example, 5 eligible items and maxTaken 2 leaves the first two after shuffling.
                confiscatingItems = Game.State.inventory.FindAll(x => !x.data.IsQuest);
                confiscatingItems = Utils.Shuffle<Item>(confiscatingItems);

                if (confiscatingItems.Count > maxTaken)
                {
                    confiscatingItems = confiscatingItems.GetRange(0, maxTaken);
                }
            }

            // With no eligible items, the nothing-taken dialogue plays and the loop below does
            // nothing.
            if (confiscatingItems.Count == 0)
            {
                Game.Trigger("ambush_nothing_taken_" + factionSuffix);
                while (Game.Director.currentSequence != null)
                {
                    yield return new WaitForSeconds(0.5f);
                }
            }

            bool itemTaken = false;

            float itemMovementSpeed = 1000.0f;

            int i = 0;
            // Each item's deck is scrolled into view first. Speed then rises by 100 per second
            // toward 1000 while the item moves deltaTime times speed per frame, until
            // ItemMoveTowardsTop reports it has arrived. After one second the speed is 100.
            while (i < confiscatingItems.Count)
            {
                Item item = confiscatingItems[i];
                Game.UI.Inventory.ShowDeckContainingItem(item);
                while (Game.UI.Inventory.IsScrollingDecks())
                {
                    yield return new WaitForEndOfFrame();
                }


                itemTaken = false;
                float speed = 0;
                while (!itemTaken)
                {
                    speed = Mathf.MoveTowards(speed, itemMovementSpeed, Time.deltaTime * 100);
                    itemTaken = Game.UI.Inventory.ItemMoveTowardsTop(item, Time.deltaTime * speed);
                    yield return new WaitForEndOfFrame();
                }
                yield return new WaitForSeconds(1f);

                i++;
            }
            Game.UI.Inventory.Hide();
            yield return new WaitForSeconds(0.6f);

            // Items leave the player only after the inventory is hidden, so the animation above
            // works on items that are still in it.
            for (int i2 = 0; i2 < confiscatingItems.Count; i2++)
            {
                Game.Player.RemoveItem(confiscatingItems[i2]);
            }

            yield return new WaitForSeconds(1f);
            ambush.GetComponent<Animation>().Play("StopExtraction");
            yield return new WaitForSeconds(pirate ? 1 : 5);

            // Bribed departures use their own dialogue trigger.
            if (bribe == null)
            {
                Game.Trigger("ambush_depart_" + factionSuffix);
            }
            else
            {
                Game.Trigger("ambush_bribe_depart_" + factionSuffix);
            }
            while (Game.Director.currentSequence != null)
            {
                yield return new WaitForSeconds(0.5f);
            }

            if (pirate)
            {
                Game.Camera.Shake(20.0f, 1.0f, 2.0f);
            } else
            {
                Game.Camera.Shake(15.0f, 2.0f, 1f);
            }
            GameInput.Vibrate(0.5f, 2f);

            ambush.GetComponent<Animation>().Play("Leave");
            yield return new WaitForSeconds(4f);

            // Cleanup order matters: music is cleared, the vehicle destroyed, controls restored
            // and the flag cleared before after_ambush fires.
            Game.Director.music("");
            GameObject.Destroy(ambush);
            Game.Player.ControlsEnabled = true;
            AmbushInProgress = false;

            Game.Trigger("after_ambush_" + factionSuffix);
        }

        public void SupplyItem(string id)
        {
            StartCoroutine(SupplyItemCoroutine(id));
        }

        /// <summary>
        /// The vehicle arrival is skipped indoors or once piratesHelpSkipArrival is set. The item
        /// id goes to the supply dialogue as the A parameter, and the joined-factions state picks
        /// which dialogue runs.
        /// </summary>
        public IEnumerator SupplyItemCoroutine(string id)
        {
            bool skipArrival = Game.State.HasToken("piratesHelpSkipArrival") | !Game.CurrentRoom.IsOutdoors();
            Game.Player.ControlsEnabled = false;
            bool factionsJoined = Game.State.HasToken("factionsJoined");
            GameObject ambush = null;
            if (!skipArrival)
            {
                GameObject prefab = PirateAmbushPrefab;
                ambush = Utils.duplicate(prefab, Game.CurrentRoom.transform, false);
                ambush.transform.position = Game.Player.transform.position;
                Game.Camera.Shake(20.0f, 1.0f, 2.0f);
                GameInput.Vibrate(0.5f, 2);
                yield return new WaitForSeconds(3.5f);
            }


            string trigger = factionsJoined ? "get_supply_item_joined" : "get_supply_item";
            Game.Trigger(trigger, new List<List<string>> { new List<string> { "A", id } });
            while (Game.Director.currentSequence != null)
            {
                yield return new WaitForSeconds(0.5f);
            }
            if (!skipArrival) {
                ambush.GetComponent<Animation>().Play("Leave");
                yield return new WaitForSeconds(4f);
                GameObject.Destroy(ambush);
            }
            Game.Director.music("");
            Game.Player.ControlsEnabled = true;
            Game.Trigger("got_supplied_item", null, true);
            Game.Trigger("got_supplied_" + id, null, true);
        }
    }
}
