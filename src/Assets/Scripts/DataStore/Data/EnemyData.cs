/*
 * Describes an enemy at integer x, y for protobuf: champion flag, nested name, health and a
 * numeric state.
 */
using ProtoBuf;

namespace DataStore
{
    [ProtoContract]
    public class EnemyData
    {
        [ProtoMember(1)] public int x;
        [ProtoMember(2)] public int y;
        [ProtoMember(3)] public bool champion;
        [ProtoMember(4)] public CharacterData character = new CharacterData();
        [ProtoMember(5)] public int health;
        [ProtoMember(6)] public int state;
    }
}
