using System.Collections;
using FMODUnity;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Melnelin
{
/// <summary>
/// This script is placed inside the LogoTitle Unity Scene and shows the logos,
/// and then loads the next scene.
/// </summary>
public class LogoTitleScene : MonoBehaviour
{
    public GameObject LogoJV;

    public GameObject LogoZalvarix;

    [SerializeField]
    private StudioEventEmitter MusicEmitter;

    private void Start()
    {
        StartCoroutine(ShowLogos());
        MainMenu.NeedBoot = true;
        Cursor.visible = false;
    }

    public IEnumerator ShowLogos()
    {
        yield return new WaitForSeconds(1f);
        LogoZalvarix.SetActive(true);
        yield return new WaitForSeconds(4f);
        LogoZalvarix.SetActive(false);
        yield return new WaitForSeconds(0.5f);
        LogoJV.SetActive(true);
        yield return new WaitForSeconds(3f);
        LogoJV.SetActive(false);
        GoToNextScene();
    }

    private void GoToNextScene()
    {
        // Build index 1 is loaded additively, so this scene stays loaded. Deactivating this object
        // also stops Update, so later key presses cannot load the next scene again.
        SceneManager.LoadSceneAsync(1, LoadSceneMode.Additive);
        MainMenu.SplashMusicEmitter = MusicEmitter;
        gameObject.SetActive(false);
    }

    private void Update()
    {
        if (Input.anyKeyDown || Input.GetKeyDown(KeyCode.Mouse1))
        {
            // This stops ShowLogos so it does not call GoToNextScene a second time.
            StopAllCoroutines();

            // User skipped, go to next scene.
            GoToNextScene();
        }
    }
}


}
