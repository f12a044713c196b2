// Stand-in for UnityEngine's coroutines and yield instructions (Unity is not here): null, WaitForSeconds, WaitForSecondsRealtime, nested IEnumerator/Coroutine.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal bool m_Done;
        internal int m_Frame;
        internal double m_ResumeAt = double.NegativeInfinity;
        internal bool m_Realtime;
        internal Coroutine m_Waiting, m_Waiter;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine { m_Owner = owner, m_Routine = routine };
            if (owner.m_Coroutines == null) owner.m_Coroutines = new List<Coroutine>();
            owner.m_Coroutines.Add(c);
            Engine.s_Coroutines.Add(c);
            c.Resume();
            return c;
        }

        internal bool Due
        {
            get
            {
                if (m_Done || m_Waiting != null || m_Frame >= Time.frameCount) return false;
                double now = m_Realtime ? Engine.s_RealTime : Engine.s_Time;
                return now >= m_ResumeAt - 1e-6;
            }
        }

        internal void Resume()
        {
            while (true)
            {
                object current;
                try
                {
                    if (!m_Routine.MoveNext()) { Finish(); return; }
                    current = m_Routine.Current;
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish();
                    return;
                }
                if (m_Done) return;
                m_Frame = Time.frameCount;
                m_ResumeAt = double.NegativeInfinity;
                WaitForSeconds wait = current as WaitForSeconds;
                if (wait != null) { m_ResumeAt = Engine.s_Time + wait.m_Seconds; m_Realtime = false; return; }
                WaitForSecondsRealtime real = current as WaitForSecondsRealtime;
                if (real != null) { m_ResumeAt = Engine.s_RealTime + real.m_Time; m_Realtime = true; return; }
                Coroutine child = current as Coroutine;
                if (current is IEnumerator nested) child = Start(m_Owner, nested);
                if (child == null) return;
                if (child.m_Done) continue;
                child.m_Waiter = this;
                m_Waiting = child;
                return;
            }
        }

        void Finish()
        {
            End();
            Coroutine waiter = m_Waiter;
            if (waiter != null && !waiter.m_Done && waiter.m_Waiting == this)
            {
                waiter.m_Waiting = null;
                waiter.Resume();
            }
        }

        void End()
        {
            m_Done = true;
            if (m_Owner.m_Coroutines != null) m_Owner.m_Coroutines.Remove(this);
        }

        internal void Stop() { if (!m_Done) End(); }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    /// <summary>
    /// Derives from YieldInstruction and holds only its constructor's time, whereas Unity's
    /// WaitForSecondsRealtime is a CustomYieldInstruction with a settable waitTime.
    /// </summary>
    public class WaitForSecondsRealtime : YieldInstruction
    {
        internal float m_Time;
        public WaitForSecondsRealtime(float time) { m_Time = time; }
    }
}
