/*
 * FLR detector device built on the PM3 base. It supplies a fixed TCP connection and turns two
 * instrument callbacks into the leak and external-start events its interfaces declare.
 */
using System;
using System.Linq;
using System.Net;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives;
using Rennodex.Panel.CommonPM3;
using Rennodex.Panel.SimplePM3;
using Rennodex.VirtualChromatograph.PM3Devices.Common;
using Rennodex.VirtualChromatograph.PM3Devices.Communication;
using Rennodex.VirtualChromatograph.Common.Helpers;
using Rennodex.VirtualChromatograph.Common.Interfaces;
using Param = Rennodex.Panel.Common.Param;

namespace Rennodex.VirtualChromatograph.PM3Devices.FLR
{
    // ReSharper disable once InconsistentNaming
    // ReSharper disable once UnusedMember.Global
    internal class FLR_Device : PM3DeviceCommon, ILcLeakControlDevice, ILcExtStartDevice
    {
        public const string ID = "FLR";
        public override string Id => ID;
        /// <summary>
        /// A static read from resources, so FLR_Plugin can report the name without creating a
        /// device.
        /// </summary>
        public static string NAME = Properties.Resources.FLR_Device;
        public override string Name => NAME;

        /// <summary>
        /// Runs from the base constructor and uses only constants, so it needs no subclass state.
        /// </summary>
        protected override Client GetDefaultConnection()
        {
            return new TcpConnection(client => { })
            {
                // These are only starting values; the ILcTcpConnection interface exposed through
                // Connection can change Ip and Port later.
                Ip = IPAddress.Parse("10.10.10.40"),
                Port = 4242
            };
        }

        protected override void ParamReceived(Param param)
        {
            base.ParamReceived(param);
            // Any received param whose ParamId contains ErrorLeak raises OnLeakDetected on every
            // receipt, whatever the param's value.
            if (param.Id.ParamId.Contains("ErrorLeak"))
            {
                OnLeakDetected?.Invoke(this);
            }          
        }

        public event Action<ILcLeakControlDevice> OnLeakDetected;
        public event EventHandler OnExternalStart;

        /// <summary>
        /// Every instrument Started event is reported as an external start with empty event args.
        /// </summary>
        protected override void Started(object instrument, InstrumentMultiStartEventArgs e)
        {
            base.Started(instrument, e);
            OnExternalStart?.Invoke(this, EventArgs.Empty);
        }
 
    }
}
