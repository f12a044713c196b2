// Stand-in for UnityEngine.Mesh (Unity is not here): nothing is drawn; the arrays are kept.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		private Vector3[] m_Vertices = new Vector3[0];
		private Vector2[] m_UV = new Vector2[0];
		private Color[] m_Colors = new Color[0];
		private int[][] m_SubMeshes = { new int[0] };

		public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); } }
		public Vector2[] uv { get { return (Vector2[])m_UV.Clone(); } set { m_UV = value == null ? new Vector2[0] : (Vector2[])value.Clone(); } }
		public Color[] colors { get { return (Color[])m_Colors.Clone(); } set { m_Colors = value == null ? new Color[0] : (Color[])value.Clone(); } }

		// As Unity: reading gives the triangles of every submesh; writing makes a single submesh.
		public int[] triangles
		{
			get
			{
				var all = new List<int>();
				foreach (var sub in m_SubMeshes)
					all.AddRange(sub);
				return all.ToArray();
			}
			set { m_SubMeshes = new[] { value == null ? new int[0] : (int[])value.Clone() }; }
		}

		public int subMeshCount
		{
			get { return m_SubMeshes.Length; }
			set
			{
				var subs = new int[Math.Max(0, value)][];
				for (int i = 0; i < subs.Length; i++)
					subs[i] = i < m_SubMeshes.Length ? m_SubMeshes[i] : new int[0];
				m_SubMeshes = subs;
			}
		}

		/// <summary>
		/// An out-of-range submesh index throws here, while Unity logs an error; the triangle
		/// indices are not checked against the vertex count either.
		/// </summary>
		public void SetTriangles(int[] triangles, int submesh)
		{
			m_SubMeshes[submesh] = triangles == null ? new int[0] : (int[])triangles.Clone();
		}

		/// <summary>
		/// Unity computes normals from the triangles; this stub does nothing and keeps no normals.
		/// </summary>
		public void RecalculateNormals() { }

		internal bool TryGetLocalBounds(out Bounds bounds)
		{
			bounds = default(Bounds);
			if (m_Vertices.Length == 0)
				return false;
			bounds = new Bounds(m_Vertices[0], Vector3.zero);
			foreach (var v in m_Vertices)
				bounds.Encapsulate(v);
			return true;
		}

		internal Mesh Copy()
		{
			var copy = new Mesh { name = name + " Instance" };
			copy.m_Vertices = (Vector3[])m_Vertices.Clone();
			copy.m_UV = (Vector2[])m_UV.Clone();
			copy.m_Colors = (Color[])m_Colors.Clone();
			copy.m_SubMeshes = (int[][])m_SubMeshes.Clone();
			return copy;
		}
	}
}
