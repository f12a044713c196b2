/*
 * Read-write contract for a door: integer position and open, locked, boss and trap flags.
 */
namespace DataStore2
{
    public interface IDoorData
    {
        int x { get; set; }
        int y { get; set; }
        bool open { get; set; }
        bool locked { get; set; }
        bool boss { get; set; }
        bool trap { get; set; }
    }
}
