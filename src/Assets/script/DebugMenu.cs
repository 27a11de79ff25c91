/*
 * Runs an in-game debug overlay, drawn with Unity's immediate-mode GUI, where a tester can flip
 * global flags, change language, move game time, teleport, edit state tokens, grant items and
 * spawn prefabs. Awake builds the scene list from the build settings and the feature list. Update
 * handles hotkeys (report on F10, overlay on Ctrl+Shift+F11, GUI on Shift+F12, mouse teleport,
 * time skip) and keeps the cursor in step. OnGUI sets the fast-forward time scale every call,
 * then, only while Visible is set, scales the layout to a 1024x768 reference and draws one of
 * three tabs. Most action buttons close the overlay by clearing the static Visible flag.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using UnityEngine;
using UnityEngine.SceneManagement;

namespace Melnelin
{
public class DebugMenu : MonoBehaviour
{
	/// <summary>
	/// Drawn as the background of the full-screen layout area in OnGUI.
	/// </summary>
	public Texture2D m_UIBgrTexture;
	public static bool DEBUG_KEYS = false;
	public static bool LOCALIZATION_ENABLED = true;
	public static bool MOUSE_FORCED = false;
	public static bool REPORT_ENABLED = false;
	public static bool BUILTIN_SAVES = false;
	public static bool DEBUG_ENABLED = true;
	public static bool EVENTDEMO = false;
    /// <summary>
    /// Static, so every instance shares it; Awake resets it, Ctrl+Shift+F11 toggles it, and most
    /// action buttons clear it.
    /// </summary>
    public static bool Visible = false;

	public List<GameObject> Spawnables;
	public List<string> scenes;

	/// <summary>
	/// Captures the file name without folder or extension from a path ending in .unity, e.g.
	/// "Assets/Scenes/Town.unity" gives "Town".
	/// </summary>
	Regex sceneNameRE = new Regex(@"\/([^\/\.]+)\.unity$");
	/// <summary>
	/// Passed to jumpToPeriod by the morning, day, evening and night buttons.
	/// </summary>
	bool instantTimeJump = true;
	/// <summary>
	/// Declaration order matches the indices returned by the tab SelectionGrid, so reordering
	/// members changes which tab each button opens.
	/// </summary>
	enum Tab
	{
		General,
		Quest,
		Items
	}
	Tab currentTab;
	string[] tabNames;
	string tokenInput;
	string triggerInput;
	/// <summary>
	/// Recomputed from the current language on every draw of the General tab before it is used.
	/// </summary>
	static int langIndex = 0;
	/// <summary>
	/// Indices into the option arrays below; 0 is "None" and adds no tag.
	/// </summary>
	int itemGlow = 0;
	int itemDip = 0;
	int itemScent = 0;
	/// <summary>
	/// Each choice is appended to a prefix to build an item tag, e.g. index 1 gives "glowgreen".
	/// </summary>
	readonly string[] itemGlowOptions = { "None", "green", "purple", "blue" };
	readonly string[] itemDipOptions = { "None", "honey", "chocolate", "ketchup" };
	readonly string[] itemScentOptions = { "None", "rose", "violet", "jasmine" };

	bool steamResetAchievements = false;
	/// <summary>
	/// Last value written to Cursor.visible, so the cursor is only assigned when the wanted state
	/// changes; starts true.
	/// </summary>
	bool _mouseVisible = true;
	/// <summary>
	/// Each name forms two tokens, e.g. "Pullbot" gives "storedPullbot" and "pullbotActivated".
	/// </summary>
	readonly string[] Jumbots = { "Pullbot", "Digbot", "Drillbot", "Sortbot" };

	/// <summary>
	/// Order defines the language buttons, and the grid index is used to look up the language in
	/// this array.
	/// </summary>
	readonly TextStrings.Language[] langOptions = new TextStrings.Language[]
		{
			TextStrings.Language.English,
			TextStrings.Language.Czech,
			TextStrings.Language.Turkish,
			TextStrings.Language.German,
			TextStrings.Language.French,
			TextStrings.Language.Slovak,
			TextStrings.Language.ChineseSimplified,
			TextStrings.Language.Korean,
			TextStrings.Language.Polish,
			TextStrings.Language.PortugueseBrazil,
			TextStrings.Language.Russian,
			TextStrings.Language.Persian,
			TextStrings.Language.Spanish,
			TextStrings.Language.SpanishLatam,
			TextStrings.Language.Japanese,
			TextStrings.Language.Finnish,
			TextStrings.Language.Dutch,
			TextStrings.Language.X_TEST,
			TextStrings.Language.XXXX
		};
	/// <summary>
	/// Holds the enum names of langOptions at matching indices, used as button labels.
	/// </summary>
	string[] langOptionStrings;

	void Awake()
	{
		Visible = false;
		scenes = new List<string>();
		langOptionStrings =
			new List<TextStrings.Language>(langOptions)
				.ConvertAll(new Converter<TextStrings.Language, string>(x => x.ToString())).ToArray();

		for (int i = 0; i < SceneManager.sceneCountInBuildSettings; i++)
		{
			string path = SceneUtility.GetScenePathByBuildIndex(i);
			// Any build path containing "System" is left out of the teleport list.
			if (path.Contains("System")) continue;


			Match match = sceneNameRE.Match(path);
			// Paths that do not end in a .unity file name are skipped.
			if (match.Success)
			{
				scenes.Add(match.Groups[1].Value);
			}
		}

		// Perform setup of _features, since it can't be initialized at declaration.
		_features = new List<Feature>
		{
			new Feature
			{
				// Each entry sets either Item or Token; IsEnabled checks Token first, and Activate
				// handles both.
				Label = "Bedroll",
				Item = "bedroll",
			},
			new Feature
			{
				Label = "Speeder Call",
				Item = "scooterBeeper",
			},
			new Feature
			{
				Label = "Speeder Honk",
				Token = "honk",
			},
			new Feature
			{
				Label = "Speeder Lootbeam",
				Token = "lootBeam",
			},
			new Feature
			{
				Label = "Drones Call",
				Item = "dronePager",
			},
			new Feature
			{
				Label = "Drone Taxi",
				Token = "taxi",
			},
			new Feature
			{
				Label = "Fix Help",
				Token = "orderHelp",
			},
			new Feature
			{
				Label = "Call Supply",
				Token = "piratesHelp",
			},
		};
	}

	private void Start()
	{
		// Shows or hides the report button's parent only when the static flag disagrees with its
		// current visibility.
		if (REPORT_ENABLED != Game.IsReportButtonVisible)
		{
			Game.Report.transform.parent.gameObject.SetActive(REPORT_ENABLED);
		}
	}

	void Update()
	{
		// A new report starts on F10 only while no report is in progress.
		if (REPORT_ENABLED && Game.Report.State == UserReportingState.None && Input.GetKeyDown(KeyCode.F10))
		{
			Game.Report.CreateUserReport();
		}

		if (DEBUG_ENABLED && Input.GetKeyDown(KeyCode.F11))
		{
			// The overlay toggles only if both a Shift and a Control key are held when F11 goes
			// down.
			if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
				if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
					Visible = !Visible;
		}

		if (DEBUG_KEYS && Input.GetKeyDown(KeyCode.F12))
		{
			if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
				Game.SHOW_GUI = !Game.SHOW_GUI;
		}

		// Everything below touches game systems and is skipped until a game instance exists.
		if (Game.Instance == null) return;

		// The cursor must show whenever the report form, this overlay or the forced-mouse flag
		// needs it.
		bool isMouseVisible = Game.IsReportFormShown || Visible || MOUSE_FORCED;
		if (_mouseVisible != isMouseVisible)
		{
			_mouseVisible = isMouseVisible;
			Cursor.visible = _mouseVisible;
		}

		// Check to ensure that we don't pause the game if we're
		// submitting a report for obvious reasons.
		if (Game.IsReportFormShown) return;

		bool DEBUG_TIME_SPEED = false;
		// With the local flag false, game time scale is set to 1 on every frame while the report
		// form is closed.
		Game.Time.scale = (DEBUG_TIME_SPEED) ? 3600.0f*4.0f : 1.0f;

		// Pressing U moves the controlled player to the world point under the mouse, unless the
		// map menu is open.
		if (DEBUG_KEYS && Input.GetKeyDown(KeyCode.U) && DEBUG_KEYS)
		{
			// Skip the camera script, since we don't want the camera easing
			// movement to factor in; set manually instead.
			Game.Camera.StateCamera.gameObject.SetActive(false);

			// Set the player position to wherever the mouse is.
			if (!Game.Instance || !Game.UI.Menu.Map || !Game.UI.Menu.Map.gameObject.activeInHierarchy)
			{
				// Casting to Vector2 drops depth, so the assigned position has z of 0.
				Vector2 mousePos = (Vector2)Game.Camera.SceneCamera.ScreenToWorldPoint(Input.mousePosition);
				Game.Player.Controlled.transform.position = mousePos;
			}

			Game.Camera.StateCamera.gameObject.SetActive(true);
		}

		if (DEBUG_KEYS && Input.GetKeyDown(KeyCode.PageDown) && Input.GetKey(KeyCode.RightControl))
		{
			// Right Control plus Page Down moves game time six hours past its current value.
			Game.Time.jumpToHours(Game.Time.time + 6);
		}
			}

	void OnGUI()
	{
		// Runs on every GUI event, even while the overlay is hidden, so Time.timeScale is forced
		// back to 1 unless fast forward is held; 10 when held and neither the manual nor the space
		// camera is active.
		if (!Game.Paused)
		{
			float fastForwardScale = 1f;
			if (DEBUG_KEYS)
			{
				if (GameInput.GetButton("Debug Fast Forward") || Input.GetKey(KeyCode.LeftControl))
				{
					if (!Game.Camera.ManualCamera.Active && !Game.Camera.SpaceCamera.Active)
					{
						fastForwardScale *= 10;
					}
				}
			}

			Time.timeScale = fastForwardScale;
		}

		if (!Visible)
			return;

		GUIStyle boldLabel = new GUIStyle(GUI.skin.label);
		boldLabel.fontStyle = FontStyle.Bold;

		float referenceWidth = 1024.0f;
		float referenceHeight = 768.0f;

		float referenceAspectRatio = referenceWidth / referenceHeight;
		float deviceAspectRatio = (float)Screen.width / Screen.height;

		// Fits the reference canvas on the limiting side. At 1920x1080 the aspect 1.78 exceeds
		// 1.33, so scale is 1080/768 = 1.41; at 1280x1024 (aspect 1.25) it is 1280/1024 = 1.25.
		float scaleFactor = Screen.width / referenceWidth; // Default scale based on width
		if (deviceAspectRatio > referenceAspectRatio)
		{
			// Device is wider than reference, base scale on height
			scaleFactor = Screen.height / referenceHeight;
		}

		GUI.matrix = Matrix4x4.TRS(
			Vector3.zero,
			Quaternion.identity,
			new Vector3(scaleFactor, scaleFactor, 1.0f)
		);

		GUIStyle style = new GUIStyle();
		style.normal.background = m_UIBgrTexture;
		// Dividing by the scale makes the area fill the whole screen once the GUI matrix scales it
		// back up.
		GUILayout.BeginArea(new Rect(0, 0, Screen.width / scaleFactor, Screen.height / scaleFactor), style);

		// Tab labels are built once, on first draw, from the enum names in upper case.
		if (tabNames == null)
		{
			tabNames = Enum.GetNames(typeof(Tab));
			tabNames =
				new List<string>(tabNames).ConvertAll<string>(new Converter<string, string>(x => x.ToUpper())).ToArray();
		}

		currentTab = (Tab) GUILayout.SelectionGrid((int) currentTab, tabNames, 10);
		GUILayout.Space(20);

		switch (currentTab)
		{
			case Tab.General:
				DrawTabGeneral();
				break;
			case Tab.Quest:
				DrawTabQuest();
				break;
			case Tab.Items:
				DrawTabItems();
				break;
		}

		GUILayout.EndArea();
	}

	private void DrawTabGeneral()
	{
		GUILayout.BeginHorizontal();
		DEBUG_KEYS = GUILayout.Toggle(DEBUG_KEYS, "Debug Keys");
		BUILTIN_SAVES = GUILayout.Toggle(BUILTIN_SAVES, "Built-in saves");
		REPORT_ENABLED = GUILayout.Toggle(REPORT_ENABLED, "Reporting");
		MOUSE_FORCED = GUILayout.Toggle(MOUSE_FORCED, "Mouse Cursor");
		EVENTDEMO = GUILayout.Toggle(EVENTDEMO, "Event demo");
		// Keeps the report button in step with the Reporting toggle on every draw.
		if (REPORT_ENABLED != Game.Report.transform.parent.gameObject.activeSelf)
		{
			Game.Report.transform.parent.gameObject.SetActive(REPORT_ENABLED);
		}

		GUILayout.EndHorizontal();

		if (LOCALIZATION_ENABLED)
		{
			GUILayout.BeginHorizontal();
			GUILayout.Label("Language: ");
			// IndexOf gives -1 when the current language is not listed; then no button is selected
			// and any click switches language.
			langIndex = Array.IndexOf(langOptions, TextStrings.CurrentLanguage);
			int selectedLang = GUILayout.SelectionGrid(langIndex, langOptionStrings, 10);
			if (selectedLang != langIndex)
			{
				TextStrings.Instance.SetCurrentLanguage(langOptions[selectedLang]);
			}

			GUILayout.EndHorizontal();
		}

		GUILayout.BeginHorizontal();
		GUILayout.Label("Time: " + Game.Time.time.ToString() + " Daytime: " + Game.Time.hours.ToString());
		instantTimeJump = GUILayout.Toggle(instantTimeJump, "Instant jump");
		if (Game.State != null)
		{
			GUILayout.Label("World Seed");
			// The field is refilled from the state each draw, so text that is not an integer is
			// dropped and the seed stays unchanged.
			if (int.TryParse(GUILayout.TextField(Game.State.WorldSeed.ToString()), out int worldSeed))
				Game.State.WorldSeed = worldSeed;
		}

		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		if (GUILayout.Button("morning"))
		{
			Game.Time.jumpToPeriod(GameTime.Period.MORNING, 1.0f, instantTimeJump);
			Visible = false;
		}

		if (GUILayout.Button("day"))
		{
			Game.Time.jumpToPeriod(GameTime.Period.DAY, 1.0f, instantTimeJump);
			Visible = false;
		}

		if (GUILayout.Button("evening"))
		{
			Game.Time.jumpToPeriod(GameTime.Period.EVENING, 1.0f, instantTimeJump);
			Visible = false;
		}

		if (GUILayout.Button("night"))
		{
			Game.Time.jumpToPeriod(GameTime.Period.NIGHT, 1.0f, instantTimeJump);
			Visible = false;
		}

		// Adds 24 hours without closing the overlay, unlike the period buttons.
		if (GUILayout.Button("+1 DAY"))
		{
			Game.Time.addTime(24);
		}

		GUILayout.EndHorizontal();

		GUILayout.Space(20);

		// Radar teleport buttons appear only when there is a current room with a grid.
		if (Game.CurrentRoom && Game.CurrentRoom.Grid)
		{
			GUILayout.Space(20);
			GUILayout.Label("Radar Teleport:");
			GUILayout.BeginHorizontal();
			for (int ri = 0; ri < Game.CurrentRoom.RadarPoints.Count; ri++)
			{
				RadarPoint rp = Game.CurrentRoom.RadarPoints[ri];
				if (rp == null) continue;

				Location loc = rp.GetComponentInParent<Location>();
				if (GUILayout.Button(loc != null ? loc.name : rp.name))
				{
					Game.Player.Controlled.transform.position = rp.transform.position;
					Visible = false;
				}

				// Starts a new row after indices 5, 11, 17 and so on; null points still count, so
				// a row can hold fewer buttons.
				if (ri % 6 == 5)
				{
					GUILayout.EndHorizontal();
					GUILayout.BeginHorizontal();
				}
			}

			GUILayout.EndHorizontal();
		}

		GUILayout.Space(20);
		GUILayout.Label("Scene Teleport:");
		GUILayout.BeginHorizontal();
		for (int i = 0; i < scenes.Count; i++)
		{
			if (GUILayout.Button(scenes[i]))
			{
				string scene = scenes[i];
				string map = null;
				// An entry of the form "scene/map" is split into scene and map; otherwise map
				// stays null.
				if (scenes[i].Contains("/"))
				{
					scene = scenes[i].Split(new char[] {'/'})[0];
					map = scenes[i].Split(new char[] {'/'})[1];
				}

				Visible = false;
				Loading.LoadRemote(scene, map);
			}

			if (i % 6 == 5)
			{
				GUILayout.EndHorizontal();
				GUILayout.BeginHorizontal();
			}
		}

		GUILayout.EndHorizontal();
	}

	private void DrawTabQuest()
	{
		GUILayout.BeginHorizontal();
		GUILayout.Label("Active sequence: " +
		                ((Game.Director.currentSequence != null) ? Game.Director.currentSequence.name : "--"));
		GUILayout.Label("Active quest: " +
		                ((Game.Director.CurrentQuest != null) ? Game.Director.CurrentQuest.name : "--"));
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		UIData.AllData = GUILayout.Toggle(UIData.AllData, "All Data");
		UIMap.AllExplored = GUILayout.Toggle(UIMap.AllExplored, "All Explored");
		steamResetAchievements = GUILayout.Toggle(steamResetAchievements, "Reset Achievements");
		if (GUILayout.Button("Reset Steam Stats"))
		{
			Game.Stats.ResetSteamStats(steamResetAchievements);
		}
		
		GUILayout.EndHorizontal();

		int count = 0;

		GUILayout.Space(20);
		GUILayout.BeginHorizontal();
		GUILayout.Label("AMBUSH: ");
		if (GUILayout.Button("ORDER"))
		{
			// Both daily-fix buttons set the count to one below OrderDailyLimit; this one then
			// calls AddFix and closes the overlay, while "< QUEUE" only changes the count.
			Game.State.DailyFixCount = Game.Ambushes.OrderDailyLimit - 1;
			Game.Ambushes.AddFix(true, true);
			Visible = false;
		}

		if (GUILayout.Button("< QUEUE"))
		{
			Game.State.DailyFixCount = Game.Ambushes.OrderDailyLimit - 1;
		}

		if (GUILayout.Button("PIRATES"))
		{
			// Same pattern for pirates, using the daily loot count and PirateDailyLimit.
			Game.State.DailyLootCount = Game.Ambushes.PirateDailyLimit - 1;
			Game.Ambushes.AddLoot(true);
			Visible = false;
		}

		if (GUILayout.Button("< QUEUE"))
		{
			Game.State.DailyLootCount = Game.Ambushes.PirateDailyLimit - 1;
		}

		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUILayout.Label("Trigger: ");
		triggerInput = GUILayout.TextField(triggerInput);
		if (GUILayout.Button("TRIGGER"))
		{
			Visible = false;
			Game.Trigger(triggerInput);
		}

		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUILayout.Label("TOKENS: ");
		tokenInput = GUILayout.TextField(tokenInput);
		if (GUILayout.Button("SET"))
		{
			// The word "localize" turns the language selector on instead of being stored as a
			// token.
			if (tokenInput == "localize")
			{
				LOCALIZATION_ENABLED = true;
			}
			else
			{
				// "a=b" sets token a to b, and anything after a second '=' is ignored; input with
				// no '=' sets the token to "1".
				string[] parts = tokenInput.Split('=');
				if (parts.Length > 1)
				{
					Game.State.SetToken(parts[0], parts[1]);
				}
				else
				{
					Game.State.SetToken(tokenInput, "1");
				}
			}
		}

		if (GUILayout.Button("DATA"))
		{
			Game.State.AddData(tokenInput);
		}

		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		count = 0;
		foreach (string token in Game.State.tokens.Keys)
		{
			string label = token;
			string value = Game.State.tokens[token];
			// A value of "1" is shown as the bare name; any other value is shown in brackets.
			if (value != "1")
			{
				label = token + "[" + value + "]";
			}

			if (GUILayout.Button(label))
			{
				tokenInput = token;
				// Clicking clears the token and copies its name into the input; the loop then
				// stops because the collection it walks has just changed.
				Game.State.SetToken(token, null);
				break;
			}

			count++;
			// Starts a new row after every sixth button.
			if (count % 6 == 0)
			{
				GUILayout.EndHorizontal();
				GUILayout.BeginHorizontal();
			}
		}

		GUILayout.EndHorizontal();

		SaveState.TokenStore localStore = Game.State.GetLocalStore();
		if (localStore != null)
		{
			GUILayout.Label("LOCAL: ");
			GUILayout.BeginHorizontal();
			count = 0;
			foreach (string token in localStore.Keys)
			{
				// Local tokens are listed and cleared with a "_" prefix, but the input receives
				// the bare name.
				if (GUILayout.Button("_" + token))
				{
					tokenInput = token;
					Game.State.SetToken("_" + token, null);
					break;
				}

				count++;
				if (count % 6 == 0)
				{
					GUILayout.EndHorizontal();
					GUILayout.BeginHorizontal();
				}
			}

			GUILayout.EndHorizontal();
		}
	}

	#region ItemTestTab

	private class Feature
	{
		public string Label;
		public string Token;
		public string Item;

		/// <summary>
		/// True while the feature is not yet granted; a set Token decides alone, and an entry with
		/// neither field is never enabled.
		/// </summary>
		public bool IsEnabled()
		{
			if (!string.IsNullOrEmpty(Token))
			{
				return !Game.State.HasToken(Token);
			}
			else if (!string.IsNullOrEmpty(Item))
			{
				return !Game.Player.HasItem(Item);
			}

			return false;
		}

		/// <summary>
		/// When both fields are set both are granted; the item is added only if the player lacks
		/// it, but the token is set on every call.
		/// </summary>
		public void Activate()
		{
			if (!string.IsNullOrEmpty(Token))
			{
				Game.State.SetToken(Token);
			}

			if (!string.IsNullOrEmpty(Item))
			{
				if (!Game.Player.HasItem(Item))
				{
					Game.Player.AddItem(Item, false);
				}
			}
		}
	}

	List<Feature> _features;

	private void DrawTabItems()
	{
		GUILayout.Label("ITEM: ");

		DEBUG_KEYS = GUILayout.Toggle(DEBUG_KEYS, "Debug Keys");
		GUILayout.BeginHorizontal();
		GUILayout.Label("Glow: ");
		itemGlow = GUILayout.SelectionGrid(itemGlow, itemGlowOptions, 10);
		GUILayout.Label("Dip: ");
		itemDip = GUILayout.SelectionGrid(itemDip, itemDipOptions, 10);
		GUILayout.EndHorizontal();
		GUILayout.BeginHorizontal();
		GUILayout.Label("Scent: ");
		itemScent = GUILayout.SelectionGrid(itemScent, itemScentOptions, 10);
		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		// Item ids are rebuilt from game data and sorted on every draw.
		List<string> itemIDs = Game.Data.Data.Items.ConvertAll<string>(new Converter<GameData.Item, string>(x => x.id));
		itemIDs.Sort();
		for (int i = 0; i < itemIDs.Count; i++)
		{
			string id = itemIDs[i];
			// Fixed 80-wide buttons, with the id repeated as tooltip.
			if (GUILayout.Button(new GUIContent(id, id), GUILayout.Width(80)))
			{
				Item item = Game.Player.AddItem(id, false);
				if (itemGlow > 0)
				{
					item.tags.Add("glow" + itemGlowOptions[itemGlow]);
				}

				if (itemDip > 0)
				{
					item.tags.Add("dip" + itemDipOptions[itemDip]);
				}

				if (itemScent > 0)
				{
					item.tags.Add("scent" + itemScentOptions[itemScent]);
				}
			}

			// Breaks after indices 10, 22, 34 and so on, so the first row holds 11 buttons and
			// later rows 12.
			if (i % 12 == 10)
			{
				GUILayout.EndHorizontal();
				GUILayout.BeginHorizontal();
			}
		}

		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUILayout.Label("Item bulk: ");
		if (GUILayout.Button("ADD ALL"))
		{
			for (int i = 0; i < itemIDs.Count; i++)
			{
				string id = itemIDs[i];
				Item item = Game.Player.AddItem(id, false);
				// Each selected tag is added independently with about a 70 percent chance per
				// item.
				if (itemGlow > 0 && UnityEngine.Random.value > 0.3f)
				{
					item.tags.Add("glow" + itemGlowOptions[itemGlow]);
				}

				if (itemDip > 0 && UnityEngine.Random.value > 0.3f)
				{
					item.tags.Add("dip" + itemDipOptions[itemDip]);
				}

				if (itemScent > 0 && UnityEngine.Random.value > 0.3f)
				{
					item.tags.Add("scent" + itemScentOptions[itemScent]);
				}
			}
		}

		GUILayout.EndHorizontal();
		GUILayout.Space(20);

		/**
		 * Feature Testing buttons
		 */
		GUILayout.BeginHorizontal();
		GUILayout.Label("Features: ");
		if (GUILayout.Button("ALL"))
		{
			// Activates every feature whether or not its button is currently enabled.
			for (int i = 0; i < _features.Count; i++)
			{
				_features[i].Activate();
			}
		}

		for (int i = 0; i < _features.Count; i++)
		{
			Feature feature = _features[i];
			// Greys out features already granted; GUI.enabled is reset afterwards so later
			// controls stay usable.
			GUI.enabled = feature.IsEnabled();
			if (GUILayout.Button(feature.Label))
			{
				feature.Activate();
			}

			GUI.enabled = true;
		}

		GUILayout.EndHorizontal();

		GUILayout.BeginHorizontal();
		GUILayout.Label("Jumbots: ");
		for (int i = 0; i < Jumbots.Length; i++)
		{
			string robot = Jumbots[i];
			string token = robot.ToLowerInvariant() + "Activated";
			// A robot's button is disabled once its activated token exists.
			GUI.enabled = !Game.State.HasToken(token);
			if (GUILayout.Button(robot))
			{
				Game.State.SetToken("stored" + robot);
				Game.State.SetToken(token);
			}

			GUI.enabled = true;
		}

		GUILayout.EndHorizontal();

		GUILayout.Space(20);

		GUILayout.BeginHorizontal();
		GUILayout.Label("SPAWN: ");
		itemIDs.Sort();
		for (int i = 0; i < Spawnables.Count; i++)
		{
			if (GUILayout.Button(Spawnables[i].name))
			{
				// The object returned by Utils.duplicate for the chosen spawnable, given the
				// current room's transform, is moved to the player's position.
				GameObject
					go = Utils.duplicate(Spawnables[i], Game.CurrentRoom.transform,
						false);
				go.transform.position = Game.Player.transform.position;
				Visible = false;
			}

			if (i % 6 == 5)
			{
				GUILayout.EndHorizontal();
				GUILayout.BeginHorizontal();
			}
		}

		GUILayout.EndHorizontal();
	}

	#endregion
}
}
