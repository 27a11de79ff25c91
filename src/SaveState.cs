/*
 * Holds the serializable game progress: world seed, player position, inventory, tasks, fix jobs,
 * log, item drop counts and string tokens. Token names are routed by their first character. "*"
 * goes to the notifications store and "_" to the current room's store in rooms. Anything else goes
 * to the global tokens store, and the prefix is stripped before the key is stored. Savable objects
 * are written into rooms under keys built from their scene, Room and Location hierarchy. While a
 * dream tape plays, every room key gets a "dream_" prefix, keeping dream state apart until
 * ClearDreamRooms drops it. Completed tasks are marked by a leading "_" rather than removed.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using Melnelin;
using Newtonsoft.Json.Linq;
using DG.Tweening;

namespace Melnelin
{
    [Serializable]
    public class SaveState
    {
        /// <summary>
        /// Equality ignores case. For a dictionary to find "Door" under "door", the hash from
        /// Utils.CalculateHashInvariant must give both spellings the same value.
        /// </summary>
        private class StringComparer : IEqualityComparer<string>
        {
            public bool Equals(string x, string y)
            {
                return x.Equals(y, StringComparison.OrdinalIgnoreCase);
            }

            public int GetHashCode(string x)
            {
                return Utils.CalculateHashInvariant(x);
            }
        }

        [Serializable]
        public class CharacterPosition
        {
            public float X;
            public float Y;
            public int Location = -1;
        }

        /// <summary>
        /// Keys match case-insensitively through the comparer, but FindAll's prefix test uses plain
        /// StartsWith, which is case-sensitive.
        /// </summary>
        public class TokenStore : Dictionary<string, string>
        {
            public TokenStore() : base(new StringComparer())
            {

            }

            /// <summary>
            /// Matching keys are gathered into a list first, because removing from a Dictionary
            /// while enumerating it throws.
            /// </summary>
            public void RemoveAll(string startingWith)
            {
                foreach (var key in FindAll(startingWith))
                {
                    Remove(key);
                }
            }

            public List<string> FindAll(string startingWith)
            {
                List<string> result = new List<string>();

                foreach (var pair in this)
                {
                    if (pair.Key.StartsWith(startingWith))
                    {
                        result.Add(pair.Key);
                    }
                }

                return result;
            }

            /// <summary>
            /// A null or empty value deletes the token, so a stored token never holds an empty
            /// string. Removing a missing key is a no-op.
            /// </summary>
            public void SetToken(string token, string value)
            {
                if (string.IsNullOrEmpty(value))
                {
                    Remove(token);
                    return;
                }

                if (ContainsKey(token))
                {
                    this[token] = value;
                }
                else
                {
                    Add(token, value);
                }

                Debug.Log($"> SET TOKEN {token} = {value}");
            }

            /// <summary>
            /// Returns null for a missing token, which callers cannot tell apart from a deleted
            /// one.
            /// </summary>
            public string GetToken(string token)
            {
                if (ContainsKey(token))
                {
                    return this[token];
                }

                return null;
            }
        }

        [Serializable]
        public class FixJob
        {
            public string id;
            public Fixable.FixableState State;
            public bool RequiresMindcart;
            public string LocationName;
            public string RegionName;
            public string DisplayName;
            public string Icon;
            public Fixable.JobCategory Category;
            public int ToolGrade;
            /// <summary>
            /// -1 means no expiry. AddJob sets the next day only for Generic jobs.
            /// </summary>
            public int ExpireDay = -1;
            public List<string> Requirements = new List<string>();
            public List<string> Rewards = new List<string>();
        }

        public class Dict : Dictionary<string, string>
        {
        }

        public const string TokenPrefixGot = "got";
        public const string GlobalRoomTokens = "global";
        public const string CurrentSaveVersion = "3";

        public int WorldSeed;
        public string Version;
        public string SaveVersion;
        public float PlayerAngle;

        [Obsolete]
        public float PlayerX;

        [Obsolete]
        public float PlayerY;

        public CharacterPosition PlayerPosition;

        public string NextScene;
        public string NextScenePortal;

        public string CurrentQuestName;

        public int DailyFixCount;
        public int DailyLootCount;
        public int PirateAmbushes;
        public int OrderAmbushes;
        public int LastDayAmbushesChecked;

        /// <summary>
        /// Keys look like "scene/room", "scene/room/location" or "global", each with a "dream_"
        /// prefix while a dream tape plays. They are compared case-insensitively.
        /// </summary>
        public Dictionary<string, TokenStore> rooms = new Dictionary<string, TokenStore>(new StringComparer());

        public List<Item> inventory = new List<Item>();

        public List<string> tasks = new List<string>();

        public List<FixJob> fixjobs = new List<FixJob>();

        public List<string> memories = new List<string>();

        public Dictionary<string, int> itemDrops = new Dictionary<string, int>();

        public TokenStore tokens = new TokenStore();

        public TokenStore notifications = new TokenStore();

        /// <summary>
        /// Group 1 is the root name, such as "exploreRegion12", group 2 the digits, and group 3 an
        /// optional "_suffix". The pattern is unanchored, so it also matches inside a longer id.
        /// </summary>
        private Regex exploreRegionTaskRE = new Regex("(exploreRegion([0-9]+))(_.+)?");

        public float Playtime;

        public float Time = 12;

        public string EquippedItem;

        public string Task;

        public string CutsceneMusic;

        #region Tasks

        /// <summary>
        /// With an id, the entry is stored as "task|id", so AddTask("findKey", "door1") stores
        /// "findKey|door1". Task keeps only the bare name "findKey".
        /// </summary>
        public void AddTask(string task, string id = null)
        {
            string pretask = task;
            if (!string.IsNullOrEmpty(id))
            {
                pretask = task + "|" + id;
            }

            Game.Analytics.TaskUpdated(pretask, true);
            tasks.Add(pretask);
            Task = task;
        }

        /// <summary>
        /// Without an id, the newest entry is completed. With an id, the first entry ending in
        /// "|id" is completed, or, when endsWith is set, the first ending in id at all. A -1 index
        /// from FindIndex changes nothing. Completion prefixes "_", and an entry already prefixed
        /// is left alone without reporting to analytics again. The whole method does nothing when
        /// the list is empty.
        /// </summary>
        public void CompleteTask(string id = null, bool endsWith = false)
        {
            Task = null;

            if (tasks.Count>0)
            {
                int index = tasks.Count - 1;

                if (!string.IsNullOrEmpty(id))
                {
                    if (endsWith)
                    {
                        index = tasks.FindIndex(x => x.EndsWith(id));
                    }
                    else
                    {
                        index = tasks.FindIndex(x => x.EndsWith("|" + id));
                    }
                }

                if (index >= 0)
                {
                    string task = tasks[index];
                    if (!task.StartsWith("_"))
                    {
                        tasks[index] = "_" + task;

                        Game.Analytics.TaskUpdated(task, false);
                    }
                }

                // if it was exploreRegionXYZ or exploreRegionXYZ_abc and it is completed, also
                // complete exploreRegionXYZ if all sub tasks complete.
                var match = exploreRegionTaskRE.Match(id ?? string.Empty);
                if (match.Success && match.Groups.Count>2)
                {
                    // Example: completing "exploreRegion12_cave" gives a root of
                    // "exploreRegion12". If no unfinished entry contains "exploreRegion12_", the
                    // recursive call looks for an entry ending in "|exploreRegion12".
                    var regionBaseTask = match.Groups[1].Value;
                    if (tasks.FindAll(x => x.Contains(regionBaseTask + "_") && !x.StartsWith("_")).Count == 0)
                    {
                        // don't recurse if it's the root task being completed, otherwise infinite loop
                        if (id != regionBaseTask)
                        {
                            CompleteTask(regionBaseTask);
                        }
                    }
                }
            }
        }
        #endregion

        #region Log
        public enum LogLineKind
        {
            Spoken,
            Status
        }

        [Serializable]
        public class LogLine
        {
            public string Name;
            public string Text;
            public LogLineKind Kind;
        }

        /// <summary>
        /// Newest entries sit at index 0.
        /// </summary>
        public List<LogLine> log = new List<LogLine>();

        public void AddLogStatus(string status)
        {
            AddLogLine(new LogLine { Text = status, Kind = LogLineKind.Status });
        }

        public void AddLogMessage(string name, string message)
        {
            AddLogLine(new LogLine { Name = name, Text = message, Kind = LogLineKind.Spoken });
        }

        /// <summary>
        /// Only a repeat of the newest entry is dropped, so the same line can still appear again
        /// later. After the insert, anything past 40 entries is cut from the end. For example, 41
        /// entries trigger RemoveRange(40, 1), which drops the oldest.
        /// </summary>
        private void AddLogLine(LogLine line)
        {
            if (log.Count > 0 && log[0].Name == line.Name && log[0].Text == line.Text)
            {
                return;
            }

            log.Insert(0, line);
            const int historyLimit = 40;
            if (log.Count > historyLimit)
            {
                log.RemoveRange(historyLimit, log.Count-historyLimit);
            }
        }
        #endregion Log

        /// <summary>
        /// The old seed is first stored as a token, then replaced by a random value from 1 to 99,
        /// because Random.Range's integer max is exclusive. Both steps go through Game.State.
        /// </summary>
        public void ChangeWorldSeed(int seedAdd)
        {
            Game.State.SetToken(RegionMap.TokenPreviousWorldSeed, Game.State.WorldSeed.ToString());
            Game.State.WorldSeed = UnityEngine.Random.Range(1, 100);
            Debug.Log("SWITCHED SEED TO " + Game.State.WorldSeed);
        }

        public bool HasJob(Fixable fixable)
        {
            return fixjobs.Exists(x => x.id == fixable.GetJobID());
        }

        /// <summary>
        /// The location name comes from the nearest Location among the fixable's parents, and stays
        /// empty without one. Generic jobs expire the day after today. The display name is the
        /// label, or the object name when Label is empty. An owner replaces it with a translated
        /// template that has _OWNER_ and _MACHINE_ filled in.
        /// </summary>
        public void AddJob(Fixable fixable)
        {
            var location = fixable.GetComponentInParent<Location>();
            string locationName = string.Empty;
            if (location != null)
            {
                locationName = location.DisplayName;
            }

            int expireDay = -1;
            if (fixable.Category == Fixable.JobCategory.Generic)
            {
                expireDay = (Game.Time.Day + 1);
            }

            var fixableLabel = fixable.name;
            if (!string.IsNullOrEmpty(fixable.Label))
            {
                fixableLabel = fixable.GetLabel();
            }

            string displayName = fixableLabel;
            if (fixable.Owner != null)
            {
                displayName = T.Fn("fn_job_owner_machine");
                var owner = fixable.Owner.name;
                // Uses the translated character name when a key exists, otherwise the owner
                // object's raw name.
                var replacer = T.NaE(TextData.GetCharacterNameKey(owner));
                if (replacer != null)
                {
                    owner = replacer.Get();
                }
                displayName = displayName.Replace("_OWNER_", owner);
                displayName = displayName.Replace("_MACHINE_", fixableLabel);
                
            }

            var job = new FixJob
            {
                id = fixable.GetJobID(),
                DisplayName = displayName,
                LocationName = locationName,
                RegionName = Game.RoomList.GetRegionName(),
                Category = fixable.Category,
                RequiresMindcart = !string.IsNullOrEmpty(fixable.MindcartID),
                State = fixable.State,
                Icon = fixable.name,
                ExpireDay = expireDay,
                ToolGrade = fixable.Level,
                Rewards = fixable.Rewards
            };
            fixjobs.Add(job);

            var status = T.Fn("fn_job_newjob") + " " + displayName;
            if (fixable.Category == Fixable.JobCategory.Generic)
            {
                status = T.Fn("fn_job_newwildjob") + " " + displayName;
            }
            Game.UI.Status.Show(status);
        }

        public bool IsItemIdentified(string itemID)
        {
            return Game.State.HasToken(Oracle.TokenPrefixIdef + itemID);
        }

        public int GetItemCount(string itemID)
        {
            return inventory.FindAll(x=>x.id==itemID).Count;
        }

        /// <summary>
        /// Returns true only when the job is tracked and the tag is new. Only then is the status
        /// shown and the tag recorded.
        /// </summary>
        public bool AddJobRequirement(Fixable fixable, string tag)
        {
            string jobID = fixable.GetJobID();
            var job = fixjobs.Find(x => x.id == jobID);
            if (job != null)
            {
                if (!job.Requirements.Contains(tag))
                {
                    var tagCaption = Game.Data.GetTagCaption(tag);
                    Game.UI.Status.Show(T.Fn("fn_job_requireditem")+": *"+tagCaption+"*");
                    job.Requirements.Add(tag);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Unknown ids and unchanged states are ignored. States other than MissingCart and Online
        /// leave query empty, so the status shows just the name and a space. Reaching Online
        /// removes the job entirely.
        /// </summary>
        public void SetJobState(string id, Fixable.FixableState state)
        {
            var job = fixjobs.Find(x => x.id == id);
            if (job == null)
            {
                return;
            }

            if (job.State == state)
            {
                return;
            }

            job.State = state;

            var query = string.Empty;
            switch (state)
            {
                case Fixable.FixableState.MissingCart:
                    query = T.Fn("fn_job_missing_mindcart");
                    break;
                case Fixable.FixableState.Online:
                    query = T.Fn("fn_job_online");
                    break;
            }
            Game.UI.Status.Show(job.DisplayName + " " + query, UIStatus.StatusType.Success);

            if (state == Fixable.FixableState.Online)
            {
                fixjobs.Remove(job);
            }
        }

        /// <summary>
        /// Reads from the "global" room store, which becomes "dream_global" while a dream tape
        /// plays.
        /// </summary>
        public string GetPersistentData(string id)
        {
            return GetRoomToken(SaveState.GlobalRoomTokens, id);
        }

        private string GetRoomToken(string roomID, string token)
        {
            TokenStore room = FetchRoomData(roomID, false);
            if (room == null)
            {
                return null;
            }

            return room.GetToken(token);
        }
        
                
        /// <summary>
        /// Creates the global store if needed and writes the fixed "0,0,0," + Persistent.HiddenRoom
        /// value under id.
        /// </summary>
        public void SetPersistentHidden(string id)
        {
            TokenStore roomData = FetchRoomData(GlobalRoomTokens, true);

            string value = "0,0,0," + Persistent.HiddenRoom;
            roomData.SetToken(id, value);
        }

        /// <summary>
        /// Passing null makes TokenStore.SetToken remove the entry, though the global store is
        /// still created if absent.
        /// </summary>
        public void ClearGlobal(string id)
        {
            TokenStore roomData = FetchRoomData(GlobalRoomTokens, true);
            roomData.SetToken(id, null);
        }

        /// <summary>
        /// The id and room key are resolved exactly as Save resolves them, so both calls address
        /// the same entry. Missing data is a no-op, and exceptions from LoadData are logged rather
        /// than rethrown.
        /// </summary>
        public void TryLoad(ISavable savable, string id = null, bool isGlobal=false)
        {
            string roomName;
            Transform parent;
            id = GetItemID(savable, id, out roomName, out parent, isGlobal);
            string data = GetRoomToken(roomName, id);
            if (data == null)
            {
                return;
            }
            try
            {
                savable.LoadData(data, parent);
            }
            catch (Exception ex)
            {
                Debug.LogWarning("Failed LOAD DATA id " + id + " data " + data + "! \n" + ex + " ");
            }
        }

        /// <summary>
        /// The dream prefix is applied here, so every room lookup and creation is separated during
        /// dream tapes. Returns null when the store is absent and forceCreate is false.
        /// </summary>
        private TokenStore FetchRoomData(string roomID, bool forceCreate)
        {
            if (Game.RoomList.IsDreamTapePlaying)
            {
                roomID = "dream_" + roomID;
            }

            if (rooms.ContainsKey(roomID))
            {
                return rooms[roomID];
            }

            TokenStore roomData = null;
            if (forceCreate)
            {
                roomData = new TokenStore();
                rooms.Add(roomID, roomData);
            }
            return roomData;
        }

        /// <summary>
        /// Starts at the given transform itself, then climbs parents until a Room component is
        /// found.
        /// </summary>
        private Room GetParentRoom(Transform parent)
        {
            while (parent != null)
            {
                Room room = parent.GetComponent<Room>();
                if (room != null)
                {
                    return room;
                }

                parent = parent.parent;
            }

            return null;
        }

        public string GetItemID(ISavable savable)
        {
            string dummy;
            Transform dummy2;
            return GetItemID(savable, null, out dummy, out dummy2, false);
        }

        /// <summary>
        /// Without a Room, the object's name is the id and roomName stays empty, ignoring any
        /// passed id. Otherwise the key is "scene/room", plus "/location" when a Location parent
        /// exists and the save isn't global. Global saves use the "global" store and keep the
        /// passed id. Example: "Cart" under Location "Shop" in room "Hub" of scene "Ch1", at local
        /// (3.4, -1.6), gives key "Ch1/Hub/Shop" and id "Cart_3_-2".
        /// </summary>
        public string GetItemID(ISavable savable, string id, out string roomName, out Transform parent, bool isGlobal)
        {
            var room = GetParentRoom(savable.transform);

            roomName = string.Empty;
            parent = null;
            if (room == null)
            {
                // There is no Room. Use unique savable name
                return savable.transform.name;
            }
            else
            {
                roomName = room.gameObject.scene.name + "/" + room.name;
                parent = room.transform;

                var location = savable.gameObject.GetComponentInParent<Location>();
                if(location!=null && !isGlobal)
                {
                    parent = location.transform;
                    roomName += "/" + location.name;
                }

                if (isGlobal)
                {
                    // there can be more than one scene in a chapter,
                    // so pick parent 0 for save id
                    parent = Game.CurrentRoom.transform;
                    roomName = GlobalRoomTokens; // we always want last room for global save
                }
                else if (string.IsNullOrEmpty(id))
                {
                    // Use relative position from Room to avoid moved room saves interfering
                    // example: if a cartridge inserter is added in a later version
                    // we don't want it to be blocked by another cartridge being there at runtime
                    id = GetEntityID(savable, parent);
                }
            }

            return id;
        }

        /// <summary>
        /// The whole inventory is serialized to JSON into one token, routed by its prefix like any
        /// token. The inventory and equipped item are then cleared.
        /// </summary>
        public void StashItemsTo(string token)
        {
            string data = JsonConvert.SerializeObject(inventory);
            Game.State.SetToken(token, data);

            inventory.Clear();
            EquippedItem = null;
        }

        /// <summary>
        /// Replaces the inventory with the stashed list and deletes the token, so a stash can be
        /// restored once.
        /// </summary>
        public void UnstashItemsFrom(string token)
        {
            string data = Game.State.GetToken(token);

            inventory = JsonConvert.DeserializeObject<List<Item>>(data);
            Game.State.RemoveToken(token);
            EquippedItem = null;
        }

        public void SaveRoomData()
        {
            if (Game.CurrentRoom != null)
            {
                Game.CurrentRoom.OnBeforeExit();
            }
        }

        /// <summary>
        /// Records the current room's scene and name, so a load can return to that room.
        /// </summary>
        public void SaveNextRoom()
        {
            if (Game.CurrentRoom)
            {
                this.NextScene = Game.CurrentRoom.gameObject.scene.name;
                this.NextScenePortal = Game.CurrentRoom.name;
            }
        }
        
        /// <summary>
        /// With clear set, a null value is written, which deletes the entry. The room store is
        /// created on demand.
        /// </summary>
        public void Save(ISavable savable, string id=null, bool clear=false, bool isGlobal=false)
        {
            string roomName;
            Transform parent;
            id = GetItemID(savable, id, out roomName, out parent, isGlobal);

            string data = null;
            if (!clear)
            {
                data = savable.GetSaveData(parent);
            }

            TokenStore roomData = FetchRoomData(roomName, true);
            roomData.SetToken(id,data);
        }

        /// <summary>
        /// Position is taken relative to parent and rounded. Mathf.Round sends halves to the even
        /// integer, so 2.5 becomes 2 and 3.5 becomes 4.
        /// </summary>
        private string GetEntityID(ISavable savable, Transform parent)
        {
            Vector2 relativePosition = parent.InverseTransformPoint(savable.transform.position);
            return savable.gameObject.name + "_" + Mathf.Round(relativePosition.x) + "_" + Mathf.Round(relativePosition.y);
        }

        /// <summary>
        /// Counts drops per item id, starting at 1 on the first drop.
        /// </summary>
        public void AddItemDrop(string itemID)
        {
            if (!itemDrops.ContainsKey(itemID))
            {
                itemDrops.Add(itemID, 1);
            }
            else
            {
                itemDrops[itemID] += 1;
            }
        }

        public int GetItemDrop(string itemID)
        {
            if (!itemDrops.ContainsKey(itemID))
            {
                return 0;
            }
            return itemDrops[itemID];
        }

        /// <summary>
        /// Acts only on the global tokens store, with a case-sensitive prefix and no prefix
        /// routing.
        /// </summary>
        public void ClearTokens(string startingWith)
        {
            tokens.RemoveAll(startingWith);
        }

        /// <summary>
        /// Removes the raw name from the global store only. "_" and "*" tokens are not routed here.
        /// </summary>
        public void RemoveToken(string token)
        {
            tokens.Remove(token);
        }

        /// <summary>
        /// Runs only the first time a guid is seen. When the point has a parent, the parent
        /// supplies the name shown and the "*data" notification key. A knot adds the replay tag to
        /// the status.
        /// </summary>
        public void AddData(string guid)
        {
            var token = UIData.TokenPrefixData + guid;
            if (!HasToken(token))
            {
                var originalDataPoint = Game.Data.Data.Points.Find(x => x.guid == guid);
                var dataPoint = originalDataPoint;
                if (!string.IsNullOrEmpty(originalDataPoint.parent))
                {
                    dataPoint = Game.Data.Data.Points.Find(x => x.guid == originalDataPoint.parent);
                }
                bool knot = false;
                if(!string.IsNullOrEmpty(originalDataPoint.knot))
                {
                    knot = true;
                }

                SetToken(token);
                // The leading "*" routes this to notifications under "data" plus the guid.
                SetToken("*data"+dataPoint.guid);
                var knotTag = knot ? " +" + T.Fn("fn_data_replay") : "";
                Game.UI.Status.Show(T.Fn("fn_data_new") + " *" + dataPoint.DisplayName + "*" + knotTag, UIStatus.StatusType.Info, true);
            }
        }

        public bool HasData(string guid)
        {
            var token = UIData.TokenPrefixData + guid;
            return HasToken(token);
        }

        /// <summary>
        /// Like AddData, but the caller picks the seen token, and no parent or knot lookup happens.
        /// </summary>
        public void AddDataToken(string token, string pointGuid)
        {
            if (!HasToken(token))
            {
                var point = Game.Data.Data.Points.Find(x => x.guid == pointGuid);
                Game.UI.Status.Show(T.Fn("fn_data_new") + " *" + point.DisplayName + "*", UIStatus.StatusType.Info, true);
                SetToken(token);
                SetToken("*data" + pointGuid);
            }
        }

        /// <summary>
        /// No seen check, so every call shows the status again.
        /// </summary>
        public void AddItemData(string itemId)
        {
            var item = Game.Data.GetItemData(itemId);
            Game.UI.Status.Show(T.Fn("fn_data_new") + " *" + item.Caption + "*", UIStatus.StatusType.Info, true);
            SetToken("*item"+ itemId);
        }

        /// <summary>
        /// A leading "!" clears instead of sets. "!_door" becomes "_door" with a null value, which
        /// removes "door" from the current room store. Otherwise the value is "1".
        /// </summary>
        public void SetToken(string token)
        {
            string value = "1";
            if (StartsWithChar(token, '!'))
            {
                token = token.Substring(1);
                value = null;
            }
            SetToken(token, value);
        }

        /// <summary>
        /// The store is chosen before the prefix is stripped. "_door" goes to the current room
        /// store as "door", and "*x" goes to notifications as "x".
        /// </summary>
        public void SetToken(string token, string value)
        {
            TokenStore store = FetchTokenStore(token, true);

            var firstChar = token[0];
            if (firstChar == '_' || firstChar == '*')
            {
                token = token.Substring(1);
            }

            store.SetToken(token, value);
        }

        /// <summary>
        /// Can return null when the current room has no stored tokens yet.
        /// </summary>
        public TokenStore GetLocalStore()
        {
            return FetchRoomData(Game.CurrentRoom.GetSceneRoomName(), false);
        }

        public string GetToken(string token)
        {
            TokenStore store = FetchTokenStore(token, false);
            if (store == null)
            {
                return null;
            }

            var firstChar = token[0];
            if (firstChar == '_' || firstChar == '*')
            {
                token = token.Substring(1);
            }

            return store.GetToken(token);
        }

        /// <summary>
        /// TokenData overloads route by the notification and local flags instead of a prefix, and
        /// use the token name unchanged.
        /// </summary>
        public string GetToken(Switch.TokenData token)
        {
            TokenStore store = FetchTokenStore(token, false);
            if (store == null)
            {
                return null;
            }

            return store.GetToken(token.token);
        }

        private bool StartsWithChar(string s, char c)
        {
            return s[0] == c;
        }

        /// <summary>
        /// "*" wins over "_", and any other first character selects the global store. Without
        /// forceCreate, a room that has no store yet yields null.
        /// </summary>
        private TokenStore FetchTokenStore(string token, bool forceCreate = false)
        {
            if (StartsWithChar(token, '*'))
            {
                return notifications;
            }

            if (StartsWithChar(token, '_'))
            {
                var local = FetchRoomData(Game.CurrentRoom.GetSceneRoomName(), forceCreate);
                if (!forceCreate && local == null)
                {
                    return null;
                }
                return local;
            }

            return tokens;
        }

        private TokenStore FetchTokenStore(Switch.TokenData token, bool forceCreate = false)
        {
            if (token.notification)
            {
                return notifications;
            }
            if (token.local)
            {
                var local = FetchRoomData(Game.CurrentRoom.GetSceneRoomName(), forceCreate);
                if (!forceCreate && local == null)
                {
                    return null;
                }
                return local;
            }

            return tokens;
        }

        /// <summary>
        /// Notification keys are stored without the "*", so the prefix here must omit it.
        /// </summary>
        public bool HasAnyNotification(string prefix)
        {
            return notifications.FindAll(prefix).Count > 0;
        }

        public void ClearAllNotifications()
        {
            notifications.Clear();
        }

        public bool HasToken(string token)
        {
            TokenStore store = FetchTokenStore(token, false);
            if (store == null)
            {
                return false;
            }

            var firstChar = token[0];
            if (firstChar == '_' || firstChar == '*')
            {
                token = token.Substring(1);
            }

            return store.ContainsKey(token);
        }

        public bool HasToken(Switch.TokenData token)
        {
            TokenStore store = FetchTokenStore(token, false);
            if (store == null)
            {
                return false;
            }

            return store.ContainsKey(token.token);
        }

        /// <summary>
        /// Any room key starting with "dream_" plus scene is removed. "dream_Ch1" therefore also
        /// matches "dream_Ch10/...". The keys are copied first, since removing while enumerating
        /// rooms throws.
        /// </summary>
        public void ClearDreamRooms(string scene)
        {
            string roomKey = "dream_"+scene;

            var roomKeys = new List<string>(rooms.Keys);
            var dreamRoomKeys = roomKeys.FindAll(x => x.StartsWith(roomKey));
            foreach (string key in dreamRoomKeys)
            {
                rooms.Remove(key);
            }
        }

    }
}
