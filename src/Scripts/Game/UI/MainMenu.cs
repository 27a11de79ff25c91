/*
 * Drives the main menu scene. Start builds the buttons, with Continue only when a save exists,
 * takes over splash music when some is handed in, and shows the build version. It plays the intro
 * animation unless a boot is pending, in which case OnStartClicked plays it later. Button
 * callbacks open save/load, settings or a quit confirmation; a new game starts after a fade,
 * behind a confirmation when an autosave exists. Update keeps the player hidden, moves cursor
 * particles, plays tap effects, and sends the visible screen to the music through a "screen"
 * parameter whenever it changes.
 */
using FMODUnity;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Assertions;
using Melnelin;

namespace Melnelin
{
public class MainMenu : MonoBehaviour
{
   /// <summary>
   /// Static, so a value set before this scene loads reaches Start. When true, Start skips the
   /// intro animation and leaves it to OnStartClicked. Start clears it every time it runs.
   /// </summary>
   public static bool NeedBoot = false;
   /// <summary>
   /// When set before Start, this emitter replaces the scene's own MusicEmitter. Start disables the
   /// scene emitter and clears this field, so the handed-in emitter is taken over only once.
   /// </summary>
   public static StudioEventEmitter SplashMusicEmitter;

    public bool ForceBootDebug = false;

    public Player player;

    [SerializeField] private StudioEventEmitter MusicEmitter;

    public Animation StartClickedAnimation;
    public RectTransform CursorMoveParticles;
    public RectTransform Container;
    [SerializeField] private GameObject DemoLabel;
    public GameObject ClickBlocker;

    [SerializeField] private ButtonGroup Buttons;

    public ParticleSystem CursorTapParticles;
    public StudioEventEmitter CursorTapEmitter;
    public RectTransform CursorTapParticlesRect;

    public StorySettings Settings;
    public TMP_Text BuildVersion;

    /// <summary>
    /// None means the menu is not showing yet. Update drives the music's screen parameter only
    /// after PlayMenuAnimation sets this to Menu.
    /// </summary>
    private Screen _screen = Screen.None;
    /// <summary>
    /// Values are cast to float for the music's "screen" parameter, so Load, Menu and Settings send
    /// 0, 1 and 2. None is never sent, because Update only sends a value it computed from the other
    /// three.
    /// </summary>
    private enum Screen { Load, Menu, Settings, None = 100 };

    // community unlock 
    private int _communityUnlockedStringIndex;
    string _communityUnlock = "community";
    #region Unity
    void Start()
    {
        // The inspector debug flag forces the boot path once: it is cleared and turned into
        // NeedBoot before NeedBoot is read at the end of Start.
        if (this.ForceBootDebug)
        {
            this.ForceBootDebug = false;
            MainMenu.NeedBoot = true;
        }

        if (SplashMusicEmitter != null)
        {
            this.MusicEmitter.gameObject.SetActive(false);
            this.MusicEmitter = SplashMusicEmitter;
            SplashMusicEmitter = null;
        }

        // The player stays in the scene but is hidden and uncontrollable while the menu is up.
        player.SkinContainer.gameObject.SetActive(false);
        player.ControlsEnabled = false;

        // Init the table
        Game.SaveGame.InitLastSaveInfo();

        // This list is the base order: New Game, Settings, Quit.
        var buttonsData = new List<ButtonGroup.ButtonData>();
        buttonsData.Add(new ButtonGroup.ButtonData() { labelEntry = T.UIE("ui_mainmenu_new_game"), onClicked = this.OnNewGameClicked });
        buttonsData.Add(new ButtonGroup.ButtonData() { labelEntry = T.UIE("ui_mainmenu_settings"), onClicked = this.OnSettingsClicked });
        buttonsData.Add(new ButtonGroup.ButtonData() { labelEntry = T.UIE("ui_mainmenu_quit"), onClicked = this.OnQuitClicked });

        var buttons = buttonsData;
        // Continue goes in at index 0 only when a save exists and the event demo flag is off. With
        // a save, the order becomes Continue, New Game, Settings, Quit.
        if (Game.SaveGame.HasAnySave() && !DebugMenu.EVENTDEMO)
        {
            buttons.Insert(0, new ButtonGroup.ButtonData() { labelEntry = T.UIE("ui_mainmenu_continue"), onClicked = this.OnContinueClicked });
        }

        this.Buttons.CreateButtons(buttons.ToArray());
        this.Buttons.UpdateButtonsContent();

        // Each time the settings screen hides, OnSettingsHide re-runs UpdateButtonsContent on the
        // menu buttons.
        Game.UI.Settings.OnHideEvent += this.OnSettingsHide;

        if (!string.IsNullOrEmpty(Game.BUILD_VERSION))
        {
            this.BuildVersion.gameObject.SetActive(true);
            this.BuildVersion.text = Game.BUILD_VERSION;
        }
        else
        {
            this.BuildVersion.gameObject.SetActive(false);
        }

        // With no boot pending, the menu animation plays right away; otherwise it waits for
        // OnStartClicked.
        if (NeedBoot == false)
        {
            this.PlayMenuAnimation();
        }
        NeedBoot = false;
    }

    public void OnStartClicked()
    {
        Game.Audio.PlaySound("fix/computer_boot");
        Debug.Log("START CLICKED!");
        this.PlayMenuAnimation();
    }

    private void PlayMenuAnimation()
    {
        this.StartClickedAnimation.Play();
        // Sets the music's start_button parameter to 1 and marks the menu as shown, which turns on
        // screen tracking in Update.
        this.MusicEmitter.SetParameter("start_button", 1f);
        this._screen = Screen.Menu;
    }

    public void OnContinueClicked()
    {
        Game.UI.SaveLoad.Show(false);
    }

    public void OnNewGameClicked()
    {
        // You have a progress – sel of continuation will be deleted
        if (Game.SaveGame.HasAutoSave())
        {
            Game.UI.ModalWindow.Show(T.UI("ui_mainmenu_delete_progress"),
				T.UI("ui_mainmenu_yes_new"), T.UI("ui_mainmenu_no"),
                this.StartNewGame);
        }
        else
        {
            this.StartNewGame();
        }

    }

    public void OnStatsClicked()
    {
    }

    private void StartNewGame()
    {
        // The load runs through DelayedAction, so it starts only after the one-second fade to
        // black.
        this.StartCoroutine(this.DelayedAction(this.LoadNewGame));
    }

    public void LoadNewGame()
    {
		// A new game starts from the first configured story point.
		Loading.LoadFromPoint(this.Settings.points[0]);
	}

	private IEnumerator DelayedAction(System.Action action)
    {
        // The blocker goes up before the fade so clicks during the second of waiting reach no menu
        // button.
        this.ClickBlocker.SetActive(true);
        Game.UI.FadeBlackIn(1f);
        yield return new WaitForSeconds(1f);

        action();
    }

    public void OnSettingsClicked()
    {
        Game.UI.Settings.Show();
    }

    public void OnQuitClicked()
    {
        // While a modal is already open, a second quit request is ignored instead of replacing the
        // open dialog's text and callbacks.
        if (Game.UI.ModalWindow.Visible)
            return;
        Game.UI.ModalWindow.Show(T.UI("ui_mainmenu_quit_game"),
			T.UI("ui_mainmenu_quit_confirm"), T.UI("ui_mainmenu_quit_cancel"),
            this.DoQuit);
    }

    private void DoQuit()
    {
        Debug.Log("App quit");
        // Application.Quit runs from the fade's completion callback, so the app quits only after
        // the one-second fade finishes.
        Game.UI.FadeBlackIn(1f, () => { Application.Quit(); });
    }
    private void OnSettingsHide()
    {
        this.Buttons.UpdateButtonsContent();
    }

    void Update()
    {
        // Re-hides the player every frame it finds it active while the menu is running.
        if (this.player.gameObject.activeSelf)
        {
            this.player.gameObject.SetActive(false);
        }

        Game.UI.Cursor.HandOrItem = true;
        // update cursor position
        if (!Game.UI.Settings.Visible)
        {
            {
                // The move particles follow the cursor: they are converted into Container's local
                // UI space and placed 20 units below it.
                this.CursorMoveParticles.anchoredPosition = Utils.screenToLocalUI(this.Container,
                    Game.UI.Cursor.ScreenPosition) + new Vector2(0f, -20f);

                // A tap effect plays only for clicks with no hovered object under the cursor. The
                // tap particles sit 30 units above the move particles, which is 10 units above the
                // cursor (-20 + 30).
                bool clickedButton = GameInput.GetButtonDown("CursorClick") && Game.UI.Cursor.HoveredGameObject == null;
                if (clickedButton)
                {
                    this.CursorTapParticlesRect.anchoredPosition = this.CursorMoveParticles.anchoredPosition + new Vector2(0f, 30f);
                    this.CursorTapParticles.Play();
                    // Each tap gets its own emitter copy with a random pitch, and the copy is
                    // destroyed after three seconds, so taps close together each get their own
                    // emitter.
                    var emitter = Instantiate(this.CursorTapEmitter.gameObject);
                    var result = emitter.GetComponent<StudioEventEmitter>();
                    result.SetParameter("Pitch", UnityEngine.Random.Range(0f, 1f));
                    result.Play();
                    result.SetParameter("Pitch", UnityEngine.Random.Range(0f, 1f));
                    Destroy(emitter, 3f);
                }
            }
        }

        if (this._screen != Screen.None)
        {
            // Settings wins over save/load when both are visible; with neither visible, the value
            // is Menu.
            Screen screen = Screen.Menu;
            if (Game.UI.Settings.Visible)
            {
                screen = Screen.Settings;
            }
            else if (Game.UI.SaveLoad.Visible)
            {
                screen = Screen.Load;
            }

            // The parameter is set only on a change. For example, opening settings sends 2 once,
            // and closing it sends 1 once.
            if (this._screen != screen)
            {
                this._screen = screen;
                var value = (float)this._screen;
                this.MusicEmitter.SetParameter("screen", value);
            }
        }
    }

    public void OnButtonHover()
    {
        Game.Audio.PlayUIHover();
    }

    public void OnButtonClick()
    {
        Game.Audio.PlayUIClick();
    }

    private void UpdateCommunityUnlock()
    {
        string inStr = Input.inputString;
        for (int i = 0; i < inStr.Length; i++)
        {
            char c = inStr[i];
            if (this._communityUnlockedStringIndex >= this._communityUnlock.Length || DebugMenu.LOCALIZATION_ENABLED)
                break;

            if (c == this._communityUnlock[this._communityUnlockedStringIndex])
            {
                this._communityUnlockedStringIndex++;

                Debug.Log("unlocked " + this._communityUnlockedStringIndex.ToString());
                
                if (this._communityUnlockedStringIndex >= this._communityUnlock.Length)
                {
                    // enable community translations 
                    DebugMenu.LOCALIZATION_ENABLED = true;
                    Game.UI.Status.Show("Community translations unlocked!", UIStatus.StatusType.Success, false);
                }
            }
        }
    }

    #endregion
}
}
