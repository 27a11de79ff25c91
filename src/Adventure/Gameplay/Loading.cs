/*
 * Moves the game between scenes through an intermediate scene named after this class, using static
 * fields to carry the request across the scene change. The entry points (LoadFromPoint,
 * LoadFromSlot, LoadRemote and ReloadCurrentRoom) record the target scene, the entry and any
 * pending save state or story point, then load the Loading scene. The Loading component in that
 * scene runs LoadingSceneStarted from Start. That coroutine autosaves, swaps or clears Game.State,
 * sets LoadPlayerPosition, waits for the tape animation or two seconds, and finally loads
 * TargetScene. LoadLocal is the exception: it moves through a portal inside the current scene
 * without loading any scene.
 */
using Cinemachine;
using FMODUnity;
using NaughtyAttributes;
using Melnelin;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Melnelin
{
public class Loading : MonoBehaviour
{
    /// <summary>
    /// Chooses how LoadRemote leaves the scene. Normal fades to black. TapeLoad and TapeUnload play
    /// TapeAnimation with true or false, and both make the loading scene wait for
    /// TapeAnimation.Done.
    /// </summary>
    public enum Purpose
    {
        Normal,
        TapeLoad,
        TapeUnload
    }

    public static string Map = nameof(PlanetMap);

    public static string Menu = nameof(MainMenu);

    public static string Splash = nameof(Splash);

    public static string Credits = nameof(Credits);

    /// <summary>
    /// Read by LoadingSceneStarted as the scene to load last. TargetEntry is the room or portal
    /// name, or null when none was given.
    /// </summary>
    public static string TargetScene { get; set; }

    public static string TargetEntry { get; set; }

    /// <summary>
    /// Tells the loading scene to poll TapeAnimation.Done instead of waiting a fixed two seconds.
    /// It is cleared once the animation finishes.
    /// </summary>
    private static bool LoadingTape = false;

    public static bool LoadingInProgress = false;

    /// <summary>
    /// Rebuilt every time the loading scene starts. It is true after ReloadCurrentRoom, after a
    /// TapeUnload, or after a save-slot load, so the next scene can read it.
    /// </summary>
    public static bool LoadPlayerPosition = false;

    /// <summary>
    /// Consumed once by the loading scene and then reset, whether or not an autosave happened.
    /// </summary>
    private static bool PendingAutoSave = false;

    private static bool PendingLoadPlayerPosition = false;

    /// <summary>
    /// Held only until the loading scene copies it into PendingStoryPointLoad for the next scene
    /// and sets it back to null.
    /// </summary>
    protected static StorySettings.StoryPoint LoadingStoryPoint;

    public static StorySettings.StoryPoint PendingStoryPointLoad;

    /// <summary>
    /// When non-null in the loading scene, it replaces Game.State and supplies the target scene and
    /// portal.
    /// </summary>
    public static SaveState PendingStateLoad;

    /// <summary>
    /// Mutes the master bus so nothing is heard during the switch. The coroutine runs on
    /// Game.Instance because a static method cannot start a coroutine on its own.
    /// </summary>
    public static void LoadFromPoint(StorySettings.StoryPoint point, bool tape = false)
    {
        RuntimeManager.GetBus("bus:/").setVolume(0f);
        LoadingTape = tape;
        if (tape)
        {
            TapeAnimation.Play(true);
        }
        Game.Instance.StartCoroutine(LoadFromPointAsync(point));
    }

    protected static IEnumerator LoadFromPointAsync(StorySettings.StoryPoint point)
    {
        LoadingAnimation.SetVisible(true, false);

        // Waiting to the end of the frame lets the loading animation appear before time is frozen.
        // Time.timeScale is set back to 1 in LoadingSceneStarted.
        yield return new WaitForEndOfFrame();
        Time.timeScale = 0f;

        Debug.Log("DEBUG LOAD " + point.sceneRoom);
        // Splits a "Scene/Room" value. For example, "Temple/East" gives TargetScene "Temple" and
        // TargetEntry "East". A value with no slash leaves the entry null, and any segments after
        // the second are ignored.
        string[] sceneRoom = point.sceneRoom.Split('/');
        TargetScene = sceneRoom[0];
        TargetEntry = null;
        if (sceneRoom.Length > 1)
        {
            TargetEntry = sceneRoom[1];
        }

        LoadingStoryPoint = point;
        // LoadScene takes effect on the next frame, so the stop and unmute below still run here.
        // They cut off any sound left over from the old scene before the loading scene plays.
        SceneManager.LoadScene(nameof(Loading));
        RuntimeManager.GetBus("bus:/").stopAllEvents(FMOD.Studio.STOP_MODE.IMMEDIATE);
        RuntimeManager.GetBus("bus:/").setVolume(1f);
    }

    public static void LoadFromSlot(SaveState state, bool tape = false)
    {
        RuntimeManager.GetBus("bus:/").setVolume(0f);
        LoadingTape = tape;
        if (tape)
        {
            TapeAnimation.Play(true);
        }
        Game.Instance.StartCoroutine(LoadFromStateAsync(state));
    }

    protected static IEnumerator LoadFromStateAsync(SaveState state)
    {
        LoadingAnimation.SetVisible(true, false);

        yield return new WaitForEndOfFrame();

        PendingStateLoad = state;
        SceneManager.LoadScene(nameof(Loading));
        RuntimeManager.GetBus("bus:/").stopAllEvents(FMOD.Studio.STOP_MODE.IMMEDIATE);
        RuntimeManager.GetBus("bus:/").setVolume(1f);
    }

    /// <summary>
    /// Leaving for the menu turns autosave off. Every other target autosaves in the loading scene
    /// and, on the Normal path, also saves the player transform.
    /// </summary>
    public static void LoadRemote(string scene, string entry = null, Purpose purpose = Purpose.Normal, SaveState.CharacterPosition playerPosition = null)
    {
        bool autosave = true;

        if (scene == Menu)
        {
            autosave = false;
        }
        LoadingTape = purpose == Purpose.TapeLoad || purpose == Purpose.TapeUnload;

        LoadingInProgress = true;
        LoadingAnimation.SetVisible(true, autosave);

        string sceneName = SceneManager.GetActiveScene().name;
        // Records the scene being left so the next scene can read it back, as the planet map does
        // to place the ship.
        Game.State.SetToken("previousScene", sceneName);
        TargetScene = scene;
        TargetEntry = entry;

        // Saves the current room's data and stores the destination in Game.State before the
        // autosave, so a save made in the loading scene resumes at the new scene and portal.
        Game.State.SaveRoomData();
        Game.State.SaveNextRoom();
        Game.State.NextScene = scene;
        Game.State.NextScenePortal = entry;

        PendingAutoSave = autosave;
        // Overwritten on every call, so passing null clears any earlier position.
        Game.State.PlayerPosition = playerPosition;

        Debug.Log($"REMOTE TAPE {purpose}");
        switch (purpose)
        {
            case Purpose.TapeLoad:
                Debug.Log("fade done, play tape anim");
                // Here the scene load waits for the callback given to TapeAnimation.Play, not for
                // a fade.
                TapeAnimation.Play(true, null, delegate
                {
                    SceneManager.LoadScene(nameof(Loading));
                });
                break;

            case Purpose.TapeUnload:
                // TapeUnload also asks the next scene to restore the player position.
                TapeAnimation.Play(false, delegate
                {
                    PendingLoadPlayerPosition = true;
                    SceneManager.LoadScene(nameof(Loading));
                });

                break;
            case Purpose.Normal:
                {
                    Game.UI.FadeBlackIn(1f, delegate
                    {
                        if (autosave)
                        {
                            Game.Player.SaveTransform(false);
                        }

                        SceneManager.LoadScene(nameof(Loading));
                    });
                }
                break;
        }
    }

    /// <summary>
    /// Re-enters the active scene at the current room, always with an autosave and a player
    /// position restore.
    /// </summary>
    public static void ReloadCurrentRoom()
    {
        LoadingAnimation.SetVisible(true, true);

        string sceneName = SceneManager.GetActiveScene().name;
        Game.State.SetToken("previousScene", sceneName);
        TargetScene = sceneName;
        TargetEntry = Game.CurrentRoom.name;

        Game.State.SaveRoomData();
        Game.State.SaveNextRoom();
        Game.State.NextScene = TargetScene;
        Game.State.NextScenePortal = TargetEntry;

        PendingLoadPlayerPosition = true;
        PendingAutoSave = true;

        Game.UI.FadeBlackIn(1f, delegate
        {
            Game.Player.SaveTransform(true);
            SceneManager.LoadScene(nameof(Loading));
        });
    }

    /// <summary>
    /// Stays in the current scene: it saves room data, then inside the fade callback clears the
    /// black screen and hands the portal to RoomList.EnterPortal.
    /// </summary>
    public static void LoadLocal(Transform portal)
    {
        Game.State.SaveRoomData();
        Game.UI.FadeBlackInOut(0.5f, 0.5f, delegate
        {
            Game.UI.FadeBlackOut();
            Game.RoomList.EnterPortal(portal);
        });
    }

    private void Start()
    {
        LoadingInProgress = true;
        StartCoroutine(LoadingSceneStarted());
    }

    private IEnumerator LoadingSceneStarted()
    {
        yield return new WaitForEndOfFrame();

        // The autosave is skipped when the state's next scene is Credits.
        if (PendingAutoSave && !Game.State.NextScene.Equals(Credits))
        {
            Game.SaveGame.SaveAuto();
        }

        PendingAutoSave = false;

        Game.Instance = null;

        LoadPlayerPosition = false;
        if (PendingLoadPlayerPosition)
        {
            LoadPlayerPosition = true;
        }
        // A save-slot load takes priority and always restores the player position. A story-point
        // load instead clears Game.State. The story point is handed on either way.
        if (PendingStateLoad != null)
        {
            Game.State = PendingStateLoad;
            TargetScene = Game.State.NextScene;
            TargetEntry = Game.State.NextScenePortal;
            LoadPlayerPosition = true;
            PendingStateLoad = null;
        }
        else if (LoadingStoryPoint != null)
        {
            Game.State = null;
        }

        PendingStoryPointLoad = LoadingStoryPoint;
        LoadingStoryPoint = null;
        PendingLoadPlayerPosition = false;

        // Time scale is restored before waiting because WaitForSeconds counts scaled time and
        // would never finish at a scale of 0.
        yield return new WaitForEndOfFrame();
        Time.timeScale = 1f;

        Debug.Log($"Loading tape {LoadingTape}");
        if (LoadingTape)
        {
            while (!TapeAnimation.Done)
            {
                yield return new WaitForEndOfFrame();
            }
            LoadingTape = false;
        }
        else
        {
            yield return new WaitForSeconds(2f);
        }

        Debug.Log("LOADING " + TargetScene + "...");

        // Returning to the menu drops the game state entirely.
        if (TargetScene == Menu)
        {
            Game.State = null;
        }

        SceneManager.LoadScene(TargetScene);
    }
}
}
