/*
 * Describes a feature's content for protobuf: start and exit coordinates, named prefabs, doors,
 * chests, gold piles, enemies and traps, plus a floor name and two flags. It reuses the per-object
 * records that DungeonData lists, and every list starts empty rather than null.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace DataStore
{
    [ProtoContract]
    public class FeatureData
    {
        [ProtoMember(1)] public List<CoordData> startingPoints = new List<CoordData>();
        [ProtoMember(2)] public List<CoordData> exitPoints = new List<CoordData>();
        [ProtoMember(3)] public List<CustomPrefab> prefabs = new List<CustomPrefab>();
        [ProtoMember(4)] public List<DoorData> doors = new List<DoorData>();
        [ProtoMember(5)] public List<ChestData> chests = new List<ChestData>();
        [ProtoMember(6)] public List<GoldData> goldPiles = new List<GoldData>();
        [ProtoMember(7)] public List<EnemyData> enemies = new List<EnemyData>();
        [ProtoMember(8)] public List<TrapData> traps = new List<TrapData>();
        [ProtoMember(9)] public string floor;
        [ProtoMember(10)] public bool dynamicContent;
        [ProtoMember(11)] public bool populate;
    }
}
