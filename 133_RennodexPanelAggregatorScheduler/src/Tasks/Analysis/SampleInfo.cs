using Analytic4.Model;
using System.Xml.Serialization;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Aggregator.Scheduler.Helpers;
using Rennodex.Panel.Aggregator.Scheduler.Model;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator;

namespace Rennodex.Panel.Aggregator.Scheduler.Tasks.Analysis
{
}
