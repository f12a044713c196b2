/*
 * Describes a breakable for protobuf saves: coordinate, integer value and broken state.
 */
using ProtoBuf;

namespace DataStore
{
    [ProtoContract]
    public class BreakableData
    {
        [ProtoMember(1)] public CoordData coord = new CoordData();
        [ProtoMember(2)] public int value;
        [ProtoMember(3)] public bool broken;
    }
}
