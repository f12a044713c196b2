// Stand-in for UnityEngine.Rendering.ShadowCastingMode (Unity is not here).
namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode
	{
		Off = 0,
		On = 1
	}
}
