// Stand-in for UnityEngine.ParticleSystem, legacy Unity 5 API (Unity is not here): nothing is simulated; play state and a particle list are kept.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class ParticleSystem : Component
	{
		public struct Particle
		{
			public Vector3 position { get; set; }
			public Vector3 velocity { get; set; }
		}

		[SerializeField] private float m_Duration = 5f;
		[SerializeField] private bool m_Looping = true;
		[SerializeField] private bool m_PlayOnAwake = true;
		[SerializeField] private int m_MaxParticles = 1000;
		[SerializeField] private float m_StartSpeed = 5f;
		private List<Particle> m_Particles;
		private bool m_Awoken;
		private bool m_Playing;
		private float m_PlayStart;

		public float duration { get { return m_Duration; } }
		public int maxParticles { get { return m_MaxParticles; } }
		public float startSpeed { get { return m_StartSpeed; } }
		public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }

		// A system that does not loop stops by itself once its duration has passed (scaled time).
		public bool isPlaying
		{
			get
			{
				Wake();
				if (m_Playing && !m_Looping && Time.time - m_PlayStart >= m_Duration)
					m_Playing = false;
				return m_Playing;
			}
		}

		public bool isStopped { get { return !isPlaying; } }

		public void Play()
		{
			Wake();
			if (isPlaying)
				return;
			m_Playing = true;
			m_PlayStart = Time.time;
		}

		public void Stop()
		{
			Wake();
			m_Playing = false;
		}

		public void Clear()
		{
			Particles.Clear();
		}

		/// <summary>
		/// Each particle starts at the transform, moving forward at startSpeed, and stays until
		/// Clear or SetParticles; Unity uses the shape module and lifetimes.
		/// </summary>
		public void Emit(int count)
		{
			for (int i = 0; i < count && Particles.Count < m_MaxParticles; i++)
				Particles.Add(new Particle { position = transform.position, velocity = transform.forward * m_StartSpeed });
		}

		public int GetParticles(Particle[] particles)
		{
			int count = System.Math.Min(particles.Length, Particles.Count);
			Particles.CopyTo(0, particles, 0, count);
			return count;
		}

		public void SetParticles(Particle[] particles, int size)
		{
			Particles.Clear();
			for (int i = 0; i < size && i < particles.Length && i < m_MaxParticles; i++)
				Particles.Add(particles[i]);
		}

		private List<Particle> Particles { get { return m_Particles ?? (m_Particles = new List<Particle>()); } }

		// Unity starts a playOnAwake system when its object wakes; the stand-in does it on first use.
		private void Wake()
		{
			if (m_Awoken)
				return;
			m_Awoken = true;
			if (m_PlayOnAwake)
			{
				m_Playing = true;
				m_PlayStart = Time.time;
			}
		}
	}
}
