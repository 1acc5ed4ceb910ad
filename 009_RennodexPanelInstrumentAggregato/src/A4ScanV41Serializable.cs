/*
 * Writes or reads one scan through a single Serialize method, and the wrapper it is given sets the
 * direction: three Int32 fields and a Double, then each array as an Int32 count followed by that
 * many Double values.
 */
using Analytic4.Model;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.Instrument.Aggregator
{
    public class A4ScanV41Serializable : A4ScanV41, IBinarySerializable
    {
        public void Serialize(Wrapper wrapper)
        {
            wrapper.AsInt32(() => number, i => number = i);
            wrapper.AsInt32(() => numSegment, i => numSegment = i);
            wrapper.AsInt32(() => numScanInGroup, i => numScanInGroup = i);
            wrapper.AsDouble(() => beginTime, d => beginTime = d);

            // A null array is written as count zero; when reading, the array is replaced by a new
            // one of the read size, so a read gives empty arrays rather than null.
            int arxCount = arX?.Length ?? 0;
            wrapper.AsInt32(() => arxCount, i => arxCount = i);
            if (wrapper is ReaderWrapper) arX = new double[arxCount];
            for (int i = 0; i < arxCount; i++)
            {
                // The copy j gives each lambda its own index, because closures over the for
                // variable i would all share one variable.
                int j = i;
                wrapper.AsDouble(() => arX[j], d => arX[j] = d);
            }

            int aryCount = arY?.Length ?? 0;
            wrapper.AsInt32(() => aryCount, i => aryCount = i);
            if (wrapper is ReaderWrapper) arY = new double[aryCount];
            for (int i = 0; i < aryCount; i++)
            {
                int j = i;
                wrapper.AsDouble(() => arY[j], d => arY[j] = d);
            }
        }
    }
}
