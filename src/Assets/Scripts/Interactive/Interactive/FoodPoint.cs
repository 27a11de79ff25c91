/*
 * Food stand that registers itself on the map at Start, with a ticket line only when RequireItem
 * is set. Interacting serves food directly when no item is required. If the player already used
 * the ticket, it runs a reminder script instead. Otherwise it opens the inventory so the ticket
 * can be handed over. GetSecretLine builds a line for Bot from a random shared template and a
 * random fixed secret, and records that secret as a state token. Foods and FixedSecrets must hold
 * at least one entry, because index 0 is read.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

namespace Melnelin
{
    public class FoodPoint : Interactive
    {
        public List<string> Foods;
        public Bot Bot;
        public string BotName;
        public string RequireItem = "mealticketR1";
        [TextArea]
        public List<string> FixedSecrets;

        /// <summary>
        /// Static cache filled lazily on the first GetSecretLine call and shared by every
        /// FoodPoint.
        /// </summary>
        static List<TextStrings.Entry> SecretTemplates;


        private void Start()
        {
            InteractAnimation = AnimationType.Touch;
            var desc = new List<string>();
            // Only the first entry of Foods is ever shown, here and in the food panel.
            desc.Add(T.Fn("fn_map_food_label").Replace("_FOOD_", Foods[0]));
            if (!string.IsNullOrEmpty(RequireItem))
            {
                var name = Game.Data.GetItemData(RequireItem).Caption;
                desc.Add(T.Fn("fn_map_food_description").Replace("_ITEM_", name));
            }
            // The label is lowercased and then capitalized, so a label like "FRESH SOUP" reads as
            // "Fresh soup".
            MapPoint.Create(this, GetLabel().ToLowerInvariant().Capitalize(), desc);
        }

        public override bool ShowPrompt()
        {
            return true;
        }

        string GetSecret()
        {
            // Always uses the first fixed secret, whereas GetSecretLine picks one at random.
            return T.Fn("fn_foodsecret_" + FixedSecrets[0].ToLower());
        }

        public override void Interact()
        {
            base.Interact();
            if (string.IsNullOrEmpty(RequireItem))
            {
                Game.UI.Food.Show(Foods[0], this);
                return;
            }

            if (HadMealAlready())
            {
                var secret = GetSecret();
                var scriptFile = "foodpoint_remind";
                // The reminder script receives Bot's object name under key "A" and the first fixed
                // secret's text under "_SECRET_".
                Game.Trigger(scriptFile, new()
                {
                    new(){ "A", Bot.name }
                }, false, null, new()
                {
                    new(){ "_SECRET_", secret }
                });
                return;
            }
            
            // The inventory prompt is the localized text, a colon and the required item id;
            // OnItemSelected handles whatever the player picks.
            Game.UI.Inventory.Show(T.Fn("fn_food_selectticket") + ":" + RequireItem, OnItemSelected);
        }

        bool HadMealAlready()
        {
            // Visit again and you didn't get food ticket with you
            if (Game.State.HasToken("got" + RequireItem) && !Game.Player.HasItem(RequireItem))
                return true;
            return false;
        }

        void OnItemSelected(Item item)
        {
            // Only the exact required item id is accepted: it shows the food and consumes the
            // ticket. Any other item runs "use_item_error".
            if (item.id == RequireItem)
            {
                Game.UI.Food.Show(Foods[0], this);
                Game.Player.RemoveItem(item);
            }
            else
                Game.Trigger("use_item_error");
        }

        public string GetSecretLine()
        {
            if (SecretTemplates == null)
                SecretTemplates = Game.Text.GetAll("fn_food_secret", TextStrings.Category.Fn);
        
            var template = SecretTemplates.RandomItem().Get();

            var secret = FixedSecrets.RandomItem();
            // Setting a token named after the chosen secret records that this secret has been
            // told.
            Game.State.SetToken(secret, "1");
            var s = T.Fn("fn_foodsecret_" + secret.ToLower());
            return Bot.name + ": " + template.Replace("_SECRET_", "*" + s + "*");
        }
    }
}
