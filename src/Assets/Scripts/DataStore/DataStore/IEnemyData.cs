/*
 * Read-write contract for an enemy: name, integer position, health, numeric state and champion
 * flag.
 */
namespace DataStore2
{
    public interface IEnemyData
    {
        string name { get; set; }
        int x { get; set; }
        int y { get; set; }
        int health { get; set; }
        int state { get; set; }
        bool champion { get; set; }
    }
}
