// Stand-in for UnityEngine's ScriptableObject and TextAsset (Unity is not here).
using System;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// In this stub CreateInstance(Type) is internal, while Unity's is public; in both, Awake and
    /// then OnEnable run before the instance is returned.
    /// </summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        internal static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)Serialized.New(type);
            Engine.Send(so, Engine.Message.Awake);
            Engine.Send(so, Engine.Message.OnEnable);
            return so;
        }
    }

    public class TextAsset : Object
    {
        internal byte[] m_Bytes = new byte[0];

        public byte[] bytes { get { return m_Bytes; } }

        public string text
        {
            get
            {
                int bom = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_Bytes, bom, m_Bytes.Length - bom);
            }
        }
    }
}
