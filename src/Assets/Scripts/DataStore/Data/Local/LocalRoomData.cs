/*
 * Adapts a RoomData to IRoomData as a struct holding only a reference, so every copy of the struct
 * reads and changes the same RoomData, and the implicit conversion returns that object.
 */
using DataStore;
using DataStore2;

namespace LocalDataStore
{
    public struct LocalRoomData : IRoomData
    {
        public readonly RoomData _data;
        public LocalRoomData(RoomData data = null)
        {
            if (data == null)
                _data = new RoomData();
            else
                _data = data;
        }

        public static implicit operator RoomData(LocalRoomData d)
        {
            return d._data;
        }

        public bool explored
        {
            get
            {
                return _data.explored;
            }
            set
            {
                _data.explored = value;
            }
        }

        public void addNeighbor(int roomId)
        {
            // Ids are not checked for duplicates, so adding the same neighbor twice stores it
            // twice.
            _data.neighbors.Add(roomId);
        }
    }
}
