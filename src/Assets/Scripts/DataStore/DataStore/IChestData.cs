/*
 * Read-write contract for a chest: integer position, value, and open, large and deleted flags.
 */
namespace DataStore2
{
    public interface IChestData
    {
        int x { get; set; }
        int y { get; set; }
        int value { get; set; }
        bool open { get; set; }
        bool large { get; set; }
        bool deleted { get; set; }
    }
}
