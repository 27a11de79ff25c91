using System;
using DG.Tweening;
using UnityEngine;

namespace Melnelin
{
	/// <summary>
	/// The hub of the game's screens: every panel that scripts reach through Game.UI, the black
	/// screen fades with their callbacks, the named screen effects and the low-oxygen overlay.
	/// </summary>
	public class GameUI : MonoBehaviour
	{
		public UICursor m_Cursor;
		public UIMessage m_Message;
		public UICaptions m_Captions;
		public UIStatus m_Status;
		public UIInventory m_Inventory;
		public UIFix m_Fix;
		public UIGameMenu m_Menu;
		public UIFood m_Food;
		public SceneHUD m_SceneHUD;
		public UITooltips m_Tooltips;
		public ModalWindow m_ModalWindow;
		public UISettings m_Settings;
		public AreaSelector m_AreaSelector;
		public SaveLoadMenu m_SaveLoad;
		public WorldPointer m_Pointer;
		public UIEquip m_EquipDock;
		public UIPauseMenu m_PauseMenu;
		public GameObject m_PlanetMap;

		/// <summary>Covers the screen: alpha 1 is black.</summary>
		public CanvasGroup BlackScreen;

		/// <summary>Holds the screen effects by clip name (StartEffect plays one).</summary>
		public Animation Effects;

		public GameObject LowOxygen;

		public UICursor Cursor => m_Cursor;
		public UIMessage Message => m_Message;
		public UICaptions Captions => m_Captions;
		public UIStatus Status => m_Status;
		public UIInventory Inventory => m_Inventory;
		public UIFix Fix => m_Fix;
		public UIGameMenu Menu => m_Menu;
		public UIFood Food => m_Food;
		public SceneHUD SceneHUD => m_SceneHUD;
		public UITooltips Tooltips => m_Tooltips;
		public ModalWindow ModalWindow => m_ModalWindow;
		public UISettings Settings => m_Settings;
		public AreaSelector AreaSelector => m_AreaSelector;
		public SaveLoadMenu SaveLoad => m_SaveLoad;
		public WorldPointer Pointer => m_Pointer;
		public UIEquip EquipDock => m_EquipDock;
		public UIPauseMenu PauseMenu => m_PauseMenu;
		public GameObject PlanetMap => m_PlanetMap;

		private void Fade(float alpha, float duration, Action onDone)
		{
			BlackScreen.DOKill();
			BlackScreen.DOFade(alpha, duration).SetUpdate(true).OnComplete(() => onDone?.Invoke());
		}

		/// <summary>Fades to black; onDone runs once the screen is black.</summary>
		public void FadeBlackIn(float duration, Action onDone = null) => Fade(1f, duration, onDone);

		/// <summary>Fades the black away.</summary>
		public void FadeBlackOut(float duration = 1f, Action onDone = null) => Fade(0f, duration, onDone);

		/// <summary>Fades to black, runs fadeDone there, then fades back.</summary>
		public void FadeBlackInOut(float inDuration, float outDuration, Action fadeDone)
		{
			FadeBlackIn(inDuration, () =>
			{
				fadeDone?.Invoke();
				FadeBlackOut(outDuration);
			});
		}

		public bool IsScreenFaded() => BlackScreen.alpha >= 1f;

		public void StartEffect(string name)
		{
			if (Effects[name])
				Effects.Play(name);
			else
				Debug.LogWarning("Unknown screen effect " + name);
		}

		public void SetLowOxygen(bool low) => LowOxygen.SetActive(low);

		/// <summary>A "new" mark for a menu option whose topic has not been heard yet (its token unset).</summary>
		public string MarkOptionByTopic(string token) => Game.State.HasToken(token) ? "" : "*!*";
	}
}
