/*
 * Stores an integer x, y pair that several protobuf records nest as their coordinate.
 */
using ProtoBuf;

namespace DataStore
{
    [ProtoContract]
    public class CoordData
    {
        [ProtoMember(1)] public int x;
        [ProtoMember(2)] public int y;
    }
}
