// Stand-in for UnityEngine's Space (Unity is not here): the coordinate space of Transform.Translate/Rotate.
namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1
    }
}
