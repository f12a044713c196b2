/*
 * Holds one saved dungeon for protobuf: seed, level, progress, hero, resources, a list for each
 * kind of placed object, two item lists and purchase names. Each list starts empty rather than
 * null, so a list that was never written reads back empty. LocalDungeonData can therefore count
 * and add without null checks.
 */
using System.Collections.Generic;
using DataStore2;
using ProtoBuf;

namespace DataStore
{
    [ProtoContract]
    public class DungeonData
    {
        [ProtoMember(1)] public int seed;
        [ProtoMember(2)] public int level;
        [ProtoMember(3)] public Progress progress;
        [ProtoMember(4)] public HeroData hero = new HeroData();
        [ProtoMember(5)] public ResourceData resources = new ResourceData();
        /// <summary>
        /// LocalDungeonData.room uses a room's position in this list as its id.
        /// </summary>
        [ProtoMember(6)] public List<RoomData> rooms = new List<RoomData>();
        [ProtoMember(7)] public List<DoorData> doors = new List<DoorData>();
        [ProtoMember(8)] public List<ChestData> chests = new List<ChestData>();
        [ProtoMember(9)] public List<GoldData> golds = new List<GoldData>();
        [ProtoMember(10)] public List<BreakableData> breakables = new List<BreakableData>();
        [ProtoMember(11)] public List<EnemyData> enemies = new List<EnemyData>();
        [ProtoMember(12)] public List<TrapData> traps = new List<TrapData>();
        [ProtoMember(13)] public List<InstanceData> instances = new List<InstanceData>();
        [ProtoMember(14)] public List<ItemData> items = new List<ItemData>();
        [ProtoMember(15)] public List<ItemData> inventory = new List<ItemData>();
        [ProtoMember(16)] public List<string> purchases = new List<string>();
    }
}
