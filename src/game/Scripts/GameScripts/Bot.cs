/*
 * Runs one talking bot in the world: its look, its idle animation, its talk marker, and a
 * branching menu of greetings, topics, directions, help tips and rumours. Start fixes the bot's
 * name, colours, index in its Location and token names, and later steps build on these. Interact
 * either fires a dialogue trigger or turns the bot toward the player and opens ShowMenu. Menu
 * options are closures that open further menus, and each submenu has a back option. Topic answers
 * are split across bots in a location by _botIndex; a bot that lacks an answer refers the player
 * to another randomized bot that has it.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DG.Tweening;
using UnityEngine;

namespace Melnelin
{
public class Bot : Interactive
{
/// <summary>
/// Shared by all bots and filled only once, in the first Awake; each options entry holds a label
/// key, an item effect tag and a description key.
/// </summary>
private static Bot.EffectData GlowData;
private static Bot.EffectData DipData;
private static Bot.EffectData ScentData;
public Color ScreenColor = Color.white;
public Color BodyColor = Color.white;
public Color HeadColor = Color.white;
public string[] m_IdleAnimations;
public Animator HandFeetAnimator;
public SpriteRenderer m_SpriteBody;
public SpriteRenderer m_SpriteScreen;
public SpriteRenderer m_SpriteHead;
/// <summary>
/// Topic ids look like "apple_loc12_q3_g1": the body is the text before the first underscore, and
/// the suffixes carry location, key, group count and group.
/// </summary>
private Regex TopicBodyRe = new Regex("([^_]+)(_.+)?");
/// <summary>
/// For "apple_loc12_q3" the first group is "apple_loc12", so location and key suffixes stay part of
/// the trigger name while _q and _g are dropped.
/// </summary>
private Regex TopicTriggerRe = new Regex("([^_]+(_(loc|key)[^_]+)?)");
private Regex TopicLocRe = new Regex("_loc[0-9]+");
private Regex TopicQuantityRe = new Regex("_q([0-9]+)");
private Regex TopicGroupRe = new Regex("_g([0-9]+)");
private Regex TopicKeyRe = new Regex("_key([a-zA-Z]+)");
public bool m_Randomized;
[SerializeField]
private bool Backer;
[SerializeField]
private bool Help;
private Bot.Config m_Config;
private GameObject _talkMarker;
/// <summary>
/// Z rotation saved when talking starts, so StopTalk can turn the bot back to it.
/// </summary>
private float _preTalkAngle;
private bool _talking;
public bool IsTalking
{
get
{
return this._talking;
}
}
/// <summary>
/// Seconds until the next idle animation is tried; Update holds it at zero until the animator is
/// back in its "idle" state.
/// </summary>
private float timerIdle;
private int _botIndex;
/// <summary>
/// Picked in Start and offset by the day in ShowMenu to rotate greetings and rumours.
/// </summary>
private int _chatVariantBase;
private int _chatVariantCurrent;
private Location _location;
private string _tokenTalked;
private string _tokenMark;
private BotWalk _walk;
private string _backerToken;
/// <summary>
/// Topics that carry a "_key" suffix are offered and answered only when this matches the suffix
/// letters, ignoring case.
/// </summary>
public string TopicKey { get; set; }
public BotWalk Walk
{
get
{
return this._walk;
}
}
private void Awake()
{
this._walk = base.GetComponent<BotWalk>();
// The null check lets only the first bot to wake build the three menus; later bots reuse them.
if (Bot.GlowData == null)
{
Bot.GlowData = new Bot.EffectData
{
region = 1,
effectName = "fn_bot_gloweffect",
targetName = "fn_bot_glowtarget",
options = new List<List<string>>
{
new List<string>
{
"fn_bot_blueglow",
"glowblue",
"fn_bot_blueglowdesc"
},
new List<string>
{
"fn_bot_purpleglow",
"glowpurple",
"fn_bot_purpleglowdesc"
},
new List<string>
{
"fn_bot_greenglow",
"glowgreen",
"fn_bot_greenglowdesc"
}
}
};
Bot.DipData = new Bot.EffectData
{
region = 2,
effectName = "fn_bot_dipeffect",
targetName = "fn_bot_diptarget",
options = new List<List<string>>
{
new List<string>
{
"fn_bot_honeydip",
"diphoney",
"fn_bot_honeydipdesc"
},
new List<string>
{
"fn_bot_chocolatedip",
"dipchocolate",
"fn_bot_chocolatedipdesc"
},
new List<string>
{
"fn_bot_ketchupdip",
"dipketchup",
"fn_bot_ketchupdipdesc"
}
}
};
Bot.ScentData = new Bot.EffectData
{
region = 3,
effectName = "fn_bot_scenteffect",
targetName = "fn_bot_scenttarget",
options = new List<List<string>>
{
new List<string>
{
"fn_bot_rosescent",
"scentrose",
"fn_bot_rosescentdesc"
},
new List<string>
{
"fn_bot_violetscent",
"scentviolet",
"fn_bot_violetscentdesc"
},
new List<string>
{
"fn_bot_jasminescent",
"scentjasmine",
"fn_bot_jasminescentdesc"
}
}
};
}
}
private void Start()
{
// The seed joins the rounded position, e.g. (12.4, -3.6) gives "12_-4", and it is set before the
// Random.Range calls below.
Utils.setRandomSeed(string.Format("{0}_{1}", Mathf.RoundToInt(base.transform.position.x), Mathf.RoundToInt(base.transform.position.y)));
// The int overload excludes the upper bound, so the first idle delay is 1 to 11 seconds.
this.timerIdle = UnityEngine.Random.Range(1, 12);
this._chatVariantBase = UnityEngine.Random.Range(0, 1000);
if (this.Backer)
{
// The token is built from the scene object name before the name is replaced by Label, so it stays
// stable across renaming.
this._backerToken = "met_" + base.name;
base.name = this.Label;
// A backer already met stays hidden and returns here, so it never joins its Location's bot list or
// gets talk tokens.
if (Game.State.HasToken(this._backerToken))
{
base.gameObject.SetActive(false);
return;
}
}
if (this.m_Randomized)
{
if (!this.Backer)
{
// Backers keep their Label as name; other randomized bots get a generated nickname, and the face
// below is looked up by that name.
base.name = TextStrings.CurrentLanguageData.NickGenerator.BuildNick();
}
this.m_Config = Game.FaceBuilderLibrary.getFace(base.name);
this.ScreenColor = this.m_Config.faceColor;
this.BodyColor = this.m_Config.faceColor;
this.HeadColor = this.m_Config.headColor;
// The index wraps with modulo, e.g. headSprite 7 with 5 heads picks head 2.
this.m_SpriteHead.sprite = Game.FaceBuilderLibrary.Heads[this.m_Config.headSprite % Game.FaceBuilderLibrary.Heads.Length];
}
this.UpdateColors();
this._location = base.GetComponentInParent<Location>();
if (this._location != null)
{
// Taking the count before adding gives a 0-based position in the location's list; bots outside a
// Location get a random index from 0 to 99.
this._botIndex = this._location.Bots.Count;
this._location.Bots.Add(this);
}
else
{
this._botIndex = UnityEngine.Random.Range(0, 100);
}
// Built after the name is final, so these tokens match the "talked" token that Interact sets.
this._tokenTalked = "talked" + base.name;
this._tokenMark = "mark" + base.name;
Shadow shadow = base.GetComponentInChildren<Shadow>();
if (base.GetComponentInParent<Floor>() != null && shadow != null)
{
shadow.gameObject.SetActive(false);
}
string characterNameKey = TextData.GetCharacterNameKey(base.name);
this._nameEntry = T.NaE(characterNameKey);
}
public void UpdateColors()
{
this.m_SpriteScreen.color = this.ScreenColor;
this.m_SpriteBody.color = this.BodyColor;
this.m_SpriteHead.color = this.HeadColor;
}
private void Update()
{
if (this.HandFeetAnimator != null && this.timerIdle >= 0f)
{
// MoveTowards stops at exactly zero, which the equality check below needs.
this.timerIdle = Mathf.MoveTowards(this.timerIdle, 0f, Time.deltaTime);
if (this.timerIdle == 0f && this.HandFeetAnimator.GetCurrentAnimatorStateInfo(0).IsName("idle"))
{
this.timerIdle = UnityEngine.Random.Range(6f, 14f);
this.HandFeetAnimator.Play(Utils.randomItem<string>(this.m_IdleAnimations));
}
}
// Backers always show a marker, randomized non-backers never do, and other bots show one until
// talked to or while marked.
bool showMarker = false;
if (this.Backer)
{
showMarker = true;
}
else if (!this.m_Randomized)
{
bool talked = Game.State.HasToken(this._tokenTalked);
bool marked = Game.State.HasToken(this._tokenMark);
showMarker = (!talked || marked);
}
if (showMarker && this._talkMarker == null)
{
GameObject markerPrefab = (!this.Backer) ? Game.IconData.TalkMarkerPrefab : Game.IconData.TalkMarkerBackerPrefab;
this._talkMarker = Utils.duplicate(markerPrefab, base.transform, true);
}
else if (!showMarker && this._talkMarker != null)
{
UnityEngine.Object.Destroy(this._talkMarker);
this._talkMarker = null;
}
// Talking ends once the player's movement controls are enabled again.
if (this._talking && Game.Player.ControlsMovementEnabled)
{
this.StopTalk();
}
}
private void BackerLeaving()
{
// Passed as the callback of the backer trigger; the token it sets makes Start hide this bot on
// later loads.
Game.Player.AddItem("dropReward", true);
Game.State.SetToken(this._backerToken);
base.gameObject.SetActive(false);
}
public override void Interact()
{
if (this.Backer)
{
Game.Trigger("talk_backer_bot", new List<List<string>>
{
new List<string>
{
"A",
base.name
}
}, false, BackerLeaving, null);
return;
}
if (!string.IsNullOrEmpty(this.Trigger))
{
// The trigger gets the bot name as "A" and its index as "i_VARIANT"; the bot turns to the player
// only if the trigger returned true.
this._talking = Game.Trigger(this.Trigger, new List<List<string>>
{
new List<string>
{
"A",
base.name
},
new List<string>
{
"i_VARIANT",
this._botIndex.ToString()
}
}, false, null, null);
if (this._talking)
{
this.StartTalkToPlayer();
}
return;
}
base.Interact();
// Sets the same token as _tokenTalked, which hides the marker in Update unless the mark token is
// set.
Game.State.SetToken("talked" + base.name);
if (Game.Director.IsSequenceRunning)
{
this.StartTalkToPlayer();
return;
}
// When a callback is assigned, the bot does no turn and opens no menu after base.Interact.
if (this.OnInteractCallback != null)
{
return;
}
this.StartTalkToPlayer();
this.ShowMenu();
}
private void StartTalkToPlayer()
{
this._talking = true;
this._preTalkAngle = base.transform.eulerAngles.z;
// The angle is negated before rotating; the turn takes 0.6 seconds and the return in StopTalk
// takes 1 second.
float angle = -Utils.Vector2Angle(Game.Player.transform.position - base.transform.position);
base.transform.DORotate(new Vector3(0f, 0f, angle), 0.6f, RotateMode.Fast);
}
private void StopTalk()
{
this._talking = false;
base.transform.DORotate(new Vector3(0f, 0f, this._preTalkAngle), 1f, RotateMode.Fast);
}
private void ShowMenu()
{
if (this._walk != null)
{
// The talk camera is moved to the player, keeping its own z, only when it is not already active;
// bots without BotWalk leave the camera alone.
if (!Game.Camera.TalkCamera.gameObject.activeSelf)
{
Vector3 position = Game.Player.transform.position;
position.z = Game.Camera.TalkCamera.transform.position.z;
Game.Camera.TalkCamera.transform.position = position;
}
Game.Camera.TalkCamera.gameObject.SetActive(true);
}
Utils.setRandomSeed(base.name);
// Also read by AddRumours, so it must be set first; e.g. base 997 on day 5 with 4 greetings gives
// 1002 % 4 = 2.
this._chatVariantCurrent = this._chatVariantBase + Game.Time.Day;
List<UIMessage.Option> options = new List<UIMessage.Option>();
List<string> greetings = Game.Text.GetAll("fn_bot_greeting", TextStrings.Category.Fn).ConvertAll<string>((TextStrings.Entry x) => x.Get(TextStrings.Language.UNDEFINED, false));
string prompt = greetings[this._chatVariantCurrent % greetings.Count];
options.AddRange(this.GetTopicOptions());
if (Game.CurrentRoom.IsOutdoors())
{
options.Add(new UIMessage.Option
{
text = T.Fn("fn_bot_where_is"),
action = DirectionsMenu
});
}
if (this.Help)
{
options.Add(new UIMessage.Option
{
text = T.Fn("fn_bot_help"),
action = HelpMenu
});
}
this.AddRumours(options);
// The farewell option has no action.
options.Add(new UIMessage.Option
{
text = T.Fn("fn_bot_bye")
});
Game.UI.Message.Show(base.name + ": " + prompt, null, null, null, false, options, true);
}
private void DirectionsMenu()
{
// Parameterless overload so it can be used as a menu action; it opens page 0.
this.DirectionsMenu(0);
}
private void DirectionsMenu(int page)
{
List<UIMessage.Option> options = new List<UIMessage.Option>();
options.AddRange(this.GetLocationOptions());
if (Game.State.HasToken("glowFix"))
{
options.Add(new UIMessage.Option
{
text = T.Fn("fn_bot_glow"),
action = delegate()
{
this.EffectMenu(Bot.GlowData);
}
});
}
if (Game.State.HasToken("dipFix"))
{
options.Add(new UIMessage.Option
{
text = T.Fn("fn_bot_dip"),
action = delegate()
{
this.EffectMenu(Bot.DipData);
}
});
}
if (Game.State.HasToken("scentFix"))
{
options.Add(new UIMessage.Option
{
text = T.Fn("fn_bot_scent"),
action = delegate()
{
this.EffectMenu(Bot.ScentData);
}
});
}
options.Add(new UIMessage.Option
{
text = Utils.Capitalize(T.Fn("fn_bot_jobboard")),
action = delegate()
{
this.PointNearest<NoticeBoard>(T.Fn("fn_bot_jobboard"));
}
});
options.Add(new UIMessage.Option
{
text = Utils.Capitalize(T.Fn("fn_bot_oracle")),
action = delegate()
{
this.PointNearest<Oracle>(T.Fn("fn_bot_oracle"));
}
});
options.Add(new UIMessage.Option
{
text = Utils.Capitalize(T.Fn("fn_bot_radio")),
action = delegate()
{
this.PointNearest<Radio>(T.Fn("fn_bot_radio"));
}
});
options.Add(new UIMessage.Option
{
text = Utils.Capitalize(T.Fn("fn_bot_trader")),
action = delegate()
{
this.PointNearest<Trader>(T.Fn("fn_bot_trader"));
}
});
if (Game.Player.HasItem("coathanger"))
{
options.Add(new UIMessage.Option
{
text = Utils.Capitalize(T.Fn("fn_bot_zip")),
action = delegate()
{
this.PointNearest<ZipStation>(T.Fn("fn_bot_zip"));
}
});
}
List<UIMessage.Option> pagedOptions = new List<UIMessage.Option>();
// Large text size lowers the page size from 5 to 3; the paging helper gets this method back to
// open other pages.
int itemsPerPage = 5;
if (Game.Settings.GetSettingInt(Settings.Id.TextSize) == (int)UIData.TextSize.Large)
{
itemsPerPage = 3;
}
pagedOptions.AddRange(UIOptPaging.ShowPagedOptions(options, page, DirectionsMenu, itemsPerPage, false));
// The back option is added after paging, so it shows on every page.
pagedOptions.Add(new UIMessage.Option
{
text = T.Fn("fn_bot_back"),
action = ShowMenu
});
Game.UI.Message.Show(base.name + ": " + T.Fn("fn_bot_directions"), null, null, null, false, pagedOptions, false);
}
private void PointNearest<TT>(string targetName) where TT : MonoBehaviour
{
List<TT> candidates = new List<TT>(UnityEngine.Object.FindObjectsOfType<TT>());
TT target = Utils.GetNearest<TT>(base.transform.position, candidates);
if (target == null)
{
string prompt = T.Fn("fn_bot_notarget").Replace("_TARGET_", targetName);
// When nothing of that type exists, closing the message returns to the directions menu.
Game.UI.Message.Show(base.name + ": " + prompt, null, null, DirectionsMenu, false, null, true);
return;
}
Location targetLocation = target.GetComponentInParent<Location>();
Location ownLocation = base.transform.GetComponentInParent<Location>();
// A target outside any Location ends here without a message.
if (targetLocation == null)
{
return;
}
string cardinalDirection = Directions.GetCardinalDirection(base.transform, target.transform);
// Local or remote wording is chosen by whether the target shares this bot's Location.
string message = T.Fn((targetLocation == ownLocation) ? "fn_bot_directionslocal" : "fn_bot_directionsremote");
message = message.Replace("_DIRECTION_", cardinalDirection);
message = message.Replace("_TARGET_", targetName);
message = message.Replace("_LOCATION_", targetLocation.DisplayName);
string locationToken = string.Format("loc{0}", targetLocation.ID);
Game.UI.Message.Show(base.name + ": " + message, null, new List<string>
{
locationToken
}, delegate()
{
// Checked again because the target may be destroyed before the message closes.
if (target != null)
{
Game.UI.Pointer.Point(target.transform, 0.5f, 1f);
}
}, false, null, true);
}
private void EffectMenu(Bot.EffectData data)
{
// Each effect menu works only in its own region (1 glow, 2 dip, 3 scent); elsewhere the target
// name is shown as not found.
if (Game.RoomList.RegionID != data.region)
{
string target = T.Fn(data.targetName);
string prompt = T.Fn("fn_bot_notarget").Replace("_TARGET_", target);
Game.UI.Message.Show(base.name + ": " + prompt, null, null, null, false, null, true);
return;
}
List<UIMessage.Option> options = new List<UIMessage.Option>();
for (int i = 0; i < data.options.Count; i++)
{
// A per-iteration local, so each closure keeps its own option triple.
List<string> option = data.options[i];
options.Add(new UIMessage.Option
{
text = T.Fn(option[0]),
action = delegate()
{
// The description key is passed as the target name for the direction text.
this.ShowItemEffectTag(option[1], T.Fn(option[2]));
}
});
}
options.Add(new UIMessage.Option
{
text = T.Fn("fn_bot_back"),
action = DirectionsMenu
});
string message = T.Fn("fn_bot_effectdirections").Replace("_EFFECT_", T.Fn(data.effectName));
Game.UI.Message.Show(message, null, null, null, false, options, false);
}
/// <summary>
/// Adds at most one rumour option holding up to two lines, one for this bot's location and one for
/// the region, each picked by _chatVariantCurrent modulo the count.
/// </summary>
private void AddRumours(List<UIMessage.Option> options)
{
List<string> rumorLines = new List<string>();
Location location = base.GetComponentInParent<Location>();
if (location != null)
{
List<string> locationRumours = this.GetLocationRumours(location.ID);
if (locationRumours.Count > 0)
{
int locationIndex = this._chatVariantCurrent % locationRumours.Count;
string locationRumour = locationRumours[locationIndex];
rumorLines.Add(base.name + ": " + locationRumour);
}
}
List<string> regionRumours = this.GetRegionRumours(Game.RoomList.RegionID);
if (regionRumours.Count > 0)
{
int regionIndex = this._chatVariantCurrent % regionRumours.Count;
string regionRumour = regionRumours[regionIndex];
rumorLines.Add(base.name + ": " + regionRumour);
}
if (rumorLines.Count > 0)
{
options.Add(new UIMessage.Option
{
text = T.Fn("fn_bot_rumours"),
action = delegate()
{
Game.UI.Message.Show(rumorLines, ShowMenu);
}
});
}
}
private List<string> GetRegionRumours(int regionID)
{
return Game.Text.GetTable(TextStrings.Category.Locations).lines.FindAll((TextStrings.Entry x) => x.key.StartsWith(string.Format("region_R{0}_rumour", regionID))).ConvertAll<string>((TextStrings.Entry x) => x.Get(TextStrings.Language.UNDEFINED, false));
}
private List<string> GetLocationRumours(int locationID)
{
// The prefix ends in "_rumour", so ID 1 matches "loc_1_rumour..." but not "loc_12_rumour...".
return Game.Text.GetTable(TextStrings.Category.Locations).lines.FindAll((TextStrings.Entry x) => x.key.StartsWith(string.Format("loc_{0}_rumour", locationID))).ConvertAll<string>((TextStrings.Entry x) => x.Get(TextStrings.Language.UNDEFINED, false));
}
private void HelpMenu()
{
// Seven tips, each fired as a trigger with the bot name as "A", then a back option to the main
// menu.
List<UIMessage.Option> options = new List<UIMessage.Option>();
options.Add(new UIMessage.Option
{
text = Utils.Capitalize(T.Fn("fn_bot_items")),
action = delegate()
{
this.SayTip("tip_items");
}
});
options.Add(new UIMessage.Option
{
text = Utils.Capitalize(T.Fn("fn_bot_night")),
action = delegate()
{
this.SayTip("tip_night");
}
});
options.Add(new UIMessage.Option
{
text = Utils.Capitalize(T.Fn("fn_bot_radio")),
action = delegate()
{
this.SayTip("tip_radio");
}
});
options.Add(new UIMessage.Option
{
text = Utils.Capitalize(T.Fn("fn_bot_stashes")),
action = delegate()
{
this.SayTip("tip_stashes");
}
});
options.Add(new UIMessage.Option
{
text = Utils.Capitalize(T.Fn("fn_bot_rewards")),
action = delegate()
{
this.SayTip("tip_rewards");
}
});
options.Add(new UIMessage.Option
{
text = Utils.Capitalize(T.Fn("fn_bot_traders")),
action = delegate()
{
this.SayTip("tip_traders");
}
});
options.Add(new UIMessage.Option
{
text = Utils.Capitalize(T.Fn("fn_bot_oracles")),
action = delegate()
{
this.SayTip("tip_oracles");
}
});
options.Add(new UIMessage.Option
{
text = T.Fn("fn_bot_back"),
action = ShowMenu
});
Game.UI.Message.Show(base.name + ": " + T.Fn("fn_bot_helpprompt"), null, null, null, false, options, false);
}
private void SayTip(string topic)
{
List<List<string>> argv = new List<List<string>>
{
new List<string>
{
"A",
base.name
}
};
Game.Trigger(topic, argv, false, null, null);
}
private void ShowItemEffectTag(string itemEffectTag, string targetName)
{
Location location = null;
ItemEffectSource itemEffectSource;
// Fills location and source as out values; a found location adds its "loc" token and a pointer to
// the source once the message closes.
string directionToItemEffectSource = Directions.GetDirectionToItemEffectSource(base.name, itemEffectTag, targetName, base.transform, out location, out itemEffectSource);
string locationToken = null;
if (location != null)
{
locationToken = string.Format("loc{0}", location.ID);
Game.UI.Message.Show(base.name + ": " + directionToItemEffectSource, null, new List<string>
{
locationToken
}, delegate()
{
Game.UI.Pointer.Point(itemEffectSource.transform, 0.5f, 1f);
}, false, null, true);
return;
}
Game.UI.Message.Show(base.name + ": " + directionToItemEffectSource, null, null, null, false, null, true);
}
private bool SayTrigger(string trigger, Action onRead = null)
{
// Same arguments as the Trigger path in Interact, so topic triggers can branch on the bot's index.
List<List<string>> argv = new List<List<string>>
{
new List<string>
{
"A",
base.name
},
new List<string>
{
"i_VARIANT",
this._botIndex.ToString()
}
};
return Game.Trigger(trigger, argv, false, null, null);
}
private void ReferBot(Bot bot)
{
// The bot's index goes to the text lookup, and _NAME_ is replaced by the referred bot's name.
string text = T.Fn("fn_topic_refer", this._botIndex);
text = text.Replace("_NAME_", bot.name);
Game.UI.Message.Show(base.name + ": " + text, null, null, delegate()
{
Game.UI.Pointer.Point(bot.transform, 0.5f, 1f);
}, false, null, true);
}
public bool IsTopicAskable(string topic)
{
bool result = true;
// A topic with a location suffix is askable only in that exact location; e.g. "_loc12" does not
// equal "_loc1" for ID 1.
if (this.TopicLocRe.Match(topic).Success && (this._location == null || this.TopicLocRe.Match(topic).Value != string.Format("_loc{0}", this._location.ID)))
{
result = false;
}
Match match = this.TopicKeyRe.Match(topic);
if (match.Success && (string.IsNullOrEmpty(this.TopicKey) || !this.TopicKey.Equals(match.Groups[1].Value, StringComparison.OrdinalIgnoreCase)))
{
result = false;
}
return result;
}
/// <summary>
/// Splits bots into groupCount groups by index (default 2, or the _q value); the group comes from
/// _g or from a seed on the topic body. E.g. "apple_q3_g1": bot index 4 gives 4 % 3 = 1, so it
/// knows the topic.
/// </summary>
public bool KnowsTopic(string topic)
{
Match match = this.TopicKeyRe.Match(topic);
if (match.Success && (string.IsNullOrEmpty(this.TopicKey) || !this.TopicKey.Equals(match.Groups[1].Value, StringComparison.OrdinalIgnoreCase)))
{
return false;
}
int groupCount = 2;
Match quantityMatch = this.TopicQuantityRe.Match(topic);
if (quantityMatch.Success)
{
groupCount = int.Parse(quantityMatch.Groups[1].Value);
}
int group = 0;
Match groupMatch = this.TopicGroupRe.Match(topic);
if (groupMatch.Success)
{
group = int.Parse(groupMatch.Groups[1].Value);
}
else
{
Match bodyMatch = this.TopicBodyRe.Match(topic);
// With no _g suffix, the group is drawn after seeding with the body ("apple"), so each topic can
// fall in its own group.
Utils.setRandomSeed(bodyMatch.Groups[1].Value ?? "");
group = UnityEngine.Random.Range(0, groupCount);
}
return this._botIndex % groupCount == group;
}
public bool CanTalkTopics()
{
return base.gameObject.activeInHierarchy && this.OnInteractCallback == null;
}
/// <summary>
/// Returns a random other talkable bot in this location that passes the predicate, or null with no
/// location or no match.
/// </summary>
public Bot FindBot(Predicate<Bot> predicate, string hash)
{
if (this._location != null)
{
// Removes bots that Unity has destroyed before the list is filtered.
this._location.Bots.RemoveAll((Bot x) => x == null || x.gameObject == null);
List<Bot> bots = this._location.Bots.FindAll((Bot x) => x.CanTalkTopics() && predicate(x));
bots.Remove(this);
if (bots.Count > 0)
{
// Seeded with the hash just before the pick.
Utils.setRandomSeed(hash);
int index = UnityEngine.Random.Range(0, bots.Count);
return bots[index];
}
}
return null;
}
/// <summary>
/// Tries a trigger for this bot by name first, e.g. "topic_apple_Name", and falls back to the
/// general "topic_apple".
/// </summary>
private void SayTopic(string topic)
{
string topicName = this.TopicTriggerRe.Match(topic).Groups[1].Value;
if (!this.SayTrigger("topic_" + topicName + "_" + base.name, null))
{
this.SayTrigger("topic_" + topicName, null);
}
}
private List<UIMessage.Option> GetTopicOptions()
{
List<UIMessage.Option> options = new List<UIMessage.Option>();
// The "topic" prefix is stripped to get the topic id, and only topics askable here are listed.
foreach (string topic in Game.State.tokens.FindAll("topic").ConvertAll<string>((string x) => x.Replace("topic", "")).FindAll((string x) => this.IsTopicAskable(x)))
{
string text = Game.State.GetToken("topic" + topic);
// The token value becomes a text key, e.g. "Old Mill" gives "fn_topic_old_mill"; without that
// entry the raw value is shown.
TextStrings.Entry entry = T.FnE("fn_topic_" + text.ToLower().Replace(" ", "_"));
if (entry != null)
{
text = entry.Get(TextStrings.Language.UNDEFINED, false);
}
string topicString = topic;
options.Add(new UIMessage.Option
{
text = "*" + text + "* ?",
action = delegate()
{
this.RespondTopic(topicString);
}
});
}
return options;
}
private void SayLocation(Location location)
{
string directionLine = Directions.GetDirectionLine(base.name, base.transform, location);
Game.UI.Message.Show(base.name + ": " + directionLine, null, new List<string>
{
string.Format("loc{0}", location.ID)
}, delegate()
{
Game.UI.Pointer.Point(location.transform, 0.5f, 1f);
}, false, null, true);
}
/// <summary>
/// Lists known locations in the current room's grid that have no "visited" token; a room without a
/// grid gives none.
/// </summary>
private List<UIMessage.Option> GetLocationOptions()
{
List<UIMessage.Option> options = new List<UIMessage.Option>();
if (Game.CurrentRoom.Grid == null)
{
return options;
}
List<Location> locations = Game.CurrentRoom.Grid.Locations;
using (List<string>.Enumerator enumerator = Game.State.tokens.FindAll("loc").GetEnumerator())
{
while (enumerator.MoveNext())
{
string loc = enumerator.Current;
// Matches the token text exactly against "loc" plus each location ID.
Location location = locations.Find((Location x) => loc == string.Format("loc{0}", x.ID));
if (location != null && !Game.State.HasToken("visited" + loc))
{
string locString = loc;
options.Add(new UIMessage.Option
{
text = "*" + location.DisplayName + "*",
action = delegate()
{
this.RespondLocTopic(locString, location);
}
});
}
}
}
return options;
}
/// <summary>
/// Same order as RespondTopic: answer if this bot knows, else refer to a randomized bot that does,
/// else say no one knows. A bare "loc12" has no _q, so two groups are used.
/// </summary>
private void RespondLocTopic(string loc, Location location)
{
if (this.KnowsTopic(loc))
{
this.SayLocation(location);
return;
}
string hash = base.name + loc;
// The hash joins bot name and token, so the same question here yields the same referral each time.
Bot bot = this.FindBot((Bot x) => x.KnowsTopic(loc) && x.m_Randomized, hash);
if (bot != null)
{
this.ReferBot(bot);
return;
}
this.SayTrigger("topic_refer_none", null);
}
private void RespondTopic(string topic)
{
if (this.KnowsTopic(topic))
{
this.SayTopic(topic);
return;
}
string hash = base.name + topic;
Bot bot = this.FindBot((Bot x) => x.KnowsTopic(topic) && x.m_Randomized, hash);
if (bot != null)
{
this.ReferBot(bot);
return;
}
this.SayTrigger("topic_refer_none", null);
}
/// <summary>
/// Face data from the face builder library, looked up by name in Start; headSprite is used modulo
/// the head count.
/// </summary>
public class Config
{
public FaceBuilder.FaceLayerConfig[] faceLayers;
public Color faceColor;
public Color headColor;
public int bodySprite;
public int headSprite;
}
/// <summary>
/// region is compared with the current region ID; each options entry is a label key, an effect tag
/// and a description key, read by index.
/// </summary>
private class EffectData
{
public int region;
public string effectName;
public string targetName;
public List<List<string>> options;
}
}
}
