using System.IO;

namespace Rennodex.MSD.SavedData
{
    /// <summary>
    /// Элемент большой коллекции, сохраняемый в поток
    /// </summary>
    public interface ILargeCollectionItem
    {
        /// <summary>
        /// Must write exactly the fields Deserialize reads back.
        /// </summary>
        void Serialize(BinaryWriter writer);

        /// <summary>
        /// version is the stored format version, so older files can still be read.
        /// </summary>
        void Deserialize(BinaryReader reader, int version);
    }
}
