// Stand-in for UnityEngine.MeshFilter (Unity is not here): keeps the mesh reference.
namespace UnityEngine
{
	public sealed class MeshFilter : Component
	{
		[SerializeField] private Mesh m_Mesh;
		private Mesh m_Owned;	// the mesh this filter copied or was given through .mesh

		public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }

		// As Unity: the first access copies the shared mesh for this filter only (or creates one when there is none).
		public Mesh mesh
		{
			get
			{
				if (m_Mesh == null || !ReferenceEquals(m_Mesh, m_Owned))
				{
					m_Mesh = m_Mesh == null ? new Mesh() : m_Mesh.Copy();
					m_Owned = m_Mesh;
				}
				return m_Mesh;
			}
			set
			{
				m_Mesh = value;
				m_Owned = value;
			}
		}
	}
}
