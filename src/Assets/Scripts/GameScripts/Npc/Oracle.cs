/*
 * Drives an oracle NPC's dialogue, hooked to its Bot's interaction callback. The first talk sets a
 * met token and plays an introduction. Before the menu opens, the region's reward list is read out
 * once, which is recorded by a per-region token. The menu offers identification of distinct
 * unidentified inventory items, donation (only when a certain state data key is present), the
 * reward list again, the introduction and goodbye. Identification and donation are
 * coroutine-driven loops that toggle player controls and wait for director sequences or message
 * boxes to finish.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Melnelin{
	//----------------------------------------------------------------
	public class Oracle : MonoBehaviour {

		public const string TokenMetOracle = "metOracle";
		public const string TokenPrefixIdef = "idef";
		private List<GameData.Item> _unidentifiedItems = new List<GameData.Item>();
		private int _donationsMade;

		private void Awake() {
			GetComponent<Bot>().OnInteractCallback = Interact;
		}
		private void Start() {
			MapPoint.CreateFromGuid( this, "6882181b", GetExtraParagraphs);
		}

		public void Interact(){
			// Interaction is ignored while a director sequence plays, so a conversation cannot
			// start over a running one.
			if(Game.Director.IsSequenceRunning){
				return;
			}

			UpdateUnidentifiedItems();

			if(!Game.State.HasToken(TokenMetOracle)){
				Game.State.SetToken(TokenMetOracle);
				Introduce();
			}else{
				ShowMenu();
			}
		}

		private void Introduce(){
			Game.Trigger("interact_oracle_introduce", null, false, ShowMenu);
		}

		private void SelectDonate(){
			// Controls are re-enabled so the inventory can be used. OnItemDonateSelected disables
			// them again and reopens this picker after 0.6 s, so the player can donate repeatedly
			// until they cancel.
			Game.Player.ControlsEnabled = true;
			Game.UI.Inventory.Show(T.Fn("fn_oracle_selectdonate") + ":DONATE", OnItemDonateSelected, false, OnDonationCancelled);
		}
		private void OnItemDonateSelected(Item playerItem){
			Game.Player.ControlsEnabled = false;
			Game.Player.RemoveItem(playerItem);
			_donationsMade++;
			Game.UI.Status.Show(T.Fn("fn_oracle_itemdonated").Replace("_ITEM_", playerItem.GetCaption()), UIStatus.StatusType.Info, true);
			StartCoroutine(DelayedCall(SelectDonate, 0.6f));
		}
		private void OnDonationCancelled(){
			// Thanks are given only if at least one item was donated in this round; the menu's
			// donate option resets the counter.
			if(_donationsMade > 0){
				Game.Trigger("oracle_donate_thanks");
			}
		}
		private IEnumerator DelayedCall(System.Action action, float delay){
			yield return new WaitForSeconds(delay);
			action.Invoke();
		}

		private void UpdateUnidentifiedItems(){
			_unidentifiedItems.Clear();

			// Item data is collected once per kind: three copies of the same unidentified item
			// give one entry, so the menu count and the identify loop treat them as one.
			List<Item> unidentified = Game.State.inventory.FindAll(x => x.IsMissingIdentification());
			for (int i = 0; i < unidentified.Count; ++i) {
				if (!_unidentifiedItems.Contains (unidentified [i].data)) {
					_unidentifiedItems.Add (unidentified [i].data);
				}
			}
		}
		private void ShowMenu(){
			// Until the region's rewards token exists, opening the menu plays the reward speech
			// instead; that speech's callback sets the token and calls ShowMenu again.
			if(!SaidRewards()){
				SayRewards();
				return;
			}

			List<UIMessage.Option> options = new List<UIMessage.Option> ();

			int unidentifiedCount = _unidentifiedItems.Count;
			options.Add(new UIMessage.Option() { text = string.Format("{0} *({1})*", T.Fn("fn_oracle_identify"), unidentifiedCount), action = Identify});
			if(Game.State.HasData("2b484486")){
				options.Add(new UIMessage.Option() { text = T.Fn("fn_oracle_donate"), action = delegate(){_donationsMade = 0;SelectDonate();}});
			}

			int regionID = Game.RoomList.RegionID;
			string regionName = RoomList.GetRegionName(regionID);
			options.Add(new UIMessage.Option() { text = T.Fn("fn_oracle_rewards").Replace("_REGION_", regionName), action = SayRewards});

			options.Add(new UIMessage.Option() { text = T.Fn("fn_oracle_about"), action = Introduce});
			options.Add(new UIMessage.Option() { text = T.Fn("fn_oracle_bye") } );

			Game.UI.Message.Show("Oracle: " + T.Fn("fn_oracle_prompt"), null, new List<string>{"question"}, null, false, options);
		}
		private void Identify(){
			if (_unidentifiedItems.Count == 0) {
				Game.Trigger ("oracle_all_identified", null, false, ShowMenu);
			} else {
				StartCoroutine (IdentifyCouroutine ());
			}
		}
		private IEnumerator IdentifyCouroutine(){
			Game.Player.ControlsEnabled = false;
			Game.Trigger ("oracle_identify_start");
			while (Game.Director.IsSequenceRunning) {
				yield return new WaitForEndOfFrame ();
			}

			// For each kind of item, this sets its idef token and shows a tooltip for one matching
			// inventory item. It then builds an insight line from drop tier 1 to 5 and the item's
			// tags, and waits for the message to close.
			for (int i = 0; i < _unidentifiedItems.Count; ++i) {
				GameData.Item itemData = _unidentifiedItems [i];
				Game.State.SetToken (TokenPrefixIdef + itemData.id, "1");

				// find item object in inventory
				Item item = Game.State.inventory.Find(x => x.id == itemData.id);
				Game.UI.Tooltips.ShowItemIdentified(item);

				string insights = string.Empty;
				switch(itemData.DropTier){
				case 1:
					insights += T.Fn("fn_oracle_t1") + "... ";
					break;
				case 2:
					insights += T.Fn("fn_oracle_t2") + "... ";
					break;
				case 3:
					insights += T.Fn("fn_oracle_t3") + "... ";
					break;
				case 4:
					insights += T.Fn("fn_oracle_t4") + "... ";
					break;
				case 5:
					insights += T.Fn("fn_oracle_t5") + "... ";
					break;
				default:
					break;
				}
				// Items with tags get the tier phrase plus each tag's text, all upper-cased, and
				// their data and a token are recorded. For items without tags, a no-properties
				// line replaces even the tier phrase.
				if (itemData.TagList.Count > 0) {
					List<string> tagTextList = itemData.TagList.ConvertAll( x => "*"+Game.Text.GetText("tag_"+x, TextStrings.Category.FixTags)+"*");

					insights += string.Join("... ", tagTextList.ToArray()) + "...";
					insights = insights.ToUpper();

					Game.State.SetToken("*item" + itemData.id);
					Game.State.AddItemData(itemData.id);
				} else {
					insights = T.Fn("fn_oracle_noprops");
				}

				Game.UI.Message.Show("Oracle: " + Utils.Capitalize(itemData.Caption) + "... " + insights, null, new List<string>{"idea"});
				yield return new WaitForSeconds (0.5f);
				while (Game.UI.Message.Visible) {
					yield return new WaitForEndOfFrame ();
				}
				Game.UI.Tooltips.ClearItems ();
				yield return new WaitForSeconds (1f);
			}
			Game.Trigger ("oracle_identify_stop");
			while (Game.Director.IsSequenceRunning) {
				yield return new WaitForEndOfFrame ();
			}

			// The list is rebuilt from the inventory so that menu and map counts reflect the
			// identifications just made.
			UpdateUnidentifiedItems();

			Game.Player.ControlsEnabled = true;
			Game.Trigger ("oracle_after_identify");
		}

		private void SayRewards(){

			int regionID = Game.RoomList.RegionID;
			int tier = GameData.GetRegionRewardTier(regionID);
			string regionName = Game.RoomList.GetRegionName();

			string message = T.Fn("fn_oracle_rewardslist");
			message = message.Replace("_REGION_", regionName);
			message = message.Replace("_LIST_", Game.Data.GetFormattedItemList(tier));

			Game.UI.Message.Show("Oracle: " + message, null, null, delegate {

				// This token, stored with the region's point guid, marks the speech as heard;
				// SaidRewards and GetExtraParagraphs check it. The region's explore-rewards task
				// completes at the same time.
				string rewardsToken = string.Format("rewardsRegion{0}", regionID);
				string pointGuid = GameData.GetRegionPointGuid(regionID);
				Game.State.AddDataToken(rewardsToken, pointGuid);

				string exploreRewardsTask = string.Format("exploreRegion{0}_rewards", regionID);
				Game.State.CompleteTask(exploreRewardsTask, false);

				ShowMenu();
			});
		}
		private bool SaidRewards(){
			int regionID = Game.RoomList.RegionID;
			string rewardsToken = string.Format("rewardsRegion{0}", regionID);
			return Game.State.HasToken(rewardsToken);
		}

		private List<string> GetExtraParagraphs(){

			int regionID = Game.RoomList.RegionID;
			string regionName = Game.RoomList.GetRegionName();
			string rewardsToken = string.Format("rewardsRegion{0}", regionID);

			List<string> paragraphs = new List<string> ();

			if (!Game.State.HasToken(rewardsToken)) {
				paragraphs.Add("\n" + T.Fn("fn_oracle_regrewards").Replace("_REGION_", regionName));
			}

			UpdateUnidentifiedItems();

			// Both paragraphs are optional, so the list is empty when the rewards were heard and
			// nothing needs identifying.
			int count = _unidentifiedItems.Count;
			if(count > 0){
				paragraphs.Add("\n" + T.Fn("fn_oracle_identifycount").Replace("_COUNT_", count.ToString()));
			}

			return paragraphs;
		}
	}
}
