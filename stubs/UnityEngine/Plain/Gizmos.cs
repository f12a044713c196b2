// Stand-in for UnityEngine.Gizmos (Unity is not here): editor drawing, does nothing.
namespace UnityEngine
{
	public static class Gizmos
	{
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}
}
