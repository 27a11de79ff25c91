/*
 * Wraps Rewired player 0 as the game's single input source and exposes static helpers for axes,
 * buttons, repeat-on-hold navigation and vibration. Each frame it works out whether the gamepad or
 * the keyboard and mouse was used most recently. That choice drives the hardware cursor, the
 * gamepad cursor map, vibration and which bindings are shown to the player. Saved keyboard, mouse
 * and gamepad maps are loaded from Game.Settings once settings exist, and the gamepad map is
 * loaded again when a controller connects. Prompt text is built from a binding lookup on the
 * active family, then a sprite table, then either the raw element name or a drawn keycap.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Rewired;
using Rewired.Components;
using Rewired.Integration.UnityUI;
using UnityEngine.SceneManagement;

namespace Melnelin
{
    public class GameInput : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; every static accessor goes through it, so none can be called before an
        /// instance has woken.
        /// </summary>
        public static GameInput Instance;

        /// <summary>
        /// Timing for GetAxisRepeating, in unscaled seconds. The first repeat comes after 0.3,
        /// later repeats a little over 0.2 apart, and the axis must pass 0.5 in magnitude to count
        /// as held.
        /// </summary>
        const float AxisRepeatingDelay = 0.3f;
        const float AxisRepeatingFrequency = 0.2f;
        const float AxisRepeatingDeadzone = 0.5f;

        public EventSystem eventSystem;
        public RewiredStandaloneInputModule inputModule;

        /// <summary>
        /// Written only in Update, so the value read by other code reflects the latest frame that
        /// has run.
        /// </summary>
        private static bool _IsUsingGamepad;

        /// <summary>
        /// These strings are passed straight to Rewired as action names, so each must match an
        /// action defined in the Rewired configuration.
        /// </summary>
        public const string MoveHorizontal = "Move Horizontal";
        public const string MoveVertical = "Move Vertical";
        public const string LookHorizontal = "Look Horizontal";
        public const string LookVertical = "Look Vertical";
        public const string Action = "Action";
        public const string Run = "Run";
        public const string Cancel = "Cancel";
        public const string Inventory = "Inventory";
        public const string Map = "Map";
        public const string Honk = "Honk";
        public const string Supply = "Supply";
        public const string Repair = "Repair";

        public const string UIHorizontal = "UIHorizontal";
        public const string UIVertical = "UIVertical";
        public const string UIVerticalSecondary = "UIVerticalSecondary";
        public const string UISubmit = "UISubmit";
        public const string UICancel = "UICancel";
        public const string CursorClick = "CursorClick";
        public const string UIScreenClose = "UI Screen Close";
        public const string UIScroll = "UI Scroll";
        public const string SaveTapeDrop = "SaveTapeDrop";
        public const string TabPrevious = "TabPrevious";
        public const string TabNext = "TabNext";
        public const string Pause = "Pause";
        public const string Menu = "Menu";
        public const string QuitDream = "QuitDream";
        public const string ZoomMap = "ZoomMap";
        public const string CallDrones = "CallDrones";
        public const string UseEquip = "UseEquip";
        public const string CallSpeeder = "CallSpeeder";
        public const string ResetDefaults = "ResetDefaults";

        public const string SpaceCam = "SpaceCam";
        public const string SpaceCamZoom = "SpaceCamZoom";
        public const string SpaceCamZoomIn = "SpaceCamZoomIn";
        public const string SpaceCamZoomOut = "SpaceCamZoomOut";

        public const string DebugCamHorizontal = "Debug Cam Horizontal";
        public const string DebugCamVertical = "Debug Cam Vertical";
        public const string DebugCamZoom = "Debug Cam Zoom";
        public const string DebugCamToggle = "Debug Cam Toggle";
        public const string DebugFastForward = "Debug Fast Forward";

        public Rewired.Player rewiredPlayer;
        public PlayerMouse PlayerMouse;

        public TMP_SpriteAsset InputSpriteAsset;
        /// <summary>
        /// Maps a gamepad template element id, a KeyCode or a Rewired element name to prompt sprite
        /// names; the indices into InputSpriteAsset are filled in by Awake.
        /// </summary>
        private List<InputSymbol> symbols;

        private bool _controlsApplied;

        /// <summary>
        /// Holds the previous frame's IsUsingGamepad, so Update can spot the frame where an in-use
        /// gamepad disappears.
        /// </summary>
        private bool _gamepadWasConnectedAndActive;
        private float _lastGamepadDisconnectTime;

        /// <summary>
        /// Auto is resolved by FetchAEM into one of the other two from IsUsingGamepad at call time.
        /// </summary>
        public enum ControllerFamily
        {
            Auto,
            KeyboardMouse,
            Gamepad,
        }

        /// <summary>Set when the last controller update occured was for a gamepad controller, or if a gamepad controller has just become active</summary>
        public static bool IsUsingGamepad { get { return _IsUsingGamepad; } }

        public string DebugButtonDown { get; set; }
        public string DebugAxis { get; set; }
        public float DebugAxisValue { get; set; }

        /// <summary>
        /// NegativeInfinity means no recent disconnect, which keeps
        /// HasActiveGamepadJustDisconnected false.
        /// </summary>
        public float LastGamepadDisconnectTimeInst { get { return _lastGamepadDisconnectTime; } }

        public GameInput()
        {
            _lastGamepadDisconnectTime = float.NegativeInfinity;

            // Only names and ids are known here; the sprite indices stay -1 until Awake calls
            // FetchIds. Lookups use List.Find, which returns the first matching row, so row order
            // decides which row wins when two match.
            List<InputSymbol> symbols = new List<InputSymbol>();

            // gamepad
            symbols.Add(new InputSymbol("PS4_Cross", "360_A", 4));
            symbols.Add(new InputSymbol("PS4_Circle", "360_B", 5));
            symbols.Add(new InputSymbol("PS4_Square", "360_X", 7));
            symbols.Add(new InputSymbol("PS4_Triangle", "360_Y", 8));
            symbols.Add(new InputSymbol("PS4_L1", "360_LB", 10));
            symbols.Add(new InputSymbol("PS4_L2", "360_LT", 11));
            symbols.Add(new InputSymbol("PS4_L3", "360_Left_Stick", 17));
            symbols.Add(new InputSymbol("PS4_R1", "360_RB", 12));
            symbols.Add(new InputSymbol("PS4_R2", "360_RT", 13));
            symbols.Add(new InputSymbol("PS4_Right_Stick", "360_Right_Stick", 18));
            symbols.Add(new InputSymbol("PS4_Right_Stick", "360_Right_Stick", 3));
            symbols.Add(new InputSymbol("PS4_Dpad_Up", "360_Dpad_Up", 19));
            symbols.Add(new InputSymbol("PS4_Dpad_Down", "360_Dpad_Down", 21));
            symbols.Add(new InputSymbol("PS4_Dpad_Left", "360_Dpad_Left", 22));
            symbols.Add(new InputSymbol("PS4_Dpad_Right", "360_Dpad_Right", 20));
            symbols.Add(new InputSymbol("PS4_Touch_Pad", "360_Back", 14));
            symbols.Add(new InputSymbol("PS4_Options", "360_Start_Alt", 15));

            // mouse
            symbols.Add(new InputSymbol("", "", -1, KeyCode.Mouse0, "Mouse_Button_Left", "Left Mouse Button"));
            // Mouse rows carry no gamepad element id and match through their last argument.
            // GetInputDisplayName compares it with the binding's Rewired element identifier name.
            symbols.Add(new InputSymbol("", "", -1, KeyCode.Mouse1, "Mouse_Button_Right", "Right Mouse Button"));
            symbols.Add(new InputSymbol("", "", -1, KeyCode.Mouse2, "Mouse_Button_Middle", "Mouse Wheel"));
            symbols.Add(new InputSymbol("", "", -1, KeyCode.Mouse3, "Mouse_Button_Middle", "Mouse Wheel Down"));
            symbols.Add(new InputSymbol("", "", -1, KeyCode.Mouse4, "Mouse_Button_Middle", "Mouse Wheel Up"));
            symbols.Add(new InputSymbol("", "", -1, KeyCode.Mouse5, "Mouse_Button_Middle", "Mouse Button 3"));

            // keyboard
            symbols.Add(new InputSymbol("", "", -1, KeyCode.Space, "Keyboard_Space"));

            // The keyboard row has no element name, so it matches only when the binding's key code
            // is KeyCode.Space.
            this.symbols = symbols;
        }

        /// <summary>
        /// One row of the prompt table. The gamepad fields are for controller bindings and the key
        /// fields for keyboard or mouse bindings; a sprite id of -1 means no sprite.
        /// </summary>
        class InputSymbol
        {
            public int gamepadInputElement = -1;
            public KeyCode keyInput;
            public string elementId;

            public string spriteNameXbox;
            public string spriteNamePS4;
            public string spriteNameKey;

            public int spriteIdXbox = -1;
            public int spriteIdPS4 = -1;
            public int spriteIdMouse = -1;
            public int spriteIdKey = -1;

            public InputSymbol(string spriteNamePS4, string spriteNameXbox, int gamepadInputElement = -1, KeyCode keyInput = KeyCode.None, string spriteNameKey = null, string elementId = null)
            {
                this.gamepadInputElement = gamepadInputElement;
                this.spriteNamePS4 = spriteNamePS4;
                this.spriteNameXbox = spriteNameXbox;
                this.spriteNameKey = spriteNameKey;
                this.keyInput = keyInput;
                this.elementId = elementId;
            }

            /// <summary>
            /// Resolves only the names that are set. An empty or null name leaves its id at -1, so
            /// GetSpriteFromInputSymbol returns null for it.
            /// </summary>
            public void FetchIds(TMP_SpriteAsset spriteAsset)
            {
                if (string.IsNullOrEmpty(this.spriteNameXbox) == false)
                {
                    this.spriteIdXbox = spriteAsset.GetSpriteIndexFromName(this.spriteNameXbox);
                }
                if (string.IsNullOrEmpty(this.spriteNamePS4) == false)
                {
                    this.spriteIdPS4 = spriteAsset.GetSpriteIndexFromName(this.spriteNamePS4);
                }
                if (string.IsNullOrEmpty(this.spriteNameKey) == false)
                {
                    this.spriteIdKey = spriteAsset.GetSpriteIndexFromName(this.spriteNameKey);
                }
            }
        }

        /// <summary>
        /// The sprite ids must be resolved before any prompt is built, because
        /// GetSpriteFromInputSymbol reads only the ids and never the names.
        /// </summary>
        private void Awake()
        {
            Instance = this;

            this.rewiredPlayer = ReInput.players.GetPlayer(0);

            for (int i = 0; i < this.symbols.Count; i++)
            {
                this.symbols[i].FetchIds(this.InputSpriteAsset);
            }

            // This does nothing while Game.Settings is null; Start calls it again, and the
            // _controlsApplied flag stops a second load once one has succeeded.
            TryLoadControls();

            // Unsubscribed in OnDestroy, so a destroyed instance no longer reloads gamepad maps.
            ReInput.ControllerConnectedEvent += OnControllerConnected;
        }

        private void Start()
        {
            TryLoadControls();
        }

        private void OnDestroy()
        {
            ReInput.ControllerConnectedEvent -= OnControllerConnected;
        }

        private void Update()
        {
            // This is a workaround for the cursor controls that comes down due to having to use rewired game cursor:
            // we need to use hardware positioning when the mouse is being used, otherwise:
            // when using a joystick the mouse y-position gets randomly reset to the centre of the screen. :(

            string scene = SceneManager.GetActiveScene().name;
            // Menu and splash scenes keep the gamepad cursor map on even when the keyboard or
            // mouse was used last.
            bool isOnMenu = scene.Equals(Loading.Menu, StringComparison.OrdinalIgnoreCase) || scene.Equals(Loading.Splash, StringComparison.OrdinalIgnoreCase);

            // Only the first joystick, keyboard and mouse assigned to the player are checked; a
            // missing one keeps its time at 0.
            Controller gamepad = Instance.rewiredPlayer.controllers.GetController(ControllerType.Joystick, 0);
            Controller keyboard = Instance.rewiredPlayer.controllers.GetController(ControllerType.Keyboard, 0);
            Controller mouse = Instance.rewiredPlayer.controllers.GetController(ControllerType.Mouse, 0);

            double tGamePad = 0d;
            double tKeyboard = 0d;
            double tMouse = 0d;

            if (mouse != null)
            {
                tMouse = mouse.GetLastTimeAnyButtonPressed();
            }
            if (keyboard != null)
            {
                tKeyboard = keyboard.GetLastTimeAnyButtonPressed();
            }
            if (gamepad != null)
            {
                tGamePad = gamepad.GetLastTimeAnyButtonPressed();
            }

            bool gamepadIsConnected = gamepad != null;
            bool wasUsingGamepad = IsUsingGamepad;

            // The comparison is strict, so a tie with either the keyboard or the mouse counts as
            // not using the gamepad.
            bool IsUsingGamepadNow = tGamePad > tKeyboard && tGamePad > tMouse; // joystick has been the most recent device used

            if (tGamePad == 0 && tMouse == 0 && tKeyboard == 0) // we have no information, so use the one we are
            {
                IsUsingGamepadNow = wasUsingGamepad;
            }

            // A gamepad that is not connected never counts as in use, even if it was the last
            // device pressed before it was unplugged.
            _IsUsingGamepad = gamepadIsConnected && IsUsingGamepadNow;

            // timer for end of gamepad being disconnected
            // (but only when gamepad was being used)
            if (_gamepadWasConnectedAndActive && !gamepadIsConnected)
            {
                // In the frame the active gamepad vanishes, IsUsingGamepad is already false, so
                // the branch below does not clear this time. HasActiveGamepadJustDisconnected then
                // stays true for 0.5 seconds.
                _lastGamepadDisconnectTime = Time.unscaledTime;
            }

            // reset gamepad disconnect timer when using gamepad
            if (IsUsingGamepad)
            {
                // Any frame with the gamepad in use clears a pending disconnect time.
                _gamepadWasConnectedAndActive = true;
                _lastGamepadDisconnectTime = float.NegativeInfinity;
            }
            else
            {
                _gamepadWasConnectedAndActive = false;
            }

            // The hardware pointer position is used whenever the keyboard or mouse is the active
            // family.
            Instance.PlayerMouse.useHardwarePointerPosition = !IsUsingGamepad;

            if (gamepadIsConnected)
            {
                // Looks up the joystick map in category "GamepadCursorInput", layout "Default"; if
                // that map is missing, cursor handling is skipped.
                ControllerMap mapCursor = Instance.rewiredPlayer.controllers.maps.GetMap(ControllerType.Joystick, 0, "GamepadCursorInput", "Default");

                if (mapCursor != null)
                {
                    bool cursorMapEnabled = IsUsingGamepad || isOnMenu;

                    // The enabled flag is written only when it changes, not every frame.
                    if (mapCursor.enabled != cursorMapEnabled)
                    {
                        mapCursor.enabled = cursorMapEnabled;
                    }

                }
            }
        }

        /// <summary>
        /// Reads the integer setting on each access and turns it into a multiplier with
        /// MapSensitivitySetting.
        /// </summary>
        public float CursorSensitivity
        {
            get
            {
                int setting = Game.Settings.GetSettingInt(Settings.Id.CursorSensitivity);
                return MapSensitivitySetting(setting);
            }
        }

        public float ScrollSensitivity
        {
            get
            {
                int setting = Game.Settings.GetSettingInt(Settings.Id.ScrollSensitivity);
                return MapSensitivitySetting(setting);
            }
        }

        /// <summary>
        /// The response is exponential: 10 raised to setting/10. For example 0 gives 1, 10 gives
        /// 10, -10 gives 0.1 and 5 gives about 3.16, so each step of 10 scales by ten.
        /// </summary>
        private float MapSensitivitySetting(int sensitivity)
        {
            float map = sensitivity / 10f;

            return Mathf.Pow(10f, map);
        }

        /// <summary>
        /// Runs on every connection and is not guarded by _controlsApplied, so the saved gamepad
        /// map is added again each time.
        /// </summary>
        void OnControllerConnected(ControllerStatusChangedEventArgs args)
        {
            Debug.Log("A controller was connected! Name = " + args.name + " Id = " + args.controllerId + " Type = " + args.controllerType);

            TryLoadGamepadControls();
        }

        /// <summary>
        /// The flag is set only after settings exist, so an early call with no settings still lets
        /// a later call load the maps.
        /// </summary>
        public void TryLoadControls()
        {
            if (this._controlsApplied == true || Game.Settings == null)
                return;

            this._controlsApplied = true;
            LoadControlsFromSettings();
        }

        /// <summary>
        /// Empty or null data is logged and skipped, which leaves that controller type on whatever
        /// maps it already has.
        /// </summary>
        public static void LoadInputSetting(string data, ControllerType controller)
        {
            if (string.IsNullOrEmpty(data))
            {
                Debug.Log(string.Format("No map data for {0}", controller));
                return;
            }
            ReInput.players.GetPlayer(0).controllers.maps.AddMapFromJson(controller, 0, data);
            Debug.Log(string.Format("Loaded map for {0}", controller));
        }

        /// <summary>
        /// Keyboard and mouse maps are loaded here only. Gamepad maps are also reloaded on
        /// controller connection through TryLoadGamepadControls.
        /// </summary>
        private void LoadControlsFromSettings()
        {
            LoadInputSetting(Game.Settings.KeyboardMapJson, ControllerType.Keyboard);
            LoadInputSetting(Game.Settings.MouseMapJson, ControllerType.Mouse);
            TryLoadGamepadControls();
        }

        public void TryLoadGamepadControls()
        {
            if (Game.Settings == null)
                return;

            LoadInputSetting(Game.Settings.GamepadMapJson, ControllerType.Joystick);
        }

        /// <summary>
        /// Clamping keeps diagonals at unit length: an input of (1, 1) becomes about (0.707,
        /// 0.707), while (0.3, 0.4) is unchanged.
        /// </summary>
        public static Vector2 GetMovement()
        {
            return Vector2.ClampMagnitude(new Vector2(GetAxis(MoveHorizontal), GetAxis(MoveVertical)), 1f);
        }

        /// <summary>
        /// The raw scroll axis is multiplied by the ScrollSensitivity setting mapping, for example
        /// 10 times at a setting of 10.
        /// </summary>
        public static float GetScroll()
        {
            return GetAxis(UIScroll) * GameInput.Instance.ScrollSensitivity;
        }

        public static float GetAxis(string actionName)
        {
            return Instance.rewiredPlayer.GetAxis(actionName);
        }

        public static bool GetButtonDown(string actionName)
        {
            return Instance.rewiredPlayer.GetButtonDown(actionName);
        }

        public static bool GetButtonRepeating(string actionName)
        {
            return Instance.rewiredPlayer.GetButtonRepeating(actionName);
        }

        /// <summary>
        /// Returns true once when the axis first passes 0.5 in the given direction, then repeats
        /// while it is held. Example starting at t = 10: 10.0 returns true and sets timer to 10;
        /// 10.2 and 10.45 return false; 10.51 is past 0.5, so it returns true and sets timer to
        /// 10.21; the next true comes after 10.71. The caller keeps one timer per direction, with 0
        /// meaning not held.
        /// </summary>
        public static bool GetAxisRepeating(string axisName, bool positive, ref float timer)
        {
            float axis = GetAxis(axisName);
            // && binds tighter than ||, so this reads as (positive and axis > 0.5) or (negative
            // and axis < -0.5).
            bool axisMatches = positive && axis > AxisRepeatingDeadzone || !positive && axis < -AxisRepeatingDeadzone;
            float time = Time.unscaledTime;

            if (axisMatches)
            {
                if (timer == 0)
                {
                    // axis was just pressed
                    timer = time;
                    return true;
                }
                else
                {
                    // check for repeating
                    float delta = time - timer;

                    if (delta < AxisRepeatingDelay)
                    {
                        // not yet past initial delay
                        return false;
                    }
                    else if (delta > AxisRepeatingDelay + AxisRepeatingFrequency)
                    {
                        // Moving the timer so it sits 0.3 behind now means the next repeat needs
                        // just over 0.2 more seconds, not the full initial delay.
                        timer = time - AxisRepeatingDelay;
                        return true;
                    }

                    return false;
                }
            }
            else
            {
                // axis not pressed
                // reset repeating timer
                if (Mathf.Abs(axis) < AxisRepeatingDeadzone)
                {
                    // The timer is cleared only when the axis is back inside the deadzone; pushing
                    // hard the other way keeps it running.
                    timer = 0;
                }
            }

            return false;
        }

        public static bool GetButtonUp(string actionName)
        {
            return Instance.rewiredPlayer.GetButtonUp(actionName);
        }

        public static bool GetButton(string actionName)
        {
            return Instance.rewiredPlayer.GetButton(actionName);
        }

        /// <summary>
        /// Vibrates only when the Vibration setting is on and the gamepad is the active family;
        /// motor index 0 is used.
        /// </summary>
        public static void Vibrate(float level, float duration)
        {
            if (Game.Settings.GetSettingBool(Settings.Id.Vibration) && IsUsingGamepad)
            {
                Instance.rewiredPlayer.SetVibration(0, level, duration);
            }
        }

        public static EventSystem EventSystem { get { return Instance.eventSystem; } }

        /// <summary>
        /// True for half a second of unscaled time after Update saw an in-use gamepad disappear.
        /// </summary>
        public static bool HasActiveGamepadJustDisconnected
        {
            get
            {
                return Time.unscaledTime - Instance.LastGamepadDisconnectTimeInst < 0.5f;
            }
        }

        /// <summary>
        /// Falls back to Keyboard when Rewired reports no last active controller.
        /// </summary>
        public static ControllerType LastActiveControllerType
        {
            get
            {
                Controller controller = Instance.rewiredPlayer.controllers.GetLastActiveController();

                if (controller == null)
                {
                    return ControllerType.Keyboard;
                }
                else
                {
                    return controller.type;
                }
            }
        }

        /// <summary>
        /// A PS4 pad is picked by its controller name containing "Dual"; any other connected
        /// joystick counts as Xbox-style for prompt sprites.
        /// </summary>
        public static bool IsUsingPS4GamePad
        {
            get
            {
                Controller gamepad = Instance.rewiredPlayer.controllers.GetController(ControllerType.Joystick, 0);

                if (gamepad != null && gamepad.name.Contains("Dual"))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Builds prompt text for an action. It looks up the binding for the chosen family, records
        /// it in row if one is given, and returns a TMP sprite tag when the table has a sprite.
        /// Otherwise it returns the raw element name for a gamepad or a drawn keycap for a key. It
        /// returns null when nothing is bound and an empty string when the gamepad binding cannot
        /// be resolved to a template.
        /// </summary>
        public string GetInputDisplayName(string input, AxisRange actionRange = AxisRange.Full, ControllerFamily controllerFamily = ControllerFamily.Auto, UIInputItem.InputRow row = null)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }

            // The pseudo-action "movement" expands to one combined prompt for the gamepad or to
            // four key prompts for the keyboard.
            if (input.Equals("movement", System.StringComparison.OrdinalIgnoreCase))
            {
                if (IsUsingGamepad)
                {
                    string binding = GetInputDisplayName(MoveHorizontal, AxisRange.Full);

                    if (string.IsNullOrEmpty(binding))
                    {
                        return string.Empty;
                    }

                    // Strips " X" from an element name such as a stick's X axis to name the whole
                    // stick. A sprite tag has no " X", so it is left unchanged.
                    binding = binding.Replace(" X", "");
                    return binding;
                }
                else
                {
                    // Each name uses the +/- suffix handled in FetchAEM to pick one direction.
                    // Unbound directions return null, which adds nothing to the joined string.
                    string up = GetInputDisplayName("Move Vertical+");
                    string left = GetInputDisplayName("Move Horizontal-");
                    string down = GetInputDisplayName("Move Vertical-");
                    string right = GetInputDisplayName("Move Horizontal+");

                    return up + left + down + right;
                }
            }

            ControllerType displayController;
            ActionElementMap aem = FetchAEM(input, out displayController, actionRange, controllerFamily);
            Melnelin.GameInput.InputSymbol inputSymbol = null;

            // No binding for this action in the chosen family gives null, not an empty string.
            if (aem == null)
                return null;

            // The row receives the binding found, so the caller gets the same ActionElementMap
            // that the prompt describes.
            if (row != null)
            {
                row.aem = aem;
            }

            if (displayController == ControllerType.Joystick)
            {
                // Controller-dependent imput

                if (aem.controllerMap == null || aem.controllerMap.controller == null)
                {
                    // Without a controller, no template can be read to pick a sprite.
                    return string.Empty;
                }

                IGamepadTemplate gamePad = aem.controllerMap.controller.GetTemplate<IGamepadTemplate>();

                if (gamePad == null)
                {
                    return string.Empty;
                }

                List<ControllerTemplateElementTarget> results = new List<ControllerTemplateElementTarget>();

                if (gamePad.GetElementTargets(aem, results) > 0)
                {
                    // Only the first element target is used to find a row; if Find finds none, the
                    // raw element name is returned below.
                    inputSymbol = symbols.Find(x => x.gamepadInputElement == results[0].element.id);
                }
            }
            else
            {
                // Keyboard/Mouse Input
                inputSymbol = symbols.Find(x => (x.keyInput == aem.keyCode && aem.keyCode != KeyCode.None)
                    || (x.elementId == aem.elementIdentifierName && !string.IsNullOrEmpty(aem.elementIdentifierName)));
            }

            // When a table row is found but its sprite id for this device is -1, the code falls
            // through to the text fallbacks below.
            if (inputSymbol != null)
            {
                string spriteName = GetSpriteFromInputSymbol(inputSymbol, displayController);

                if (!string.IsNullOrEmpty(spriteName))
                {
                    return spriteName;
                }
            }

            if (displayController == ControllerType.Joystick)
            {
                // Unknown controller so we get element target instead of bothering
                return aem.elementIdentifierName;
            }

            // Keyboard and mouse bindings with no sprite are drawn as keycaps using Rewired's
            // element name.
            string keyName = aem.elementIdentifierName;

            if (string.IsNullOrEmpty(keyName))
            {
                return null;
            }

            // Get keyboard rendering name
            if (keyName == "Escape")
                keyName = "Esc";
            // Shorter names keep the keycap within a narrower sprite; see RenderKey's width bands.
            if (keyName == "Left Shift")
                keyName = "L Shift";

            string displayName = RenderKey(keyName);
            return displayName;
        }

        /// <summary>
        /// Widths are in em. Each character counts as 0.5 wide, with 0.1 of padding per side, and a
        /// label's width picks one of three key sprites.
        /// </summary>
        const float normalKeyWidth = 0.5f;
        const float minKeySpacing = 0.1f;
        const float keySpacing = 0.4f;
        const float wideKeyWidth = 0.95f;
        const float wideKeyLabelWidth = 2.6f;
        const float wideKeyMonospacedWidth = 5f;

        /// <summary>
        /// Example "Esc": labelWidth = 3 × 0.5 + 0.2 = 1.7, which falls in the middle band, giving
        /// "Key_wider" with a slot of 2.6. charWidth = min(0.5, 2.6 / 3) = 0.5, and offset = (2.6 −
        /// 1.5) / 2 = 0.55 to centre the text, with 0.95 of space after it. A one-letter key gives
        /// 0.7, which is "Key" with a slot of 0.95. A seven-letter "L Shift" gives 3.7, which is
        /// "Key_widest" with a slot of 5. The name must not be empty, because the slot is divided
        /// by its length.
        /// </summary>
        string RenderKey(string inputName)
        {
            float labelWidth = inputName.Length * normalKeyWidth + minKeySpacing * 2;

            string spriteName = string.Empty;
            float monospacedWidth = 0;
            if (labelWidth < wideKeyWidth)
            {
                spriteName = "Key";
                monospacedWidth = wideKeyWidth;
            }
            else if (labelWidth < wideKeyLabelWidth)
            {
                spriteName = "Key_wider";
                monospacedWidth = wideKeyLabelWidth;
            }
            else
            {
                spriteName = "Key_widest";
                monospacedWidth = wideKeyMonospacedWidth;
            }

            // redo mono spacing
            float charWidth = monospacedWidth / inputName.Length;
            // Characters are never wider than 0.5. For names over ten characters the slot of 5
            // squeezes them, for example 5 / 12 ≈ 0.42 each with no offset.
            charWidth = Mathf.Min(normalKeyWidth, charWidth);
            float offset = (monospacedWidth - charWidth * inputName.Length) / 2;
            float offsetAfter = offset + keySpacing;
            string invisibleString = "<size=0>.</size>";

            // The TMP NOBR tag keeps the sprite and label on one line. A space moves the label to
            // the centre of the sprite, mspace sets a fixed width for each character, and a
            // trailing space follows the keycap. The output ends with a zero-size character placed
            // after that trailing space.
            string output = string.Format(@"<NOBR><sprite name=""{0}""><space={1:F2}em><mspace={2:F2}em><color=#ffffffff>{3}</color></mspace></NOBR><space={4:F2}em>{5}",
                spriteName, offset, charWidth, inputName, offsetAfter, invisibleString);
            return output;
        }

        /// <summary>
        /// Chooses the controller family, applies any +/- suffix, and returns the first matching
        /// binding. displayController reports which device type it came from, and keyboard or mouse
        /// input prefers a mouse binding over a keyboard one.
        /// </summary>
        public ActionElementMap FetchAEM(string input, out ControllerType displayController, AxisRange actionRange = AxisRange.Full, ControllerFamily controllerFamily = ControllerFamily.Auto)
        {
            if (controllerFamily == ControllerFamily.Auto)
            {
                controllerFamily = IsUsingGamepad ? ControllerFamily.Gamepad : ControllerFamily.KeyboardMouse;
            }

            // A suffix overrides the actionRange argument. For example "Move Vertical+" becomes
            // action "Move Vertical" with Positive. Trim also removes that character from the
            // start of the name.
            if (input.EndsWith("-"))
            {
                actionRange = AxisRange.Negative;
                input = input.Trim('-');
            }
            else if (input.EndsWith("+"))
            {
                actionRange = AxisRange.Positive;
                input = input.Trim('+');
            }

            displayController = ControllerType.Keyboard;
            ActionElementMap aem = null;

            if (controllerFamily == ControllerFamily.Gamepad)
            {
                aem = GetAEM(input, ControllerType.Joystick, actionRange);
                displayController = ControllerType.Joystick;
            }
            else
            {
                // The mouse is tried first, so an action bound to both the mouse and the keyboard
                // is shown with its mouse binding.
                aem = GetAEM(input, ControllerType.Mouse, actionRange);
                displayController = ControllerType.Mouse;

                if (aem == null)
                {
                    aem = GetAEM(input, ControllerType.Keyboard, actionRange);
                    displayController = ControllerType.Keyboard;
                }
            }

            return aem;
        }

        /// <summary>
        /// Searches only enabled maps. Full range accepts any binding, and Negative or Positive
        /// accept only bindings whose axis contribution has that pole.
        /// </summary>
        private ActionElementMap GetAEM(string actionId, ControllerType controllerType, AxisRange actionRange = AxisRange.Full)
        {
            // try each element map available for this input name
            foreach (var aem in Instance.rewiredPlayer.controllers.maps.ElementMapsWithAction(controllerType, actionId, skipDisabledMaps: true))
            {
                if (actionRange == AxisRange.Negative && aem.axisContribution != Pole.Negative)
                    continue;

                if (actionRange == AxisRange.Positive && aem.axisContribution != Pole.Positive)
                    continue;

                return aem;
            }

            return null;
        }

        /// <summary>
        /// Looks up a row by gamepad element id alone and resolves it the same way as a matched
        /// binding.
        /// </summary>
        string GetSpriteFromInputId(int id, ControllerType controllerType)
        {
            InputSymbol sym = symbols.Find(x => x.gamepadInputElement == id);

            if (sym != null)
            {
                return GetSpriteFromInputSymbol(sym, controllerType);
            }

            return null;
        }

        string GetSpriteFromInputSymbol(InputSymbol inputSymbol, ControllerType controllerType)
        {
            int idToUse = -1;

            if (controllerType == ControllerType.Joystick)
            {
                // The choice between PS4 and Xbox sprites depends on the connected joystick's
                // name, not on the binding.
                idToUse = IsUsingPS4GamePad ? inputSymbol.spriteIdPS4 : inputSymbol.spriteIdXbox;
            }
            else
            {
                // The mouse sprite id takes precedence when set; otherwise the key sprite id is
                // used, so mouse rows rely on their key sprite name.
                if (inputSymbol.spriteIdMouse >= 0)
                    idToUse = inputSymbol.spriteIdMouse;
                else
                    idToUse = inputSymbol.spriteIdKey;
            }

            if (idToUse >= 0)
            {
                // TMP's indexed sprite tag, which resolves against the text's sprite asset,
                // expected here to be the same as InputSpriteAsset.
                return "<sprite=" + idToUse + ">";
            }

            return null;
        }
    }
}
