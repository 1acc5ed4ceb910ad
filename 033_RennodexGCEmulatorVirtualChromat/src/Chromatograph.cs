/*
 * Runs an emulated chromatograph that holds a device and parameter model, serves it to TCP clients
 * and answers UDP discovery. Incoming bytes pass from the server through a per-client
 * FrameProcessor into PacketReaded, which writes values into Devices and raises events. Changes to
 * Devices come back through a ChangeTracker into ChangeTrackerChanged, which encodes them with
 * ParamWriter in WriteParams and sends them directly or through a delayed FIFO queue. The model
 * can also be saved to and loaded from XML, or imported from a live instrument. Devices, the
 * tracker and the frame-processor map are shared by the server, timer and worker threads, guarded
 * by separate lock objects.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Xml;
using Rennodex.Converter.Logger;
using Rennodex.GCEmulator.Communication;
using Rennodex.GCEmulator.VirtualChromatograph.Helpers;
using Rennodex.GCEmulator.VirtualChromatograph.ParamsInfo;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.CommonPM3;
using Rennodex.Panel.SimplePM3;
using Command = Rennodex.Panel.CommonPM3.Command;
using Param = Rennodex.Panel.Common.Param;
using ParamType = Rennodex.Panel.CommonPM3.ParamType;
using ChangeTracker = Rennodex.GCEmulator.VirtualChromatograph.Helpers.ChangeTracker;
using CommandLine = Rennodex.GCEmulator.VirtualChromatograph.Helpers.CommandLine;

namespace Rennodex.GCEmulator.VirtualChromatograph
{
    /// <summary>
    /// Exposed as a lazily created singleton through Instance; the constructor wires the UDP
    /// answerer, the TCP server and a Logic object that receives this instance.
    /// </summary>
    public class Chromatograph : NotifyPropertyChanged
    {
        /// <summary>
        /// Property name meaning "every part of the parameter": WriteParams emits every applicable
        /// record type for it, and SendAllParams and newly tagged parameters use it.
        /// </summary>
        private const string All = "All";

        /// <summary>
        /// Separator between list items in saved XML attributes; ToValues splits on it when reading
        /// back.
        /// </summary>
        private const string ItemsSeparator = ", ";
        /// <summary>
        /// Replacement for a separator that occurs inside one item, so that an item such as "a, b"
        /// is saved as "a,_b" and is not split into two items on reading.
        /// </summary>
        private const string SubstSeparator = ",_";
        private static Chromatograph _instance;

        /// <summary>
        /// Serializes the per-client setup work queued from OnClientConnected.
        /// </summary>
        private readonly object _sync = new object();

        /// <summary>
        /// One FrameProcessor per connected client; filled asynchronously on connect and removed on
        /// disconnect, so data arriving before setup finishes is ignored.
        /// </summary>
        private readonly ConcurrentDictionary<ClientStream, FrameProcessor> _frameProcessors =
            new ConcurrentDictionary<ClientStream, FrameProcessor>();

        /// <summary>
        /// Serializes OnDataReceived so that frames from different clients are decoded one at a
        /// time.
        /// </summary>
        private readonly object _syncReceive = new object();
        /// <summary>
        /// Serializes outgoing parameter writes with the reactions to tracked changes; Monitor
        /// locks are re-entrant, so ChangeTrackerChanged can call WriteParams while already holding
        /// it.
        /// </summary>
        private readonly object _syncWrite = new object();

        private Devices _devices;
        private ChangeTracker _changeTracker;
        private UdpAnswerer _chromatographFinder;
        private readonly MultithreadedServer _communicationManager;
        private static string _mac;
        private const int ParamsPerPacket = 5;
        private Logic _logic;
        /// <summary>
        /// Set under the _delayedPackets lock so that the delayed-send thread is started at most
        /// once.
        /// </summary>
        private bool _delayThreadStarted;
        /// <summary>
        /// Periodic timer that repeats warning records; replaced on each client connection.
        /// </summary>
        private Timer _wrongTimer;
        /// <summary>
        /// FIFO of packets waiting for their due time; the queue object is also the monitor used to
        /// wake the sending thread.
        /// </summary>
        private readonly Queue<DelayedPacket> _delayedPackets = new Queue<DelayedPacket>();


        byte[] peer0_0 = new byte[]
        {
            192, 2, 106, 211, 193, 0
        };

        byte[] peer1_0 = new byte[]
        {
            192, 2, 18, 77, 44, 128, 8, 132, 0, 125, 224, 0, 30, 2, 47, 8, 188, 32, 240, 48, 48, 49, 48, 48, 48, 48,
            49, 83, 77, 1, 0, 4, 77, 83, 68, 0, 30, 118, 48, 46, 50, 55, 102, 105, 108, 32, 65, 117, 103, 32, 49, 54,
            32, 50, 48, 49, 54, 32, 49, 51, 58, 51, 54, 58, 51, 53, 0, 19, 112, 193
        };

        byte[] peer1_1 = new byte[]
        {
            192, 3, 24, 17, 130, 236, 4, 153, 36, 16, 76, 236, 144, 19, 238, 255, 228, 31, 72, 12, 234, 234, 190, 82,
            236, 234, 188, 250, 0, 197, 66, 20, 228, 31, 28, 0, 206, 255, 220, 255, 46, 0, 232, 247, 26, 6, 102, 250,
            228, 31, 158, 64, 212, 125, 225, 84, 64, 52, 74, 26, 106, 116, 151, 226, 8, 226, 31, 6, 71, 144, 89, 190,
            195, 222, 46, 208, 208, 22, 141, 100, 116, 226, 31, 232, 83, 62, 63, 218, 45, 110, 35, 164, 2, 124, 83,
            194, 83, 214, 63, 214, 63, 214, 63, 102, 101, 40, 83, 176, 67, 212, 48, 211, 48, 108, 155, 186, 181, 9,
            132, 63, 1, 8, 232, 255,  0, 231, 3, 180, 1, 5, 0, 46, 33, 240, 0, 5, 0, 140, 0, 255, 255,
            255, 255, 99, 133, 193
        };

        byte[] peer0_1 = new byte[]
        {
            192, 5, 5, 63, 83, 56, 53, 49, 13, 224, 20, 193
        };

        byte[] peer1_2 = new byte[]
        {
            192, 5, 5, 61, 83, 56, 53, 49, 32, 110, 69, 88, 84, 45, 80, 50, 59, 68, 51, 57, 54, 52, 57, 54, 48, 50, 67,
            59, 49, 48, 48, 48, 13, 213, 125, 225, 193, 0
        };

        byte[] peer0_2 = new byte[]
        {
            192, 2, 106, 211, 193, 0
        };

        byte[] peer1_3 = new byte[]
        {
            192, 2, 18, 77, 44, 128, 8, 132, 0, 125, 224, 0, 30, 2, 47, 8, 188, 32, 240, 48, 48, 49, 48, 48, 48, 48,
            49, 83, 77, 1, 0, 4, 77, 83, 68, 0, 30, 118, 48, 46, 50, 55, 102, 105, 108, 32, 65, 117, 103, 32, 49, 54,
            32, 50, 48, 49, 54, 32, 49, 51, 58, 51, 54, 58, 51, 53, 0, 19, 112, 193
        };

        byte[] peer0_3 = new byte[]
        {
            192, 6, 1, 30, 74, 193
        };
        byte[] peer1_4 = new byte[]
        {
            192, 1, 6, 1, 0, 100, 47, 193
        };


        byte[] peer0_4 = new byte[]
        {
            192, 17, 112, 241, 193, 0
        };

        byte[] peer0_5 = new byte[]
        {
            192, 41, 52, 113, 130, 9, 0, 128, 0, 0, 90, 81, 193, 0
        };

        byte[] peer0_6 = new byte[]
        {
            192, 49, 114, 208, 193, 0
        };

        
        byte[] peer1_5 = new byte[]
        {
            192, 49, 176, 2, 17, 0, 243, 127, 188, 2, 216, 139, 193, 0
        };

        byte[] peer0_7 = new byte[]
        {
            192, 48, 176, 2, 17, 0, 243, 127, 188, 2, 37, 198, 193, 0
        };

        byte[] peer1_6 = new byte[]
        {
            192, 0, 48, 196, 62, 193
        };

        byte[] peer1_7 = new byte[]
        {
            192, 3, 20, 17, 128, 236, 0, 153, 42, 16, 76, 236, 128, 19, 234, 255, 224, 31, 66, 12, 230, 234, 188, 82,
            234, 234, 190, 250, 0, 197, 64, 20, 228, 31, 34, 0, 210, 255, 218, 255, 46, 0, 12, 248, 20, 6, 98, 250,
            228, 31, 154, 64, 208, 125, 225, 90, 64, 52, 74, 24, 106, 122, 151, 236, 8, 224, 31, 6, 71, 142, 89, 194,
            195, 220, 46, 208, 208, 20, 141, 102, 116, 226, 31, 228, 83, 60, 63, 210, 45, 112, 35, 168, 2, 126, 83,
            194, 83, 212, 63, 212, 63, 212, 63, 110, 101, 41, 83, 181, 67, 212, 48, 212, 48, 108, 155, 186, 181, 9,
            132, 63, 1, 0, 232, 255, 0, 231, 3, 180, 1, 5, 0, 46, 33, 241, 0, 6, 0, 146, 0, 255, 255, 255, 255, 141,
            169, 193
        };

        byte[] peer1_8 = new byte[]
        {
            192, 3, 18, 17, 124, 236, 0, 153, 38, 16, 76, 236, 138, 19, 234, 255, 228, 31, 74, 12, 232, 234, 190, 82,
            236, 234, 186, 250, 0, 197, 62, 20, 226, 31, 30, 0, 204, 255, 220, 255, 44, 0, 246, 247, 24, 6, 94, 250,
            224, 31, 156, 64, 206, 125, 225, 98, 64, 56, 74, 24, 106, 126, 151, 232, 8, 224, 31, 8, 71, 140, 89, 125,
            224, 195, 224, 46, 202, 208, 22, 141, 100, 116, 226, 31, 230, 83, 58, 63, 222, 45, 104, 35, 170, 2, 128,
            83, 125, 224, 83, 214, 63, 218, 63, 214, 63, 113, 101, 41, 83, 185, 67, 212, 48, 212, 48, 108, 155, 187,
            181, 9, 132, 63, 1, 0, 232, 255, 0, 231, 3, 180, 1, 5, 0, 46, 33, 242, 0, 6, 0, 152, 0, 255, 255, 255,
            255, 32, 75, 193
        };

        byte[] peer1_9 = new byte[]
        {
            192, 3, 24, 17, 132, 236, 2, 153, 40, 16, 80, 236, 132, 19, 234, 255, 232, 31, 72, 12, 230, 234, 190, 82,
            238, 234, 186, 250, 0, 197, 64, 20, 226, 31, 32, 0, 208, 255, 218, 255, 46, 0, 226, 247, 26, 6, 102, 250,
            226, 31, 158, 64, 208, 125, 225, 96, 64, 54, 74, 20, 106, 124, 151, 232, 8, 226, 31, 6, 71, 138, 89, 125,
            224, 195, 222, 46, 204, 208, 26, 141, 100, 116, 226, 31, 232, 83, 62, 63, 212, 45, 108, 35, 170, 2, 130,
            83, 190, 83, 212, 63, 214, 63, 218, 63, 115, 101, 43, 83, 185, 67, 212, 48, 212, 48, 108, 155, 187, 181,
            9, 132, 63, 1, 0, 232, 255, 0, 231, 3, 180, 1, 5, 0, 46, 33, 240, 0, 6, 0, 149, 0, 255, 255, 255, 255,
            163, 109, 193, 0
        };

        byte[] peer1_10 = new byte[]
        {
            192, 3, 18, 17, 130, 236, 248, 152, 40, 16, 72, 236, 134, 19, 234, 255, 228, 31, 72, 12, 232, 234, 186, 82,
            234, 234, 188, 250, 254, 196, 60, 20, 228, 31, 32, 0, 204, 255, 220, 255, 46, 0, 12, 248, 26, 6, 96, 250,
            226, 31, 158, 64, 210, 125, 225, 82, 64, 52, 74, 22, 106, 124, 151, 228, 8, 224, 31, 4, 71, 140, 89, 190,
            195, 220, 46, 208, 208, 26, 141, 98, 116, 226, 31, 234, 83, 60, 63, 216, 45, 100, 35, 170, 2, 124, 83, 190,
            83, 214, 63, 214, 63, 212, 63, 117, 101, 45, 83, 187, 67, 212, 48, 212, 48, 108, 155, 187, 181, 9, 132, 63,
            1, 0, 232, 255, 0, 231, 3, 180, 1, 5, 0, 46, 33, 240, 0, 6, 0, 149, 0, 255, 255, 255, 255, 187, 176, 193
        };

        byte[] peer1_11 = new byte[]
        {
            192, 3, 26, 17, 128, 236, 0, 153, 38, 16, 78, 236, 136, 19, 236, 255, 228, 31, 72, 12, 230, 234, 190, 82,
            232, 234, 188, 250, 254, 196, 66, 20, 230, 31, 30, 0, 206, 255, 224, 255, 48, 0, 8, 248, 26, 6, 94, 250,
            228, 31, 160, 64, 208, 125, 225, 92, 64, 52, 74, 22, 106, 122, 151, 228, 8, 228, 31, 6, 71, 140, 89, 125,
            224, 195, 222, 46, 206, 208, 22, 141, 98, 116, 228, 31, 234, 83, 62, 63, 214, 45, 108, 35, 166, 2, 126, 83,
            188, 83, 210, 63, 216, 63, 214, 63, 119, 101, 47, 83, 189, 67, 212, 48, 212, 48, 107, 155, 187, 181, 9, 132,
            63, 1, 0, 232, 255, 0, 231, 3, 180, 1, 5, 0, 46, 33, 242, 0, 5, 0, 138, 0, 255, 255, 255, 255, 154, 3, 193,
            0,
        };

        byte[] peer1_12 = new byte[]
        {
            192, 3, 20, 17, 134, 236, 254, 152, 36, 16, 72, 236, 136, 19, 236, 255, 228, 31, 74, 12, 232, 234, 188, 82,
            236, 234, 190, 250, 0, 197, 68, 20, 230, 31, 32, 0, 202, 255, 222, 255, 46, 0, 246, 247, 24, 6, 98, 250,
            226, 31, 158, 64, 204, 125, 225, 92, 64, 48, 74, 24, 106, 122, 151, 222, 8, 222, 31, 6, 71, 144, 89, 125,
            224, 195, 224, 46, 208, 208, 18, 141, 100, 116, 228, 31, 236, 83, 58, 63, 220, 45, 104, 35, 168, 2, 126,
            83, 186, 83, 214, 63, 216, 63, 214, 63, 121, 101, 51, 83, 186, 67, 212, 48, 212, 48, 107, 155, 186, 181, 9,
            132, 63, 1, 0, 232, 255, 0, 231, 3, 180, 1, 5, 0, 46, 33, 240, 0, 6, 0, 148, 0, 255, 255, 255, 255, 251,
            191, 193, 0
        };

        byte[] peer1_13 = new byte[]
        {
            192, 3, 24, 17, 130, 236, 250, 152, 36, 16, 70, 236, 134, 19, 234, 255, 228, 31, 72, 12, 232, 234, 182, 82,
            236, 234, 125, 224, 250, 2, 197, 64, 20, 226, 31, 32, 0, 206, 255, 218, 255, 44, 0, 4, 248, 22, 6, 96, 250,
            228, 31, 154, 64, 208, 125, 225, 86, 64, 50, 74, 24, 106, 120, 151, 226, 8, 226, 31, 4, 71, 144, 89, 190,
            195, 222, 46, 212, 208, 24, 141, 98, 116, 224, 31, 230, 83, 66, 63, 216, 45, 108, 35, 170, 2, 126, 83, 186,
            83, 212, 63, 214, 63, 212, 63, 126, 101, 54, 83, 186, 67, 212, 48, 212, 48, 108, 155, 186, 181, 9, 132, 63,
            1, 0, 232, 255, 0, 231, 3, 180, 1, 5, 0, 46, 33, 239, 0, 6, 0, 144, 0, 255, 255, 255, 255, 102, 204, 193,
            0
        };

        byte[] peer1_14 = new byte[]
        {
            192, 3, 28, 17, 130, 236, 0, 153, 36, 16, 74, 236, 140, 19, 236, 255, 226, 31, 72, 12, 232, 234, 184, 82,
            238, 234, 186, 250, 0, 197, 60, 20, 228, 31, 34, 0, 206, 255, 220, 255, 46, 0, 12, 248, 24, 6, 96, 250,
            228, 31, 156, 64, 208, 125, 225, 90, 64, 52, 74, 20, 106, 124, 151, 232, 8, 230, 31, 8, 71, 140, 89, 186,
            195, 228, 46, 204, 208, 26, 141, 104, 116, 230, 31, 236, 83, 56, 63, 216, 45, 106, 35, 166, 2, 126, 83, 125,
            224, 83, 212, 63, 218, 63, 218, 63, 130, 101, 55, 83, 187, 67, 212, 48, 212, 48, 108, 155, 186, 181, 9, 132,
            63, 1, 0, 232, 255, 0, 231, 3, 180, 1, 5, 0, 46, 33, 241, 0, 5, 0, 141, 0, 255, 255, 255, 255, 187, 176,
            193, 0
        };

        byte[] peer1_15 = new byte[]
        {
            192, 3, 22, 17, 128, 236, 254, 152, 34, 16, 70, 236, 138, 19, 236, 255, 226, 31, 74, 12, 228, 234, 186, 82,
            236, 234, 188, 250, 0, 197, 64, 20, 226, 31, 32, 0, 208, 255, 218, 255, 44, 0, 4, 248, 24, 6, 94, 250, 228,
            31, 156, 64, 204, 125, 225, 88, 64, 56, 74, 18, 106, 122, 151, 230, 8, 222, 31, 8, 71, 142, 89, 125, 224,
            195, 224, 46, 210, 208, 22, 141, 102, 116, 228, 31, 226, 83, 64, 63, 218, 45, 106, 35, 170, 2, 124, 83, 188,
            83, 216, 63, 212, 63, 212, 63, 140, 101, 71, 83, 182, 67, 212, 48, 211, 48, 108, 155, 186, 181, 9, 132, 63,
            1, 0, 232, 255, 0, 231, 3, 180, 1, 5, 0, 46, 33, 239, 0, 6, 0, 148, 0, 255, 255, 255, 255, 12, 255, 193, 0
        };

        /// <summary>
        /// Order matters: Devices is assigned first so that the change tracker exists before any
        /// client connects.
        /// </summary>
        public Chromatograph()
        {
            Devices = new Devices();
            // Discovery replies are built per requesting address by GetUdpUnswer.
            _chromatographFinder = new UdpAnswerer(2011, GetUdpUnswer, "Hello, Mozg!");
            _communicationManager = new MultithreadedServer();
            // A port given on the command line wins over the default 2010; Start applies the same
            // rule again before opening.
            _communicationManager.Port = CommandLine.GcPort ?? 2010;


            _communicationManager.DataReceived += OnDataReceived;
            _communicationManager.OnStart += OnStart;
            _communicationManager.OnStart += OnStop;
            _communicationManager.OnClientConnected += OnClientConnected;
            _communicationManager.OnClientDisconnected += OnClientDisConnected;

            _logic = new Logic(this);
        }

        public static Chromatograph Instance
        {
            // Created on first access; later calls return the same object.
            get { return _instance ?? (_instance = new Chromatograph()); }
        }

        /// <summary>
        /// Single-bundle convenience form of WriteParams.
        /// </summary>
        private void WriteParam(ParamBundle param, string ip = null, bool force = false)
        {
            WriteParams(new[] {param}, ip, force);
        }

        /// <summary>
        /// Encodes every bundle into one stream and sends it as one packet. Each bundle's Property
        /// string selects which record types are written; for example a non-integrable parameter
        /// sent with "All" that has Assigned and Measured set but no Controlled value produces
        /// Config, Regime, Sample and Warning records. Nothing is sent while muted or while no
        /// client has a frame processor.
        /// </summary>
        internal void WriteParams(ParamBundle[] @params, string ip = null, bool force = false)
        {
            lock (_syncWrite)
            {
                if (IsMuted)
                    return;

                // Framing uses whichever client's processor the dictionary yields first; the ip
                // argument alone picks the recipient in Send.
                var frameProcessor = _frameProcessors.FirstOrDefault().Value;
                if (frameProcessor == null)
                    return;

                using (var stream = new MemoryStream())
                {
                    foreach (var param in @params)
                    {
                        // A bundle without a parameter ends the whole call, so records already
                        // written for earlier bundles in the same call are not sent either.
                        if (param.Param == null)
                            return;

                        if (param.Property == "RemoveParam")
                            ParamWriter.Write(param.Param, ParamType.Remove, stream);

                        if (param.Property == "Assigned" || param.Property == All)
                            if (param.Param.Assigned != null)
                            {
                                // An assigned value is sent as both a Config record and a Regime
                                // record.
                                ParamWriter.Write(param.Param, ParamType.Config, stream);
                                ParamWriter.Write(param.Param, ParamType.Regime, stream);
                            }

                        if (param.Property == "Measured" || param.Property == All)
                            if (param.Param.Measured != null)
                                ParamWriter.Write(param.Param, ParamType.Sample, stream);

                        if (param.Property == "Controlled" || param.Property == All)
                            if (param.Param.Controlled != null)
                                ParamWriter.Write(param.Param, ParamType.Target, stream);

                        if (param.Property == "Counter" || param.Property == All)
                            if (param.Param.Controlled != null && param.Param.Info.Integrable)
                                ParamWriter.Write(param.Param, ParamType.Counter, stream);


                        if (param.Property == "Wrong" || param.Property == All)
                            ParamWriter.Write(param.Param, ParamType.Warning, stream);
                        if (param.Property == "AllowableValue")
                            ParamWriter.Write(param.Param, ParamType.Info, stream);

                        // For diagnostics parameters a change of Tag re-sends the measured value
                        // as a Sample record.
                        if (param.Property == "Tag" && param.Param.Info.Category == ParamCategory.Diagnostics)
                            ParamWriter.Write(param.Param, ParamType.Sample, stream);
                    }

                    // CreatePacket returns a segment; Send either writes it at once or copies it
                    // into the delay queue.
                    var packet = frameProcessor.CreatePacket(stream.ToArray());
                    Send(packet, ip);
                }
            }
        }

        /// <summary>
        /// While true, WriteParams drops every write silently; packets already in the delay queue
        /// are still sent.
        /// </summary>
        public bool IsMuted { get; set; }

        /// <summary>
        /// Задержка, мс, которую эмулятор вносит в каждую отсылку параметров/ответов.
        /// 0 — отсылка сразу. Значения > 0 имитируют медленную линию связи:
        /// пакет кладётся во внутреннюю очередь и отправляется клиенту с задержкой
        /// (по FIFO).
        /// </summary>
        public int SendDelay { get; set; }

        /// <summary>
        /// Sends immediately only when there is no delay and nothing is already queued. If the
        /// queue holds packets, even a zero-delay packet is queued behind them so that FIFO order
        /// is kept.
        /// </summary>
        private void Send(ArraySegment<byte> packet, string ip)
        {
            int delay = SendDelay;
            lock (_delayedPackets)
            {
                if (delay <= 0 && _delayedPackets.Count == 0)
                {
                    _communicationManager.Write(packet, ip);
                    return;
                }

                // The queued entry keeps its own copy of the segment's bytes instead of referring
                // to the segment's array.
                var data = new byte[packet.Count];
                Buffer.BlockCopy(packet.Array, packet.Offset, data, 0, packet.Count);
                _delayedPackets.Enqueue(new DelayedPacket
                {
                    Data = data,
                    Ip = ip,
                    Due = DateTime.UtcNow.AddMilliseconds(Math.Max(delay, 0))
                });
                if (!_delayThreadStarted)
                {
                    _delayThreadStarted = true;
                    PanelThreadHelper.StartThread(SendDelayed, "EmulatorSendDelay", true);
                }
                // Wakes SendDelayed if it is waiting on an empty queue or on a later due time.
                Monitor.Pulse(_delayedPackets);
            }
        }

        /// <summary>
        /// Runs forever on its own thread. It sleeps while the queue is empty and otherwise waits
        /// until the head packet is due. Example: a packet queued with SendDelay 300 and checked
        /// 120 ms later gives wait 180, so the thread waits up to 180 ms, loops and checks again.
        /// Only the head is ever examined, so a later packet never overtakes an earlier one.
        /// </summary>
        private void SendDelayed()
        {
            while (true)
            {
                try
                {
                    lock (_delayedPackets)
                    {
                        while (_delayedPackets.Count == 0)
                            Monitor.Wait(_delayedPackets);

                        var next = _delayedPackets.Peek();
                        int wait = (int) (next.Due - DateTime.UtcNow).TotalMilliseconds;
                        if (wait > 0)
                        {
                            // Waiting releases the lock, so Send can enqueue meanwhile; a Pulse
                            // from Send ends the wait early, and continue recomputes the remaining
                            // time.
                            Monitor.Wait(_delayedPackets, wait);
                            continue;
                        }

                        // The packet is removed before writing, so a write that throws drops that
                        // packet; the exception is reported and the loop goes on with the next
                        // one.
                        _delayedPackets.Dequeue();
                        // The write happens while the queue lock is held, so Send blocks until it
                        // finishes.
                        _communicationManager.Write(new ArraySegment<byte>(next.Data), next.Ip);
                    }
                }
                catch (Exception e)
                {
                    EngineGuard.Report(this, e, "{D4E8A2B6-3F71-4C09-A5D2-8B6E1F0C7394}");
                }
            }
        }

        public bool DisconnectClient(string address)
        {
            // The result is whatever the server reports for the given address.
            return _communicationManager.Disconnect(address);
        }

        private void OnClientDisConnected(object sender, ClientStream clientstream)
        {
            FrameProcessor frameProc;
            // Drops the client's frame processor so that later data for that stream is ignored and
            // WriteParams no longer frames with it.
            _frameProcessors.TryRemove(clientstream, out frameProc);
        }

        /// <summary>
        /// Setup runs on a worker item under _sync. It registers the client's frame processor,
        /// rebuilds the change tracker over the current Devices, schedules a full parameter dump
        /// and restarts the warning timer.
        /// </summary>
        private void OnClientConnected(object sender, ClientStream clientstream)
        {
            PanelThreadHelper.QueueUserWorkItem(() =>
            {
                lock (_sync)
                {
                    // The decode callback captures the client's address so that CommandReceived
                    // events can report which client sent each command.
                    _frameProcessors[clientstream] = new FrameProcessor {PacketReaded = data => PacketReaded(data, clientstream.Address)};
                    // Clearing first unsubscribes the old tracker's Changed handler before the new
                    // tracker is attached, so changes are never handled twice.
                    ChangeTracker = null;

                    PanelThreadHelper.QueueUserWorkItem(() =>
                    {
                        // The full dump is sent to this client only, two seconds after connection,
                        // on a separate work item so that the _sync lock is not held during the
                        // wait.
                        Thread.Sleep(2000);
                        SendAllParams(clientstream.Address);
                    });

                    ChangeTracker = new ChangeTracker(Devices);
                    _wrongTimer?.Dispose();
                    _wrongTimer = new Timer(SendWrongParams);
                    // The timer fires immediately and then every 2000 ms, calling SendWrongParams.
                    _wrongTimer.Change(0, 2000);
                }
            });
        }


        /// <summary>
        /// Decodes every command in a frame and applies it to the model. Commands for an unknown
        /// device are reported with applied false and skipped; for a known device a missing
        /// parameter is created, and the value is stored according to the record type.
        /// </summary>
        private void PacketReaded(ArraySegment<byte> data, string client)
        {
            var serializer = new CommandSerializer();
            // Reads from the start of the segment's underlying array and leaves off the segment's
            // final two bytes.
            var commands = serializer.ReadCommands(data.Array.Take(data.Count - 2)).ToArray();
            foreach (var command in commands)
            {
                EventsLogger.Info(this, "Пришёл параметр {0}", command);
                var deviceId = new DeviceId {Id = command.Device.Id, Number = command.Device.Number};
                var paramId = new Id(command.Device.Id, command.Device.Number, command.Param.Id);

                // Device "N" carries service commands: "X" is answered with an Ack record and
                // "ReSendData" triggers a full dump to all clients. Processing then continues with
                // the normal device lookup below.
                if (command.Device.Id == "N")
                {
                    if (command.Param.Id == "X")
                    {
                        WriteParam(new ParamBundle(
                                new Param("N", 1, "Ack", (Panel.Common.ParamInfo) null)
                                {
                                    Measured = 1
                                }, "Measured"), null, false);
                    }
                    if (command.Param.Id == "ReSendData")
                    {
                        SendAllParams();
                    }


                }

                var device = Devices[deviceId];
                if (device == null)
                {
                    RaiseCommandReceived(command, client, applied: false);
                    continue;
                }

                Param param = null;
                var tmpCommand = command;
                PanelThreadHelper.Invoke(() =>
                {
                    // Lookup and creation go through PanelThreadHelper.Invoke; an unknown
                    // parameter id is added to the device with an empty ParamInfos.
                    param = device.Params[paramId] ??
                            (device.Params[paramId] = new Param(tmpCommand.Device.Id, tmpCommand.Device.Number,
                                tmpCommand.Param.Id, new ParamInfos()));
                });

                if (param == null)
                {
                    RaiseCommandReceived(command, client, applied: false);
                    continue;
                }

                // A multi-item payload is stored as the item list, and a single item as the bare
                // value.
                var o = command.Data.Items.Count > 1 ? command.Data.Items : command.Data.Item;
                object oldValue = null;


                switch (command.Param.Type)
                {
                    case ParamType.Sample:
                        oldValue = param.Measured;
                        param.Measured = o;

                        break;
                    case ParamType.Config:
                        oldValue = param.Assigned;
                        param.Assigned = o;

                        break;
                    // Config and Regime records both write the assigned value.
                    case ParamType.Regime:
                        oldValue = param.Assigned;
                        param.Assigned = o;

                        break;
                    case ParamType.Target:
                        oldValue = param.Controlled;
                        param.Controlled = o;

                        break;
                    // Counter and Info records change nothing, and oldValue stays null for them.
                    case ParamType.Counter:

                        break;
                    case ParamType.Warning:
                        // A warning record must carry a bool; any other payload throws
                        // InvalidCastException here.
                        param.Wrong = (bool) o;

                        break;
                    case ParamType.Info:

                        break;
                    default:
                        // Any record type not listed above throws and ends processing of the rest
                        // of this frame.
                        throw new ArgumentOutOfRangeException();
                }

                RaiseCommandReceived(command, client, applied: true);
                // Raised after the model is updated; for Warning, Counter and Info records
                // oldValue is null.
                ParamReceived?.Invoke(device, param, oldValue);
            }
        }

        /// <summary>
        /// Вызывается при получении параметра с клиента
        /// </summary>
        public event Action<Device, Param, object> ParamReceived;

        /// <summary>
        /// Вызывается на каждую входящую команду, включая те, для которых устройство или параметр
        /// на эмуляторе не найдены (applied == false).
        /// </summary>
        public event Action<EmulatorCommand> CommandReceived;

        /// <summary>
        /// Builds an EmulatorCommand from the raw command, using the same single-item or item-list
        /// rule as PacketReaded and a null value when the command has no data. Exceptions from
        /// subscribers are logged so that they do not stop the decoding loop.
        /// </summary>
        private void RaiseCommandReceived(Command command, string client, bool applied)
        {
            var handler = CommandReceived;
            if (handler == null)
                return;
            try
            {
                handler(new EmulatorCommand
                {
                    Client = client,
                    DeviceId = command.Device.Id,
                    DeviceNumber = command.Device.Number,
                    ParamId = command.Param.Id,
                    Type = command.Param.Type.ToString(),
                    Value = command.Data != null ? (command.Data.Items != null && command.Data.Items.Count > 1 ? command.Data.Items : command.Data.Item) : null,
                    Applied = applied
                });
            }
            catch (Exception e)
            {
                EventsLogger.Error(this, e, "{6A3C9E15-7B24-4D80-9F6A-2C5D8E1B4A03}");
            }
        }

        /// <summary>
        /// Called by the timer every two seconds; it re-sends a Warning record for each sendable
        /// parameter whose Wrong flag is set. Errors are reported rather than thrown, so the timer
        /// keeps running.
        /// </summary>
        private void SendWrongParams(object state)
        {
            try
            {
                GetAllSendableParams()
                    .Where(p => p.Wrong)
                    .ToArray()
                    .ProcessAll(p => WriteParam(new ParamBundle(p, "Wrong")));
            }
            catch (Exception e)
            {
                EngineGuard.Report(this, e, "{F2B7D0A4-6C13-4E58-8A9D-0E4F7C2B5D61}");
            }
        }

        /// <summary>
        /// A null address sends to all clients. The C1 "Version" parameter goes out first in its
        /// own packet and is later sent again in the loop. Each parameter then gets its own packet,
        /// and the dump ends with an N1 "CF" record whose measured value is 1.
        /// </summary>
        public void SendAllParams(string address = null)
        {
            var allParams = GetAllSendableParams().ToArray();
            var deviceParam = allParams.FirstOrDefault(p => p.Id.DeviceId == "C" && p.Id.DeviceNumber == 1 && p.Id.ParamId == "Version");
            // If no C1 Version parameter exists, the bundle has no parameter and WriteParams sends
            // nothing for it.
            WriteParam(new ParamBundle(deviceParam, All), address, true);
            foreach (var param in allParams)
            {
                WriteParams(new[] {new ParamBundle(param, All)}, address, true);
            }
            Param param1 = new Param("N", 1, "CF", ParamsInfo.AvailableDevices.ParamInfos)
            {
                Measured = 1
            };

            WriteParam(new ParamBundle(param1, "Measured"), address, true);
        }

        /// <summary>
        /// A parameter is sendable only when its Tag is boxed true, it is not integrable and its id
        /// is not "S". The result is evaluated lazily, so every enumeration reflects the current
        /// Devices.
        /// </summary>
        private IEnumerable<Param> GetAllSendableParams()
        {
            return from device in Devices
                   from param in device.Params
                   let a = new {device, param}
                   where a.param.Tag is bool && (bool)a.param.Tag && !a.param.Info.Integrable && a.param.Id.ParamId != "S"
                   select a.param;
        }


        public MultithreadedServer CommunicationManager
        {
            get { return _communicationManager; }
        }

        public void Start()
        {

            // Calling Start again while the server is running does nothing.
            if (CommunicationManager.IsWorking)
                return;
            CommunicationManager.Port = CommandLine.GcPort ?? 2010;
            CommunicationManager.Open();
        }

        public void Stop()
        {
            CommunicationManager.Close();
        }

        private byte[] GetUdpUnswer(IPAddress ip)
        {
            var serialNumberCommand = new Command
            {
                Device = new Panel.CommonPM3.Device {Id = "VC", Number = 1},
                Param = new Panel.CommonPM3.Param
                {
                    Id = "SerialNumber",
                    Type = ParamType.Config
                },
                Data = new Data
                {
                    Type = DataType.String,
                    Item = SerialNumber ?? DefaultSerialNumber
                }
            };

            var ipCommand = new Command
            {
                Device = new Panel.CommonPM3.Device {Id = "VC", Number = 1},
                Param = new Panel.CommonPM3.Param
                {
                    Id = "IPAddr",
                    Type = ParamType.Config
                },
                Data = new Data
                {
                    Type = DataType.String,
                    Items = new List<object>
                    {
                        ip.ToString(),
                        "255.255.255.0",
                        ip.ToString(),
                        "255.255.255.0"
                    }
                }
            };

            var serializer = new CommandSerializer();
            using (var stream = new MemoryStream())
            {
                serializer.WriteCommand(serialNumberCommand, stream);
                serializer.WriteCommand(ipCommand, stream);

                stream.Position = 0;
                // A fresh frame processor is enough here because the reply is not tied to any TCP
                // client.
                var frameProcessor = new FrameProcessor();
                var packet = frameProcessor.CreatePacket(stream.ToArray());

                // Copies only the segment's bytes, so the caller receives an array of exactly the
                // packet length.
                return packet.Array.Skip(packet.Offset).Take(packet.Count).ToArray();
            }
        }

        /// <summary>
        /// When null, discovery replies use DefaultSerialNumber.
        /// </summary>
        public static string SerialNumber { get; set; }

        /// <summary>
        /// The adapter's hardware address, in PhysicalAddress.ToString form (hex digits without
        /// separators), follows a fixed prefix; it is empty when no adapter is up.
        /// </summary>
        public static string DefaultSerialNumber
        {
            get { return "Emul@tor_PM3_" + Mac; }
        }

        /// <summary>
        /// Takes the first network interface whose status is Up and caches its address in _mac. An
        /// empty result is cached too, but a failure returns an empty string without caching, so
        /// the lookup is retried on the next call.
        /// </summary>
        private static string Mac
        {
            get
            {
                try
                {
                    if (_mac == null)
                    {
                        var activeNetInterface =
                            NetworkInterface.GetAllNetworkInterfaces()
                                .FirstOrDefault(i => i.OperationalStatus == OperationalStatus.Up);

                        _mac = activeNetInterface != null ? activeNetInterface.GetPhysicalAddress().ToString() : "";
                    }

                    return _mac;
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }

        private void OnStart(object sender, EventArgs e)
        {
        }

        private void OnStop(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Copies the whole received stream from its start into an array and hands it to the
        /// client's frame processor, which calls PacketReaded for each complete packet. Errors are
        /// logged, not rethrown.
        /// </summary>
        private void OnDataReceived(Stream stream, ClientStream clientStream)
        {
            lock (_syncReceive)
            {
                try
                {
                    FrameProcessor curFrameProcessor;
                    // A client whose setup has not finished yet has no processor, and its data is
                    // dropped.
                    if (!_frameProcessors.TryGetValue(clientStream, out curFrameProcessor))
                        return;

                    stream.Position = 0;

                    var data = new byte[stream.Length];
                    stream.Read(data, 0, data.Length);

                    curFrameProcessor.Read(new ArraySegment<byte>(data));
                }
                catch (Exception e)
                {
                    EventsLogger.Error(this, e, "{81A2F8CE-C9F1-46EE-A278-5586AB57006C}");
                }
            }
        }

        public bool IsChanged
        {
            // False when no tracker exists, for example between the two tracker assignments in
            // OnClientConnected.
            get { return _changeTracker != null && _changeTracker.IsDirty; }
        }

        public Devices Devices
        {
            get { return _devices; }
            // Replacing the collection also replaces the tracker, so change notifications follow
            // the new collection and the old one is no longer observed.
            set 
            {
                SetProperty( ref _devices, value, nameof( Devices ) );
                ChangeTracker = new ChangeTracker(_devices);
            }
        }

        /// <summary>
        /// The first parameter is read before the device is removed because its device id, number
        /// and info are used to send a "Lost" record with measured value 1. A device with no
        /// parameters is removed without any notice being sent.
        /// </summary>
        public void RemoveDevice(Device device, bool removeFromCollection = true)
        {
            var param = device.Params.FirstOrDefault();
            if (removeFromCollection)
                Devices.Remove(device);

            if (param == null)
                return;

            WriteParam(new ParamBundle(
                new Param(param.Id.DeviceId, param.Id.DeviceNumber, "Lost", param.Info)
                {
                    Measured = 1
                }, "Measured"), null, false);
        }

        /// <summary>
        /// Adds the parameter or replaces one with the same id, and sends all of its parts at once
        /// only when Tag is true.
        /// </summary>
        public void AddParam(Device device, Param param)
        {
            device.Params[param.Id] = param;
            if (param.Tag is bool && (bool) param.Tag)
                WriteParam(new ParamBundle(param, All), null, false);
        }

        /// <summary>
        /// Nothing happens if the parameter is not on the device; a tagged parameter also sends a
        /// Remove record.
        /// </summary>
        public void RemoveParam(Device device, Param param)
        {
            if (!device.Params.Contains(param))
                return;

            device.Params.Remove(param);
            if (param.Tag is bool && (bool) param.Tag)
                WriteParam(new ParamBundle(param, "RemoveParam"), null, false);
        }

        public int ParamsCount
        {
            // Enumerates all devices on every read; ChangeTrackerChanged raises its change
            // notification on every tracked change.
            get { return GetAllSendableParams().ToArray().Length; }
        }

        /// <summary>
        /// The setter moves the Changed subscription from the old tracker to the new one; null
        /// leaves no subscription.
        /// </summary>
        private ChangeTracker ChangeTracker
        {
            get { return _changeTracker; }
            set
            {
                if (_changeTracker != null)
                    _changeTracker.Changed -= ChangeTrackerChanged;

                _changeTracker = value;

                if (value == null)
                    return;

                _changeTracker.Changed += ChangeTrackerChanged;
            }
        }

        // --- Пересборка генератора РДД при изменении параметров сетки сканирования. ---
        private void FollowDadGrid(Param param)
        {
            // Only measured changes of grid parameters on the photodiode-array device id lead to a
            // rebuild.
            if (param.Id.DeviceId != "OKFHPLCPhotoDiodeArrayDetector" || !DadGenerator.IsGridParam(param.Id.ParamId))
                return;

            var device = Devices.ToArray().FirstOrDefault(d => d.Id.Id == param.Id.DeviceId && d.Id.Number == param.Id.DeviceNumber);
            if (device == null || device.DadGenerator == null)
                return;

            // Пересобираем с актуальной сеткой.
            var updated = device.DadGenerator.WithGridOf(device);
            // When WithGridOf returns the same generator instance, nothing is replaced or resent.
            if (ReferenceEquals(updated, device.DadGenerator))
                return;

            device.DadGenerator = updated;
            // Generated parameters are added through AddParam, so tagged ones are also sent to
            // clients.
            updated.UpdateParams(device, p => AddParam(device, p));
        }

        /// <summary>
        /// Handles every tracked change. The parameter count and the DAD grid rebuild are handled
        /// even with no clients. Sending happens only while the server runs with at least one
        /// client: a changed tagged parameter sends the changed part, a Tag change sends everything
        /// or a Remove record, and newly added devices send all their tagged parameters.
        /// </summary>
        private void ChangeTrackerChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(nameof(ParamsCount));

            var param = sender as Param;
            var propChanged = e as PropertyChangedEventArgs;
            // The grid check runs before the server check, so the generator stays current while
            // offline.
            if (param != null && propChanged != null && propChanged.PropertyName == "Measured")
                FollowDadGrid(param);

            lock (_syncWrite)
            {
                if (!_communicationManager.IsWorking || _communicationManager.Clients.Count == 0)
                    return;

                var param1 = sender as Param;
                if (param1 != null)
                {
                    var ea = e as PropertyChangedEventArgs;
                    if (ea != null)
                    {
                        if (param1.Tag is bool && (bool) param1.Tag)
                            WriteParam(new ParamBundle(param1, ea.PropertyName == "Tag" ? All : ea.PropertyName));

                        // A Tag change to false or to a non-bool value withdraws the parameter
                        // with a Remove record.
                        if (ea.PropertyName == "Tag")
                            if (!(param1.Tag is bool) || !((bool) param1.Tag))
                                WriteParam(new ParamBundle(param1, "RemoveParam"));
                    }
                }

                var args = e as NotifyCollectionChangedEventArgs;
                // Only added items are handled here; removals from the collection send nothing at
                // this point.
                if (args != null && args.NewItems != null)
                {
                    foreach (var item in args.NewItems.OfType<Device>())
                        foreach (
                            var newParam in item.Params.Where(p => p.Tag is bool && (bool) p.Tag))
                        {
                            WriteParam(new ParamBundle(newParam, All));
                        }
                }
            }
        }

        public void Serialize(Stream stream)
        {
            Serialize(stream, Devices);
        }

        /// <summary>
        /// Writes a Devices root with one Device element per device and one Param element per
        /// parameter. Values are turned into text by ToString, so the list {1.5, 2} becomes "1.5,
        /// 2". Wrong is always written; Sendable holds the Tag, and a null Tag gives an empty
        /// string, which ReadConfig reads back as false. Generator settings follow the device's
        /// parameters.
        /// </summary>
        public static void Serialize(Stream stream, IEnumerable<Device> devices)
        {
            using (var xmlWriter = XmlWriter.Create(stream))
            {
                xmlWriter.WriteStartElement("Devices");
                foreach (var device in devices)
                {
                    xmlWriter.WriteStartElement("Device");
                    xmlWriter.WriteAttributeString("Id", device.Id.Id);
                    xmlWriter.WriteAttributeString("Number", device.Id.Number.ToString(CultureInfo.InvariantCulture));

                    foreach (var param in device.Params)
                    {
                        xmlWriter.WriteStartElement("Param");
                        xmlWriter.WriteAttributeString("Id", param.Id.ParamId);

                        if (param.Assigned != null)
                            xmlWriter.WriteAttributeString("Assigned",
                                ToString(param.Assigned as IEnumerable ?? new[] {param.Assigned}));

                        if (param.Controlled != null)
                            xmlWriter.WriteAttributeString("Controlled",
                                ToString(param.Controlled as IEnumerable ?? new[] {param.Controlled}));

                        if (param.Measured != null)
                            // При заданном генераторе РДД поглощение не сохраняется (пишется 0).
                            xmlWriter.WriteAttributeString("Measured",
                                (device.DadGenerator != null && param.Id.ParamId == "PdaAbsorbance") ? "0" : ToString(param.Measured as IEnumerable ?? new[] { param.Measured }));

                        if (param.AllowableValue != null)
                            xmlWriter.WriteAttributeString("Allowable",
                                ToString(param.AllowableValue as IEnumerable ?? new[] {param.AllowableValue}));

                        xmlWriter.WriteAttributeString("Wrong", ToString(new object[] {param.Wrong}));
                        xmlWriter.WriteAttributeString("Sendable", ToString(new[] {param.Tag}));

                        xmlWriter.WriteEndElement();
                    }

                    if (device.DadGenerator != null)
                        device.DadGenerator.Write(xmlWriter);
                    if (device.PeakGenerator != null)
                        device.PeakGenerator.Write(xmlWriter);

                    xmlWriter.WriteEndElement();
                }
                xmlWriter.WriteEndElement();
            }
        }

        public void Deserialize(Stream stream)
        {
            // Clears and refills the existing collection rather than assigning a new one, so the
            // current tracker keeps watching it.
            Devices.Clear();
            ReadConfig(stream, Devices);
        }

        /// <summary>
        /// Streams through the XML and keeps the most recent Device as the target of following
        /// Param elements. A Device with an unknown id sets the target to null, so its parameters
        /// are skipped. A missing Number gives device number 0, and a non-numeric one throws. Each
        /// new device starts with its default parameters cleared, so only the saved ones remain.
        /// </summary>
        public static void ReadConfig(Stream stream, Devices devices)
        {
            using (var xmlReader = XmlReader.Create(stream))
            {
                Device device = null;
                while (xmlReader.Read())
                {
                    if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        if (xmlReader.Name == "Device")
                        {
                            var info = AvailableDevices.Items[xmlReader.GetAttribute("Id")];
                            if (info == null)
                            {
                                device = null;
                                continue;
                            }
                            device = new Device(info, int.Parse(xmlReader.GetAttribute("Number") ?? "0"));
                            device.Params.Clear();
                            devices.Add(device);
                        }

                        if (xmlReader.Name == "Param")
                        {
                            if (device == null)
                                continue;

                            var paramId = xmlReader.GetAttribute("Id");

                            // Parameter info is looked up in AvailableDevices.ParamInfos; a
                            // missing value type falls back to double below.
                            var param = new Param(device.Id.Id, device.Id.Number, paramId,
                                AvailableDevices.ParamInfos);

                            var attributeValue = xmlReader.GetAttribute("Assigned");

                            if (attributeValue != null)
                            {
                                // Assigned becomes a collection for program parameters or when the
                                // text holds a separator: "1.5, 2" read as double gives the items
                                // 1.5 and 2.0, while "1.5" gives a single 1.5. Controlled and
                                // Measured become collections only for program parameters.
                                if (param.Info is ProgInfo || attributeValue?.Contains(ItemsSeparator) == true)
                                    param.Assigned =
                                        new ObservableCollection<object>(ToValues(attributeValue,
                                            param.Info.Type ?? typeof (double)));
                                else
                                    param.Assigned = ToValue(attributeValue, param.Info.Type ?? typeof (double));
                            }

                            attributeValue = xmlReader.GetAttribute("Controlled");

                            if (attributeValue != null)
                            {
                                if (param.Info is ProgInfo)
                                    param.Controlled =
                                        new ObservableCollection<object>(ToValues(attributeValue,
                                            param.Info.Type ?? typeof (double)));
                                else
                                    param.Controlled = ToValue(attributeValue, param.Info.Type ?? typeof (double));
                            }

                            attributeValue = xmlReader.GetAttribute("Measured");
                            if (attributeValue != null)
                            {
                                if (param.Info is ProgInfo)
                                    param.Measured =
                                        new ObservableCollection<object>(ToValues(attributeValue,
                                            param.Info.Type ?? typeof (double)));
                                else
                                    param.Measured = ToValue(attributeValue, param.Info.Type ?? typeof (double));
                            }

                            attributeValue = xmlReader.GetAttribute("Allowable");
                            if (attributeValue != null)
                            {
                                // Allowable values are always read as a collection, even when
                                // there is a single item.
                                param.AllowableValue =
                                    new ObservableCollection<object>(ToValues(attributeValue,
                                        param.Info.Type ?? typeof (double)));
                            }

                            attributeValue = xmlReader.GetAttribute("Wrong");

                            // A missing Wrong or Sendable attribute reads as false, because
                            // ToValue returns the default bool for null text.
                            param.Wrong = (bool) ToValue(attributeValue, typeof (bool));

                            attributeValue = xmlReader.GetAttribute("Sendable");
                            param.Tag = (bool) ToValue(attributeValue, typeof (bool));

                            device.Params[param.Id] = param;
                        }

                        // Генератор РДД (DadGenerator).
                        if (device != null && !DadGenerator.Read(xmlReader, device))
                            PeakGenerator.Read(xmlReader, device); // иначе — генератор пиков (PeakGenerator)
                    }
                }
            }

            // Пересчитать синтезированные параметры РДД после чтения конфигурации.
            foreach (var dad in devices.ToArray().Where(d => d.DadGenerator != null))
            {
                // Generated parameters are stored directly by id here, without AddParam, so
                // nothing is sent during loading.
                dad.DadGenerator.UpdateParams(dad, p => dad.Params[p.Id] = p);
            }
        }

        public void Serialize(string fileName)
        {
            // The old file is deleted first because FileMode.CreateNew fails when the file exists.
            if (File.Exists(fileName))
                File.Delete(fileName);

            using (var stream = new FileStream(fileName, FileMode.CreateNew, FileAccess.ReadWrite))
                Serialize(stream);
        }

        public void Deserialize(string fileName)
        {
            // A missing file gives an empty model; the Devices setter also replaces the tracker.
            if (!File.Exists(fileName))
            {
                Devices = new Devices();
                return;
            }

            using (var stream = new FileStream(fileName, FileMode.Open))
                Deserialize(stream);
        }

        /// <summary>
        /// Runs the import on a worker item and returns an event that is set when it ends, whether
        /// it succeeded, failed or threw. Devices is replaced only on a Done result; otherwise the
        /// current model is kept.
        /// </summary>
        public ManualResetEvent Import(ConnectionParameters parameters)
        {
            var end = new ManualResetEvent(false);

            PanelThreadHelper.QueueUserWorkItem(() =>
            {
                var devices = new Devices();
                var done = false;
                try
                {
                    done = ReadDevices(parameters, devices) == ImportResult.Done;
                }
                finally
                {
                    if (done)
                        Devices = devices;
                    end.Set();
                }
            });
            return end;
        }

        /// <summary>
        /// Connects to a real instrument, waits for its parameters and converts them into emulator
        /// devices, all of them tagged as sendable. It waits up to 5 s for the connection
        /// (NoConnection), then up to 35 s for the full load (NoParams), and disconnects on every
        /// exit path.
        /// </summary>
        public static ImportResult ReadDevices(ConnectionParameters parameters,
            Devices devices)
        {
            var instrument = new Instrument();
            try
            {
                var workEvent = new ManualResetEvent(false);
                var allParamsEvent = new ManualResetEvent(false);

                instrument.ConnectedStateChanged += (sender, args) =>
                {
                    if (instrument.IsConnected)
                        workEvent.Set();
                };
                instrument.AllParametersLoaded += i => allParamsEvent.Set();

                instrument.Connect(parameters.Serialize());

                var messageTimeout = System.Diagnostics.Stopwatch.StartNew();
                // Polls in 50 ms steps so that both the IsConnected flag and the event can end the
                // wait.
                while (!instrument.IsConnected && !workEvent.WaitOne(50))
                {
                    if (messageTimeout.ElapsedMilliseconds >= 5000)
                    {
                        return ImportResult.NoConnection;
                    }
                }

                messageTimeout.Restart();

                while (!instrument.IsAllParamsLoaded)
                {
                    if (allParamsEvent.WaitOne(50)) break;
                    if (messageTimeout.ElapsedMilliseconds >= 35000)
                    {
                        return ImportResult.NoParams;
                    }
                }

                // Ждём, пока количество параметров не перестанет меняться 3 с подряд
                // (но не дольше 30 с).
                int lastCount = -1;
                var stableSw = System.Diagnostics.Stopwatch.StartNew();
                messageTimeout.Restart();
                // Example: counts of 10, then 12, then 12 for three seconds in a row end the loop
                // once three seconds pass without a change; a count that keeps changing ends it
                // after 30 s.
                while (stableSw.ElapsedMilliseconds < 3000 && messageTimeout.ElapsedMilliseconds < 30000)
                {
                    System.Threading.Thread.Sleep(250);
                    int count;
                    try { count = instrument.Params.Count(); }
                    catch (InvalidOperationException) { count = -1; }
                    if (count != lastCount)
                    {
                        lastCount = count;
                        stableSw.Restart();
                    }
                }

                // Parameters are ordered by their info order number and grouped by device id
                // followed by device number, giving one emulator device per group.
                var groups = instrument.Params.OrderBy(p => p.Info.OrderNumber).GroupBy(p => p.Id.DeviceId + p.Id.DeviceNumber).ToArray();
                foreach (var group in groups)
                {
                    var first = group.First();

                    var deviceInfos =
                        group.Select(g => g.Info)
                            .GroupBy(i => i.Device);
                    // Device info comes from the Device of the first parameter info in the group.
                    var deviceInfo = new DeviceInfoWrapper(deviceInfos.First());


                    var device = new Device(deviceInfo, first.Id.DeviceNumber);

                    device.Params.Clear();

                    group.ProcessAll(g =>
                    {
                        // Only the first parameter with a given id is kept in each device.
                        if (device.Params.Any(p => p.Id.ParamId == g.Id.ParamId))
                            return;

                        device.Params.Add(new Param(g) {Tag = true});
                    });

                    devices.Add(device);
                }
                return ImportResult.Done;
            }
            finally
            {
                instrument.Disconnect();
            }
        }

        /// <summary>
        /// A string is returned as it is; otherwise items are formatted with the invariant culture,
        /// a ", " inside an item is replaced by ",_", and the items are joined with ", ".
        /// </summary>
        private static string ToString(IEnumerable items)
        {
            return items as string ?? string.Join(
                ItemsSeparator,
                items.Cast<object>()
                    .Select(item => Convert.ToString(item, CultureInfo.InvariantCulture)
                        .Replace(ItemsSeparator, SubstSeparator)));
        }

        /// <summary>
        /// Empty or missing text gives the type's default value (0.0 for double, false for bool)
        /// for non-string types. Text that fails to convert also gives the default: "abc" as double
        /// yields 0.0, while "True" as bool yields true.
        /// </summary>
        private static object ToValue(string value, Type type)
        {
            if (string.IsNullOrEmpty(value))
                if (type != typeof (string))
                    return Activator.CreateInstance(type);

            try
            {
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return Activator.CreateInstance(type);
            }
        }

        /// <summary>
        /// Splits on ", " and turns each ",_" back into ", " before converting, reversing ToString:
        /// "a,_b, c" gives the items "a, b" and "c".
        /// </summary>
        private static IEnumerable<object> ToValues(string value, Type type)
        {
            var items = value.Split(new[] {ItemsSeparator}, StringSplitOptions.None);
            return items.Select(item => ToValue(item.Replace(SubstSeparator, ItemsSeparator), type));
        }

        /// <summary>
        /// Отложенная отсылка: пакет данных, адрес получателя и момент отправки
        /// <see cref="Due"/> (см. SendDelay).
        /// </summary>
        private class DelayedPacket
        {
            /// <summary>
            /// A copy of the packet bytes made in Send.
            /// </summary>
            public byte[] Data;
            /// <summary>
            /// Target address passed to the server's Write; null sends to all clients.
            /// </summary>
            public string Ip;
            /// <summary>
            /// UTC time at which the packet may be sent.
            /// </summary>
            public DateTime Due;
        }
    }
}
