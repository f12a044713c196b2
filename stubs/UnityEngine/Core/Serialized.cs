// Stand-in for Unity's serializer as Instantiate uses it (Unity is not here): which fields are serialized, deep copy with references remapped inside the copied tree, never-null collections.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal enum Placement { Original, Local, World, Given }

    internal static class Serialized
    {
        /// <summary>
        /// Plain class fields are filled or copied only seven levels deep here, where Unity's
        /// serializer goes on to a depth of ten before it stops.
        /// </summary>
        const int MaxDepth = 7;
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        static readonly HashSet<Type> s_Core = new HashSet<Type> { typeof(object), typeof(ValueType), typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(GameObject), typeof(Transform), typeof(RectTransform) };

        internal static object New(Type t)
        {
            ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor != null) return ctor.Invoke(null);
            if (t.IsValueType) return Activator.CreateInstance(t);
            foreach (ConstructorInfo c in t.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                ParameterInfo[] ps = c.GetParameters();
                if (ps.All(p => p.IsOptional || p.IsDefined(typeof(ParamArrayAttribute), false)))
                    return c.Invoke(ps.Select(p => p.IsOptional ? p.DefaultValue : Array.CreateInstance(p.ParameterType.GetElementType(), 0)).ToArray());
            }
            return RuntimeHelpers.GetUninitializedObject(t);
        }

        internal static FieldInfo[] Fields(Type type)
        {
            FieldInfo[] fields;
            if (s_Fields.TryGetValue(type, out fields)) return fields;
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type t = type; t != null && !s_Core.Contains(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(Declared))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsNotSerialized && !f.IsInitOnly && !f.IsLiteral && IsSerializable(f.FieldType))
                        list.Add(f);
            return s_Fields[type] = list.ToArray();
        }

        static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsElement(t.GetElementType());
            if (IsList(t)) return IsElement(t.GetGenericArguments()[0]);
            return IsPlain(t);
        }

        static bool IsElement(Type e) { return !e.IsArray && !IsList(e) && IsSerializable(e); }

        // a [Serializable] class or struct of the project or of the stand-in (not a collection, delegate or System type)
        static bool IsPlain(Type t)
        {
            return !t.IsAbstract && !t.IsInterface && !t.IsGenericType && !t.IsPointer && !typeof(Delegate).IsAssignableFrom(t)
                && (t.Attributes & TypeAttributes.Serializable) != 0 && (t.Namespace == null || !t.Namespace.StartsWith("System"));
        }

        internal static object NullValue(Type t, int depth)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray && IsSerializable(t)) return Array.CreateInstance(t.GetElementType(), 0);
            if (IsList(t) && IsSerializable(t)) return Activator.CreateInstance(t);
            if (!t.IsValueType && IsPlain(t) && depth < MaxDepth)
            {
                object o = New(t);
                Normalize(o, depth + 1);
                return o;
            }
            return null;
        }

        // Unity's loader: serialized strings, lists, arrays and [Serializable] class fields are never null
        internal static void Normalize(object target, int depth = 0)
        {
            foreach (FieldInfo f in Fields(target.GetType()))
            {
                object v = f.GetValue(target);
                if (v == null)
                {
                    object n = NullValue(f.FieldType, depth);
                    if (n != null) f.SetValue(target, n);
                }
                else if (depth < MaxDepth && !(v is Object) && !(v is string) && !v.GetType().IsPrimitive && !v.GetType().IsEnum)
                {
                    if (v is IList list)
                    {
                        foreach (object e in list)
                            if (e != null && !(e is Object) && !e.GetType().IsValueType && IsPlain(e.GetType())) Normalize(e, depth + 1);
                    }
                    else if (IsPlain(v.GetType()))
                    {
                        Normalize(v, depth + 1);
                        if (v.GetType().IsValueType) f.SetValue(target, v);
                    }
                }
            }
        }

        static object CopyValue(object v, Type fieldType, Dictionary<object, object> map, int depth)
        {
            if (v == null) return NullValue(fieldType, depth);
            Type t = v.GetType();
            if (v is Object o)
            {
                object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            if (t.IsPrimitive || t.IsEnum || v is string) return v;
            if (v is Array a)
            {
                Type et = t.GetElementType();
                Array n = Array.CreateInstance(et, a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(CopyValue(a.GetValue(i), et, map, depth), i);
                return n;
            }
            if (v is IList list)
            {
                Type et = t.GetGenericArguments()[0];
                IList n = (IList)Activator.CreateInstance(t);
                foreach (object e in list) n.Add(CopyValue(e, et, map, depth));
                return n;
            }
            if (depth >= MaxDepth) return t.IsValueType ? v : null;
            object copy = t.IsValueType ? v : New(t);
            CopyFields(v, copy, map, depth + 1);
            return copy;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo f in Fields(from.GetType()))
                f.SetValue(to, CopyValue(f.GetValue(from), f.FieldType, map, depth));
        }

        internal static Object Instantiate(Object original, Transform parent, Placement placement, Vector3 position, Quaternion rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject srcGo = original as GameObject ?? (original as Component)?.m_GameObject;
            if (srcGo != null)
            {
                GameObject copy = CopyTree(srcGo, map);
                copy.m_Name = srcGo.m_Name + "(Clone)";
                foreach (KeyValuePair<object, object> pair in map.ToArray())
                    if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map, 0);
                Transform src = srcGo.m_Transform, t = copy.m_Transform;
                if (placement != Placement.Local)
                {
                    t.m_LocalPosition = placement == Placement.Given ? position : src.position;
                    t.m_LocalRotation = placement == Placement.Given ? rotation : src.rotation;
                }
                if (parent != null && placement != Placement.Given)
                    t.SetParent(parent, placement == Placement.World);
                if (Engine.s_SceneRoots != null && t.m_Parent == null) Engine.s_SceneRoots.Add(copy);
                else if (copy.activeInHierarchy) Engine.Activate(copy);
                return (Object)map[original];
            }
            if (original is ScriptableObject)
            {
                ScriptableObject so = (ScriptableObject)New(original.GetType());
                map[original] = so;
                CopyFields(original, so, map, 0);
                so.m_Name = original.m_Name + "(Clone)";
                Engine.Send(so, Engine.Message.Awake);
                Engine.Send(so, Engine.Message.OnEnable);
                return so;
            }
            Object other = original.ShallowCopy();
            other.m_Name = original.m_Name + "(Clone)";
            return other;
        }

        static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
        {
            RectTransform srcRect = src.m_Transform as RectTransform;
            GameObject go = new GameObject(src.m_Name, false, srcRect != null);
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.layer = src.layer;
            map[src] = go;
            Transform t = go.m_Transform;
            map[src.m_Transform] = t;
            t.m_LocalPosition = src.m_Transform.m_LocalPosition;
            t.m_LocalRotation = src.m_Transform.m_LocalRotation;
            t.m_LocalScale = src.m_Transform.m_LocalScale;
            if (srcRect != null) ((RectTransform)t).sizeDelta = srcRect.sizeDelta;
            foreach (Component c in src.m_Components)
            {
                if (c is Transform) continue;
                Component n = (Component)New(c.GetType());
                if (c is Behaviour) ((Behaviour)n).m_Enabled = ((Behaviour)c).m_Enabled;
                go.Attach(n);
                map[c] = n;
            }
            foreach (Transform child in src.m_Transform.m_Children)
            {
                Transform ct = CopyTree(child.m_GameObject, map).m_Transform;
                ct.m_Parent = t;
                t.m_Children.Add(ct);
            }
            return go;
        }
    }
}
