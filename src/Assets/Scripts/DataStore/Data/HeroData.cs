/*
 * Stores the hero's saved state for protobuf.
 */
using System;
using ProtoBuf;

namespace DataStore
{
    [ProtoContract]
    public class HeroData
    {
        /// <summary>
        /// Each new record gets a random 32-hex-digit id, and loading overwrites it with the stored
        /// one.
        /// </summary>
        [ProtoMember(1)] public string id = Guid.NewGuid().ToString("N");
        [ProtoMember(2)] public string name;
        [ProtoMember(3)] public string mesh;
        [ProtoMember(4)] public string skin;
        [ProtoMember(5)] public int level;
        [ProtoMember(6)] public int xp;
        [ProtoMember(7)] public int hitpoints;
        [ProtoMember(8)] public int mana;
        [ProtoMember(9)] public int x;
        [ProtoMember(10)] public int y;
        /// <summary>
        /// Always written, so a saved 0 isn't skipped as default and reloaded as -1.
        /// </summary>
        [ProtoMember(11, IsRequired = true)] public int orientation = -1;
        [ProtoMember(12)] public bool champion;
        /// <summary>
        /// Loading replaces the six-slot array rather than appending to it.
        /// </summary>
        [ProtoMember(13, OverwriteList = true)] public int[] attributesBase = new int[6];
        [ProtoMember(14, OverwriteList = true)] public int[] attributesGained = new int[6];
    }
}
