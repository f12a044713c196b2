/*
 * Wraps one rectangle, RectData, for protobuf, with its integer x and y minimum and maximum bounds
 * stored as separate fields.
 */
using ProtoBuf;

namespace DataStore
{
    [ProtoContract]
    public class LayoutData
    {
        [ProtoMember(1)] public RectData add = new RectData();
    }

    [ProtoContract]
    public class RectData
    {
        [ProtoMember(1)] public int xMin;
        [ProtoMember(2)] public int xMax;
        [ProtoMember(3)] public int yMin;
        [ProtoMember(4)] public int yMax;
    }
}
