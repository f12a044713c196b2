/*
 * Protobuf contract of one room: explored flag and neighboring room ids.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace DataStore
{
    [ProtoContract]
    public class RoomData
    {
        [ProtoMember(1)] public bool explored;
        [ProtoMember(2)] public List<int> neighbors = new List<int>();
    }
}
