// Stand-in for UnityEngine's Renderer, MeshRenderer, SpriteRenderer and TrailRenderer (Unity is not here): nothing is drawn; the state is kept.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Renderer : Component
	{
		[SerializeField] private bool m_Enabled = true;
		[SerializeField] private Material[] m_Materials = new Material[0];
		[SerializeField] private bool m_ReceiveShadows = true;
		[SerializeField] private ShadowCastingMode m_CastShadows = ShadowCastingMode.On;
		private List<Material> m_Instances;	// the copies this renderer made (renderer.material semantics)

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public bool receiveShadows { get { return m_ReceiveShadows; } set { m_ReceiveShadows = value; } }
		public ShadowCastingMode shadowCastingMode { get { return m_CastShadows; } set { m_CastShadows = value; } }

		/// <summary>
		/// Read-only in this stub, unlike Unity, where sharedMaterial can also be set.
		/// </summary>
		public Material sharedMaterial { get { return m_Materials != null && m_Materials.Length > 0 ? m_Materials[0] : null; } }

		// As Unity: the first access copies the shared material for this renderer only (a renderer without one gets a default material).
		public Material material
		{
			get
			{
				if (m_Materials == null || m_Materials.Length == 0)
					m_Materials = new Material[1];
				return Instance(0);
			}
			set
			{
				var array = m_Materials != null && m_Materials.Length > 0 ? (Material[])m_Materials.Clone() : new Material[1];
				array[0] = value;
				m_Materials = array;
			}
		}

		public Material[] materials
		{
			get
			{
				int count = m_Materials == null ? 0 : m_Materials.Length;
				var result = new Material[count];
				for (int i = 0; i < count; i++)
					result[i] = Instance(i);
				return result;
			}
			set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
		}

		// World-space box of the local bounds (mesh, sprite, or a unit box) through the transform.
		public Bounds bounds
		{
			get
			{
				Bounds local = LocalBounds();
				Vector3 min = local.min, max = local.max;
				Bounds world = new Bounds(transform.TransformPoint(min), Vector3.zero);
				for (int i = 1; i < 8; i++)
				{
					var corner = new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z);
					world.Encapsulate(transform.TransformPoint(corner));
				}
				return world;
			}
		}

		internal virtual Bounds LocalBounds()
		{
			return new Bounds(Vector3.zero, Vector3.one);
		}

		private Material Instance(int index)
		{
			if (m_Instances == null)
				m_Instances = new List<Material>();
			Material shared = m_Materials[index];
			if (shared != null && m_Instances.Contains(shared))
				return shared;
			Material copy = shared != null ? shared.CopyInstance() : new Material { name = "Default-Material (Instance)" };
			var array = (Material[])m_Materials.Clone();
			array[index] = copy;
			m_Materials = array;
			m_Instances.Add(copy);
			return copy;
		}
	}

	public class MeshRenderer : Renderer
	{
		internal override Bounds LocalBounds()
		{
			var filter = GetComponent<MeshFilter>();
			Bounds local;
			if (filter != null && filter.sharedMesh != null && filter.sharedMesh.TryGetLocalBounds(out local))
				return local;
			return base.LocalBounds();
		}
	}

	public sealed class SpriteRenderer : Renderer
	{
		[SerializeField] private Sprite m_Sprite;

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }

		internal override Bounds LocalBounds()
		{
			return m_Sprite != null ? m_Sprite.bounds : base.LocalBounds();
		}
	}

	public sealed class TrailRenderer : Renderer
	{
		[SerializeField] private float m_Time = 5f;

		public float time { get { return m_Time; } set { m_Time = value; } }
	}
}
