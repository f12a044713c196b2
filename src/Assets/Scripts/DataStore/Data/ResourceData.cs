/*
 * Protobuf contract of a player's resources: currency counts, gathered totals, upgrade levels
 * keyed by UpgradeType, and per-enemy tables keyed by name. The member numbers 1 to 12 fix the
 * wire format, so renumbering a field stops it reading data written under the old number.
 */
using System.Collections.Generic;
using DataStore2;
using ProtoBuf;

namespace DataStore
{
    [ProtoContract]
    public class ResourceData
    {
        [ProtoMember(1)] public int gold;
        [ProtoMember(2)] public int gems;
        [ProtoMember(3)] public int levelUnlocked;
        [ProtoMember(4)] public int gathered_level;
        [ProtoMember(5)] public int gathered_enemies;
        [ProtoMember(6)] public int gathered_gems;
        [ProtoMember(7)] public int gathered_gold;
        /// <summary>
        /// The collections start empty, so callers can add to them without a null check.
        /// </summary>
        [ProtoMember(8)] public Dictionary<UpgradeType, int> upgrades = new Dictionary<UpgradeType, int>();
        [ProtoMember(9)] public Dictionary<string, int> enemyStats = new Dictionary<string, int>();
        [ProtoMember(10)] public Dictionary<string, int> enemyRewardCounts = new Dictionary<string, int>();
        [ProtoMember(11)] public Dictionary<string, int> enemyRewardLimits = new Dictionary<string, int>();
        [ProtoMember(12)] public List<string> enemiesReclaimed = new List<string>();
    }
}
