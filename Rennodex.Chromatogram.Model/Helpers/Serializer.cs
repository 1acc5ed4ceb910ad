using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Rennodex.Chromatogram.Model.Helpers
{
    public static class Serializer
    {
        /// <summary>A full copy of a [Serializable] object graph (binary serialization; .NET Framework).</summary>
        public static T DeepClone<T>(T source)
        {
            using (var stream = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, source);
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }
    }
}
