/*
 * Core instrument contract. An instrument is set up with Initialize(InstrumentSettings), linked
 * through Connect with either a connection string or an existing Client, and released through
 * Disconnect and Dispose. Params and ParamInfos hold its parameter set. Mode and config XML move
 * through GetModeXml, SetModeXml and CheckMode, selected by ModeType. Events report connection
 * state changes, the full parameter load, shutdown, connection failure and corrupt data.
 */
using System;
using System.Collections.Generic;
using Rennodex.Panel.Common.Communication;

namespace Rennodex.Panel.Common
{
    public interface IInstrument : IDisposable, IDiagnosticLogSupport
    {
        void Initialize(InstrumentSettings settings);
        string PluginId { get; }
        /// <summary>
        /// Family of the instrument; qualifies its parameter ids in session channels.
        /// </summary>
        InstrumentNamespace NameSpace { get; }
                       
        Params Params { get; }
        ParamInfos ParamInfos { get; }
        void RefreshParamInfos();

        void RunConfig();

        void Connect(string connection);
        void Connect(Client connection);
        void Disconnect();
        bool IsConnected { get; }        
        bool IsAllParamsLoaded { get; }
        string GetModeText { get; }

        event EventHandler ConnectedStateChanged;
        event Action<IInstrument> AllParametersLoaded;

        /// <summary>
        /// ModeType aliases such as Method and Run have the same value as Mode, so they select the
        /// same XML.
        /// </summary>
        string GetModeXml(ModeType modeType);
        void SetModeXml(ModeType modeType, string xml);

        IInstrumentUnits Units { get; }
        Params LoadModeParams(string xml);

        T AddParam<T>(string deviceId, int number, string paramId, Func<string, int, string, ParamInfo, T> factory) where T : Param;
        void RemoveParam(Param param);

        object Tag { get; set; }

        string Version { get; }
        void ResendData();
        
        InstrumentSettings Settings { get; }

        bool IsOnAnalysis(int channel);

        string Model { get; }
        string SerialNumber { get; }
        IEnumerable<UnitVersion> GetVersions();
        event Action<IInstrument> OnShutDown;
        event Action<IInstrument> OnConnectionFailed;
        event Action<IInstrument> OnDataCorrupted;
        string CheckMode(ModeType modeType, string xml, int startChannel);
    }
}
