/*
 * Room contract: an explored flag and a way to record neighbouring room ids.
 */
namespace DataStore2
{
    public interface IRoomData
    {
        bool explored { get; set; }

        void addNeighbor(int roomId);
    }
}
