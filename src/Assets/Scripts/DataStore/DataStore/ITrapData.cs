/*
 * Read-write contract for a trap: name, deleted flag, integer position and an int parameters
 * field.
 */
namespace DataStore2
{
    public interface ITrapData
    {
        string name { get; set; }
        bool deleted { get; set; }
        int x { get; set; }
        int y { get; set; }
        int parameters { get; set; }
    }
}
