/*
 * Read-write contract for gold: its GoldType, value, integer position and deleted flag.
 */
namespace DataStore2
{
    public interface IGoldData
    {
        GoldType type { get; set; }
        int value { get; set; }
        int x { get; set; }
        int y { get; set; }
        bool deleted { get; set; }
    }
}
