/*
 * Wraps a ResourceData record as an IResourceData struct. Currency counters and gathered totals
 * pass straight through. Upgrade levels, per-enemy stats, reward counts and reward limits live in
 * keyed maps where a missing key reads as 0, and a list names the reclaimed enemies. The two
 * clearEnemyStats overloads reset these per-enemy collections together: one entirely, the other
 * keeping a single enemy.
 */
using System.Collections.Generic;
using DataStore;
using DataStore2;

namespace LocalDataStore
{
    public struct LocalResourceData : IResourceData
    {
        public readonly ResourceData _data;
        /// <summary>
        /// Null makes a fresh ResourceData. default(LocalResourceData) has no record, and every
        /// member throws.
        /// </summary>
        public LocalResourceData(ResourceData data = null)
        {
            if (data == null)
                _data = new ResourceData();
            else
                _data = data;
        }

        public static implicit operator ResourceData(LocalResourceData d)
        {
            return d._data;
        }

        public int gold
        {
            get
            {
                return _data.gold;
            }
            set
            {
                _data.gold = value;
            }
        }

        public int gems
        {
            get
            {
                return _data.gems;
            }
            set
            {
                _data.gems = value;
            }
        }

        public int levelUnlocked
        {
            get
            {
                return _data.levelUnlocked;
            }
            set
            {
                _data.levelUnlocked = value;
            }
        }

        public int gathered_level
        {
            get
            {
                return _data.gathered_level;
            }
            set
            {
                _data.gathered_level = value;
            }
        }

        public int gathered_enemies
        {
            get
            {
                return _data.gathered_enemies;
            }
            set
            {
                _data.gathered_enemies = value;
            }
        }

        public int gathered_gems
        {
            get
            {
                return _data.gathered_gems;
            }
            set
            {
                _data.gathered_gems = value;
            }
        }

        public int gathered_gold
        {
            get
            {
                return _data.gathered_gold;
            }
            set
            {
                _data.gathered_gold = value;
            }
        }

        /// <summary>
        /// TryGetValue leaves level at 0 when type has no entry, so an absent type reports level 0.
        /// </summary>
        public int upgrade(UpgradeType type)
        {
            int level;
            _data.upgrades.TryGetValue(type, out level);
            return level;
        }

        public void addUpgrade(UpgradeType type, int level)
        {
            // Indexer assignment adds or overwrites, so setting a type twice keeps only the latest
            // level.
            _data.upgrades[type] = level;
        }

        public void clearUpgrades()
        {
            _data.upgrades.Clear();
        }

        /// <summary>
        /// Bumps the enemy's stat and reward count by one each, starting from 0 for a new name. For
        /// example, stats 2 and count 1 become 3 and 2.
        /// </summary>
        public void addEnemyStats(string enemy)
        {
            _data.enemyStats[enemy] = getEnemyStats(enemy) + 1;
            _data.enemyRewardCounts[enemy] = getEnemyRewardCount(enemy) + 1;
        }

        public int getEnemyStats(string enemy)
        {
            int count;
            _data.enemyStats.TryGetValue(enemy, out count);
            return count;
        }

        public void clearEnemyStats()
        {
            _data.enemyStats.Clear();
            _data.enemyRewardCounts.Clear();
            _data.enemyRewardLimits.Clear();
            _data.enemiesReclaimed.Clear();
        }

        /// <summary>
        /// Keeps only the entries for except. For example, stats {a:3, b:1} with except a become
        /// {a:3}. If except is absent, each map is emptied, and every copy of except stays in the
        /// reclaimed list.
        /// </summary>
        public void clearEnemyStats(string except)
        {
            Keep(_data.enemyStats, except);
            Keep(_data.enemyRewardCounts, except);
            Keep(_data.enemyRewardLimits, except);
            _data.enemiesReclaimed.RemoveAll(e => e != except);
        }

        /// <summary>
        /// Reads the kept value before Clear, since clearing first would lose it. A null key throws
        /// from TryGetValue before anything is cleared.
        /// </summary>
        private static void Keep(Dictionary<string, int> values, string key)
        {
            int value;
            bool found = values.TryGetValue(key, out value);
            values.Clear();
            if (found)
                values[key] = value;
        }

        public int getEnemyRewardCount(string enemy)
        {
            int count;
            _data.enemyRewardCounts.TryGetValue(enemy, out count);
            return count;
        }

        /// <summary>
        /// A limit that was never set reads as 0.
        /// </summary>
        public int getEnemyRewardLimit(string enemy)
        {
            int limit;
            _data.enemyRewardLimits.TryGetValue(enemy, out limit);
            return limit;
        }

        public void setEnemyRewardLimit(string enemy, int limit)
        {
            _data.enemyRewardLimits[enemy] = limit;
        }

        /// <summary>
        /// Sets the count to 0 but leaves the enemy's stat total and limit untouched.
        /// </summary>
        public void resetRewardCount(string enemy)
        {
            _data.enemyRewardCounts[enemy] = 0;
        }

        public bool isEnemyReclaimed(string enemy)
        {
            return _data.enemiesReclaimed.Contains(enemy);
        }

        /// <summary>
        /// The Contains check keeps each name at most once, so reclaiming twice adds nothing.
        /// </summary>
        public void reclaimEnemy(string enemy)
        {
            if (!_data.enemiesReclaimed.Contains(enemy))
                _data.enemiesReclaimed.Add(enemy);
        }
    }
}
