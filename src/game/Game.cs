/*
 * Acts as the scene's central hub. The first Game to wake stores itself in Instance, and most
 * static properties read their component through it, so they throw until that Awake has run. Awake
 * fixes the culture and language, prepares the save folder, activates the UI, report and camera
 * objects, finds the player, and loads the data and version text. It creates the save state and
 * settings only while those statics are still null, so they carry over when a later scene brings a
 * new Game. Update then adds to playtime and applies the vsync, frame rate and pause time scale
 * flags every frame.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.CrashReportHandler;

namespace Melnelin
{
	public class Game : MonoBehaviour
	{
		public const string TokenPreviousScene = "previousScene";

		public const string CrashReportMetaBuildVersion = "build_version";

		public const string CrashReportMetaGameDays = "game_days";

		public const string CrashReportMetaPlayTime = "play_time";

		public static bool SHOW_GUI = true;

		public static bool CrashReportInited = false;

		public static bool FirstRun = true;

		public static bool HiFrameRate = false;

		public static bool Vsync = true;

		public static bool IsApplicationQuitting = false;

		public static string BUILD_VERSION = string.Empty;

		public static SaveState State;

		public static Settings Settings;

		public static string SavePath;

		public static string SavePathDefault => Path.Combine(Application.persistentDataPath, "Vix");

		public static Room CurrentRoom => RoomList.CurrentRoom;

		public static float RoomTime => RoomList.RoomTime;

		public static bool Paused => UI.PauseMenu.Visible;

		/// <summary>
		/// Gameplay step that reads zero whenever the pause menu is visible, no matter what Unity's
		/// own time scale is.
		/// </summary>
		public static float deltaTime
		{
			get
			{
				if (Paused)
				{
					return 0f;
				}
				return UnityEngine.Time.deltaTime;
			}
		}

		/// <summary>
		/// Writes days with one decimal and playtime floored to whole seconds, so 3.46 days and
		/// 125.7 s become "3.5" and "125". The dot separator comes from the en-us culture that
		/// Awake sets.
		/// </summary>
		public static void SetCrashReportTimes(float gameDays, float playTime)
		{
			string playTimeText = Mathf.FloorToInt(playTime).ToString();
			string gameDaysText = gameDays.ToString("0.0");
			CrashReportHandler.SetUserMetadata(CrashReportMetaGameDays, gameDaysText);
			CrashReportHandler.SetUserMetadata(CrashReportMetaPlayTime, playTimeText);
		}

		public static GameData Data => Instance.m_Data;

		public static TextData TextData => Instance.m_TextData;

		public static IconData IconData => Instance.m_IconData;

		/// <summary>
		/// Prefers the library carried by the current room list, and falls back to the one assigned
		/// on this object when there is no room list or the room list has none.
		/// </summary>
		public static FaceBuilderLibrary FaceBuilderLibrary
		{
			get
			{
				if (RoomList != null && RoomList.FaceLibrary != null)
				{
					return RoomList.FaceLibrary;
				}
				return Instance.m_FaceBuilderLibrary;
			}
		}

		public static GameUI UI => Instance.ui;

		public static AudioManager Audio => Instance.m_AudioManager;

		public static Director Director => Instance.m_Director;

		public static StorySettings settings => Instance.m_Settings;

		public static GameTime Time => Instance.m_Time;

		public static Ambushes Ambushes => Instance.m_Ambushes;

		public static Drones Drones => Instance._Drones;

		public static SaveGame SaveGame => Instance.m_SaveGame;

		public static GameCamera Camera => Instance.m_Camera;

		public static Analytics Analytics => Instance._Analytics;

		public static Player Player => Instance._player;

		public static MelnelinShip Ship { get; set; }

		public static RoomList RoomList => Instance._roomList;

		public static Assets Assets => Instance.m_Assets;

		public static Stats Stats => Instance._Stats;

		public static UserReportingScript Report => Instance.m_UserReporting;

		public static bool IsReportButtonVisible => Report.transform.parent.gameObject.activeSelf;

		public static string PreviousScene => State.GetToken(TokenPreviousScene);

		/// <summary>
		/// Any non-zero reporting state counts as the form being shown.
		/// </summary>
		public static bool IsReportFormShown
		{
			get
			{
				if (Instance.m_UserReporting.State != 0)
				{
					return true;
				}
				return false;
			}
		}

		public GameUI ui;

		public AudioManager m_AudioManager;

		public Director m_Director;

		public StorySettings m_Settings;

		public GameData m_Data;

		public TextData m_TextData;

		public IconData m_IconData;

		public FaceBuilderLibrary m_FaceBuilderLibrary;

		public GameTime m_Time;

		public Ambushes m_Ambushes;

		public Drones _Drones;

		public SaveGame m_SaveGame;

		public GameCamera m_Camera;

		[SerializeField]
		private Analytics _Analytics;

		public Assets m_Assets;

		public Stats _Stats;

		public UserReportingScript m_UserReporting;

		[SerializeField]
		private GithubAPI _GithubAPI;

		public TextStrings _TextStrings;

		public static Game Instance;

		public static GameObject LoadingAnimationPrefab;

		public static GameObject TapeLoadingAnimationPrefab;

		public static TextStrings Text;

		/// <summary>
		/// Passes every argument to the Director unchanged and returns its result.
		/// </summary>
		public static bool Trigger(string trigger, List<List<string>> variables = null, bool queue = false, Action onRead = null, List<List<string>> replacements = null)
		{
			return Director.Trigger(trigger, variables, queue, onRead, replacements);
		}

		private void Awake()
		{
			// Set first, so number formatting and parsing elsewhere use a dot as the decimal
			// separator.
			CultureInfo.CurrentCulture = new CultureInfo("en-us");
			// The language default runs before the duplicate check, so it also happens on a copy
			// that is about to be destroyed.
			if (TextStrings.CurrentLanguage == TextStrings.Language.UNDEFINED)
			{
				_TextStrings.SetCurrentLanguage(TextStrings.Language.English);
			}
			// A second Game, for example from a newly loaded scene, removes its whole object and
			// leaves the existing instance and all statics in place.
			if (Instance != null)
			{
				UnityEngine.Object.Destroy(base.gameObject);
				return;
			}
			Instance = this;
			Text = _TextStrings;
			TextData.Initialize();
			// Only the first setup fills the save path, so a path set earlier is kept. The folder
			// is created once if it is missing.
			if (string.IsNullOrEmpty(SavePath))
			{
				SavePath = SavePathDefault;
				Debug.Log("Default save path: " + SavePath);
				Stats.SteamInit();
				if (!Directory.Exists(SavePath))
				{
					Directory.CreateDirectory(SavePath);
				}
			}
			ui.gameObject.SetActive(value: true);
			Report.gameObject.SetActive(value: true);
			Camera.gameObject.SetActive(value: true);
			// User reports are sent through the serialized report sender.
			Report.SendUserReportCallback = _GithubAPI.SendUserReport;
			LoadingAnimationPrefab = Assets.LoadingAnimationPrefab;
			TapeLoadingAnimationPrefab = Assets.TapeLoadingAnimationPrefab;
			// When no player is assigned yet, the scene needs an object tagged Player that carries
			// a Player component; otherwise this lookup throws.
			if (Player == null)
			{
				_player = GameObject.FindGameObjectWithTag("Player").GetComponent<Player>();
				Player.InitControllable();
			}
			m_Data.Init();
			TextAsset textAsset = Resources.Load<TextAsset>("build_version");
			// Without the build_version text resource, BUILD_VERSION keeps its previous value,
			// which starts empty. The log fires only on the first load.
			if (textAsset != null)
			{
				if (string.IsNullOrEmpty(BUILD_VERSION))
				{
					Debug.Log("Build Version " + textAsset);
				}
				BUILD_VERSION = textAsset.ToString();
			}
			// Crash metadata for the build version is written once per process.
			if (!CrashReportInited)
			{
				CrashReportInited = true;
				CrashReportHandler.SetUserMetadata(CrashReportMetaBuildVersion, BUILD_VERSION);
			}
			// A fresh state is made only when none survives from earlier, and it is seeded with
			// the items of a pending story point load.
			if (State == null)
			{
				State = new SaveState();
				if (Loading.PendingStoryPointLoad != null)
				{
					foreach (string item in Loading.PendingStoryPointLoad.items)
					{
						State.inventory.Add(new Item(item, true));
					}
				}
			}
			if (Settings == null)
			{
				Settings = Melnelin.Settings.Load();
			}
			// The version stamps are rewritten on every Awake, including on a state that came from
			// an earlier load.
			State.Version = BUILD_VERSION;
			State.SaveVersion = SaveState.CurrentSaveVersion;
			Application.targetFrameRate = 30;
		}

		public Player _player { get; set; }

		public RoomList _roomList { get; set; }

		/// <summary>
		/// Playtime uses scaled delta time, so it stops counting from the frame after pause sets
		/// the time scale to zero.
		/// </summary>
		private void Update()
		{
			if (State != null)
			{
				State.Playtime += UnityEngine.Time.deltaTime;
			}
			QualitySettings.vSyncCount = (Vsync ? 1 : 0);
			Application.targetFrameRate = ((!HiFrameRate) ? 30 : 60);
			UnityEngine.Time.timeScale = ((!Paused) ? 1 : 0);
		}

		private void OnApplicationQuit()
		{
			IsApplicationQuitting = true;
		}

		/// <summary>
		/// Accepts comma or dot decimals, so "1,5" and "1.5" both give 1.5. A comma used as a
		/// thousands separator turns "1,234.5" into "1.234.5", which throws FormatException.
		/// </summary>
		public static float FloatParse(string s)
		{
			s = s.Replace(',', '.');
			return float.Parse(s, CultureInfo.InvariantCulture);
		}

		public const string WishlistLink = "https://store.steampowered.com/app/YOUR_APP_ID?utm_source=demo";

		public static void OnWishlistClicked()
		{
			Application.OpenURL("https://store.steampowered.com/app/YOUR_APP_ID?utm_source=demo");
		}
	}
}
