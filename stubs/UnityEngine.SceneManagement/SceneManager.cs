// Stand-in for UnityEngine.SceneManagement.SceneManager (Unity is not here): scenes are builders registered by the start program; a load takes effect at the start of the next frame, and the scene's root objects all exist before their Awake.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static string s_Active = "";

        static readonly List<KeyValuePair<string, Action>> s_Scenes = new List<KeyValuePair<string, Action>>();
        static int s_Pending = -1;

        public static void Register(string name, Action build)
        {
            int i = s_Scenes.FindIndex(s => s.Key == name);
            if (i >= 0) s_Scenes[i] = new KeyValuePair<string, Action>(name, build);
            else s_Scenes.Add(new KeyValuePair<string, Action>(name, build));
        }

        public static void LoadScene(string sceneName)
        {
            int i = s_Scenes.FindIndex(s => s.Key == sceneName);
            if (i < 0) Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
            else s_Pending = i;
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= s_Scenes.Count) Debug.LogError("Scene with build index " + sceneBuildIndex + " couldn't be loaded because it has not been added to the build settings");
            else s_Pending = sceneBuildIndex;
        }

        internal static void ApplyPending()
        {
            if (s_Pending < 0) return;
            Action build = s_Scenes[s_Pending].Value;
            s_Active = s_Scenes[s_Pending].Key;
            s_Pending = -1;
            Engine.DestroyScene();
            // As Unity loads a scene: every root object of the scene exists before the first Awake runs.
            List<GameObject> roots = Engine.s_SceneRoots = new List<GameObject>();
            try { build(); }
            catch (Exception e) { Debug.LogException(e); }
            Engine.s_SceneRoots = null;
            foreach (GameObject root in roots)
                if (!root.m_Destroyed && root.activeInHierarchy) Engine.Activate(root);
        }

        public static Scene GetActiveScene() { return new Scene { name = s_Active }; }

        internal static void Clear()
        {
            s_Active = "";
            s_Scenes.Clear();
            s_Pending = -1;
        }
    }
}
