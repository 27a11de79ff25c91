// The host's part for input, as Rewired's editor data holds it: the default controller maps of the keyboard,
// the mouse and the gamepad (a gamepad element by its template id), the action that presses the pointer's button,
// the sprite asset of the input glyphs, and the cursor hand's press and release animations.
using System.Linq;
using Rewired;
using UnityEngine;

namespace Example
{
	public static partial class GameScene
	{
		private static readonly (string action, string element, KeyCode key, Pole pole)[] KeyboardDefaults =
		{
			("Move Horizontal", "D", KeyCode.D, Pole.Positive), ("Move Horizontal", "A", KeyCode.A, Pole.Negative),
			("Move Vertical", "W", KeyCode.W, Pole.Positive), ("Move Vertical", "S", KeyCode.S, Pole.Negative),
			("Action", "Space", KeyCode.Space, Pole.Positive), ("Run", "Left Shift", KeyCode.LeftShift, Pole.Positive),
			("Cancel", "Escape", KeyCode.Escape, Pole.Positive), ("Inventory", "Tab", KeyCode.Tab, Pole.Positive),
			("Honk", "H", KeyCode.H, Pole.Positive), ("Pause", "P", KeyCode.P, Pole.Positive)
		};

		private static readonly (string action, string element, int id)[] GamepadDefaults =
		{
			("Action", "A", 4), ("Cancel", "B", 5), ("Run", "X", 7), ("Inventory", "Y", 8), ("Pause", "Start", 15)
		};

		/// <summary>The glyph sprites of the input sprite asset, named as GameInput's symbols name them.</summary>
		private static readonly string[] InputGlyphs =
		{
			"PS4_Cross", "360_A", "PS4_Circle", "360_B", "PS4_Square", "360_X", "PS4_Triangle", "360_Y", "PS4_Options", "360_Start_Alt",
			"Mouse_Button_Left", "Mouse_Button_Right", "Mouse_Button_Middle", "Keyboard_Space"
		};

		/// <summary>The cursor hand's frame animations: pressed and released.</summary>
		private static void CursorAnimations(Melnelin.GameUI ui)
		{
			foreach (string name in new[] { "press", "release" })
				ui.m_Cursor.HandPointAnimation.m_Animations = ui.m_Cursor.HandPointAnimation.m_Animations.Append(new Melnelin.AnimatedSprite.AnimatedSpriteAnimation { m_Name = name, m_Frames = new[] { Sprite.Placeholder(name) } }).ToArray();
		}

		/// <summary>Gives the input object its sprite asset and the player its default maps.</summary>
		private static void InputParts(Melnelin.GameInput input)
		{
			input.InputSpriteAsset = ScriptableObject.CreateInstance<TMPro.TMP_SpriteAsset>();
			input.InputSpriteAsset.spriteNames.AddRange(InputGlyphs);
			input.PlayerMouse.leftButton.actionName = Melnelin.GameInput.CursorClick;
			Player.ControllerHelper.MapHelper maps = ReInput.players.GetPlayer(0).controllers.maps;
			ControllerMap keyboard = maps.AddDefaultMap(ControllerType.Keyboard);
			foreach ((string action, string element, KeyCode key, Pole pole) in KeyboardDefaults)
				keyboard.AddElementMap(action, element, key, pole);
			maps.AddDefaultMap(ControllerType.Mouse).AddElementMap("CursorClick", "Left Mouse Button", KeyCode.Mouse0);
			ControllerMap gamepad = maps.AddDefaultMap(ControllerType.Joystick);
			foreach ((string action, string element, int id) in GamepadDefaults)
				gamepad.AddElementMap(action, element, KeyCode.None, Pole.Positive, id);
		}
	}
}
