/*
 * Holds one scene's rooms and keeps exactly one of them active. Awake registers the component with
 * Game, picks the starting room from the entry name Loading carries, and builds a Sequence from
 * each Ink asset. SwitchRoom activates a room, places the player from a saved position or an entry
 * portal, and queues an enter trigger. CheckPendingTrigger fires that trigger later from Start or
 * Update. Update also applies debug story-point loads and removes expired fix jobs once per
 * in-game day.
 */
using Cinemachine;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Melnelin
{
    public class RoomList : MonoBehaviour
    {
        public int LootTier = 1;
        public int RegionID = 1;
        public List<Room> Rooms;
        public Room CurrentRoom;
        public float RoomTime;

        public const string TokenScrambling = "scrambling";

        public List<TextAsset> Inks;
        public FaceBuilderLibrary FaceLibrary;

        public bool LoadPlayerPosition = true;
        public string SceneName { get; set; }
        /// <summary>
        /// SwitchRoom stores its enter trigger here instead of firing it, and CheckPendingTrigger
        /// consumes it on the next Start or Update.
        /// </summary>
        private string pendingTrigger = string.Empty;
        private bool _isDreamTape;
        private bool _isDreamExitable;

        /// <summary>
        /// Starts at -1 so the first Update always runs the expiry check.
        /// </summary>
        private int LastJobCheckDay = -1;
        public bool IsDreamTapePlaying
        {
            get { return _isDreamTape; }
        }

        public bool IsDreamTapeExitable
        {
            get { return _isDreamExitable; }
        }

        public Action OnBeforeRoomChanged { get; set; }

        public List<Sequence> Sequences
        {
            get { return _sequences; }
        }


        private List<Sequence> _sequences = new List<Sequence>();


        void Awake()
        {
            Game.Instance._roomList = this;

            // The playingTape token holds a maze id. The tape counts as exitable once the state
            // has that id followed by Finished.
            string MazeId = Game.State.GetToken("playingTape");

            _isDreamTape = !string.IsNullOrEmpty(MazeId);
            if (_isDreamTape) {
                _isDreamExitable = Game.State.HasToken(MazeId + "Finished");
            }
            // The room left active in the scene is the fallback start room when Loading gives no
            // usable entry.
            Room roomActive = Rooms.Find(x => x.gameObject.activeSelf);
            if (Loading.TargetScene != null)
            {
                Transform spawn = null;
                Room room = roomActive;
                string entryName = Loading.TargetEntry;
                // The entry name is tried first as a room name, which then uses that room's first
                // portal, and then as a portal name in any room. An unmatched name keeps the
                // active room.
                if (!string.IsNullOrEmpty(entryName))
                {
                    if (Rooms.Exists(x => x.name == entryName)) {
                        room = Rooms.Find(x => x.name == entryName);
                        spawn = null;
                    } else {
                        Room foundRoom = null;
                        Transform spawnPortal = FindRoomEntry(entryName, out foundRoom);
                        if (spawnPortal != null)
                        {
                            room = foundRoom;
                            spawn = spawnPortal;
                        }
                    }
                }
                SwitchRoom(room, spawn);
            }
            else
            {
                SwitchRoom(roomActive, null);
            }
            
            if (Inks != null)
            {
                for (int i = 0; i < Inks.Count; i++)
                {
                    _sequences.Add(Sequence.CreateFromInk(Inks[i], transform));
                }
            }
        }

        public void SetPendingTrigger(string trigger)
        {
            pendingTrigger = trigger;
        }

        /// <summary>
        /// Scans rooms in list order, skips null portals and returns the first portal with a
        /// matching name. The room comes back as null when nothing matches.
        /// </summary>
        public Transform FindRoomEntry(string entryName, out Room room)
        {
            Transform spawnPortal = null;
             for (int i = 0;i<Rooms.Count;i++)
            {
                spawnPortal = Rooms[i].Portals.Find(x => x != null && x.name == entryName);
                if (spawnPortal != null)
                {
                    room = Rooms[i];
                    return spawnPortal;
                }
            }
            room = null;
            return null;
        }

        private void Start()
        {
            Loading.LoadingInProgress = false;
            Game.UI.FadeBlackOut(2.0f, null);
            CheckPendingTrigger();
            LoadingAnimation.SetVisible(false, false);
            SceneName = SceneManager.GetActiveScene().name;
            // Marks the scene as visited, for example visitedTemple for a scene named Temple.
            Game.State.SetToken("visited" + SceneName);
        }

        private void Update()
        {
            RoomTime += Time.deltaTime;

            //DEBUG UPDATE
            if (Loading.PendingStoryPointLoad != null)
            {
                StorySettings.StoryPoint point = Loading.PendingStoryPointLoad;
                // A questKnot of the form q/k starts quest q with custom knot k. Without a slash,
                // customKnot stays null and startQuest receives q followed by a slash. The pending
                // load is cleared first, so it runs only once.
                string[] knotsplit = point.questKnot.Split('/');
                string questKnot = knotsplit[0];
                string customKnot = null;
                if (knotsplit.Length > 1)
                {
                    customKnot = knotsplit[1];
                }
                Loading.PendingStoryPointLoad = null;
                Debug.Log("DEBUG START "+point.questKnot);
                if (!string.IsNullOrEmpty(questKnot))
                {
                    Game.Director.startQuest(questKnot+"/"+customKnot,false);
                }
            }

            CheckPendingTrigger();
            CheckExpiredJobs();
        }

        public void EnterPortal(Transform portal)
        {
            // Uses the nearest Room above the portal, including inactive ones, since the target
            // room is usually disabled.
            Room room = portal.GetComponentsInParent<Room>(true)[0];
            SwitchRoom(room, portal);
        }

        public string GetRegionName()
        {
            // A RegionID of zero or below means the scene has no region name.
            if (RegionID <= 0)
            {
                return null;
            }
            return GetRegionName(RegionID);
        }

        public static string GetRegionName(int id)
        {
            return T.Fn("fn_region_" + id);
        }

        public void SwitchRoom(Room room, Transform entry = null)
        {
            Debug.Log("ROOM " + room.name + " " + entry+" ===================================");

            OnBeforeRoomChanged?.Invoke();

            // Removes any MoveObject on the player so a scripted move does not carry over into the
            // new room.
            MoveObject move = Game.Player.GetComponent<MoveObject>();
            if(move != null)
            {
                move.enabled = false;
                Destroy(move);
            }

            CurrentRoom = room;
            RoomTime = 0.0f;

            for (int i = 0; i < Rooms.Count; i++)
            {
                Rooms[i].gameObject.SetActive(Rooms[i] == CurrentRoom);
            }

            room.OnJustActivated();

            //DEBUG TOKENS
            if (Loading.PendingStoryPointLoad != null)
            {
                // Debug tokens written as key=value set a value and other tokens are set as flags.
                // Only the first two split parts are used, so a=b=c sets a to b.
                foreach (string debugToken in Loading.PendingStoryPointLoad.tokens)
                {
                    if(debugToken.Contains("=") == true)
                    {
                        string[] debugTokenSplit = debugToken.Split('=');
                        Game.State.SetToken(debugTokenSplit[0], debugTokenSplit[1]);
                    }
                    else
                    {
                        Game.State.SetToken(debugToken);
                    }
                }
            }


            if (entry == null)
            {
                // With no entry given, the room's first portal is used, so every room needs at
                // least one portal.
                entry = CurrentRoom.Portals[0];
            }

            Game.Camera.StateCamera.gameObject.SetActive(false);
            Transform parent = CurrentRoom.transform;
            // Placement priority is the saved position first, then the legacy X/Y pair if either
            // is non-zero, then the entry portal. The legacy pair is zeroed once used so it only
            // applies once. Only portal entry parents the player to the portal's Floor.
            if (Loading.LoadPlayerPosition && LoadPlayerPosition && Game.State.PlayerPosition != null)
            {
                Game.Player.LoadPosition(Game.State.PlayerPosition);
            } else if (Loading.LoadPlayerPosition && LoadPlayerPosition && new Vector2(Game.State.PlayerX, Game.State.PlayerY).magnitude >0)
            {
                // legacy player position
                Debug.Log("Loading legacy player position...");
                SaveState.CharacterPosition position = new SaveState.CharacterPosition
                {
                    X = Game.State.PlayerX,
                    Y = Game.State.PlayerY
                };
                Game.State.PlayerX = 0;
                Game.State.PlayerY = 0;
                Game.Player.LoadPosition(position);
            } 
            else
            {
                Floor floor = entry.transform.GetComponentInParent<Floor>();
                if (floor != null)
                {
                    parent = floor.transform;
                }
                Game.Player.Teleport(entry.transform.position);
            }
            // Cleared so later room switches in this scene place the player at portals instead of
            // the save.
            Loading.LoadPlayerPosition = false;
            
            Game.Camera.StateCamera.gameObject.SetActive(true);
            Debug.Log(string.Format("ENTERED THROUGH PORTAL: {0} worldSeed {1}", entry.name, Game.State.WorldSeed));
            Game.Camera.Brain.enabled = false;
            Game.Camera.Brain.enabled = true;
            Game.Player.ControlsEnabled = true;
            Game.Player.Controlled.transform.SetParent(parent);

            // For example, scene Temple and room Entrance queue enter_Temple_Entrance.
            pendingTrigger = "enter_" + gameObject.scene.name + "_" + room.name;
            // Coming out of a scramble takes precedence over the camp wake-up.
            if (Game.State.HasToken(TokenScrambling))
            {
                Game.UI.StartEffect("ScrambleStop");
                Game.State.RemoveToken(TokenScrambling);
                Game.Trigger("after_scramble", null, true);
            } 
            else if (Camp.IsWakeUpCamp())
            {
                Camp.LoadCamp();
            }
            
            Bed.LoadWakeupTime();
            Game.Camera.SetShadowsActive(room.Daylight != null);
            Game.Analytics.OnRoomEntered();
        }

        private void CheckPendingTrigger()
        {
            if (!string.IsNullOrEmpty(pendingTrigger))
            {
                // The field is cleared before firing, so a trigger that queues a new pending
                // trigger is not wiped out.
                string trigger = pendingTrigger;
                pendingTrigger = string.Empty;
                Game.Trigger(trigger);
            }
        }

        private void CheckExpiredJobs()
        {
            if (LastJobCheckDay != Game.Time.Day)
            {
                LastJobCheckDay = Game.Time.Day;
                // Jobs with a negative ExpireDay never expire. Others go once the day reaches
                // their ExpireDay, so ExpireDay 5 is removed on day 5.
                int count = Game.State.fixjobs.RemoveAll(x => x.ExpireDay >= 0 && x.ExpireDay <= Game.Time.Day);
                Debug.Log("REMOVED EXPIRED JOBS: " + count);
            }
        }

        public int GetRewardTier()
        {
            // The reward tier is always one above the region id.
            return RegionID + 1;
        }
    }
}
