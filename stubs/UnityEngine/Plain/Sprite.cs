// Stand-in for UnityEngine.Sprite (Unity is not here): a blank sprite with its bounds (1x1 units by default).
namespace UnityEngine
{
	public sealed class Sprite : Object
	{
		[SerializeField] private Bounds m_Bounds = new Bounds(Vector3.zero, new Vector3(1f, 1f, 0.2f));

		public Bounds bounds { get { return m_Bounds; } }
	}
}
