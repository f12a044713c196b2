/*
 * Describes a gold, gem or xp pile at x, y for protobuf, with an amount and a deleted flag.
 */
using ProtoBuf;

namespace DataStore
{
    [ProtoContract]
    public class GoldData
    {
        [ProtoMember(1)] public int x;
        [ProtoMember(2)] public int y;
        [ProtoMember(3)] public int value;
        [ProtoMember(4)] public GoldType type;
        [ProtoMember(5)] public bool deleted;
    }
}
