// Stand-in for UnityEngine.Animator (Unity is not here): no animation; the parameters are kept (a trigger is a bool that stays set: no state machine consumes it).
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Animator : Behaviour
	{
		private Dictionary<string, float> m_Floats;
		private Dictionary<string, bool> m_Bools;

		/// <summary>
		/// Stores any name; Unity warns on undefined ones.
		/// </summary>
		private Dictionary<string, bool> Bools { get { return m_Bools ?? (m_Bools = new Dictionary<string, bool>()); } }

		public void SetFloat(string name, float value)
		{
			if (m_Floats == null)
				m_Floats = new Dictionary<string, float>();
			m_Floats[name] = value;
		}

		public void SetBool(string name, bool value)
		{
			Bools[name] = value;
		}

		public bool GetBool(string name)
		{
			bool value;
			return Bools.TryGetValue(name, out value) && value;
		}

		public void SetTrigger(string name)
		{
			Bools[name] = true;
		}
	}
}
