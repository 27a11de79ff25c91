/*
 * An interactive radio that lets the player reset the daily pirate or order ambush counters and
 * shows how many stashes or fixes remain. Interact opens a three-option menu unless a director
 * sequence is running. Choosing a station starts PlayingStation, which resets that station's
 * counter, locks controls for 1.5 seconds and then shows a message with MenuStation as its
 * callback. Start creates a map point whose extra paragraphs come from GetExtraParagraphs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Melnelin
{
    public class Radio : Interactive
    {
        void Start()
        {
            // Given as a callback, so the map point gets the remaining counts when it calls it
            // rather than values fixed at Start.
            MapPoint.Create(this, T.Fn("fn_map_radio_label"), T.Fn("fn_map_radio_description")).GetExtraParagraphsCallback = GetExtraParagraphs;
        }

        public override void Interact()
        {
            base.Interact();
            if (Game.Director.IsSequenceRunning) { return; }

            MenuStation();
        }

        private void MenuStation()
        {
            var options = new List<UIMessage.Option>();

            int dailyLootCount = Game.State.DailyLootCount;
            int dailyFixCount = Game.State.DailyFixCount;

            string str = "*" + T.Fn("fn_radio_pirates") + "*";
            // The reset note is added only when that station's daily counter is above zero.
            if (dailyLootCount > 0) { str += " *(" + T.Fn("fn_radio_reset") + ")*"; }
            options.Add(new UIMessage.Option
                {
                    text = str,
                    action = () => { PlayStation(true); },
                }
            );

            str = "*" + T.Fn("fn_radio_order") + "*";
            if (dailyFixCount > 0) { str += " *(" + T.Fn("fn_radio_reset") + ")*"; }
            options.Add(new UIMessage.Option
                {
                    text = str,
                    action = () => { PlayStation(false); },
                }
            );

            // This option sets no action.
            options.Add(new UIMessage.Option
                {
                    text = T.Fn("fn_radio_nevermind"),
                }
            );


            Game.UI.Message.Show( T.Fn("fn_radio_prompt"), null, null, null, false, options);


        }

        void PlayStation(bool pirates)
        {
            StartCoroutine(PlayingStation(pirates));
        }

        IEnumerator PlayingStation(bool pirates)
        {
            Game.Audio.PlaySound("vehicles/radio/radio_tune");

            // With ambushes off, only a trigger fires; the counters and controls are left
            // untouched.
            if (!Game.Ambushes.IsAmbushEnabled())
            {
                Game.Trigger(pirates ? "radio_ambush_off_pirates" : "radio_ambush_off_order");
                yield break;
            }

            Game.Player.ControlsEnabled = false;

            int newValue = 0;
            if (pirates)
            {
                Game.Ambushes.ResetCountPirates();
                // The number shown is the daily limit read after the reset.
                newValue = Game.Ambushes.PirateDailyLimit;
                string remains = GetRemains(true, newValue);
                Game.UI.Status.Show(T.Fn("fn_radio_prompt_pirates") + " *" + remains + "*");
            }
            else
            {
                Game.Ambushes.ResetCountOrder();
                newValue = Game.Ambushes.OrderDailyLimit;
                string remains = GetRemains(false, newValue);
                Game.UI.Status.Show(T.Fn("fn_radio_prompt_order") + " *" + remains + "*");
            }

            yield return new WaitForSeconds(1.5f);
            Game.Player.ControlsEnabled = true;

            var paragraphs = new List<string>();
            if (pirates)
            {
                string msg = T.Fn("fn_radio_reset_pirates").Replace("_COUNT_", newValue.ToString());
                paragraphs.Add("Pirate Wave: " + msg);
                // Integer Random.Range excludes its upper bound, so the value passed is 0 to 999.
                paragraphs.Add("Pirate Wave: " + T.Fn("fn_radio_pirate_tip", Random.Range(0,1000)));
            }
            else
            {
                string msg = T.Fn("fn_radio_reset_order").Replace("_COUNT_", newValue.ToString());
                paragraphs.Add("Order FM: " + msg);
                paragraphs.Add("Order FM: " + T.Fn("fn_radio_order_tip", Random.Range(0,1000)));
            }

            // MenuStation is passed as the message's callback.
            Game.UI.Message.Show(paragraphs, MenuStation);
        }

        private List<string> GetExtraParagraphs()
        {
            int remainsPirate = Game.Ambushes.GetPirateStashCount();
            int remainsFix = Game.Ambushes.GetOrderFixCount();

            var paragraphs = new List<string>();

            string pirateRemains = GetRemains(true, remainsPirate);
            string fixRemains = GetRemains(false, remainsFix);

            paragraphs.Add(T.Fn("fn_radio_pirate_alert") + " *" + pirateRemains + "*");
            paragraphs.Add(T.Fn("fn_radio_order_alert") + " *" + fixRemains + "*");

            return paragraphs;
        }

        /// <summary>
        /// Passes count and the two strings to Utils.Numerable, then writes the count into any
        /// _COUNT_ placeholder in the result.
        /// </summary>
        public static string GetRemains(bool pirates, int count)
        {
            if (pirates)
            {
                return Utils.Numerable(count, T.Fn("fn_radio_stash_remains"), T.Fn("fn_radio_stashes_remain"), false).Replace("_COUNT_", count.ToString()) ;
            }
            else
            {
                return Utils.Numerable(count, T.Fn("fn_radio_fix_remains"), T.Fn("fn_radio_fixes_remain"), false).Replace("_COUNT_", count.ToString());
            }
        }
    }
}
