/*
 * Records mass-spectrometer scans for one instrument while a chromatogram is written. The
 * constructor sets up the recording chain: an `MSD` folder with unique src/dest files, an
 * `MSRecord` saving into an open stream, an `MSRecordProcess` over those files, and a scan-file
 * writer plus sender tied to the chromatogram. For mrm/tsim modes it also builds the component
 * list and a Q3 channel builder. Each scan the instrument raises through `ScanBuilded` is appended
 * to the record according to the current scan mode and, under the 4.1 uploader, written to the
 * scan file. The scans that `MSRecordProcess` then releases feed `MsdChannelBuilder`, whose
 * channels are matched to session channels and written. `Dispose` finishes the record, releases
 * the files and removes both event subscriptions, so it must run once recording ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Rennodex.Converter.Logger;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.Instrument.Aggregator.Helpers;
using Rennodex.Panel.MSD;
using Rennodex.Panel3.Common;
using Rennodex.Panel3.Maintenance;
using PrimitivesXml;
using UsrManagement;
using BufferSizes = Rennodex.Panel.Common.BufferSizes;
using ModeHelper = Rennodex.Panel.Instrument.Aggregator.Helpers.ModeHelper;
using Rennodex.Panel.Instrument.Aggregator.Nc.ProfileEditing;
using PluginCommon;
using ISerializable = PluginCommon.ISerializable;
using Rennodex.Panel.TCD.Model;
using Rennodex.Panel.Plugin.Common.Parameters;
using Rennodex.Panel.ParamsHostInstrument;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Rennodex.Panel.PP.Common;
using Rennodex.Panel.Instrument.Aggregator.Nc.Mode;
using Rennodex.Panel.PP.Common.Mode;
using Rennodex.Panel.ECD.Common.Mode;
using Rennodex.Panel.GC.Common;
using Rennodex.Panel.Instrument.Aggregator.Nc;
using Rennodex.ParamsHost;
using Rennodex.Panel.Instrument.Aggregator.Nc.Common;

using PpState = Rennodex.ParamsHost.Devices.Pp.Pp.PpState;
using PpStatus = Rennodex.ParamsHost.Devices.Pp.Pp.PpStatus;
using Rennodex.Panel.PP.PP2;
using Rennodex.Panel.PP.Common.Advanced;
using Rennodex.Panel.LIST.PP.Common.Mode;
using Rennodex.Panel.LIST.Common.Mode;
using Rennodex.Panel.Common.Mode.WriteParamControls.TimedEventPoints;
using Rennodex.Panel.Common.Mode.WriteParamControls.Secvence;
using Rennodex.Panel.LIST.ECD.Common.Mode;
using Rennodex.Panel.LIST.MSD.Common.Mode;
using Rennodex.Panel.LIST.FID.Common.Mode;
using Tcd = Rennodex.Panel.PP.Common.Mode.Tcd;
using Rennodex.Panel.ParamExtensions.Common;
using Rennodex.Panel.PP.Common.Mode.Autosampler;
using Rennodex.Panel.Common.Modes.Autosampler;
using Rennodex.Panel.Instrument.Aggregator.Nc.Operations;
using Rennodex.Utils;
using FidMode = Rennodex.Panel.PP.Common.Mode.Fid;
using FpdMode = Rennodex.Panel.PP.Common.Mode.Fpd;
using GcMode = Rennodex.Panel.PP.Common.Mode.Gc;
using MsdMode = Rennodex.Panel.PP.Common.Mode.Msd;
using ModesAutosampler = Rennodex.Panel.PP.Common.Mode.Autosampler;
using PpDevice = Rennodex.Panel.PP.Common.Mode.Pp;
using Rennodex.Panel.MSD.Model.Mode;
using Rennodex.A4MSD.Data;
using Rennodex.A4MSD.ChannelBuilder;
using Rennodex.A4MSD.Model.Classes;
using ChannelBuilder = Rennodex.Panel.Instrument.Aggregator.ChannelBuilder.ChannelBuilder;
using Rennodex.Panel.Instrument.Aggregator.ChannelBuilder;
using Rennodex.A4MSD.Data.Scans;
using Rennodex.A4MSD.Model.Classes.Modes;
using Rennodex.Panel.Instrument.Aggregator.MsdQ3;
using Analytic4.Model;
using Rennodex.A4MSD.ChannelBuilder.Utils;
using Range=Rennodex.Panel.MSD.Range;
using Rennodex.Panel.Common.Modes.Commands;
using Rennodex.Panel.Common.Modes.Commands.CommandAddressManager;
using Rennodex.Panel.Instrument.Aggregator.Nc.CommandManager;
using Rennodex.Panel.Instrument.Aggregator.Nc.Commands;
using Rennodex.Panel.Instrument.Aggregator.Nc.Channels;
using Rennodex.Panel.Instrument.Aggregator.Nc.ChromatogramWriters;
using Rennodex.Panel.Instrument.Aggregator.Nc.Cooperating;
using Rennodex.Panel.Instrument.Aggregator.Nc.Analysing;
using Rennodex.Panel.Instrument.Aggregator.DeviceElements;
using Rennodex.Panel.Instrument.Aggregator.DeviceElements.Autosampler;
using Rennodex.Panel.Instrument.Aggregator.DeviceElements.ParamsHostAbstractions;
using Rennodex.Panel.Instrument.Aggregator.DeviceElements.Pp;
using Rennodex.Panel.Instrument.Aggregator.DeviceElements.Tcd;
using Rennodex.Panel.Instrument.Aggregator.Helpers.Writers;
using Rennodex.Panel.Plugin.Common.Operations;
using Rennodex.Panel.Common.Secvence;
using Rennodex.Panel.Instrument.Aggregator.Nc.Working;
using Analytic4.MSD.Converter;
using System.Threading.Tasks.Dataflow;
using Rennodex.Panel.MSD.Model.Mode.Specific;
using Rennodex.Panel.MSD.Model.The3Quadrupole.Ion;
using Rennodex.Panel.Instrument.Aggregator.DeviceSupport;
using Rennodex.Panel.MSD.Model.ScanPacketsV01;
using Rennodex.Panel.MSD.FastDataWriter;
using Rennodex.Panel.LIST.Common.Commands;
using Rennodex.Panel.Instrument.Aggregator.DeviceElements.List.ParamsHostAbstractions;
using Rennodex.Panel.Instrument.Aggregator.DeviceElements.List;
using Rennodex.ParamsHost.Attributes;
using Rennodex.ParamsHost.Devices.Pp;
using Rennodex.ParamsHost.Devices.Pp.Autosampler;
using Rennodex.Panel.Instrument.Aggregator.Nc.Common.Services.APStatistics;
using Rennodex.MoxaApi.Pm3.Services;
using Rennodex.A4MSD.ChannelBuilder.BuilderClasses;
using Addressable = Rennodex.Panel.ParamsHostInstrument.Addressable;
using Rennodex.Panel.MSD.Model.MRM;

namespace Rennodex.Panel.Instrument.Aggregator.Nc
{
    internal class MsdWriteWrapper : IMsdWriteWrapper, IDisposable
    {
        private readonly ChromatogramWriter _chromatogramWriter;
        /// <summary>
        /// Session channels created by `ProcessChannels`, kept so a channel that appears again on
        /// later scans is matched by Id instead of being created twice.
        /// </summary>
        private readonly List<MsdSessionChannel> _channels = new List<MsdSessionChannel>();
        private readonly SessionChannels _sessionChannels;
        private readonly FileStream _recordStream;

        private int _countDown = 50;
        private readonly string _msdDir;
        private readonly MrmWritable _mrmWritable;
        /// <summary>
        /// Filled by `AdjustMrm` or `AdjustChina` in mrm/tsim modes. It stays null when neither
        /// applies.
        /// </summary>
        private MSDPanelComponents _msdQ3 = null;
        /// <summary>
        /// Created only together with a non-null `_mrmWritable`. `BuildMrm` checks that field
        /// before using the builder.
        /// </summary>
        private MsdQ3ChannelBuilder _msdQ3ChannelBuilder;
        private readonly UiMsdMethod _mode;
        private readonly MsdScanSender _msdScansSender;
        private int _scansPosition = 0;
        private readonly MsdScanFileWriter41 _msdScansFileWriter;
        private readonly MethodPacket _originalMethod;

        public MsdWriteWrapper(IMSDInstrument instrument, ChromatogramWriter chromatogramWriter, int index)
        {
            _chromatogramWriter = chromatogramWriter;
            _chromatogramWriter.OnServerUpdate += OnServerUpdate;
            // `CreateDirectory` does nothing if the folder already exists. The folder path must be
            // set before the `GetFileName` calls below, which build on it.
            _msdDir = Path.Combine(chromatogramWriter.Wrapper.GetDir(), "MSD");
            Directory.CreateDirectory(_msdDir);
            _sessionChannels = chromatogramWriter.SessionChannels;
            // Each name is a fresh GUID in "N" format (32 hex digits) plus the given extension, so
            // repeated recordings in the same folder do not collide.
            SrcFileName = GetFileName("src");
            DestFileName = GetFileName("dest");
            Instrument = instrument;
            // The `as` casts give null when the instrument supplies other types. Later code such
            // as `ScanBuilded` reads `_mode` without a null check.
            _mode = Instrument.MsdMode as UiMsdMethod;
            _originalMethod = Instrument.OriginalMethod as MethodPacket;
            Settings = Instrument.MsdSettings as A4MSDSettings;
            DeviceMethod = Instrument.DeviceMethod as DeviceMethod;
            MSRecord = new MSRecord(Settings, DeviceMethod);
            // `FileMode.Create` truncates any existing file, and `FileShare.Read` lets other
            // readers open the file while it is being written.
            _recordStream = new FileStream(SrcFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
            // Saving starts before the `ScanBuilded` subscription below, so no scan can be
            // appended to a record that is not yet saving.
            MSRecord.BeginSave(_recordStream);
            MsRecordProcess = new MSRecordProcess(SrcFileName, DestFileName);
            MsdChannelBuilder = new MSDChannelBuilder();
            instrument.ScanBuilded += ScanBuilded;
            // Default rules are placed at this instrument's `index` only when MSD data already
            // exists. When it does not, the data object is created further down without these
            // rules.
            if (chromatogramWriter.Wrapper.Chromatogram.msd_data != null)
            {
                chromatogramWriter.Wrapper.Chromatogram.msd_data.rules[index] =
                    RuleDefsUtils.Default(Settings, DeviceMethod).ToA4MSRulesDefinition();
            }

            _mrmWritable = instrument.MrmWritable as MrmWritable;
            _msdScansFileWriter = new MsdScanFileWriter41(chromatogramWriter.Wrapper.ChromatogramPath);
            // The chromatogram is passed as a delegate, so each send reads the writer's current
            // chromatogram rather than the one present at construction.
            _msdScansSender = new MsdScanSender(chromatogramWriter._client, _msdScansFileWriter,
                chromatogramWriter.Project, () => chromatogramWriter.Chromatogram);
            // Scan metadata is written before the first server update, whose SendData reads it.
            _msdScansFileWriter.WriteMsScanData(MsdWriteWrapper41.GetMSData41(_originalMethod, _mrmWritable, Instrument.MSDType));

            var analyticData = _chromatogramWriter.Wrapper.Chromatogram;
            analyticData.msd_data ??= new A4MSData();

            var msdScanMode = _mode?.CurrentScanMode;
            // Component data from the instrument's `MrmWritable` is preferred. The UI method's
            // `MrmScan` components are the fallback when that is absent.
            if (msdScanMode is "mrm" or "tsim")
            {
                var adjusted = AdjustMrm();
                if (!adjusted)
                {
                    AdjustChina();
                }

                // Assigned in both mrm and tsim modes, even when neither adjustment produced
                // components and the value is null.
                _chromatogramWriter.Wrapper.Chromatogram.msd_data.msd_components = _msdQ3;
            }

            // A JSON round trip makes an independent copy, so setting `ModeType` and clearing the
            // TSim scans leaves `Settings` untouched. The copy is used for the rules only when
            // `_mrmWritable` exists; the builder's second argument is always the original
            // `Settings`.
            var settings = Serializer
                .JsonDeserializeFromString<A4MSDSettings>(Serializer.JsonSerializeToString(Settings));
            settings.ModeType = 3;
            settings.TSimChinaMode.Scans = Array.Empty<TSimChinaScan>();
            MsdChannelBuilder.GenerateChannelNameByClassicSettings = true;
            MsdChannelBuilder.Init(
                RuleDefsUtils.Default(_mrmWritable == null ? Settings : settings,
                    DeviceMethod), Settings);
        }

        private void OnServerUpdate(ChromatogramWriter chromatogramWriter, string project, int chromatogram)
        {
            // Scan metadata and scans are sent only under the 4.1 uploader; the metadata goes
            // first.
            if (!ChromatogramUploader.Is4_1)
            {
                return;
            }

            _msdScansSender.SendData();
            _msdScansSender.SendScans();
        }

        private void ComponentChannelCreated(ComponentChannel channel)
        {
            _sessionChannels.Add(channel.SessionChannel);
            EventsLogger.Warning(this, new Exception($"ComponentChannelBuilder channel: {channel.Component.Name} created"));
        }

        public IMSDInstrument Instrument { get; }
        public A4MSDSettings Settings { get; }
        public DeviceMethod DeviceMethod { get; }
        public MSRecord MSRecord { get; }
        public MSRecordProcess MsRecordProcess { get; }
        public MSDChannelBuilder MsdChannelBuilder { get; }
        public string SrcFileName { get; }
        public string DestFileName { get; }

        /// <summary>
        /// Returns false when the instrument has no MRM data, which makes the caller try
        /// `AdjustChina` instead.
        /// </summary>
        private bool AdjustMrm()
        {
            if (_mrmWritable == null)
            {
                return false;
            }

            _msdQ3 = new MSDPanelComponents
            {
                q3 = _mrmWritable.IsQ3
            };

            var components = new List<MSDPanelComponent>();
            foreach (var component in _mrmWritable.Components)
            {
                // Scans are grouped by `MassNumber`, and the first scan of each group supplies a
                // range whose midpoint is used. For example, Min 100 and Max 102 give 101. A null
                // range falls back to a default `Range`, and precursors follow the same rule.
                components.Add(new MSDPanelComponent
                {
                    name = component.Name,
                    masses = component.Scans.GroupBy(s => s.MassNumber)
                        .Select(sc => sc.FirstOrDefault()?.Masses ?? new Range())
                        .Select(r => (r.Max + r.Min) / 2).ToArray(),
                    precursors = component.Scans
                        .GroupBy(s => s.MassNumber)
                        .Select(sc => sc.FirstOrDefault()?.Precursors ?? new Range())
                        .Select(r => (r.Max + r.Min) / 2).ToArray(),
                    time = component.RetentionTime,
                    window = component.WindowWidth
                });
            }

            _msdQ3.components = components.ToArray();
            _msdQ3ChannelBuilder = new MsdQ3ChannelBuilder(_mrmWritable);
            // Component channels are marked `IsQ3` on their info, while the TIC channel below is
            // not. Both are linked back to the builder channel and registered with the session.
            _msdQ3ChannelBuilder.ChannelCreated += channel =>
            {
                var newChannel = new MsdSessionChannel(channel, Instrument);
                ((MsdChannelInfo)newChannel.Info).IsQ3 = true;
                channel.SessionChannel = newChannel;
                _sessionChannels.Add(newChannel);
            };
            _msdQ3ChannelBuilder.TicChannelCreated += channel =>
            {
                var newChannel = new MsdSessionChannel(channel, Instrument);
                channel.SessionChannel = newChannel;
                _sessionChannels.Add(newChannel);
            };
            return true;
        }

        private void AdjustChina()
        {
            // Does nothing without a UI method or when its `MrmScan` has no components.
            if (_mode == null || _mode.MrmScan.Components.Length == 0)
            {
                return;
            }

            _msdQ3 = new MSDPanelComponents();
            var components = new List<MSDPanelComponent>();
            foreach (var component in _mode.MrmScan.Components)
            {
                // Scans are grouped by the upper Q1 mass. Each group contributes its first scan's
                // Q1 midpoint as the mass and that scan's collision energy, or 0 when it has none,
                // so `masses` and `energy` stay index-aligned.
                components.Add(new MSDPanelComponent
                {
                    name = component.Name,
                    time = component.RetentionTime,
                    masses = component.Scans.GroupBy(s => s.MassQ1.Max).Select(s =>
                        (s.First().MassQ1.Max + s.First().MassQ1.Min) / 2).ToArray(),
                    window = component.WindowWidth,
                    energy = component.Scans.GroupBy(s => s.MassQ1.Max)
                        .Select(s => s.First().CollisionEnergy ?? 0).ToArray()
                });
            }

            _msdQ3.components = components.ToArray();
        }

        private void ScanBuilded(IMSDInstrument instrument, object s)
        {
            var scanCommon = s as IScan;
            switch (s)
            {
                case CentroidScan scan:
                {
                    CentroidScan channelScan = null;
                    // Only the mrm, tsim and standard modes append to the record; any other mode
                    // value records nothing here.
                    var scanMode = _mode.CurrentScanMode;
                    switch (scanMode)
                    {
                        case "mrm":
                            // In mrm mode the record receives the Q3 builder's output scan instead
                            // of the raw scan, and nothing is appended when `BuildMrm` returns
                            // null.
                            channelScan = BuildMrm(scan);
                            if (channelScan != null)
                            {
                                MSRecord.AppendCentroidScan(
                                    channelScan.BeginTime,
                                    channelScan.NumSegment,
                                    channelScan.NumScanInGroup,
                                    channelScan.ArY,
                                    channelScan.ArX);
                            }

                            break;
                        case "tsim":
                            // In tsim mode the builder is still fed so Q3 channels update, but the
                            // raw scan is what gets recorded.
                            BuildMrm(scan);

                            MSRecord.AppendCentroidScan(
                                scanCommon.BeginTime,
                                scanCommon.NumSegment,
                                scanCommon.NumScanInGroup,
                                scan.ArY,
                                scan.ArX);
                            break;
                        case "standard":
                            MSRecord.AppendCentroidScan(
                                scanCommon.BeginTime,
                                scanCommon.NumSegment,
                                scanCommon.NumScanInGroup,
                                scan.ArY,
                                scan.ArX);
                            break;
                    }

                    // Scans that `MrmWritable` reports as fake are kept out of the scan file.
                    // Without MRM data every centroid scan is written.
                    if (ChromatogramUploader.Is4_1 && !(_mrmWritable?.IsFakeScan(scan.Id) ?? false))
                    {
                        _msdScansFileWriter.WriteScan(scanCommon, GetMethodScan(_originalMethod, scanCommon),
                            serializable => { });
                    }

                    break;
                }
                case ProfileScan scan:
                {
                    MSRecord.AppendProfileScan(scan.BeginTime, scan.SamplesPerMass, scan.StartMass, scan.NumSegment,
                        scan.NumScanInGroup, scan.ArY);
                    if (ChromatogramUploader.Is4_1)
                    {
                        _msdScansFileWriter.WriteScan(scanCommon, GetMethodScan(_originalMethod, scanCommon),
                            serializable => { });
                    }

                    break;
                }
            }

            // `SetRawCount` receives the record's current count and returns the processed scans
            // now ready. `ToArray` collects them before channel processing starts.
            foreach (var scan in MsRecordProcess.SetRawCount(MSRecord.Count).ToArray())
            {
                ProcessChannels(scan);
            }
        }

        /// <summary>
        /// The shift is 1 when the first method segment begins after time 0. For example, a first
        /// segment with `BeginTime10us` of 500 gives shift 1, so scan segment 1 maps to
        /// `Segments[0]`. Otherwise scan segment numbers index the segments directly.
        /// </summary>
        private static MethodScan GetMethodScan(MethodPacket method, IScan scan)
        {
            var shift = method.Segments.Length == 0 || method.Segments[0].BeginTime10us <= 0 ? 0 : 1;
            return method.Segments[scan.NumSegment - shift].Scans[scan.NumScanInGroup];
        }

        /// <summary>
        /// Returns null when there is no MRM data, because in that case no Q3 builder was created.
        /// </summary>
        private CentroidScan BuildMrm(CentroidScan scan)
        {
            if (_mrmWritable != null)
            {
                return _msdQ3ChannelBuilder.Process(scan);
            }

            return null;
        }
        
        private void ProcessChannels(IScan scan)
        {
            // The scan is processed first so that `GetChannels(true)` returns channel values that
            // include it.
            MsdChannelBuilder.Process(scan);

            foreach (var msdChannel in MsdChannelBuilder.GetChannels(true))
            {
                var sessionChannel =
                    _channels.FirstOrDefault(ch => ch.Id == (msdChannel.Id.ToString() ?? ""));

                if (sessionChannel == null)
                {
                    sessionChannel = new MsdSessionChannel(msdChannel, Instrument);

                    _channels.Add(sessionChannel);
                    _sessionChannels.Add(sessionChannel);
                }

                // The writer is cast to `MsdChannelWriter`, and the cast throws if the session
                // channel holds another kind of writer.
                var sessChannel = (MsdChannelWriter) sessionChannel.ChannelWriter;

                sessChannel.WriteY(msdChannel.Y.ToArray());

                // X values are written only for channels flagged `IsFreqFloat`, while Y values are
                // written for every channel on every pass.
                if (msdChannel.IsFreqFloat)
                {
                    sessChannel.WriteX(msdChannel.X.ToArray());
                }
            }
        }

        private string GetFileName(string extension) => Path.Combine(_msdDir, $"{Guid.NewGuid():N}.{extension}");

        public void Dispose()
        {
            try
            {
                // A failure while finishing the save is logged and does not stop the rest of the
                // cleanup. Finishing happens before the record stream is disposed, because the
                // save still writes to that stream.
                MSRecord.FinishSave();
            }
            catch (Exception e)
            {
                EventsLogger.Error(this, e, "{e70f3a55-2fdd-457b-a365-49ef19259f57}");
            }

            MsRecordProcess.Dispose();
            _recordStream.Dispose();
            // Removing both subscriptions stops further scans and server updates from reaching
            // this disposed wrapper.
            Instrument.ScanBuilded -= ScanBuilded;
            _msdScansFileWriter?.Dispose();
            _chromatogramWriter.OnServerUpdate -= OnServerUpdate;
        }
    }
}
