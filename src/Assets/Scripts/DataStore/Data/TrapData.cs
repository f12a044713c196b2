/*
 * Protobuf contract of a trap: grid coordinate, name, deleted flag and an int parameter.
 */
using ProtoBuf;

namespace DataStore
{
    [ProtoContract]
    public class TrapData
    {
        [ProtoMember(1)] public CoordData coord = new CoordData();
        [ProtoMember(2)] public string name;
        [ProtoMember(3)] public bool deleted;
        [ProtoMember(4)] public int parameters;
    }
}
