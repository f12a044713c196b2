/*
 * Describes a chest for protobuf saves: coordinate, large flag, open and deleted state, and an
 * integer value.
 */
using ProtoBuf;

namespace DataStore
{
    [ProtoContract]
    public class ChestData
    {
        [ProtoMember(1)] public CoordData coord = new CoordData();
        [ProtoMember(2)] public bool large;
        [ProtoMember(3)] public bool open;
        [ProtoMember(4)] public bool deleted;
        [ProtoMember(5)] public int value;
    }
}
