// Stand-in for UnityEngine's Component, Behaviour and MonoBehaviour (Unity is not here): component lookups, enabled, coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public Transform transform { get { return m_GameObject != null ? m_GameObject.m_Transform : null; } }
        public GameObject gameObject { get { return m_GameObject; } }

        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(); }
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                MonoBehaviour mb = this as MonoBehaviour;
                if (mb == null || m_Destroyed || m_GameObject == null || m_GameObject.m_IsAsset || !mb.m_Awoken || !m_GameObject.activeInHierarchy) return;
                if (value && !mb.m_OnEnabled) { mb.m_OnEnabled = true; Engine.Send(mb, Engine.Message.OnEnable); }
                else if (!value && mb.m_OnEnabled) { mb.m_OnEnabled = false; Engine.Send(mb, Engine.Message.OnDisable); }
            }
        }

        public bool isActiveAndEnabled { get { return m_Enabled && !m_Destroyed && m_GameObject != null && m_GameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken, m_OnEnabled, m_Started;
        internal List<Coroutine> m_Coroutines;

        /// <summary>
        /// Only the IEnumerator form exists here; Unity can also start and stop a coroutine by its
        /// method name.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (m_Destroyed || m_Destroying || m_GameObject == null || m_GameObject.m_IsAsset || !m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutine.Start(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.m_Owner == this) routine.Stop();
        }

        public void StopCoroutine(IEnumerator routine)
        {
            if (m_Coroutines == null || routine == null) return;
            foreach (Coroutine c in m_Coroutines.ToArray())
                if (c.m_Routine == routine) c.Stop();
        }

        public void StopAllCoroutines()
        {
            if (m_Coroutines == null) return;
            foreach (Coroutine c in m_Coroutines.ToArray()) c.Stop();
        }
    }
}
