using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

// The loader of the "loading_screen" scene: shows the loading screen with its hint for a moment, then loads the scene named by GameState.NextLevel.
public class LoadingScreen : MonoBehaviour
{
    [SerializeField] private float hintDuration = 2.0f;

    IEnumerator Start()
    {
        UIManager.Show(WindowType.ScreenLoading, Random.Range(1, 45));
        yield return new WaitForSecondsRealtime(hintDuration);
        SceneManager.LoadScene(GameState.NextLevel);
    }
}
