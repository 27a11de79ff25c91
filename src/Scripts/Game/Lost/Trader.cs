/*
 * Runs a trader NPC conversation. On first meeting, the bot's interact callback plays an
 * introduction before the menu. The menu itself opens only after the region's stash information
 * has been told once, which is recorded as a per-region token. Trading opens the inventory and
 * lists every data item of the offered item's drop tier. It then either swaps the offered item for
 * the choice or, when this trader lacks it, points the player to the nearest other trader in the
 * room that stocks it. Each instance adds itself to its room's trader list on Start so other
 * traders can search it, and stock is computed from location ID and current day.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melnelin
{
    public class Trader : MonoBehaviour
    {
		private const string TokenMetTrader = "metTrader";
		private const string TokenTradeItemTrigger = "tradeItemTrigger";
		public static string TokenTradeBasics = "tradeBasicsOnly";
		public static string TokenFullStock = "traderFullStock";
		const string SelectTradeItemTrigger = "select_trade_item";

		/// <summary>
		/// Set when the player picks an item in the inventory; it is the item GivePlayerItem takes
		/// from the player in the swap.
		/// </summary>
		private Item _playerOfferedItem;
		
		private Location _location;
		public Location Location { get {
			return _location;
		}}

		private void Start() {
			GetComponent<Bot>().OnInteractCallback = Interact;
			// Registers a map point whose description gets its extra text from GetExtraParagraphs,
			// so the stash hint shows only until the stashes have been explained.
			MapPoint.CreateFromGuid(this, "5a328f29", GetExtraParagraphs);
			
			_location = GetComponentInParent<Location>();
            // Joining the room's list lets PlayerWantsItem on another trader find this one for
            // referrals.
            GetComponentInParent<Room>().Traders.Add(this);
		}			
		
		public void Interact() {
			// Ignored while a director sequence runs, so a click during dialogue does not start a
			// second conversation.
			if (Game.Director.IsSequenceRunning)
				return;
			
			if (!Game.State.HasToken(TokenMetTrader)) { 
				Game.State.SetToken(TokenMetTrader);
				Introduce();
				return;
			}
			
			ShowMenu();
		}
		
		private void Introduce() {
			// ShowMenu is passed as the completion callback, so the menu follows the introduction;
			// the About option reuses this same path.
			Game.Trigger("interact_trader_introduce", null, false, ShowMenu);
		}
		
		private void ShowMenu() {
			// The stash explanation is forced before the menu. SayStashes calls ShowMenu again
			// from its callback, after it has set the token, so this does not loop.
			if (!SaidStashes()) {
				SayStashes(); return;
			}

			var options = new List<UIMessage.Option>();
			
			options.Add(new UIMessage.Option{text = T.Fn("fn_trade_tradeitem"), action = Trade});
			
			// Stashes
			var regionID = Game.RoomList.RegionID;
			var regionStashToken = $"stashesRegion{regionID}";
			var regionName = Game.RoomList.GetRegionName();
			// The topic marker gets the same region stash token that SayStashes sets.
			options.Add(new UIMessage.Option{text = T.Fn("fn_trade_stashes").Replace("_REGION_", regionName)+ " " + Game.UI.MarkOptionByTopic(regionStashToken), action = SayStashes});

			options.Add(new UIMessage.Option{text = T.Fn("fn_trade_about"), action = Introduce});
			
			options.Add(new UIMessage.Option{text = T.Fn("fn_trade_bye"), action = () => { Game.Trigger("trader_bye"); }});
			
			Game.UI.Message.Show("Trader: " + T.Fn("fn_trade_prompt"), null, new List<string> { "question" }, null, false, options);
		}
		
		private void Trade() {
			// Immediately give item in special cases
			var immediateItemToken = Game.State.GetToken(TokenTradeItemTrigger);
			if (!string.IsNullOrEmpty(immediateItemToken)) {
				Game.Trigger(immediateItemToken);
				return;
			}
			
			Game.Trigger(SelectTradeItemTrigger);
			Game.UI.Inventory.Show(T.Fn("fn_trade_selectitem") +":TRADE", OnItemSelected);
		}

		private void OnItemSelected(Item playerItem) {
			_playerOfferedItem = playerItem;
			var itemTier = playerItem.data.DropTier;
			var options = new List<UIMessage.Option>();
			// The offered item's drop tier picks the catalogue shown; the loop index is captured
			// per option because HasItem decides stock by index parity.
			var items = Game.Data.GetItemsByTier(itemTier);
			for (int i = 0; i < items.Count; i++) {
				var dataItem = items[i];
				var itemIndex = i;
				options.Add(new UIMessage.Option{text = "*" + dataItem.Caption + "*", action = () => { PlayerWantsItem(dataItem, itemIndex); }});
			}

			options.Add(new UIMessage.Option{text = T.Fn("fn_trade_bye"), action = () => { Game.Trigger("trader_bye"); }});
			
			Game.UI.Message.Show("Trader: " + T.Fn("fn_trade_promptitem"), null, new List<string> { "question" }, null, false, options);
		}
		
        public bool HasItem(string itemID, int itemIndex) {
            // An item is in stock when its list index has the same parity as location ID plus day.
            // Example: location 3 on day 4 gives 7 % 2 = 1, so indexes 1, 3, 5 are in stock, and
            // the next day the even ones are. itemID is not used.
            var index = itemIndex % 2;
			var locMod = (_location.ID + Game.Time.Day) % 2;
            return index == locMod;
        }
		
		private void PlayerWantsItem(GameData.Item item, int itemIndex) {
            var hasItem = HasItem(item.id, itemIndex);
            
			// Give everything to good traders
            if (Game.State.HasToken(TokenFullStock))
                hasItem = true;
			
			Debug.Log($"hasitem {hasItem} itemindex {itemIndex} locid {_location.ID} day {Game.Time.Day}");
			if (hasItem) {
				GivePlayerItem(item.id);
				return;
			}
			
			// Other traders in the current room are checked with the same index; since they share
			// the day, only those whose location ID has the other parity can have it.
			var foundTraders = Game.CurrentRoom.Traders.FindAll(x => x != this && x.HasItem(item.id, itemIndex));
			if (foundTraders.Count == 0) {
				Game.Trigger("interact_trader_deny", null, false, null, new List<List<string>> {
					new List<string> { "_ITEM_", item.Caption },
				});
				return;
			}
			
			// Of the traders that stock it, the one nearest to this trader is named in the
			// referral text.
			var trader = Utils.GetNearest(transform.position, foundTraders.ConvertAll(x => x.transform)).GetComponent<Trader>();
			Game.Trigger("interact_trader_deny_refer", null, false, null, new List<List<string>> {
				new List<string> { "_ITEM_", item.Caption },
				new List<string> { "_LOCATION_", trader.Location.DisplayName },
			});
		}
		
		private void GivePlayerItem(string itemID) {
            var item = Game.Data.GetItemData(itemID);
			
			// Remove item
			Game.Player.RemoveItem(_playerOfferedItem);
			
			// Give new item
			Game.Trigger("interact_trader_trade", new List<List<string>> {
				new List<string> { "REWARD", item.id },
			});
		    // Fires a per-item follow-up trigger, after_traded_ plus the item id, after the reward
		    // trigger.
		    Game.Trigger("after_traded_" + item.id, null, true);
}

		private void SayStashes() {
			var region = Game.RoomList.RegionID;
			var tier = GameData.GetRegionStashTier(region);
			var regionName = Game.RoomList.GetRegionName();
			var displayText = T.Fn("fn_trade_stashes_info").Replace("_REGION_", regionName);
			displayText = displayText.Replace("_ITEMLIST_", Game.Data.GetFormattedItemList(tier));
			// The callback records the region stash token with the region's map point guid as its
			// data, completes that region's stash exploration task and reopens the menu.
			Game.UI.Message.Show("Trader: " + displayText, null, null, () => {
				var regionStashToken = $"stashesRegion{region}";
				var regionPointID = GameData.GetRegionPointGuid(region);
				Game.State.AddDataToken(regionStashToken, regionPointID);
                Game.State.CompleteTask($"exploreRegion{region}_stashes");
				
				ShowMenu();
			});
		}
		
		private bool SaidStashes() {
			var regionID = Game.RoomList.RegionID;
			var regionStashToken = $"stashesRegion{regionID}";
			return Game.State.HasToken(regionStashToken);
		}

		private List<string> GetExtraParagraphs() {
			var regionID = Game.RoomList.RegionID;
			var regionName = Game.RoomList.GetRegionName();
			var regionStashToken = $"stashesRegion{regionID}";
			var description = new List<string>();
			// Empty list once the stashes for this region have been told; otherwise one hint
			// paragraph starting with a newline.
			if (!Game.State.HasToken(regionStashToken))
				description = new List<string> { "\n" + T.Fn("fn_trade_hint").Replace("_REGION_", regionName) };
			return description;
		}
    }
}
