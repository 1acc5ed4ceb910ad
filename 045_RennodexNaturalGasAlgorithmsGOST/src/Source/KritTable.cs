using System.Collections.Generic;

namespace Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7.Source
{
    /// <summary>
    /// Table of critical values of the statistical criteria, stored in the reference-data file
    /// beside the component table.
    /// </summary>
    public class KritTable : IEnumerable<KritTableItem>
    {
        private readonly List<KritTableItem> impl = new List<KritTableItem>();

        public void Add(KritTableItem item)
        {
            impl.Add(item);
        }

        public IEnumerator<KritTableItem> GetEnumerator()
        {
            return impl.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Loads the criteria from the reference file; a file older than the criteria tables gets
        /// the built-in set and the flag tells the caller to write it back.
        /// </summary>
        public static KritTable Load(string path, out bool oldVersionDetected)
        {
            KritTable res = null;
            oldVersionDetected = false;
            try
            {
                res = ReferenceTableIO.Deserialize(path, false).KritTable;
            }
            catch (OldVersionException ovx)
            {
                if (ovx.Version < ReferenceTableIO.VersionWithKritTables)
                {
                    res = ReferenceTableIO.Deserialize(null, false).KritTable;
                    oldVersionDetected = true;
                }
            }
            return res;
        }

        /// <summary>
        /// Writes the component table and the criteria into one reference file.
        /// </summary>
        public static void Save(ReferenceTable table, KritTable kritTable, string path)
        {
            ReferenceTableIO.Serialize(new ReferenceKritTable(table, kritTable), path);
        }
    }

    /// <summary>
    /// One criterion (or a category heading when Values is null).
    /// </summary>
    public class KritTableItem
    {
        public string Name { get; set; }

        public bool IsCategory { get; set; }

        public List<MeasureValue> Values { get; set; }
    }

    /// <summary>
    /// Critical value of a criterion for a number of measurements at 95 % and 99 % probability,
    /// with the digits each is given to.
    /// </summary>
    public class MeasureValue
    {
        public uint MeasureCount { get; private set; }

        public double Prob95 { get; private set; }

        public double Prob99 { get; private set; }

        public int Digits95 { get; private set; }

        public int Digits99 { get; private set; }

        public MeasureValue(uint measureCount, double prob95, double prob99, int digits95, int digits99)
        {
            MeasureCount = measureCount;
            Prob95 = prob95;
            Prob99 = prob99;
            Digits95 = digits95;
            Digits99 = digits99;
        }
    }
}
