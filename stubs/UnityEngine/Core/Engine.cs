// Stand-in-only entry point (not Unity API): the frame loop that the start program and the tests drive, and the engine's object bookkeeping.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal struct PendingDestroy { public Object obj; public double time; }

        internal enum Message { Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy, OnApplicationQuit }

        internal static readonly List<GameObject> s_Objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Camera> s_Cameras = new List<Camera>();
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        internal static readonly List<PendingDestroy> s_PendingDestroys = new List<PendingDestroy>();
        internal static List<GameObject> s_SceneRoots;	// while a scene is being built: its roots, activated once all exist
        internal static double s_Time, s_RealTime;

        static readonly Dictionary<Type, MethodInfo[]> s_Messages = new Dictionary<Type, MethodInfo[]>();
        static string s_ContentRoot;

        public static bool QuitRequested { get; set; }

        public static string ContentRoot
        {
            get
            {
                foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
                    for (DirectoryInfo d = new DirectoryInfo(start); d != null && s_ContentRoot == null; d = d.Parent)
                        if (File.Exists(Path.Combine(d.FullName, "src", "Game.csproj"))) s_ContentRoot = Path.Combine(d.FullName, "src");
                return s_ContentRoot;
            }
            set { s_ContentRoot = value; Loader.Clear(); }
        }

        public static IEnumerable<GameObject> SceneRoots
        {
            get { return s_Objects.Where(go => !go.m_Destroyed && go.m_Transform.m_Parent == null).ToArray(); }
        }

        public static void Reset()
        {
            DestroyScene(false);
            foreach (Coroutine c in s_Coroutines) c.m_Done = true;
            s_Objects.Clear();
            s_Behaviours.Clear();
            s_Cameras.Clear();
            s_Coroutines.Clear();
            s_PendingDestroys.Clear();
            s_Time = s_RealTime = 0;
            Time.frameCount = 0;
            Time.time = Time.deltaTime = Time.unscaledDeltaTime = Time.realtimeSinceStartup = 0f;
            Time.timeScale = 1f;
            Input.Clear();
            PlayerPrefs.Clear();
            Loader.Clear();
            SceneManager.Clear();
            QualitySettings.s_Level = 0;
            QuitRequested = false;
        }

        public static void Step(float deltaTime = 1f / 30f)
        {
            Input.BeginFrame();
            SceneManager.ApplyPending();

            Time.frameCount++;
            Time.unscaledDeltaTime = deltaTime;
            // Scaled by timeScale with no cap, whereas Unity clamps deltaTime to
            // Time.maximumDeltaTime.
            Time.deltaTime = deltaTime * Time.timeScale;
            s_Time += Time.deltaTime;
            s_RealTime += deltaTime;
            Time.time = (float)s_Time;
            Time.realtimeSinceStartup = (float)s_RealTime;

            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                if (!mb.m_Started && mb.m_OnEnabled && !mb.m_Destroyed)
                {
                    mb.m_Started = true;
                    IEnumerator routine = Send(mb, Message.Start) as IEnumerator;
                    if (routine != null && !mb.m_Destroyed && mb.gameObject.activeInHierarchy) Coroutine.Start(mb, routine);
                }
            // FixedUpdate runs exactly once per Step whatever deltaTime is, whereas Unity runs it
            // once per fixed timestep, so zero or several times in a frame.
            SendToStarted(Message.FixedUpdate);
            SendToStarted(Message.Update);
            foreach (Coroutine c in s_Coroutines.ToArray())
                if (c.Due) c.Resume();
            SendToStarted(Message.LateUpdate);

            for (int pass = 0; pass < 100; pass++)
            {
                List<PendingDestroy> due = s_PendingDestroys.Where(p => p.time <= s_Time + 1e-6).ToList();
                if (due.Count == 0) break;
                s_PendingDestroys.RemoveAll(p => p.time <= s_Time + 1e-6);
                foreach (PendingDestroy p in due) DestroyNow(p.obj);
            }
            s_Objects.RemoveAll(go => go.m_Destroyed);
            s_Behaviours.RemoveAll(mb => mb.m_Destroyed);
            s_Cameras.RemoveAll(c => c.m_Destroyed);
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        public static void Run(float seconds, float deltaTime = 1f / 30f)
        {
            int frames = (int)Math.Ceiling(seconds / deltaTime - 1e-4);
            for (int i = 0; i < frames; i++) Step(deltaTime);
        }

        // Application.Quit: the running behaviours get OnApplicationQuit once, then the program ends.
        internal static void Quit()
        {
            if (!QuitRequested) SendToStarted(Message.OnApplicationQuit);
            QuitRequested = true;
        }

        static void SendToStarted(Message m)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
                if (mb.m_Started && mb.m_OnEnabled && !mb.m_Destroyed)
                    Send(mb, m);
        }

        static MethodInfo[] MessagesOf(Type type)
        {
            MethodInfo[] found;
            if (s_Messages.TryGetValue(type, out found)) return found;
            string[] names = Enum.GetNames(typeof(Message));
            found = new MethodInfo[names.Length];
            for (int i = 0; i < names.Length; i++)
                for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                {
                    MethodInfo m = t.GetMethod(names[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    if (m != null) { found[i] = m; break; }
                }
            s_Messages[type] = found;
            return found;
        }

        internal static object Send(Object target, Message message)
        {
            MethodInfo m = MessagesOf(target.GetType())[(int)message];
            if (m == null) return null;
            try
            {
                return m.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        internal static void Register(Component c)
        {
            if (c is MonoBehaviour) s_Behaviours.Add((MonoBehaviour)c);
            else if (c is Camera) s_Cameras.Add((Camera)c);
        }

        internal static void AwakeAndEnable(MonoBehaviour mb)
        {
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                Send(mb, Message.Awake);
            }
            if (mb.m_Enabled && !mb.m_OnEnabled && !mb.m_Destroyed && mb.gameObject.activeInHierarchy)
            {
                mb.m_OnEnabled = true;
                Send(mb, Message.OnEnable);
            }
        }

        internal static void Activate(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                if (go.m_Destroyed || !go.activeInHierarchy) return;
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && !mb.m_Destroyed) AwakeAndEnable(mb);
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
                if (child.m_GameObject.m_ActiveSelf && !child.m_GameObject.m_Destroyed && go.activeInHierarchy)
                    Activate(child.m_GameObject);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.m_Destroyed) continue;
                if (mb.m_OnEnabled)
                {
                    mb.m_OnEnabled = false;
                    Send(mb, Message.OnDisable);
                }
                mb.StopAllCoroutines();
            }
            foreach (Transform child in go.m_Transform.m_Children.ToArray())
                if (child.m_GameObject.m_ActiveSelf && !child.m_GameObject.m_Destroyed)
                    Deactivate(child.m_GameObject);
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.m_Destroyed || obj.m_Destroying) return;
            GameObject owner = obj as GameObject ?? (obj as Component)?.m_GameObject;
            if (owner != null && owner.m_IsAsset)
            {
                Debug.LogError("Destroying assets is not permitted to avoid data loss.");
                return;
            }
            if (obj is GameObject go)
            {
                DestroyTree(go);
                Transform parent = go.m_Transform.m_Parent;
                if (parent != null) parent.m_Children.Remove(go.m_Transform);
                go.m_Transform.m_Parent = null;
            }
            else if (obj is Transform)
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.m_GameObject.m_Components.Remove(c);
            }
            else if (obj is ScriptableObject so)
            {
                so.m_Destroying = true;
                Send(so, Message.OnDisable);
                Send(so, Message.OnDestroy);
                so.m_Destroyed = true;
            }
            else
                obj.m_Destroyed = true;
        }

        // As Unity: the whole tree is disabled (OnDisable) before any of it is destroyed (OnDestroy).
        static void DestroyTree(GameObject root)
        {
            var tree = new List<GameObject>();
            CollectTree(root, tree);
            var components = tree.SelectMany(go => go.m_Components.ToArray()).Where(c => !c.m_Destroyed && !c.m_Destroying).ToList();
            foreach (Component c in components) DisableForDestroy(c);
            foreach (Component c in components) FinishDestroy(c);
            foreach (GameObject go in tree) go.m_Destroyed = true;
        }

        static void CollectTree(GameObject go, List<GameObject> tree)
        {
            go.m_Destroying = true;
            tree.Add(go);
            foreach (Transform child in go.m_Transform.m_Children.ToArray()) CollectTree(child.m_GameObject, tree);
        }

        static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed || c.m_Destroying) return;
            DisableForDestroy(c);
            FinishDestroy(c);
        }

        static void DisableForDestroy(Component c)
        {
            c.m_Destroying = true;
            if (c is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
                if (mb.m_OnEnabled)
                {
                    mb.m_OnEnabled = false;
                    Send(mb, Message.OnDisable);
                }
            }
        }

        static void FinishDestroy(Component c)
        {
            if (c is MonoBehaviour mb && mb.m_Awoken)
            {
                Send(mb, Message.OnDestroy);
                mb.StopAllCoroutines();
            }
            c.m_Destroyed = true;
        }

        internal static void DestroyScene(bool keepDontDestroyOnLoad = true)
        {
            foreach (GameObject go in s_Objects.ToArray())
                if (!go.m_Destroyed && go.m_Transform.m_Parent == null && !(keepDontDestroyOnLoad && go.m_DontDestroyOnLoad))
                    DestroyNow(go);
        }
    }
}
