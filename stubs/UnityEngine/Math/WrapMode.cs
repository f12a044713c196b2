// Stand-in for UnityEngine's WrapMode (Unity is not here): what an AnimationCurve does outside its keys.
namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Clamp = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8
    }
}
