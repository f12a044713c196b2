/*
 * Describes a door at a coordinate with five protobuf flags; LocalDoorData exposes all of them
 * except trapSupport.
 */
using ProtoBuf;

namespace DataStore
{
    [ProtoContract]
    public class DoorData
    {
        [ProtoMember(1)] public CoordData coord = new CoordData();
        [ProtoMember(2)] public bool open;
        [ProtoMember(3)] public bool locked;
        [ProtoMember(4)] public bool boss;
        [ProtoMember(5)] public bool trap;
        [ProtoMember(6)] public bool trapSupport;
    }
}
