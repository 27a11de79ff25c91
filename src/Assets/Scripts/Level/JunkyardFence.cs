/*
 * Locks a junkyard gate behind a region-specific mindcart item. Start builds an unlock token from
 * the parent Location's ID and sets each gate use point to ask for "mindcart" plus the region's
 * jumbot name. It points the door switches at the negated token and the ladders at the token
 * itself. Using the item sets the token, fires the "open_junkyard_gate" trigger and plays the
 * cover animation. While the player is in this location, Update sends a "jumbot" music parameter
 * of 1 or 0.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melnelin
{
	public class JunkyardFence : MonoBehaviour
	{
		[SerializeField]
		private UsePoint[] GateUsepoints;

		[SerializeField]
		private Switch[] GateDoorSwitches;

		[SerializeField]
		private Switch[] GateLadders;

		[SerializeField]
		private Animation CoverAnimation;

		[SerializeField]
		private bool DebugUnlocked;

		private Dictionary<string, float> _musicParams = new Dictionary<string, float>();

		private Location _location;

		private string _unlockTopic;

		private void Start()
		{
			_location = GetComponentInParent<Location>();
			_unlockTopic = $"_junkyard{_location.ID}unlocked";
			string jumbotName = GetJumbotName(Game.RoomList.RegionID);
			string requiredItem = "mindcart" + jumbotName;
			string jumbotCaption = T.Fn("fn_junk_cart_region" + Game.RoomList.RegionID);
			string useItem = T.Fn("fn_junk_fenceprompt").Replace("_JUMBOTNAME_", jumbotCaption);
			for (int i = 0; i < GateUsepoints.Length; i++)
			{
				UsePoint usePoint = GateUsepoints[i];
				// The prompt and the required item ID are joined by a colon, for example the
				// prompt followed by ":mindcartDigbot" in region 2.
				usePoint.UseItem = useItem + ":" + requiredItem;
				usePoint.OnItemUsed += OnMindcartUsed;
			}
			for (int j = 0; j < GateDoorSwitches.Length; j++)
			{
				GateDoorSwitches[j].Tokens[0] = "!" + _unlockTopic;
				GateDoorSwitches[j].OnTokensUpdated();
			}
			for (int k = 0; k < GateLadders.Length; k++)
			{
				GateLadders[k].Tokens[0] = _unlockTopic;
				GateLadders[k].OnTokensUpdated();
			}
			// The cover starts hidden when the token is already in the saved state or
			// DebugUnlocked is set.
			bool unlocked = Game.State.HasToken(_unlockTopic) || DebugUnlocked;
			CoverAnimation.gameObject.SetActive(!unlocked);
		}

		private void OnMindcartUsed(string itemID)
		{
			Game.State.SetToken(_unlockTopic);
			List<List<string>> variants = new List<List<string>>();
			variants.Add(new List<string> { "_LOCATION_", _location.DisplayName });
			Game.Trigger("open_junkyard_gate", null, false, null, variants);
			CoverAnimation.Play();
		}

		private void Update()
		{
			if (Game.Player.CurrentZone && Game.Player.CurrentZone.Location && Game.Player.CurrentZone.Location == _location)
			{
				bool isJumbot = Game.Player.Controllable is Drivable && ((Drivable)Game.Player.Controllable).Jumbot;
				_musicParams["jumbot"] = (isJumbot ? 1 : 0);
				Game.Audio.SetMusicParams(_musicParams);
			}
		}

		private string GetJumbotName(int regionID)
		{
			// A region outside 1 to 4 gives null, so the required item becomes plain "mindcart".
			return regionID switch
			{
				1 => "Pullbot", 
				2 => "Digbot", 
				3 => "Drillbot", 
				4 => "Sortbot", 
				_ => null, 
			};
		}
	}
}
