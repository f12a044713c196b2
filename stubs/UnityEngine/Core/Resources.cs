// Stand-in for UnityEngine.Resources (Unity is not here): loads the JSON prefabs/assets, text assets and art placeholders (blank, or with the fields the code reads) under the Resources folders of Engine.ContentRoot.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object { return Loader.Load(path, typeof(T)) as T; }
    }

    internal static class Loader
    {
        class Context
        {
            public string file;
            public GameObject root;
            public readonly List<KeyValuePair<Component, JsonElement>> fields = new List<KeyValuePair<Component, JsonElement>>();
        }

        /// <summary>
        /// Files ending in .xml, .html, .htm, .yaml or .fnt count as art in this stub, while Unity
        /// loads them as TextAsset.
        /// </summary>
        static readonly string[] s_TextExtensions = { ".csv", ".txt", ".json", ".bytes" };
        static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
        static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();
        static Dictionary<string, List<string>> s_Index;
        static Assembly[] s_Assemblies;

        internal static void Clear()
        {
            s_Index = null;
            s_Cache.Clear();
        }

        static Dictionary<string, List<string>> Index
        {
            get
            {
                if (s_Index != null) return s_Index;
                s_Index = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
                string root = Engine.ContentRoot;
                if (root == null || !Directory.Exists(root)) return s_Index;
                foreach (string dir in Directory.EnumerateDirectories(root, "Resources", SearchOption.AllDirectories))
                    foreach (string file in Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories))
                    {
                        string ext = Path.GetExtension(file);
                        if (ext == ".meta" || ext == ".cs") continue;
                        string rel = Path.GetRelativePath(dir, file).Replace('\\', '/');
                        string key = rel.Substring(0, rel.Length - ext.Length);
                        List<string> list;
                        if (!s_Index.TryGetValue(key, out list)) s_Index[key] = list = new List<string>();
                        list.Add(file);
                    }
                return s_Index;
            }
        }

        static string Kind(string file)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            if (ext == ".prefab" || ext == ".asset") return ext;
            return s_TextExtensions.Contains(ext) ? "text" : "art";
        }

        static bool Fits(string kind, Type type)
        {
            // Loading as plain Object skips art files in this stub, so a path that holds only an
            // image gives null, unlike Unity, which returns that asset.
            if (type == typeof(Object)) return kind != "art";
            switch (kind)
            {
                case ".prefab": return type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type);
                case ".asset": return typeof(ScriptableObject).IsAssignableFrom(type);
                case "text": return type.IsAssignableFrom(typeof(TextAsset));
                default: return !type.IsAbstract && type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type) && !typeof(ScriptableObject).IsAssignableFrom(type) && type != typeof(TextAsset);
            }
        }

        internal static Object Load(string path, Type type)
        {
            List<string> files;
            if (path == null || !Index.TryGetValue(path.Trim('/'), out files)) return null;
            string file = files.FirstOrDefault(f => Fits(Kind(f), type));
            if (file == null) return null;
            Object cached;
            string kind = Kind(file);
            string key = kind == "art" ? file + "|" + type.FullName : file;
            if (!s_Cache.TryGetValue(key, out cached))
            {
                try
                {
                    if (kind == ".prefab") cached = LoadPrefab(file);
                    else if (kind == ".asset") cached = LoadAsset(file);
                    else
                    {
                        cached = kind == "text" ? new TextAsset { m_Bytes = File.ReadAllBytes(file) } : (Object)Serialized.New(type);
                        if (kind == "art" && new FileInfo(file).Length > 0)	// a placeholder that the code reads (a mesh's vertices) holds its fields as JSON
                            using (JsonDocument doc = Parse(file)) ApplyFields(cached, doc.RootElement, new Context { file = file });
                        cached.m_Name = Path.GetFileNameWithoutExtension(file);
                        s_Cache[key] = cached;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError("Resources: cannot load '" + file + "': " + e.Message);
                    s_Cache.Remove(key);
                    return null;
                }
            }
            if (cached is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
            return type.IsInstanceOfType(cached) ? cached : null;
        }

        static JsonDocument Parse(string file)
        {
            return JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
        }

        static GameObject LoadPrefab(string file)
        {
            using (JsonDocument doc = Parse(file))
            {
                Context ctx = new Context { file = file };
                GameObject root = BuildNode(doc.RootElement, null, ctx, Path.GetFileNameWithoutExtension(file));
                ctx.root = root;
                s_Cache[file] = root;
                foreach (KeyValuePair<Component, JsonElement> pair in ctx.fields) ApplyFields(pair.Key, pair.Value, ctx);
                foreach (Component c in root.GetComponentsInChildren<Component>(true)) Serialized.Normalize(c);
                return root;
            }
        }

        static ScriptableObject LoadAsset(string file)
        {
            using (JsonDocument doc = Parse(file))
            {
                Context ctx = new Context { file = file };
                string typeName = doc.RootElement.GetProperty("type").GetString();
                Type type = FindType(typeName, typeof(ScriptableObject));
                if (type == null) throw new InvalidOperationException("unknown ScriptableObject type '" + typeName + "'");
                ScriptableObject so = (ScriptableObject)Serialized.New(type);
                so.m_Name = Path.GetFileNameWithoutExtension(file);
                s_Cache[file] = so;
                JsonElement fields;
                if (doc.RootElement.TryGetProperty("fields", out fields)) ApplyFields(so, fields, ctx);
                Serialized.Normalize(so);
                Engine.Send(so, Engine.Message.Awake);
                Engine.Send(so, Engine.Message.OnEnable);
                return so;
            }
        }

        static GameObject BuildNode(JsonElement node, Transform parent, Context ctx, string defaultName)
        {
            JsonElement v, components, children;
            bool hasComponents = node.TryGetProperty("components", out components);
            bool rect = node.TryGetProperty("rect", out v) && v.GetBoolean()
                || hasComponents && components.EnumerateArray().Any(c => c.TryGetProperty("type", out v) && v.GetString().EndsWith("RectTransform"));
            GameObject go = new GameObject(node.TryGetProperty("name", out v) ? v.GetString() : defaultName, true, rect);
            if (node.TryGetProperty("active", out v)) go.m_ActiveSelf = v.GetBoolean();
            if (node.TryGetProperty("layer", out v)) go.layer = v.GetInt32();
            Transform t = go.m_Transform;
            if (node.TryGetProperty("position", out v)) t.m_LocalPosition = (Vector3)Convert(v, typeof(Vector3), ctx);
            if (node.TryGetProperty("rotation", out v)) t.m_LocalRotation = (Quaternion)Convert(v, typeof(Quaternion), ctx);
            if (node.TryGetProperty("scale", out v)) t.m_LocalScale = (Vector3)Convert(v, typeof(Vector3), ctx);
            if (parent != null)
            {
                t.m_Parent = parent;
                parent.m_Children.Add(t);
            }
            if (hasComponents)
                foreach (JsonElement c in components.EnumerateArray())
                {
                    string typeName = c.GetProperty("type").GetString();
                    Type type = FindType(typeName, typeof(Component));
                    if (type == null)
                    {
                        Debug.LogError("Resources: unknown component type '" + typeName + "' in " + ctx.file);
                        continue;
                    }
                    Component comp = typeof(Transform).IsAssignableFrom(type) ? t : (Component)Serialized.New(type);
                    if (comp != t) go.Attach(comp);
                    if (c.TryGetProperty("enabled", out v) && comp is Behaviour) ((Behaviour)comp).m_Enabled = v.GetBoolean();
                    if (c.TryGetProperty("fields", out v)) ctx.fields.Add(new KeyValuePair<Component, JsonElement>(comp, v));
                }
            foreach (Component comp in go.m_Components.ToArray())
                foreach (RequireComponent rc in comp.GetType().GetCustomAttributes(typeof(RequireComponent), true))
                    foreach (Type req in new[] { rc.m_Type0, rc.m_Type1 })
                        if (req != null && !req.IsAbstract && go.GetComponent(req) == null)
                            go.Attach((Component)Serialized.New(req));
            if (node.TryGetProperty("children", out children))
                foreach (JsonElement child in children.EnumerateArray())
                    BuildNode(child, t, ctx, "GameObject");
            return go;
        }

        static void ApplyFields(object target, JsonElement fields, Context ctx)
        {
            Type type = target.GetType();
            foreach (JsonProperty p in fields.EnumerateObject())
            {
                FieldInfo f = null;
                PropertyInfo prop = null;
                for (Type t = type; t != null && f == null && prop == null; t = t.BaseType)
                {
                    const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                    f = t.GetField(p.Name, flags);
                    if (f == null) prop = t.GetProperty(p.Name, flags);
                    if (prop != null && !prop.CanWrite) prop = null;
                }
                if (f != null) f.SetValue(target, Convert(p.Value, f.FieldType, ctx));
                else if (prop != null) prop.SetValue(target, Convert(p.Value, prop.PropertyType, ctx));
                else Debug.LogWarning("Resources: " + type.Name + " has no field '" + p.Name + "' (" + ctx.file + ")");
            }
        }

        static float F(JsonElement e) { return e.ValueKind == JsonValueKind.String ? float.Parse(e.GetString(), CultureInfo.InvariantCulture) : e.GetSingle(); }

        static object Convert(JsonElement e, Type t, Context ctx)
        {
            if (e.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
            if (t == typeof(bool)) return e.ValueKind == JsonValueKind.Number ? e.GetDouble() != 0 : e.ValueKind == JsonValueKind.String ? bool.Parse(e.GetString()) : e.GetBoolean();
            if (t.IsEnum) return e.ValueKind == JsonValueKind.Number ? Enum.ToObject(t, e.GetInt64()) : Enum.Parse(t, e.GetString(), true);
            if (t.IsPrimitive)
            {
                double d = e.ValueKind == JsonValueKind.String ? double.Parse(e.GetString(), CultureInfo.InvariantCulture) : e.GetDouble();
                return System.Convert.ChangeType(d, t, CultureInfo.InvariantCulture);
            }
            JsonElement v;
            if (e.ValueKind == JsonValueKind.Object && (e.TryGetProperty("ref", out v) || e.TryGetProperty("path", out v))) return Reference(e, t, ctx);
            if (typeof(Object).IsAssignableFrom(t))
            {
                if (e.ValueKind == JsonValueKind.String) return Load(e.GetString(), t);
                Debug.LogWarning("Resources: expected a reference for " + t.Name + ", got " + e.GetRawText() + " (" + ctx.file + ")");
                return null;
            }
            if (t == typeof(Quaternion) && e.ValueKind == JsonValueKind.Array)
            {
                float[] q = e.EnumerateArray().Select(F).ToArray();
                return q.Length == 4 ? new Quaternion(q[0], q[1], q[2], q[3]) : Quaternion.Euler(q[0], q[1], q[2]);
            }
            if (t == typeof(Color) && e.ValueKind == JsonValueKind.String)
            {
                string hex = e.GetString().TrimStart('#');
                Func<int, float> c = i => i + 2 <= hex.Length ? int.Parse(hex.Substring(i, 2), NumberStyles.HexNumber) / 255f : 1f;
                return new Color(c(0), c(2), c(4), c(6));
            }
            if (t == typeof(Color) && e.ValueKind == JsonValueKind.Array)
            {
                float[] c = e.EnumerateArray().Select(F).ToArray();
                return new Color(c[0], c[1], c[2], c.Length > 3 ? c[3] : 1f);
            }
            if (t == typeof(AnimationCurve))
            {
                JsonElement keys = e.ValueKind == JsonValueKind.Object ? e.GetProperty("keys") : e;
                return new AnimationCurve(keys.EnumerateArray().Select(k =>
                {
                    float[] a = k.EnumerateArray().Select(F).ToArray();
                    return a.Length >= 4 ? new Keyframe(a[0], a[1], a[2], a[3]) : new Keyframe(a[0], a[1]);
                }).ToArray());
            }
            if (t.IsArray)
            {
                Type et = t.GetElementType();
                JsonElement[] items = e.EnumerateArray().ToArray();
                Array a = Array.CreateInstance(et, items.Length);
                for (int i = 0; i < items.Length; i++) a.SetValue(Convert(items[i], et, ctx), i);
                return a;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type et = t.GetGenericArguments()[0];
                IList list = (IList)Activator.CreateInstance(t);
                foreach (JsonElement item in e.EnumerateArray()) list.Add(Convert(item, et, ctx));
                return list;
            }
            if (e.ValueKind == JsonValueKind.Array)
            {
                JsonElement[] items = e.EnumerateArray().ToArray();
                ConstructorInfo ctor = t.GetConstructors().Where(c => c.GetParameters().Length == items.Length)
                    .OrderBy(c => c.GetParameters().All(p => p.ParameterType.IsPrimitive) ? 0 : 1).FirstOrDefault();
                if (ctor != null)
                    return ctor.Invoke(ctor.GetParameters().Select((p, i) => Convert(items[i], p.ParameterType, ctx)).ToArray());
            }
            if (e.ValueKind == JsonValueKind.Object)
            {
                object o = Serialized.New(t);
                ApplyFields(o, e, ctx);
                return o;
            }
            Debug.LogWarning("Resources: cannot read " + e.GetRawText() + " as " + t.Name + " (" + ctx.file + ")");
            return t.IsValueType ? Activator.CreateInstance(t) : null;
        }

        static Object Reference(JsonElement e, Type t, Context ctx)
        {
            JsonElement v;
            string componentName = e.TryGetProperty("component", out v) ? v.GetString() : null;
            Type componentType = componentName == null ? null : FindType(componentName, typeof(Component));
            Object found = null;
            if (e.TryGetProperty("ref", out v))
            {
                if (componentType != null)
                {
                    GameObject go = Load(v.GetString(), typeof(GameObject)) as GameObject;
                    if (go != null) found = go.GetComponent(componentType);
                }
                else
                    found = Load(v.GetString(), typeof(Object).IsAssignableFrom(t) ? t : typeof(Object));
            }
            else if (ctx.root != null)
            {
                string path = e.GetProperty("path").GetString();
                Transform tr = path == "" ? ctx.root.m_Transform : ctx.root.m_Transform.Find(path);
                if (tr != null)
                {
                    Type want = componentType ?? (typeof(Component).IsAssignableFrom(t) ? t : null);
                    found = want != null ? tr.m_GameObject.GetComponent(want) : tr.m_GameObject;
                }
            }
            if (found == null || !t.IsInstanceOfType(found))
            {
                Debug.LogWarning("Resources: reference " + e.GetRawText() + " to " + t.Name + " not found (" + ctx.file + ")");
                return null;
            }
            return found;
        }

        internal static Type FindType(string name, Type baseType)
        {
            Type found;
            string key = name + "|" + baseType.FullName;
            if (s_Types.TryGetValue(key, out found)) return found;
            if (s_Assemblies == null)
            {
                try { Assembly.Load("Game"); } catch (Exception) { }
                s_Assemblies = AppDomain.CurrentDomain.GetAssemblies().OrderBy(a => a.GetName().Name == "Game" ? 0 : 1).ToArray();
            }
            foreach (Assembly a in s_Assemblies)
            {
                Type[] types;
                try { types = a.GetTypes(); }
                catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(x => x != null).ToArray(); }
                found = types.FirstOrDefault(x => (x.FullName == name || x.Name == name || x.FullName.Replace('+', '.') == name) && baseType.IsAssignableFrom(x));
                if (found != null) break;
            }
            return s_Types[key] = found;
        }
    }
}
