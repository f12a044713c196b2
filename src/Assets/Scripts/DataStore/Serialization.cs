/*
 * Protobuf-net helpers that serialize an object to a file, created or overwritten, and deserialize
 * one from a file or a byte array. Each stream sits in a using block, so it is closed even when
 * serialization throws.
 */
using System.IO;
using ProtoBuf;

namespace DataStore
{
    public static class Serialization
    {
        public static void serializeToFile<T>(string path, T obj)
        {
            using (var stream = File.Create(path))
            {
                Serializer.Serialize(stream, obj);
            }
        }

        public static T deserializeFromFile<T>(string path)
        {
            using (var stream = File.OpenRead(path))
            {
                return Serializer.Deserialize<T>(stream);
            }
        }

        public static T deserializeProtoObject<T>(byte[] data)
        {
            using (var stream = new MemoryStream(data))
            {
                return Serializer.Deserialize<T>(stream);
            }
        }
    }
}
