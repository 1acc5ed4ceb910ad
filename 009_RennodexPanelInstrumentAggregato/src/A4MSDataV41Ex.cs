/*
 * Extends the MSD data type with a sent flag, which the upload code sets and saves.
 */
using Analytic4.Model;
using Rennodex.Panel.Common.ParamsModelPresenter;

namespace Rennodex.Panel.Instrument.Aggregator
{
    public class A4MSDataV41Ex: A4MSDataV41
    {
        public bool sended { get; set; }
    }
}
