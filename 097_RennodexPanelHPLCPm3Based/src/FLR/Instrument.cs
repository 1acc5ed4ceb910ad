/*
 * Fills in the Pm3InstrumentBase hooks for the FLR plugin's instrument. Parameter descriptions are
 * loaded from an XML file. Connection setup, resend and parameter handling add nothing beyond the
 * base.
 */
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.HPLC.Pm3Based.Common;

namespace Rennodex.Panel.HPLC.Pm3Based.FLR
{
    class Instrument : Pm3InstrumentBase
    {
        protected override void LoadParamInfos(ParamInfos paramInfos)
        {
            ParamInfoEngine.LoadParamInfos(paramInfos, "RennodexFLR_ParamInfos_RUS.xml");
        }

        /// <summary>
        /// Returns the same identifier as Plugin.Id, so the instrument names the plugin whose
        /// GetInstrument creates it.
        /// </summary>
        public override string PluginId => Plugin.Id;

        protected override void PrepareConnection(Client client)
        {
        }

        public override bool IsAllParamsLoaded { get; set; }
        public override string GetModeText { get; }
        public override void ResendData()
        {
        }
        /// <summary>
        /// Reports every channel as not on analysis, whatever number is passed.
        /// </summary>
        public override bool IsOnAnalysis(int channel) => false;

        protected override void ProcessParam(Param param)
        {
            base.ProcessParam(param);
        }
    }
}
