/*
 * Drives one room of a scene. Each frame it updates the region map and terrain generators from the
 * visible camera rectangle. After activation it loads saved persistents once, and in rooms with a
 * grid it simulates wind. In LateUpdate it picks the music by a fixed priority chain. Awake caches
 * the room's "Scene/Room" name, which is used for persistent matching and for the temple check.
 * LoadPersistent creates or reuses a persistent object by its prefab name.
 */
using FMOD.Studio;
using FMODUnity;
using Rewired;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;

namespace Melnelin
{
    public class Room : MonoBehaviour
    {
        public List<Transform> Portals;
        public RegionMap Map;
        public MapGrid Grid;
        public List<TerrainGeneratorBase> TerrainGenerators;
        public bool SaveEnabled = true;
        public bool MenuEnabled = true;
        public bool Space;
        public BoxCollider2D SpaceCamLimit;
        public bool DreamSpace;
        public Daylight Daylight;
        public TextAsset Ink;

        [EventRef]
        public string Music;

        /// <summary>
        /// Passed to Game.Audio.SetMusicMuted every LateUpdate.
        /// </summary>
        [Range(0f, 1f)]
        public float Muted;

        public string DockingTrigger;

        public AudioManager.FloorType FloorMaterial = AudioManager.FloorType.Dirt;

        public List<Tunnel> Tunnels = new List<Tunnel>();

        public List<RadarPoint> RadarPoints;

        public List<Persistent> Persistents;

        /// <summary>
        /// Invoked by OnBeforeExit when it is set.
        /// </summary>
        public Action OnBeforeExitCallback;

        private float DaytimeVolume;

        /// <summary>
        /// Lets OnJustActivated defer persistent loading to the next Update.
        /// </summary>
        private bool _pendingPersistentLoad;

        private bool _hasWind;

        private Vector2 _wind;

        /// <summary>
        /// Wind tuning: the maximum force, the rate at which the wind moves toward its target, and
        /// how fast the force itself wanders.
        /// </summary>
        private float maxWindForce = 5f;

        private float windLerpSpeed = 0.5f;

        private float windForceSpeed = 2f;

        private Vector2 _windDirection;

        private float _windForce;

        private List<Docking> _docks = new List<Docking>();

        private List<Floor> _floors = new List<Floor>();

        private List<Trader> _traders = new List<Trader>();

        private string _sceneRoomName;

        #region Properties

        public List<Docking> Docks => _docks;

        public List<Floor> Floors => _floors;

        public List<Trader> Traders => _traders;

        public bool HasWind => _hasWind;

        public Vector2 Wind => _wind;

        public Sequence Sequence { get; set; }

        #endregion


        /// <summary>
        /// Replaces any inspector contents of Persistents with an empty list. It also builds the
        /// Sequence from Ink and caches the name in the form "Scene/Room".
        /// </summary>
        private void Awake()
        {
            Persistents = new List<Persistent>();
            if (Ink != null)
            {
                Sequence = Sequence.CreateFromInk(Ink, transform);
            }
            _hasWind = Grid != null;
            _sceneRoomName = gameObject.scene.name + "/" + name;
        }

        /// <summary>
        /// Initialises the grid and schedules a persistent load for the next Update.
        /// </summary>
        public void OnJustActivated()
        {
            if (Grid)
            {
                Grid.Init();
            }
            _pendingPersistentLoad = true;
        }

        private void Update()
        {
            OnCamMoved();

            if (_pendingPersistentLoad)
            {
                _pendingPersistentLoad = false;
                LoadPersistents();
            }
            if (HasWind)
            {
                UpdateWind();
            }
        }

        public void OnBeforeExit()
        {
            if (OnBeforeExitCallback != null)
            {
                OnBeforeExitCallback();
            }
        }

        /// <summary>
        /// For every persistent prefab with saved data that is not already in this room, it loads
        /// the persistent when the data yields a floor or contains this room's "Scene/Room" text as
        /// a substring.
        /// </summary>
        private void LoadPersistents()
        {
            string sceneRoomName = GetSceneRoomName();

            foreach (GameObject prefab in Game.Assets.PersistentPrefabs)
            {
                string persistentID = prefab.name;
                string data = Game.State.GetPersistentData(persistentID);
                if (!string.IsNullOrEmpty(data))
                {
                    if (!Persistents.Exists((Persistent x) => x.name == persistentID))
                    {
                        if (Persistent.FetchFloorFromData(data) != null || data.Contains(sceneRoomName))
                        {
                            LoadPersistent(persistentID, data, transform);
                        }
                    }
                }
            }
        }

        public bool IsOutdoors()
        {
            return Grid != null;
        }

        public bool IsOutdoorsOrTemple()
        {
            // Checks Game.CurrentRoom rather than this room for the temple entrance.
            return IsOutdoors() || Game.CurrentRoom.GetSceneRoomName() == "Temple/Entrance";
        }

        /// <summary>
        /// Returns name of the Scene Room like Temple/East
        /// </summary>
        public string GetSceneRoomName()
        {
            return _sceneRoomName;
        }

        private void OnCamMoved()
        {
            // The viewport corners (0,0) and (1,1) give the world rectangle the camera currently
            // shows.
            Vector3 bottomLeft = Game.Camera.SceneCamera.ViewportToWorldPoint(new Vector2(0f, 0f));
            Vector3 topRight = Game.Camera.SceneCamera.ViewportToWorldPoint(new Vector2(1f, 1f));
            if (Map)
            {
                Map.UpdateView(bottomLeft, topRight);
            }
            for (int i = 0; i < TerrainGenerators.Count; i++)
            {
                // Null entries in the list are skipped.
                if (TerrainGenerators[i] != null)
                {
                    TerrainGenerators[i].UpdateView(bottomLeft, topRight);
                }
            }
        }

        /// <summary>
        /// Chooses the base track by region: 2 is woods, 3 is fields, 4 is mountains, and anything
        /// else is desert. The result stays empty unless the player is travelling or it is evening
        /// or night. At night, regions 1 to 4 get "_night" appended and other regions give an empty
        /// result. For example, region 3 at night gives "event:/music/fields_night", and region 5
        /// while travelling by day gives the desert track.
        /// </summary>
        private string GetRegionTravelMusic()
        {
            string music = "event:/music/desert";
            switch (Game.RoomList.RegionID)
            {
                case 2:
                    music = "event:/music/woods";
                    break;
                case 3:
                    music = "event:/music/fields";
                    break;
                case 4:
                    music = "event:/music/mountains";
                    break;
            }
            bool night = Game.Time.currentPeriod == GameTime.Period.EVENING || Game.Time.currentPeriod == GameTime.Period.NIGHT;
            string result = string.Empty;
            if (Game.Player.Travelling || night)
            {
                result = music;
                if (night)
                {
                    switch (Game.RoomList.RegionID)
                    {
                        case 1:
                        case 2:
                        case 3:
                        case 4:
                            result += "_night";
                            break;
                        default:
                            result = string.Empty;
                            break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// The priority order is: cutscene music first, then eating, then fixing, then floor music
        /// (not in space, and for MusicRegionsOnly floors only in grid rooms), then zone music.
        /// Last come travel music outdoors and finally the room's own Music.
        /// </summary>
        private void LateUpdate()
        {
            string regionTravelMusic = GetRegionTravelMusic();
            if (!string.IsNullOrEmpty(Game.State.CutsceneMusic))
            {
                Game.Audio.SetMusic(Game.State.CutsceneMusic, 10);
            }
            else if (Game.UI.Food.Visible)
            {
                Game.Audio.SetMusic("music/eating", 5);
            }
            else if (Game.UI.Fix.Visible)
            {
                // Items of level 3 or higher use the hard track. The fixed-part count is clamped,
                // so 5 parts gives ",fixed_parts=2".
                string text = Game.UI.Fix.Fixable.Level >= 3 ? "music/fix_hard" : "music/fix";
                int partsFixed = Game.UI.Fix.Fixable.PartsFixed;
                partsFixed = Mathf.Clamp(partsFixed, 0, 2);
                text += string.Format(",fixed_parts={0}", partsFixed);
                Game.Audio.SetMusic(text, 5);
            }
            else if (!Space && Game.Player.CurrentFloor != null && !string.IsNullOrEmpty(Game.Player.CurrentFloor.Music) && (!Game.Player.CurrentFloor.MusicRegionsOnly || Game.CurrentRoom.Grid != null))
            {
                Game.Audio.SetMusic(Game.Player.CurrentFloor.Music, 1);
            }
            else if (Game.Player.CurrentZone == null || Game.Player.CurrentZone.Location == null || string.IsNullOrEmpty(Game.Player.CurrentZone.Location.Music))
            {
                if (!string.IsNullOrEmpty(regionTravelMusic) && IsOutdoors())
                {
                    Game.Audio.SetMusic(regionTravelMusic, 1);
                }
                else if (!string.IsNullOrEmpty(Music))
                {
                    Game.Audio.SetMusic(Music, 1);
                }
            }
            else
            {
                Game.Audio.SetMusic(Game.Player.CurrentZone.Location.Music, 1);
            }
            // Travelling is cleared every frame, so it has to be set again before the next
            // LateUpdate for travel music to play.
            Game.Player.Travelling = false;
            Game.Audio.SetMusicMuted(Muted);
        }

        /// <summary>
        /// Loads a persistent into this room, creating it from its prefab if it does not exist yet.
        /// </summary>
        public Persistent LoadPersistent(string id, string data, Transform parent = null)
        {
            // Reuses a persistent that already has this name. Otherwise it instantiates the prefab
            // with that name and renames the copy to id, dropping Unity's "(Clone)" suffix so
            // later name lookups match. The parent argument goes to LoadData, while the object
            // itself is parented to the room.
            Persistent persistent = Persistents.Find((Persistent x) => x.name == id);
            if (persistent == null)
            {
                Debug.Log(name + " Creating new persistent " + id);
                persistent = Instantiate(Game.Assets.PersistentPrefabs.Find((GameObject x) => x.name == id)).GetComponent<Persistent>();
                persistent.gameObject.name = id;
                persistent.transform.SetParent(transform);
            }
            persistent.gameObject.SetActive(true);
            persistent.LoadData(data, parent);
            return persistent;
        }

        private void UpdateWind()
        {
            float directionDrift = 0.6f;
            // The direction wanders randomly and is capped at unit length. Force wanders within
            // -2.5 to 5 at the defaults, and negative force gives a calm target of zero. For
            // example, a direction of (0.6,0.8) with force 3 targets (1.8,2.4), which _wind
            // approaches at 0.5 units per second.
            _windDirection += new Vector2(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f)) * directionDrift * Time.deltaTime;
            _windDirection = Vector2.ClampMagnitude(_windDirection, 1f);
            _windForce += maxWindForce * UnityEngine.Random.Range(-1f, 1f) * Time.deltaTime * windForceSpeed;
            _windForce = Mathf.Clamp(_windForce, -maxWindForce / 2f, maxWindForce);
            Vector2 targetWind = _windDirection * Mathf.Max(0f, _windForce);
            _wind = Vector2.MoveTowards(_wind, targetWind, Time.deltaTime * windLerpSpeed);
        }
    }
}
