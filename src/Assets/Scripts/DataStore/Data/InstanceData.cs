/*
 * Describes a named object at x, y for protobuf, with an integer value and a deleted flag.
 */
using ProtoBuf;

namespace DataStore
{
    [ProtoContract]
    public class InstanceData
    {
        [ProtoMember(1)] public string name;
        [ProtoMember(2)] public int value;
        [ProtoMember(3)] public int x;
        [ProtoMember(4)] public int y;
        [ProtoMember(5)] public bool deleted;
    }
}
