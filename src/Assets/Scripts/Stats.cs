/*
 * Connects the game to Steam: it initializes once, moves the save path into a folder per Steam
 * user, and sets achievements and increments stats. Every Steam call is guarded by a static ready
 * flag, so without Steam these calls do nothing or only log. String inputs are parsed into the
 * enums, and the enum names are turned into Steam ids with "ACH_" or "STAT_" prefixes.
 */
using UnityEngine;
using System;
using System.IO;
using Steamworks;
using UnityEngine.SceneManagement;

namespace Melnelin
{
    public class Stats : MonoBehaviour
    {
        /// <summary>
        /// Static, so it is shared by every Stats instance, and initialization runs only until one
        /// instance succeeds.
        /// </summary>
        private static bool SteamReady = false;
        /// <summary>
        /// The name of each member becomes a Steam id, for example SCAN becomes "ACH_SCAN".
        /// </summary>
        public enum Achievement
        {
            FIRST_FIX = 1,
            THROUGH_THE_JUMP_GATE = 2,
            BEACON_BASE = 3,
            FIX_BEACON = 4,
            FROSTY_DELIVERY = 5,
            DREAMTAPE = 6,
            SCAN = 7,
            SOUR_WOODS = 8,
            PULLBOT = 9,
            DIGBOT = 10,
            AQUA_RITE = 11,
            SWEET_FIELDS = 12,
            DRILLBOT = 13,
            CAMPFIRE_RITE = 14,
            BITTER_MOUNTAINS = 15,
            STORMSTUCK = 16,
            BRYN = 17,
            SORTBOT = 18,
            DATE_RITE = 19,
            BISHOP = 20,
            REUNITED = 21,
            ENERGY_RITE = 22,
            MOONSHOT = 23,
            REBORN = 24,
            CURE = 25,
            RETURN = 26,
            AWAKE = 27,
            BFF = 28,
            OUTSIDE = 29,
            TAXI = 30,
            GOOD_MORNING = 31,
            UNDEFINED = 1000
        }
        public enum Stat
        {
            /// <summary>
            /// Each stat is incremented under "STAT_" plus its name, for example "STAT_WILD_JOBS".
            /// </summary>
            STASHES_LOOTED = 2,
            WILD_JOBS = 3,
        }
        private void Start()
        {
            if (!SteamReady)
            {
                SteamInit();
            }
        }
        public bool IsSteamOverlayVisible()
        {
            if (SteamReady && SteamManager.OverlayActive)
            {
                return true;
            }
            return false;
        }
        public void SteamInit() {
            Debug.Log("Steam initializing...");
            SteamReady = SteamManager.Initialized;
            Debug.Log($"Steam initialized: {SteamReady}");
            if (SteamReady) {
                var steamID = Steamworks.SteamUser.GetSteamID().ToString();
                // Saves go under persistentDataPath in a subfolder named after the Steam user id,
                // so each account gets its own saves.
                Game.SavePath = Path.Combine(Application.persistentDataPath, steamID);
                Debug.Log($"Updated save path: {Game.SavePath}");
            }
        }

        public void AddAchievement(string achievement)
        {
            if (SteamReady)
            {
                // Enum.Parse accepts either a member name or a numeric string, so "SCAN" and "7"
                // both give "ACH_SCAN". An unknown name throws.
                var parsedEnum = Enum.Parse(typeof(Achievement), achievement);
                var achievementTag = "ACH_" + parsedEnum.ToString();
                bool result = SteamUserStats.SetAchievement(achievementTag);
                Debug.Log($"STEAM achievement {achievementTag} set {result}");
                bool storeResult = SteamUserStats.StoreStats();
                Debug.Log($"STEAM stats stored {storeResult}");
            }
            else {
                Debug.Log($"STEAM not ready, achievement {achievement} skipped");
            }
        }
        public void AddStat(string stat)
        {
            // Parsing happens before the ready check, so an unknown name throws even when Steam is
            // not ready.
            var parsedEnum = Enum.Parse(typeof(Stat), stat);
            AddStat((Stat)parsedEnum);
        }
        public void AddStat(Stat statID)
        {
            if (SteamReady)
            {
                var statTag = "STAT_" + statID.ToString();
                // Reads the current value, adds one and writes it back, then StoreStats sends the
                // change to Steam.
                SteamUserStats.GetStat(statTag, out int currentValue);
                currentValue += 1;
                var result = SteamUserStats.SetStat(statTag, currentValue);
                Debug.Log($"STEAM stat {statTag} = {currentValue} set {result}");
                var storeResult = SteamUserStats.StoreStats();
                Debug.Log($"STEAM stats stored {storeResult}");
            }

        }
        /// <summary>
        /// Stats are always reset, and achievements are reset too only when AchievementsToo is
        /// true. Nothing happens if Steam is not ready.
        /// </summary>
        public void ResetSteamStats(bool AchievementsToo)
        {
            if (SteamReady)
            {
                SteamUserStats.ResetAllStats(AchievementsToo);
            }
                
        }
    }


}
