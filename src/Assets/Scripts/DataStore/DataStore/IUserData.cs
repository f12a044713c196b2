/*
 * Contract of a user: seed, resources and head dungeon, with heroes and dungeons added through
 * methods and only their counts readable.
 */
namespace DataStore2
{
    public interface IUserData
    {
        int seed { get; set; }
        int heroCount { get; }
        int dungeonCount { get; }
        IResourceData resources { get; set; }
        IDungeonData dungeon_head { get; set; }

        void addHero(IHeroData data);
        void addDungeon(IDungeonData data);
    }
}
