// Stand-in for UnityEngine's AnimationCurve (Unity is not here): keys evaluated by cubic Hermite interpolation with their tangents.
using System;

namespace UnityEngine
{
    [Serializable]
    public class AnimationCurve
    {
        [SerializeField]
        private Keyframe[] m_Keys;

        public WrapMode preWrapMode = WrapMode.Clamp;
        public WrapMode postWrapMode = WrapMode.Clamp;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public Keyframe[] keys
        {
            get { return (Keyframe[])m_Keys.Clone(); }
            set
            {
                m_Keys = value == null ? new Keyframe[0] : (Keyframe[])value.Clone();
                Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time));
            }
        }

        public int length { get { return m_Keys.Length; } }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(
                new Keyframe(timeStart, valueStart, 0f, tangent),
                new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }

        public float Evaluate(float time)
        {
            Keyframe[] k = m_Keys;
            if (k.Length == 0)
                return 0f;
            if (k.Length == 1)
                return k[0].value;

            float start = k[0].time;
            float end = k[k.Length - 1].time;
            float span = end - start;
            if (time < start)
                time = Wrap(time, start, span, preWrapMode);
            else if (time > end)
                time = Wrap(time, start, span, postWrapMode);

            if (time <= start)
                return k[0].value;
            if (time >= end)
                return k[k.Length - 1].value;

            int i = 1;
            while (k[i].time < time)
                i++;
            return Hermite(k[i - 1], k[i], time);
        }

        private static float Wrap(float time, float start, float span, WrapMode mode)
        {
            if (span <= 0f)
                return start;
            if (mode == WrapMode.Loop)
            {
                float t = (time - start) % span;
                if (t < 0f)
                    t += span;
                return start + t;
            }
            if (mode == WrapMode.PingPong)
            {
                float t = (time - start) % (2f * span);
                if (t < 0f)
                    t += 2f * span;
                return start + (t > span ? 2f * span - t : t);
            }
            return time;
        }

        /// <summary>
        /// Keys here carry no weights, so each segment is a plain cubic Hermite, unlike Unity,
        /// where a weighted key reshapes its segment.
        /// </summary>
        private static float Hermite(Keyframe k0, Keyframe k1, float time)
        {
            float dt = k1.time - k0.time;
            if (dt <= 0f)
                return k1.value;
            float m0 = k0.outTangent;
            float m1 = k1.inTangent;
            if (float.IsInfinity(m0) || float.IsInfinity(m1))
                return k0.value;

            float t = (time - k0.time) / dt;
            float t2 = t * t;
            float t3 = t2 * t;
            float h00 = 2f * t3 - 3f * t2 + 1f;
            float h10 = t3 - 2f * t2 + t;
            float h01 = -2f * t3 + 3f * t2;
            float h11 = t3 - t2;
            return h00 * k0.value + h10 * dt * m0 + h01 * k1.value + h11 * dt * m1;
        }
    }
}
