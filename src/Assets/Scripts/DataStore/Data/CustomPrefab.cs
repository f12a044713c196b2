/*
 * Names a prefab to place at a coordinate, with a blocking flag, for protobuf saves.
 */
using ProtoBuf;

namespace DataStore
{
    [ProtoContract]
    public class CustomPrefab
    {
        [ProtoMember(1)] public CoordData coord = new CoordData();
        [ProtoMember(2)] public string name;
        [ProtoMember(3)] public bool blocking;
    }
}
