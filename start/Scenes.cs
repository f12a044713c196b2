// The scene builders: Unity's scenes are not written as files here. Each scene is the set of root prefabs under
// Resources/Scenes/<scene>/ in the content, instantiated in name order; the build index is the order below.
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Scenes
{
	public static readonly string[] Names = { "start", "loading_screen", "maze_03d", "tools" };

	// Resets the engine, sets the user data folder, registers the scenes and loads the first one (or the named one).
	public static void Boot(string dataPath, string scene = null)
	{
		Engine.Reset();
		Application.persistentDataPath = dataPath;
		foreach (string name in Names)
			SceneManager.Register(name, () => Build(name));
		if (scene != null) SceneManager.LoadScene(scene);
		else SceneManager.LoadScene(0);
		Engine.Step(0f);
	}

	static void Build(string scene)
	{
		string folder = Path.Combine(Engine.ContentRoot, "Assets", "Resources", "Scenes", scene);
		foreach (string file in Directory.GetFiles(folder, "*.prefab").OrderBy(f => f, System.StringComparer.Ordinal)) {
			var prefab = Resources.Load<GameObject>("Scenes/" + scene + "/" + Path.GetFileNameWithoutExtension(file));
			Object.Instantiate(prefab).name = prefab.name;
		}
	}
}
