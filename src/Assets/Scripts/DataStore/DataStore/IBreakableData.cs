/*
 * Read-write contract for a breakable: integer position, value and broken flag.
 */
namespace DataStore2
{
    public interface IBreakableData
    {
        int x { get; set; }
        int y { get; set; }
        int value { get; set; }
        bool broken { get; set; }
    }
}
