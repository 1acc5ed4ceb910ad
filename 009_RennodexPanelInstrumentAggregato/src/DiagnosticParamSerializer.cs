/*
 * Serialize writes one zero byte to the stream and does not read the param.
 */
using System.IO;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.Panel.Instrument.Aggregator
{
    public class DiagnosticParamSerializer
    {
        public void Serialize(Param param, Stream stream)
        {
            stream.WriteByte(0);
        }

    }
}
