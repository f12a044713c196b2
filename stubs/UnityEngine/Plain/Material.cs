// Stand-in for UnityEngine.Material (Unity is not here): nothing is drawn; the shader, colours and texture offsets/scales are kept.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		[SerializeField] private Shader m_Shader;
		private Dictionary<string, Color> m_Colors = new Dictionary<string, Color> { { "_Color", Color.white } };
		private Dictionary<string, Vector2> m_TextureOffsets = new Dictionary<string, Vector2>();
		private Dictionary<string, Vector2> m_TextureScales = new Dictionary<string, Vector2>();

		public Material()
		{
			m_Shader = Shader.Find("Standard");
		}

		public Material(Shader shader)
		{
			m_Shader = shader;
		}

		public Shader shader { get { return m_Shader; } set { m_Shader = value; } }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

		public Color GetColor(string name)
		{
			Color c;
			return m_Colors.TryGetValue(name, out c) ? c : default(Color);
		}

		public void SetColor(string name, Color value)
		{
			m_Colors[name] = value;
		}

		// A material has "_Color" and every property the code has set on it.
		public bool HasProperty(string name)
		{
			return m_Colors.ContainsKey(name) || m_TextureOffsets.ContainsKey(name) || m_TextureScales.ContainsKey(name);
		}

		public void SetTextureOffset(string name, Vector2 value)
		{
			m_TextureOffsets[name] = value;
		}

		public void SetTextureScale(string name, Vector2 value)
		{
			m_TextureScales[name] = value;
		}

		internal Material CopyInstance()
		{
			var copy = new Material(m_Shader) { name = name + " (Instance)" };
			copy.m_Colors = new Dictionary<string, Color>(m_Colors);
			copy.m_TextureOffsets = new Dictionary<string, Vector2>(m_TextureOffsets);
			copy.m_TextureScales = new Dictionary<string, Vector2>(m_TextureScales);
			return copy;
		}
	}

	public sealed class Shader : Object
	{
		private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

		// Every shader name is found (nothing is drawn); the same name gives the same shader.
		public static Shader Find(string name)
		{
			if (name == null)
				return null;
			Shader shader;
			if (!s_Shaders.TryGetValue(name, out shader) || shader == null)
			{
				shader = new Shader { name = name };
				s_Shaders[name] = shader;
			}
			return shader;
		}
	}
}
