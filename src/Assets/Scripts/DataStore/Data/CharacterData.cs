/*
 * Carries just a character name for protobuf, nested in EnemyData.
 */
using ProtoBuf;

namespace DataStore
{
    [ProtoContract]
    public class CharacterData
    {
        [ProtoMember(1)] public string name;
    }
}
