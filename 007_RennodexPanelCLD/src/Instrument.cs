/*
 * Defines the CLD instrument on top of a shared base instrument: it fills parameter descriptions
 * from an XML file beside the calling assembly, resets one measured parameter on stop, and leaves
 * the chromatograph start and stop hooks empty. A maintenance manager is created in the
 * constructor, handed out through GetInstrumentMaintenance and disposed after the base instrument.
 */
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.CLD.Maintenance;
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using Rennodex.Panel3.Maintenance;

namespace Rennodex.Panel.CLD
{
    internal class Instrument : Rennodex.Panel.SimplePM3.Instrument
    {
        readonly CldMaintenanceManager _maintenanceManager;

        public Instrument()
        {
            // The manager subscribes to this instrument's events and its Params collection as it
            // is built, so Params must already be non-null when this constructor body runs.
            _maintenanceManager = new CldMaintenanceManager(this);
        }

        protected override void LoadParamInfos(ParamInfos paramInfos)
        {
            try
            {
                // The thread culture is set before deserializing so that any culture-sensitive
                // parsing of the XML runs under the culture the helper chooses.
                PanelThreadHelper.AdjustCurrentThreadCulture();

                // If the directory name comes back null, the bare file name is used and resolves
                // against the current working directory.
                var paramInfosFileName = Path.Combine(Path.GetDirectoryName(Assembly.GetCallingAssembly().Location) ?? "", "CLD_ParamInfos.xml");

                EventsLogger.Info(this, "Загружен ПарамИнфо {0}", paramInfosFileName);

                // FileShare.ReadWrite lets the file be opened for reading even while another
                // handle has it open for writing.
                using (var stream = new FileStream(paramInfosFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (var xmlReader = XmlReader.Create(stream))
                    {
                        Serializer.Deserialize(paramInfos, xmlReader);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing file or malformed XML, is logged and swallowed;
                // paramInfos keeps whatever was filled before the error.
                EventsLogger.Error(this, ex, "{DDF9CB7B-C22E-4B45-8548-97F93075F019}");
            }
        }

        public override string PluginId
        {
            get { return Plugin.ID; }
        }

        public override void Stop(int startChannel)
        {
            Param param;

            // Only parameter M on channel 1 of this plugin's device is reset; when that parameter
            // does not exist, Stop does nothing.
            param = Params[Plugin.ID, 1, "M"];

            if (param == null)
            {
                return;
            }

            param.Measured = 0;
        }

        protected override double GetDefaultAnalysisTime()
        {
            return 0;
        }

        protected override void ChromatographStarted(int channel)
        {
        }

        protected override void ChromatographStopped(int channel)
        {
        }

        public override Rennodex.Panel3.Maintenance.InstrumentMaintenance GetInstrumentMaintenance()
        {
            // Each call builds a new wrapper, but every wrapper shares the manager's live
            // Operations collection, so later changes show through all of them.
            return new Rennodex.Panel3.Maintenance.InstrumentMaintenance()
            {
                Instrument = this,
                Operations = _maintenanceManager.Operations
            };
        }

        public override void Dispose()
        {
            base.Dispose();

            // The manager is disposed after the base, detaching its instrument handlers and the
            // parameters bound to its operations.
            _maintenanceManager.Dispose();
        }
    }
}
