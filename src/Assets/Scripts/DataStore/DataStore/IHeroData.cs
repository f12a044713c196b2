/*
 * Contract of a hero: read-only id, look, level and experience, hitpoints and mana, grid position
 * and facing, champion flag, and base and gained attribute arrays.
 */
namespace DataStore2
{
    public interface IHeroData
    {
        string id { get; }
        string name { get; set; }
        string mesh { get; set; }
        string skin { get; set; }
        int level { get; set; }
        int xp { get; set; }
        int hitpoints { get; set; }
        int mana { get; set; }
        int x { get; set; }
        int y { get; set; }
        int orientation { get; set; }
        bool champion { get; set; }
        int[] attributesBase { get; set; }
        int[] attributesGained { get; set; }
    }
}
