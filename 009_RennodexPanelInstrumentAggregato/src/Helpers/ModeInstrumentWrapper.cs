/*
 * Adapts a peripheral device that supplies mode config parameters to the IInstrument interface, so
 * the device can be handled like an instrument for its parameters. The constructor fills Params
 * from the device's mode config and takes the plugin id from the owner of the device's
 * communication channel. Every method except Initialize and Dispose throws NotSupportedException.
 * The remaining properties are plain stored values with no device behind them.
 */
using System;
using System.Collections.Generic;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Communication;
using Rennodex.Panel.Peripheral.Common;

namespace Rennodex.Panel.Instrument.Aggregator.Helpers
{
    class ModeInstrumentWrapper : IInstrument
    {
        readonly IPeripheralDevice _device;

        public ModeInstrumentWrapper(IModeConfigParamsPeripheralDevice device)
        {
            _device = device;
            // A missing link anywhere in the Communication, Channel, Owner chain leaves PluginId
            // null instead of throwing.
            PluginId = device.Communication?.Channel?.Owner?.Id;
            // A new Params is filled with the entries the device returns at construction.
            // Parameters the device reports later are not picked up unless a new wrapper is
            // created.
            Params = new Params();
            foreach (var param in device.GetModeConfig())
            {
                Params.Add(param);
            }
        }

        /// <summary>
        /// Disposing the wrapper leaves the device untouched.
        /// </summary>
        public void Dispose()
        {
        }

        public event Action<IDiagnosticLogSupport, ArraySegment<byte>> DiagDataRx;
        public event Action<IDiagnosticLogSupport, ArraySegment<byte>> DiagDataTx;
        public event Action<IDiagnosticLogSupport, string> DiagDataTextRx;
        public event Action<IDiagnosticLogSupport, string> DiagDataTextTx;
        /// <summary>
        /// The settings passed in are ignored, and the Settings property keeps whatever callers
        /// assign.
        /// </summary>
        public void Initialize(InstrumentSettings settings)
        {
        }

        public string PluginId { get; set; }
        /// <summary>
        /// This is always the root namespace, whatever the device.
        /// </summary>
        public InstrumentNamespace NameSpace => InstrumentNamespace.Root;
        public Params Params { get; set; }
        public ParamInfos ParamInfos { get; set; }
        /// <summary>
        /// Callers that treat this as a full instrument must avoid refreshing, connecting, mode XML
        /// and similar calls, because they throw.
        /// </summary>
        public void RefreshParamInfos()
        {
            throw new NotSupportedException();
        }

        public void RunConfig()
        {
            throw new NotSupportedException();
        }

        public void Connect(string connection)
        {
            throw new NotSupportedException();
        }

        public void Connect(Client connection)
        {
            throw new NotSupportedException();
        }

        public void Disconnect()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The connection and load flags are only stored. No code here sets them, so they stay
        /// false until a caller does.
        /// </summary>
        public bool IsConnected { get; set; }

        public bool IsAllParamsLoaded { get; set; }

        public string GetModeText { get; set; }
        public event EventHandler ConnectedStateChanged;

        public event Action<IInstrument> AllParametersLoaded;

        public string GetModeXml(ModeType modeType)
        {
            throw new NotSupportedException();
        }

        public void SetModeXml(ModeType modeType, string xml)
        {
            throw new NotSupportedException();
        }

        public IInstrumentUnits Units { get; set; }

        public Params LoadModeParams(string xml)
        {
            throw new NotSupportedException();
        }

        public T AddParam<T>(string deviceId, int number, string paramId, Func<string, int, string, ParamInfo, T> factory) where T : Param
        {
            throw new NotSupportedException();
        }

        public void RemoveParam(Param param)
        {
            throw new NotSupportedException();
        }

        public object Tag { get; set; }

        public string Version { get; set; }

        public void ResendData()
        {
            throw new NotSupportedException();
        }

        public InstrumentSettings Settings { get; set; }

        public bool IsOnAnalysis(int channel)
        {
            throw new NotSupportedException();
        }
        public string Model { get; set; }
        public string SerialNumber { get; set; }
        public IEnumerable<UnitVersion> GetVersions()
        {
            throw new NotSupportedException();
        }

        public event Action<IInstrument> OnShutDown;
        public event Action<IInstrument> OnConnectionFailed;
        public event Action<IInstrument> OnDataCorrupted;

        public string CheckMode(ModeType modeType, string xml, int startChannel)
        {
            throw new NotSupportedException();
        }
    }
}
