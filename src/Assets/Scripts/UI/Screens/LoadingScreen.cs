using UnityEngine;
using UnityEngine.SceneManagement;

// The loader of the "loading_screen" scene: shows the loading screen, then loads the scene named by GameState.NextLevel.
public class LoadingScreen : MonoBehaviour
{
    void Start()
    {
        UIManager.Show(WindowType.ScreenLoading, Random.Range(1, 45));
        SceneManager.LoadScene(GameState.NextLevel);
    }
}
