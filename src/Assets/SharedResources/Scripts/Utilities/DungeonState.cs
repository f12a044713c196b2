/*
 * Holds dungeon and hero data in static fields any code can read or set.
 */
using DataStore2;

public static class DungeonState
{
    public static IDungeonData ddata;
    public static IHeroData hdata;
}
