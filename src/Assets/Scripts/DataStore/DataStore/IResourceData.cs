/*
 * Contract over a player's resources: the counters as properties, and upgrades, enemy stats,
 * reward counts and limits, and reclaimed enemies reached through methods keyed by UpgradeType or
 * enemy name. Upgrades and enemy stats can be cleared, and reward counts reset per enemy.
 */
namespace DataStore2
{
    public interface IResourceData
    {
        int gold { get; set; }
        int gems { get; set; }
        int levelUnlocked { get; set; }
        int gathered_level { get; set; }
        int gathered_enemies { get; set; }
        int gathered_gems { get; set; }
        int gathered_gold { get; set; }

        int upgrade(UpgradeType type);
        void addUpgrade(UpgradeType type, int level);
        void clearUpgrades();

        void addEnemyStats(string enemy);
        int getEnemyStats(string enemy);
        void clearEnemyStats();
        void clearEnemyStats(string except);

        int getEnemyRewardCount(string enemy);
        int getEnemyRewardLimit(string enemy);
        void setEnemyRewardLimit(string enemy, int limit);
        void resetRewardCount(string enemy);

        bool isEnemyReclaimed(string enemy);
        void reclaimEnemy(string enemy);
    }
}
