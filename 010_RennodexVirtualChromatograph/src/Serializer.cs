/*
 * Round-trips a T through XML in a file or stream, creating a new XmlSerializer for each call. The
 * file overloads open their own stream and close it when done.
 */
using System.IO;
using System.Xml.Serialization;

namespace Rennodex.VirtualChromatograph
{
    public class Serializer<T>
    {
        public void Serialize(string fileName, T obj)
        {
            // FileMode.Create replaces any existing file, truncating it first.
            using (var fs = new FileStream(fileName, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite))
            {
                Serialize(fs, obj);
            }
        }

        public void Serialize(System.IO.Stream stream, T obj)
        {
            var serializer = new XmlSerializer(typeof(T));
            serializer.Serialize(stream, obj);
        }

        public T Deserialize(string fileName)
        {
            // FileMode.Open throws if the file is missing; LcStorage.LoadLc checks that the file
            // exists before calling this.
            using (var fs = new FileStream(fileName, System.IO.FileMode.Open, FileAccess.Read))
            {
                return Deserialize(fs);
            }
        }

        public T Deserialize(System.IO.Stream stream)
        {
            var serializer = new XmlSerializer(typeof(T));
            return (T) serializer.Deserialize(stream);
        }
    }
}
