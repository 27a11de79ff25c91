/*
 * Rebinds one input action for Rewired player 0 using InputMapper. ShowInputListener opens a
 * prompt and, after a short real-time delay, starts listening on the keyboard or gamepad map, plus
 * the mouse map in keyboard/mouse mode, with gameplay maps disabled in the meantime. When either
 * mapper accepts an input, OnInputMapped stops both of them. It then removes the action's old
 * binding if that binding sat on a different map, saves the maps as JSON in Game.Settings and
 * notifies the row. OnStopped hides the prompt, re-enables gameplay maps and records the time.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using RTLTMPro;
using TMPro;
using UnityEngine;
using Rewired;

namespace Melnelin
{
    public class InputRemapper : MonoBehaviour
    {
        /// <summary>
        /// Seconds a listening session waits for input before the mapper times out.
        /// </summary>
        private const float assignmentTimeout = 15f;
        private const string category = "Default";
        private const string layout = "Default";
        /// <summary>
        /// Incremented on every remap and every reset, so readers can compare it with a cached
        /// value to learn that bindings changed.
        /// </summary>
        public static int MapVersion;

        [SerializeField] private GameObject InputListener;
        [SerializeField] private TMP_Text InputListenerMapLabel;
        [SerializeField] private TMP_Text InputListenerPromptLabel;

        /// <summary>
        /// Set when a listener is requested and cleared only in OnStopped, so any request made
        /// during a session is ignored.
        /// </summary>
        private bool _listeningInput;
        private UIInputItem.InputRow _row;

        private InputMapper _inputMapper = new InputMapper();
        /// <summary>
        /// A second mapper listens on the mouse map alongside the keyboard one, so a single session
        /// can accept either a key or a mouse button.
        /// </summary>
        private InputMapper _inputMapperMouse = new InputMapper();

        private struct TargetMapping
        {
            public ControllerMap controllerMap;
            public int actionElementMapId;
        }
        /// <summary>
        /// Records where the action was bound before this session: the map holding it (null if
        /// there is none) and its element map id.
        /// </summary>
        private TargetMapping _replaceTargetMapping;

        public bool ListeningInput => _listeningInput;

        private float _timeHidden;
        /// <summary>
        /// Unscaled time of the last stop; it stays 0 until a session has ended.
        /// </summary>
        public float TimeHidden => _timeHidden;

        private void Awake()
        {
            // Both mappers receive the same options and share the same handlers.
            for (int i = 0; i < 2; i++)
            {
                InputMapper inputMapper = (i == 0) ? _inputMapper : _inputMapperMouse;

                inputMapper.options.timeout = assignmentTimeout;
                // Mouse movement axes are ignored, so moving the mouse doesn't count as an input.
                inputMapper.options.ignoreMouseXAxis = true;
                inputMapper.options.ignoreMouseYAxis = true;
                inputMapper.InputMappedEvent += OnInputMapped;
                inputMapper.StoppedEvent += OnStopped;

                // carbon copy options setting from default menu
                inputMapper.options.allowButtonsOnFullAxisAssignment = false;
                inputMapper.options.allowKeyboardKeysWithModifiers = false;
                inputMapper.options.allowKeyboardModifierKeyAsPrimary = true;

                // Conflicts are answered in OnConflictFound.
                inputMapper.ConflictFoundEvent += OnConflictFound;
            }
        }

        /// <summary>
        /// Player 0, looked up again on each access.
        /// </summary>
        private Rewired.Player player { get { return ReInput.players.GetPlayer(0); } }


        public void ShowInputListener(UIInputItem.InputRow row)
        {
            if (_listeningInput)
            {
                Debug.Log("Already listening far " + _row.label + ", skipped!");
                return;
            }

            Debug.Log("SHOW LISTENER FOR " + row.label);
            _listeningInput = true;

            StartCoroutine(StartListeningDelayed(row));
        }

        private System.Collections.IEnumerator StartListeningDelayed(UIInputItem.InputRow row)
        {
            _row = row;
            // The wait uses real time, so it still elapses when the game's timescale is zero.
            yield return new WaitForSecondsRealtime(0.1f);

            // start new mapping

            // find the other mapping for the same action
            ControllerMap replaceMap = null;
            ControllerMap keyOrPadMap = null;
            ControllerMap mouseMap = null;
            int id = _row.aem.id;

            if (_row.keyboardMouse)
            {
                keyOrPadMap = player.controllers.maps.GetMap(ControllerType.Keyboard, 0, category, layout);
                mouseMap = player.controllers.maps.GetMap(ControllerType.Mouse, 0, category, layout);

                // The keyboard is checked before the mouse; if both hold the id, the keyboard map
                // counts as the previous binding.
                if (keyOrPadMap.ContainsElementMap(id)) replaceMap = keyOrPadMap;
                else if (mouseMap.ContainsElementMap(id)) replaceMap = mouseMap;
            }
            else
            {
                keyOrPadMap = player.controllers.maps.GetMap(ControllerType.Joystick, 0, category, layout);
                if (keyOrPadMap.ContainsElementMap(id)) replaceMap = keyOrPadMap;
            }

            // Stored so OnInputMapped can delete the old binding when the new one lands on a
            // different map.
            _replaceTargetMapping= new TargetMapping() { actionElementMapId = id, controllerMap = replaceMap };

            InputListener.SetActive(true);
            InputListenerMapLabel.SetText(row.label + ":");

            string translationId;
            if (_row.keyboardMouse)
            {
                translationId = "ui_input_press_keyboardmouse";
            }
            else
            {
                translationId = "ui_input_press_gamepad";
            }

            string promptText = T.UI(translationId);
            InputListenerPromptLabel.SetText(promptText);


            // Listens on the keyboard or joystick map, replacing that map's element that has this
            // id.
            _inputMapper.Start(new InputMapper.Context()
            {
                actionId = _row.action.id,
                controllerMap = keyOrPadMap,
                actionRange = _row.range, // this is axis part range - limits what axis sides can be mapped
                actionElementMapToReplace = keyOrPadMap.GetElementMap(id)
            });

            if (_row.keyboardMouse)
            {
                _inputMapperMouse.Start(new InputMapper.Context()
                {
                    actionId = _row.action.id,
                    controllerMap = mouseMap,
                    actionRange = _row.range,
                    actionElementMapToReplace = mouseMap.GetElementMap(id),
                });
            }

            // disable gameplay controls
            GameInput.Instance.rewiredPlayer.controllers.maps.SetAllMapsEnabled(false);
        }

        /// <summary>
        /// Restores the default maps for one device group and clears the matching saved JSON so the
        /// defaults persist. It then bumps MapVersion and saves the settings.
        /// </summary>
        public void ResetControls(bool keyboardMouse)
        {
            if (keyboardMouse)
            {
                var unused = player.controllers.maps.GetFirstMapInCategory(ControllerType.Keyboard, 0, category);
                player.controllers.maps.LoadDefaultMaps(ControllerType.Keyboard);
                Game.Settings.KeyboardMapJson = null;

                unused = player.controllers.maps.GetFirstMapInCategory(ControllerType.Mouse, 0, category);
                player.controllers.maps.LoadDefaultMaps(ControllerType.Mouse);
                Game.Settings.MouseMapJson = null;
            }
            else
            {
                var unused = player.controllers.maps.GetFirstMapInCategory(ControllerType.Joystick, 0, category);
                player.controllers.maps.LoadDefaultMaps(ControllerType.Joystick);
                Game.Settings.GamepadMapJson = null;
            }

            ForceTooltipsUpdate();
            Game.Settings.Save(false);
        }

        private void HideListener()
        {
            InputListener.SetActive(false);
        }

        private void OnInputMapped(InputMapper.InputMappedEventData data)
        {
            Debug.Log("INPUT MAPPED!");

            // Both mappers are stopped, so only the first input accepted on either device is kept.
            _inputMapper.Stop();

            if (_row.keyboardMouse)
            {
                _inputMapperMouse.Stop();
            }

            // delete replaced mapping
            if (_replaceTargetMapping.controllerMap != null && data.actionElementMap.controllerMap != _replaceTargetMapping.controllerMap)
            {
                _replaceTargetMapping.controllerMap.DeleteElementMap(_replaceTargetMapping.actionElementMapId);
            }

            // save controllers
            if (_row.keyboardMouse)
            {
                var keyboardMap = player.controllers.maps.GetFirstMapInCategory(ControllerType.Keyboard, 0, category);
                Game.Settings.KeyboardMapJson = keyboardMap.ToJsonString();

                var mouseMap = player.controllers.maps.GetFirstMapInCategory(ControllerType.Mouse, 0, category);
                Game.Settings.MouseMapJson = mouseMap.ToJsonString();
            }
            else
            {
                var gamepadMap = player.controllers.maps.GetFirstMapInCategory(ControllerType.Joystick, 0, category);
                Game.Settings.GamepadMapJson = gamepadMap.ToJsonString();
            }


            ForceTooltipsUpdate();
            Game.Settings.Save(false);

            // The row is notified last, after the settings are saved.
            _row.onRemapped();
        }

        private void OnConflictFound(InputMapper.ConflictFoundEventData data)
        {
            Debug.Log($"CONFLICT FOUND! protected {data.isProtected}");

            foreach (var conflict in data.conflicts)
            {
                Debug.Log($"conflict {conflict.isConflict} element {conflict.elementDisplayName} mapcateg {conflict.controllerMap.categoryId} maplayout {conflict.controllerMap.layoutId}");
            }

            // Every conflict is answered with Replace, so existing conflicting assignments give
            // way to the new input.
            data.responseCallback(InputMapper.ConflictResponse.Replace);
        }

        private void ForceTooltipsUpdate()
        {
            MapVersion++;
        }

        private void OnStopped(InputMapper.StoppedEventData data)
        {
            Debug.Log("INPUT MAPPER STOPPED!");
            // Clears the guard so ShowInputListener can start a new session.
            _listeningInput = false;
            HideListener();

            // enable gameplay controls
            GameInput.Instance.rewiredPlayer.controllers.maps.SetAllMapsEnabled(true);
            // Unscaled time keeps TimeHidden meaningful while the game is paused.
            _timeHidden = Time.unscaledTime;
        }
    }
}
