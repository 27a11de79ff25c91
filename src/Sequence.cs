/*
 * Runs an Ink story as a game cutscene or dialogue and turns each line it produces into game
 * actions. Update pulls lines from the story whenever nothing on screen is holding it back. Each
 * line goes to HandleMessageAndContinue, which sends it to one of three places: a ">>>" command
 * handled by HandleCommandAndContinue, an uppercase-prefixed status or task line, or a plain
 * dialogue line for the message UI. Each handler returns whether Update may pull the next line in
 * the same frame. Story state is stored as a JSON token keyed by the asset name, so a Persistent
 * sequence resumes where it stopped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Globalization;
using UnityEngine;
using UnityEngine.Events;
using DG.Tweening;
using TMPro;
using Ink.Runtime;
using NaughtyAttributes;

namespace Melnelin {
    public class Sequence : MonoBehaviour {
        /// <summary>
        /// Prefix for the persistence token key; for an asset named "Intro" the key is "inkIntro".
        /// </summary>
        public const string TokenPrefixInk = "ink";

        public bool Persistent = true;
        public TextAsset m_InkJSONAsset;
        Story m_Story;

        /// <summary>
        /// Matches lines such as "&gt;&gt;&gt; SET a=1", giving command "SET" in group 1 and "a=1"
        /// in group 3; "&gt;&gt;&gt; WAIT" alone still matches, with group 3 empty.
        /// </summary>
        Regex CommandRE = new Regex("^>>> ([^ ]*)( (.*))?$");
        /// <summary>
        /// Matches "STATUS: Door opened" as command "STATUS" and text "Door opened"; the prefix
        /// must be uppercase letters only.
        /// </summary>
        Regex TextCommandRE = new Regex("^([A-Z]+): (.+)$");
        bool m_IsPlaying = false;
        /// <summary>
        /// Set by WAIT and by lines containing "^"; while it is set and the director is waiting,
        /// Update holds the story. A regular dialogue line clears it.
        /// </summary>
        bool m_CutscenePendingPass = false;

        public delegate void OnShowTextDelegate(string text, List<string> tags = null);
        public delegate bool OnTriggerDialogueDelegate();

        /// <summary>
        /// Builds a sequence at runtime and calls Init at once, so the story is loaded before Unity
        /// calls Start; sibling index 0 places it first under the parent.
        /// </summary>
        static public Sequence CreateFromInk(TextAsset ink, Transform parent = null) {
            var go = new GameObject(ink.name);
            go.transform.SetParent(parent);
            go.transform.SetSiblingIndex(0);
            var seq = go.AddComponent<Sequence>();
            seq.m_InkJSONAsset = ink;
            seq.Init();
            return seq;
        }

        /// <summary>
        /// Becomes true once StartSequence runs; persistence is saved only for sequences that were
        /// actually started.
        /// </summary>
        bool triggered = false;
        /// <summary>
        /// When true, Update will not advance while the director's last played animation is still
        /// playing.
        /// </summary>
        public bool pendingAutoContinue { get; set; }

        void Start() {
            Init();
            Game.Director.RegisterSequence(this);
        }

        /// <summary>
        /// Loads only when an asset is assigned and no story exists yet, so calling it from both
        /// CreateFromInk and Start loads once.
        /// </summary>
        public void Init() {
            if (m_InkJSONAsset != null && m_Story == null) {
                Load(m_InkJSONAsset);
            }
        }

        List<string> m_Knots = null;
        public List<string> knots => m_Knots;

        /// <summary>
        /// Creates a fresh Story, hands it to the director for its handlers, caches the knot list
        /// and stops playback. For Persistent sequences it then overwrites the new state with any
        /// saved JSON.
        /// </summary>
        public void Load(TextAsset textAsset) {
            m_Story = new Story(textAsset.text);

            Game.Director.setStoryHandlers(m_Story);
            m_Knots = m_Story.getKnots();
            m_IsPlaying = false;
            m_CutscenePendingPass = false;

            if (Persistent)
                LoadPersistence();

        }

        public void Reset() {
            m_Story.ResetState();
        }

        /// <summary>
        /// Case-insensitive lookup that returns the knot's stored spelling, or null when no knot
        /// matches.
        /// </summary>
        public string GetEqualKnot(string knotName) {
            return m_Knots.Find(x => x.Equals(knotName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// True once Load has run, because only Load fills the knot list.
        /// </summary>
        public bool loaded {
            get => m_Knots != null;
        }

        public string GetVar(string varname) {
            return m_Story.variablesState[varname].ToString();
        }

        /// <summary>
        /// Each vars entry is a [name, value] pair. A name prefixed "i_" is parsed as an int, so
        /// ["i_gold","5"] sets gold to 5; other values are stored as strings. Names whose current
        /// value reads as null are skipped. The knot jump comes after the variables are set, and
        /// playback itself begins on the next Update.
        /// </summary>
        public void StartSequence(string knot = null, List<List<string>> vars = null) {
            if (!loaded) {
                Load(m_InkJSONAsset);
            }
            m_IsPlaying = true;
            triggered = true;
            Debug.Log("SEQUENCE START " + name + " " + knot);
            Game.Director.SetSequence(this);

            if (vars != null) {
                foreach (var variable in vars) {
                    String key;
                    if (variable[0].StartsWith("i_")) {
                        key = variable[0].Substring(2);
                        if (m_Story.variablesState[key] != null) {
                            m_Story.variablesState[key] = int.Parse(variable[1]);
                        }
                    } else {
                        key = variable[0];
                        if (m_Story.variablesState[key] != null) {
                            m_Story.variablesState[variable[0]] = variable[1];
                        }
                    }
                }
            }
            
            if (!string.IsNullOrEmpty(knot)) {
                m_Story.ChoosePathString(knot);
            }
        }

        /// <summary>
        /// Works out whether any UI or director state blocks advancing, then keeps calling Continue
        /// until a handler returns false, the director starts waiting, or the story runs out, which
        /// stops the sequence.
        /// </summary>
        void Update() {
            if (m_IsPlaying) {
                bool bOkToContinue = true;

                // Food talk counts only when the food UI is open and bound to this sequence; such
                // talk ignores the message-read check and uses the food UI's consumed flag
                // instead.
                var isFoodTalk = Game.UI.Food.Visible && Game.UI.Food.FoodSequence == this;

                if (m_CutscenePendingPass && Game.Director.isWaiting) {
                    bOkToContinue = false;
                } else if (!isFoodTalk && Game.UI.Message.Visible && !Game.UI.Message.Read)
                    bOkToContinue = false;
                    else if (Game.UI.Tooltips.IsTransitionRunning)
                        bOkToContinue = false;
                else if (_cryptSceneBlocking != null)
                    bOkToContinue = false;

                if (isFoodTalk) {
                    // Each consumed flag allows one advance and is reset here, so the next advance
                    // needs a new one.
                    if (Game.UI.Food.pendingConsumed) {
                        Debug.Log("PENDING CONSUMED, CONTINUE");
                        Game.UI.Food.pendingConsumed = false;
                    } else {
                        bOkToContinue = false;
                    }
                }

                if (pendingAutoContinue && Game.Director.lastPlayedAnimation != null && Game.Director.lastPlayedAnimation.isPlaying) {
                    bOkToContinue = false;
                }

                if (bOkToContinue) {
                    bool more = true;
                    while (more) {
                        if (m_Story.canContinue) {
                            string output = m_Story.Continue();
                            // Records the asset name on the director for every line as it is
                            // processed.
                            Game.Director.CurrentSequenceName = m_InkJSONAsset.name;
                            more = HandleMessageAndContinue(output, isFoodTalk);
                            // A WAIT command or director handler may start a wait partway through
                            // the loop; stopping here leaves the rest for a later frame.
                            if (Game.Director.isWaiting)
                                more = false;
                        } else {
                            more = false;
                            Stop();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the director's current sequence only if it still points here, so stopping an
        /// older sequence does not detach a newer one.
        /// </summary>
        public void Stop() {
            m_IsPlaying = false;
            m_CutscenePendingPass = false;

            Debug.Log("SEQUENCE STOP " + name);
            if (Game.Director.currentSequence == this)
                Game.Director.SetSequence(null);
        }

        public List<string> currentTags => m_Story.currentTags;

        /// <summary>
        /// Runs one "&gt;&gt;&gt;" command. It returns true when the story may continue in the same
        /// frame and false when playback must pause; only WAIT returns false. Unknown commands log
        /// a warning and still continue.
        /// </summary>
        bool HandleCommandAndContinue(string command, string data) {

            switch (command) {
                case "ACHIEVEMENT":
                    Game.Stats.AddAchievement(data);
                    break;
                case "SET": {
                        // Comma-separated assignments; "a, b=2" sets a to "1" and b to "2", and
                        // each one raises OnTokenSet and then OnTokenUpdated.
                        var tokens = data.Trim().Split(',');
                        for (int i = 0; i < tokens.Length; ++i) {
                            var itemTokens = tokens[i].Trim().Split('=');
                            var key = itemTokens[0].Trim();
                            var value = "1";
                            if (itemTokens.Length > 1)
                                value = itemTokens[1].Trim();

                            // For topic keys the value is shown as a new-topic status. The
                            // localized name is looked up by key, so "Old Ship" becomes
                            // "fn_topic_old_ship", and the raw value is used when no entry exists.
                            if (key.StartsWith("topic")) {
                                var topicValue = value;
                                var topicEntry = T.FnE("fn_topic_" + value.ToLower().Replace(" ", "_"));
                                if (topicEntry != null) {
                                    topicValue = topicEntry.Get();
                                }

                                Game.UI.Status.Show(T.Fn("fn_new_topic") + " *" + topicValue + "*", UIStatus.StatusType.Info, false);
                            }


                            Game.Director.setToken(key, value);

                            Game.Director.OnTokenSet?.Invoke(key);
                            Game.Director.OnTokenUpdated?.Invoke(key);
                        }
                    }
                    break;
                case "SETTING": {
                        // Expects "Name=value". LeftHanded=1 maps to dominant-hand 0 and any other
                        // value to 1. Settings are saved even when the name matches no case.
                        var settingTokens = data.Trim().Split('=');
                        switch (settingTokens[0]) {
                            case "LeftHanded":
                                bool leftHanded = settingTokens[1] == "1";
                                Game.Settings.SetSettingInt(Settings.Id.DominantHand, leftHanded ? 0 : 1);
                                break;
                            case "Pronoun":
                                Game.Settings.SetSettingInt(Settings.Id.Pronoun, int.Parse(settingTokens[1]));
                                break;
                        }
                        Game.Settings.Save(false);
                    }
                    break;
                case "CLEAR": {
                        // Space-separated token names, each set to null and announced only through
                        // OnTokenUpdated.
                        var clearTokens = data.Trim().Split(' ');
                        for (int i = 0; i < clearTokens.Length; ++i) {
                            var key = clearTokens[i];
                            Game.State.SetToken(key, null);
                            Game.Director.OnTokenUpdated?.Invoke(key);
                        }
                    }
                    break;
                case "CLEARGLOBAL":
                    Game.State.ClearGlobal(data);
                    break;
                case "AUTOSAVE":
                    Game.Player.SetPendingAutosave(data);
                    break;
                case "CLEARROOMS":
                    Game.State.ClearDreamRooms(data);
                    break;
                case "ENDTAPE": {
                        // Data is "scene,portal", passed to the remote loader for unloading a
                        // tape.
                        var endTapeTokens = data.Split(',');
                        Loading.LoadRemote(endTapeTokens[0], endTapeTokens[1], Loading.Purpose.TapeUnload, null);
                    }
                    break;
                case "WAIT": {
                        // Parsed with the invariant culture, so "1.5" means one and a half seconds
                        // on every locale. The pending-pass flag makes Update hold until the
                        // director's wait ends.
                        float waitTime = float.Parse(data, CultureInfo.InvariantCulture);
                        Game.Director.wait(waitTime);
                        m_CutscenePendingPass = true;
                    }
                    return false;
                case "POINT": {
                        GameObject pointTarget = Game.Director.getEntity(data);
                        Game.UI.Pointer.Point(pointTarget.transform, 0.5f, 1f);
                    }
                    break;
                case "BREAKZIP":
                    Game.Director.getEntity(data).GetComponent<ZipStation>().InstaBreak();
                    break;
                case "BREAK":
                    Game.Director.getEntity(data).GetComponent<Fixable>().SetInstaBroken();
                    break;
                case "DATA":
                    Game.State.AddData(data);
                    break;
                case "SHOWITEM":
                    if (data == "none") {
                        Game.UI.Tooltips.ClearItems();
                    } else {
                        var item = Game.State.inventory.Find(x => x.id == data);
                        Game.UI.Tooltips.ShowItemIdentified(item);
                    }
                    break;
                case "ITEMDATA":
                    Game.State.AddItemData(data);
                    break;
                case "HIDE":
                    Game.Director.hide(data);
                    break;
                case "JUMPTOHOURS":
                    {
                        float hours = float.Parse(data, CultureInfo.InvariantCulture);
                        Game.Time.jumpToHours(hours);
                        Game.CurrentRoom.Daylight.FinishTransition();
                    }
                    break;
                case "WISHLIST_LINK":
                    Application.OpenURL("https://store.steampowered.com/app/STEAM_APP_ID?utm_source=demo");
                    break;
                case "TRACK_EVENT":
                    Game.Analytics.SendEvent(data);
                    break;
                case "MUSIC":
                    if (data == "clear")
                        data = null;
                    Game.Director.music(data);
                    break;
                case "MUSICPARAM":
                    // Data is "name=value" pairs separated by commas, such as
                    // "intensity=0.5,tempo=1". A repeated name makes Dictionary.Add throw.
                    var paramTokens = data.Split(',');
                    var paramValues = new Dictionary<string, float>();
                    for (int i = 0; i < paramTokens.Length; ++i) {
                        var t = paramTokens[i].Split('=');
                        var v = float.Parse(t[1], CultureInfo.InvariantCulture);
                        paramValues.Add(t[0], v);
                    }


                    Game.Audio.SetMusicParams(paramValues);

                    break;
                case "CONTROLS":
                    // Only "1" enables controls; any other value disables them.
                    Game.Player.ControlsEnabled = (data == "1");
                    break;
                case "MOVE":
                    // Data is "first,second", passed to the director's move in that order.
                    var moveTokens = data.Split(',');
                    Game.Director.move(moveTokens[0], moveTokens[1]);
                    break;
                case "EFFECT":
                    Game.UI.StartEffect(data);
                    break;
                case "STASH":
                    Game.State.StashItemsTo(data);
                    break;
                case "UNSTASH":
                    Game.State.UnstashItemsFrom(data);
                    break;
                case "ORBIT":
                    // Data is "entity,target[,speed[,distance]]"; the optional speed and distance
                    // are applied only when present.
                    var orbitTokens = data.Split(',');
                    var orbiting = Game.Director.getEntity(orbitTokens[0]).GetComponentInChildren<Orbiting>();
                    orbiting.SetTarget(orbitTokens[1]);
                    if (orbitTokens.Length > 2) {
                        orbiting.AngularSpeed = float.Parse(orbitTokens[2], CultureInfo.InvariantCulture);
                    }
                    if (orbitTokens.Length > 3) {
                        orbiting.OrbitDistance = float.Parse(orbitTokens[3], CultureInfo.InvariantCulture);
                    }
                    break;
                case "SOUND":
                    // "door,pitch=1.2" plays "door" at pitch 1.2, taking the pitch from after the
                    // first '='. "pitch=random" uses Random.value, which lies between 0 and 1.
                    var soundId = data;
                    if (data.Contains(","))
                        soundId = data.Split(',')[0];

                    if (data.Contains("pitch=")) {
                        float pitch = 1f;
                        var pitchToken = data.Substring(data.IndexOf('=') + 1);
                        if (pitchToken == "random") {
                            pitch = UnityEngine.Random.value;
                        } else {
                            pitch = float.Parse(pitchToken, CultureInfo.InvariantCulture);
                        }
                        Game.Audio.PlaySound(soundId, new Dictionary<string, float> { { "pitch", pitch } });
                    } else {
                        Game.Audio.PlaySound(soundId);
                    }
                    break;
                case "TELEPORT":
                    GameObject teleporter = Game.Director.getEntity(data);
                    Game.Player.Teleport(teleporter.transform.position);
                    break;
                case "PLAYTAPE": {
                        // Looks up the tape by its item id, sets the bed's tape tokens and then
                        // loads the tape's scene at its portal.
                        var tape = Game.Assets.TapeSceneData.Tapes.Find(x => x.TapeItemId == data);
                        Bed.SetTokensPlayingTape(data);
                        Loading.LoadRemote(tape.SceneName, tape.PortalName, Loading.Purpose.TapeLoad, null);
                    }
                    break;
                case "RESET_AMBUSH":
                    // Only "pirates" resets the pirate count; any other data resets the order
                    // count.
                    if (data == "pirates") {
                        Game.Ambushes.ResetCountPirates();
                    } else {
                        Game.Ambushes.ResetCountOrder();
                    }
                    break;
                case "TRIGGER":
                    Game.Trigger(data);
                    break;
                case "TRIGGER_QUEUE":
                    Game.Trigger(data, null, true);
                    break;
                case "WORLDSEED":
                    int seed = int.Parse(data);
                    Game.State.ChangeWorldSeed(seed);
                    break;
                default:
                    Debug.LogWarning("UNSUPPORTED COMMAND: " + command + " data: " + data + " ");
                    break;
            }

            return true;

        }

        /// <summary>
        /// Non-null while an ALIENTALK message is on screen; Update refuses to advance until the
        /// completion callback clears it.
        /// </summary>
        CryptScene _cryptSceneBlocking;

        /// <summary>
        /// Completion callback for the crypt message; it clears the block and restarts playback
        /// that ALIENTALK stopped.
        /// </summary>
        void OnCryptMessageCompleted() {
            _cryptSceneBlocking = null;
            Resume();
        }

        /// <summary>
        /// Restores playback without reloading or jumping, so the story continues from where it was
        /// stopped.
        /// </summary>
        void Resume() {
            m_IsPlaying = true;
            Game.Director.SetSequence(this);
        }

        /// <summary>
        /// Returns true when Update may fetch the next line at once and false when it must wait for
        /// the player, a crypt message or a command.
        /// </summary>
        bool HandleMessageAndContinue(String message, bool foodTalk) {
            message = message.Trim();
            var tags = m_Story.currentTags;
            // Tags starting "done" complete tasks: "done_fix_door" completes "fix_door", while a
            // bare "done" passes null to CompleteTask.
            var doneTaskTag = tags.FindAll(x => x.StartsWith("done"));
            foreach (var t in doneTaskTag) {
                string task = null;
                if (t.StartsWith("done_")) {
                    task = t.Replace("done_", "");
                }
                Game.State.CompleteTask(task);
            }
            // Check for the special case of a command
            var match = CommandRE.Match(message);
            if (match.Success) {
                string data = null;
                // When the optional part of the command is absent, group 3 is an empty string
                // rather than null.
                if (match.Groups.Count >= 3)
                    data = match.Groups[3].Value;

                return HandleCommandAndContinue(match.Groups[1].Value, data);
            }

            var textCommandMatch = TextCommandRE.Match(message);
            if (textCommandMatch.Success) {
                var textCommand = textCommandMatch.Groups[1].Value;
                var textLine = textCommandMatch.Groups[2].Value;

                // Text-command lines are localized with the line's tags and then have Ink
                // variables substituted before display.
                var textToShow = Game.TextData.LocalizeLine(textLine, tags);
                textToShow = Game.Director.ReplaceInkVars(textToShow);

                switch (textCommand) {
                    case "STATUS":
                        Game.UI.Status.Show(textToShow);
                        return true;
                    case "SUCCESS":
                        Game.UI.Status.Show(textToShow, UIStatus.StatusType.Success, false);
                        return true;

                    case "WARNING":
                        Game.UI.Status.Show(textToShow, UIStatus.StatusType.Warning);
                        return true;
                    case "ALIENTALK":
                        // Shows the line through the room's crypt scene, then stops the sequence;
                        // OnCryptMessageCompleted resumes it.
                        _cryptSceneBlocking = Game.CurrentRoom.GetComponentInChildren<CryptScene>();
                        _cryptSceneBlocking.ShowMessage(textToShow, OnCryptMessageCompleted);
                        Stop();
                        return false;
                    case "TASK":
                        Debug.Log("TASK " + textToShow);
                        Game.Audio.PlaySound("ui/update");
                        // A tag "task_main_side" yields id "main_side", which counts as a subtask
                        // because it still has an underscore; "task_main" is a top-level task.
                        var taskString = tags.Find(x => x.StartsWith("task_"));
                        bool subtask = false;
                        if (!string.IsNullOrEmpty(taskString)) {
                            taskString = taskString.Replace("task_", "");
                            subtask = taskString.Contains("_");
                        }
                        Game.State.AddTask(textToShow, taskString);
                        if (subtask) {
                            Game.UI.Status.Show(T.Fn("fn_task_newsub") + " *" + textToShow + "*", UIStatus.StatusType.Info, false);
                        } else {
                            Game.UI.Status.Show(T.Fn("fn_task_new") + " *" + textToShow + "*", UIStatus.StatusType.Success, false);
                        }
                        return true;
                    case "ZONE":
                        Game.UI.SceneHUD.ShowZone(textToShow);
                        return true;
                }

            }

            Debug.Log("Dialogue " + message + " " + message.Length);
            // Regular line to show
            pendingAutoContinue = false;
            if (tags.Contains("clearAnim")) {
                Game.Director.lastPlayedAnimation = null;
            }
            if (tags.Contains("auto")) {
                // Typically these are sentences that involve an animation, where we want to skip to the next line automatically
                pendingAutoContinue = true;
            }
            m_CutscenePendingPass = false;
            // Empty lines, such as tag-only lines, are skipped so the loop moves on immediately.
            if (string.IsNullOrEmpty(message)) {
                return true;
            }

            // Look for secret tag and set interval
            if (foodTalk && tags != null) {
                string secret_tag = tags.Find(x => x.StartsWith("secret"));
                if (secret_tag != null) {
                    // The tag "secret12" gives an interval of 12, taking the digits after the
                    // six-letter "secret".
                    int interval = int.Parse(secret_tag.Substring(6));
                    Game.UI.Food.SetPendingSecretInterval(interval);
                }
            }

            // A line containing "^" is never displayed; it sets the pending-pass flag and lets the
            // loop go on.
            if (message.Contains("^")) {
                m_CutscenePendingPass = true;
                return true;
            }

            List<UIMessage.Option> choices = null;
            if (m_Story.currentChoices.Count > 0) {
                choices = new List<UIMessage.Option>();
                foreach (Choice choice in m_Story.currentChoices) {
                    // Copied to a per-iteration local so that each option's callback picks its own
                    // choice index.
                    var v = choice.index;
                    var txt = choice.text;
                    choices.Add(new UIMessage.Option { text = txt, action = () => OnOptionSelected(v) });
                }
            }

            if (message.StartsWith("RandomPirate")) {
                // Random.Range with int bounds excludes the maximum, so this yields "Pirate 1" to
                // "Pirate 4".
                message = message.Replace("RandomPirate", String.Format("Pirate {0}", UnityEngine.Random.Range(1, 5)));
            }

            if (message.StartsWith("RandomMonkbot")) {
                message = message.Replace("RandomMonkbot", String.Format("Monkbot {0}", UnityEngine.Random.Range(1, 5)));
            }

            // Returns false so Update waits until the message is read or a choice is made before
            // continuing.
            Game.UI.Message.Show(message, null, tags, null, foodTalk, choices);

            return false;
        }

        /// <summary>
        /// Selecting an option moves the story to that branch; the next Update then continues from
        /// it.
        /// </summary>
        void OnOptionSelected(int index) {
            m_Story.ChooseChoiceIndex(index);
        }

        void OnDisable() {
            // Skips saving while the application quits, when shared game state may already be torn
            // down.
            if (Game.IsApplicationQuitting)
                return;

            TrySavePersistence();
        }

        public void TrySavePersistence() {
            // Saves only started, loaded, Persistent sequences, so an unplayed sequence never
            // writes a token.
            if (triggered && loaded && Persistent) {
                SavePersistence();
            }
        }

        public void SavePersistence() {
            string jsonState = m_Story.state.ToJson();
            Game.State.SetToken(TokenPrefixInk + m_InkJSONAsset.name, jsonState);
        }

        public void LoadPersistence() {
            string jsonState = Game.State.GetToken(TokenPrefixInk + m_InkJSONAsset.name);
            // An empty or absent token leaves the freshly created story state unchanged.
            if (!string.IsNullOrEmpty(jsonState)) {
                m_Story.state.LoadJson(jsonState);
            }
        }

        public void ClearPersistence() {
            // Removes the saved token, but the in-memory story state stays as it is until the
            // story is reloaded or Reset.
            Game.State.RemoveToken(TokenPrefixInk + m_InkJSONAsset.name);
        }
    }
}
