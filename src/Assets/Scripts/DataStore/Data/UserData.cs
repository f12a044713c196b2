/*
 * Protobuf contract of a user: seed, hero and dungeon counts, resources and a head dungeon.
 */
using ProtoBuf;

namespace DataStore
{
    [ProtoContract]
    public class UserData
    {
        [ProtoMember(1)] public int seed;
        [ProtoMember(2)] public int heroCount;
        [ProtoMember(3)] public int dungeonCount;
        [ProtoMember(4)] public ResourceData resources;
        [ProtoMember(5)] public DungeonData dungeon_head;
    }
}
