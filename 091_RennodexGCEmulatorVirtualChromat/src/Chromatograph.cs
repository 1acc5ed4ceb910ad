/*
 * Emulates a networked chromatograph: it answers UDP discovery on port 2011, accepts TCP clients
 * through a MultithreadedServer, decodes incoming frames into commands that update the in-memory
 * Devices tree, and pushes parameter values back as framed packets. Each client gets its own
 * FrameProcessor. Outgoing packets are always framed by the first registered processor and are
 * serialized by _syncWrite. A ChangeTracker over Devices turns local edits into outgoing updates,
 * and a timer resends parameters flagged Wrong every 2 s. Construction wires the server events,
 * Start opens the port, and a client connection triggers a full resend after 2 s. The device set
 * can also be saved to or loaded from XML, or imported from a live instrument on a worker thread.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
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
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Helpers;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.CommonPM3;
using Rennodex.Panel.SimplePM3;
using Rennodex.GCEmulator.Communication;
using Rennodex.GCEmulator.Communication.Helpers;
using Rennodex.GCEmulator.VirtualChromatograph.Helpers;
using ParamType = Rennodex.Panel.CommonPM3.ParamType;
using Param = Rennodex.Panel.Common.Param;

namespace Rennodex.GCEmulator.VirtualChromatograph
{
    /// <summary>
    /// Raises PropertyChanged for Devices and ParamsCount, so bindings see both a replaced device
    /// set and a changed count of sendable parameters.
    /// </summary>
    public class Chromatograph : NotifyPropertyChanged
    {
        /// <summary>
        /// Property selector meaning "write every value-carrying property"; ChangeTrackerChanged
        /// also maps a Tag change to it.
        /// </summary>
        private const string All = "All";
        /// <summary>
        /// Joins list items when saving, for example [1.5, 2] becomes "1.5, 2".
        /// </summary>
        private const string ItemsSeparator = ", ";
        /// <summary>
        /// Escape for a separator that appears inside an item: "a, b" is stored as "a,_b" so that
        /// ToValues does not split it, and it is turned back into "a, b" on load.
        /// </summary>
        private const string SubstSeparator = ",_";

        /// <summary>
        /// Filled lazily by Instance; the public constructor still lets callers create further
        /// independent objects.
        /// </summary>
        private static Chromatograph _instance;
        private Devices _devices;
        private ChangeTracker _changeTracker;
        /// <summary>
        /// Builds its reply with GetUdpUnswer, which is passed the address to report.
        /// </summary>
        private readonly UdpAnswerer _chromatographFinder;
        private readonly MultithreadedServer _communicationManager;

        /// <summary>
        /// Static cache for the Mac property, so the interface scan runs at most once per
        /// successful lookup.
        /// </summary>
        private static string _mac;
        /// <summary>
        /// Guards the per-client setup in OnClientConnected so that two connections cannot
        /// interleave the tracker and timer swaps.
        /// </summary>
        readonly private object _sync = new object();
        /// <summary>
        /// One frame decoder per connected client. It is added when the client connects, removed on
        /// disconnect, and looked up for each received chunk.
        /// </summary>
        readonly private ConcurrentDictionary<ClientStream, FrameProcessor> _frameProcessors = new ConcurrentDictionary<ClientStream, FrameProcessor>();

        public static Chromatograph Instance
        {
            // Creates the object on first access and returns the same one afterwards.
            get { return _instance ?? (_instance = new Chromatograph()); }
        }

        /// <summary>
        /// Serializes OnDataReceived across all clients, so frames are decoded and applied to
        /// Devices one chunk at a time.
        /// </summary>
        readonly private object _syncReceive = new object();
        private const int ParamsPerPacket = 5;
        private Logic _logic;
        /// <summary>
        /// Recreated on every client connection, and the previous timer is disposed first so that
        /// only one resend loop runs.
        /// </summary>
        private Timer _wrongTimer;

        /// <summary>
        /// Setting Devices through the property also creates the first ChangeTracker, before any
        /// client exists.
        /// </summary>
        public Chromatograph()
        {
            Devices = new Devices();
            _chromatographFinder = new UdpAnswerer(2011, GetUdpUnswer, "Hello, Mozg!");
            // Server options come from serialized application settings; only the port is
            // overridden below.
            _communicationManager = CommunicationSerializer.Deserialize<MultithreadedServer>(Properties.Settings.Default.CommunicationSettings);
            // A port given on the command line wins; otherwise the configured GcPort is used.
            _communicationManager.Port = CommandLine.GcPort ?? Properties.Settings.Default.GcPort;
            _communicationManager.DataReceived += this.OnDataReceived;
            _communicationManager.OnStart += this.OnStart;
            _communicationManager.OnStart += this.OnStop;
            _communicationManager.OnClientConnected += this.OnClientConnected;
            _communicationManager.OnClientDisconnected += this.OnClientDisConnected;
            _logic = new Logic(this);
        }

        /// <summary>
        /// Taken both by WriteParams and by ChangeTrackerChanged. The lock is reentrant, so
        /// WriteParam calls made while ChangeTrackerChanged holds it still run on the same thread.
        /// </summary>
        private readonly object _syncWrite = new object();
        private byte[] peer0_0 = new byte [] { 0xC0, 0x02, 0x6A, 0xD3, 0xC1, 0x00 };
        private byte[] peer1_0 = new byte [] { 0xC0, 0x02, 0x12, 0x4D, 0x2C, 0x80, 0x08, 0x84, 0x00, 0x7D, 0xE0, 0x00, 0x1E, 0x02, 0x2F, 0x08, 0xBC, 0x20, 0xF0, 0x30, 0x30, 0x31, 0x30, 0x30, 0x30, 0x30, 0x31, 0x53, 0x4D, 0x01, 0x00, 0x04, 0x4D, 0x53, 0x44, 0x00, 0x1E, 0x76, 0x30, 0x2E, 0x32, 0x37, 0x66, 0x69, 0x6C, 0x20, 0x41, 0x75, 0x67, 0x20, 0x31, 0x36, 0x20, 0x32, 0x30, 0x31, 0x36, 0x20, 0x31, 0x33, 0x3A, 0x33, 0x36, 0x3A, 0x33, 0x35, 0x00, 0x13, 0x70, 0xC1 };
        private byte[] peer1_1 = new byte [] { 0xC0, 0x03, 0x18, 0x11, 0x82, 0xEC, 0x04, 0x99, 0x24, 0x10, 0x4C, 0xEC, 0x90, 0x13, 0xEE, 0xFF, 0xE4, 0x1F, 0x48, 0x0C, 0xEA, 0xEA, 0xBE, 0x52, 0xEC, 0xEA, 0xBC, 0xFA, 0x00, 0xC5, 0x42, 0x14, 0xE4, 0x1F, 0x1C, 0x00, 0xCE, 0xFF, 0xDC, 0xFF, 0x2E, 0x00, 0xE8, 0xF7, 0x1A, 0x06, 0x66, 0xFA, 0xE4, 0x1F, 0x9E, 0x40, 0xD4, 0x7D, 0xE1, 0x54, 0x40, 0x34, 0x4A, 0x1A, 0x6A, 0x74, 0x97, 0xE2, 0x08, 0xE2, 0x1F, 0x06, 0x47, 0x90, 0x59, 0xBE, 0xC3, 0xDE, 0x2E, 0xD0, 0xD0, 0x16, 0x8D, 0x64, 0x74, 0xE2, 0x1F, 0xE8, 0x53, 0x3E, 0x3F, 0xDA, 0x2D, 0x6E, 0x23, 0xA4, 0x02, 0x7C, 0x53, 0xC2, 0x53, 0xD6, 0x3F, 0xD6, 0x3F, 0xD6, 0x3F, 0x66, 0x65, 0x28, 0x53, 0xB0, 0x43, 0xD4, 0x30, 0xD3, 0x30, 0x6C, 0x9B, 0xBA, 0xB5, 0x09, 0x84, 0x3F, 0x01, 0x08, 0xE8, 0xFF, 0x00, 0xE7, 0x03, 0xB4, 0x01, 0x05, 0x00, 0x2E, 0x21, 0xF0, 0x00, 0x05, 0x00, 0x8C, 0x00, 0xFF, 0xFF, 0xFF, 0xFF, 0x63, 0x85, 0xC1 };
        private byte[] peer0_1 = new byte [] { 0xC0, 0x05, 0x05, 0x3F, 0x53, 0x38, 0x35, 0x31, 0x0D, 0xE0, 0x14, 0xC1 };
        private byte[] peer1_2 = new byte [] { 0xC0, 0x05, 0x05, 0x3D, 0x53, 0x38, 0x35, 0x31, 0x20, 0x6E, 0x45, 0x58, 0x54, 0x2D, 0x50, 0x32, 0x3B, 0x44, 0x33, 0x39, 0x36, 0x34, 0x39, 0x36, 0x30, 0x32, 0x43, 0x3B, 0x31, 0x30, 0x30, 0x30, 0x0D, 0xD5, 0x7D, 0xE1, 0xC1, 0x00 };
        private byte[] peer0_2 = new byte [] { 0xC0, 0x02, 0x6A, 0xD3, 0xC1, 0x00 };
        private byte[] peer1_3 = new byte [] { 0xC0, 0x02, 0x12, 0x4D, 0x2C, 0x80, 0x08, 0x84, 0x00, 0x7D, 0xE0, 0x00, 0x1E, 0x02, 0x2F, 0x08, 0xBC, 0x20, 0xF0, 0x30, 0x30, 0x31, 0x30, 0x30, 0x30, 0x30, 0x31, 0x53, 0x4D, 0x01, 0x00, 0x04, 0x4D, 0x53, 0x44, 0x00, 0x1E, 0x76, 0x30, 0x2E, 0x32, 0x37, 0x66, 0x69, 0x6C, 0x20, 0x41, 0x75, 0x67, 0x20, 0x31, 0x36, 0x20, 0x32, 0x30, 0x31, 0x36, 0x20, 0x31, 0x33, 0x3A, 0x33, 0x36, 0x3A, 0x33, 0x35, 0x00, 0x13, 0x70, 0xC1 };
        private byte[] peer0_3 = new byte [] { 0xC0, 0x06, 0x01, 0x1E, 0x4A, 0xC1 };
        private byte[] peer1_4 = new byte [] { 0xC0, 0x01, 0x06, 0x01, 0x00, 0x64, 0x2F, 0xC1 };
        private byte[] peer0_4 = new byte [] { 0xC0, 0x11, 0x70, 0xF1, 0xC1, 0x00 };
        private byte[] peer0_5 = new byte [] { 0xC0, 0x29, 0x34, 0x71, 0x82, 0x09, 0x00, 0x80, 0x00, 0x00, 0x5A, 0x51, 0xC1, 0x00 };
        private byte[] peer0_6 = new byte [] { 0xC0, 0x31, 0x72, 0xD0, 0xC1, 0x00 };
        private byte[] peer1_5 = new byte [] { 0xC0, 0x31, 0xB0, 0x02, 0x11, 0x00, 0xF3, 0x7F, 0xBC, 0x02, 0xD8, 0x8B, 0xC1, 0x00 };
        private byte[] peer0_7 = new byte [] { 0xC0, 0x30, 0xB0, 0x02, 0x11, 0x00, 0xF3, 0x7F, 0xBC, 0x02, 0x25, 0xC6, 0xC1, 0x00 };
        private byte[] peer1_6 = new byte [] { 0xC0, 0x00, 0x30, 0xC4, 0x3E, 0xC1 };
        private byte[] peer1_7 = new byte [] { 0xC0, 0x03, 0x14, 0x11, 0x80, 0xEC, 0x00, 0x99, 0x2A, 0x10, 0x4C, 0xEC, 0x80, 0x13, 0xEA, 0xFF, 0xE0, 0x1F, 0x42, 0x0C, 0xE6, 0xEA, 0xBC, 0x52, 0xEA, 0xEA, 0xBE, 0xFA, 0x00, 0xC5, 0x40, 0x14, 0xE4, 0x1F, 0x22, 0x00, 0xD2, 0xFF, 0xDA, 0xFF, 0x2E, 0x00, 0x0C, 0xF8, 0x14, 0x06, 0x62, 0xFA, 0xE4, 0x1F, 0x9A, 0x40, 0xD0, 0x7D, 0xE1, 0x5A, 0x40, 0x34, 0x4A, 0x18, 0x6A, 0x7A, 0x97, 0xEC, 0x08, 0xE0, 0x1F, 0x06, 0x47, 0x8E, 0x59, 0xC2, 0xC3, 0xDC, 0x2E, 0xD0, 0xD0, 0x14, 0x8D, 0x66, 0x74, 0xE2, 0x1F, 0xE4, 0x53, 0x3C, 0x3F, 0xD2, 0x2D, 0x70, 0x23, 0xA8, 0x02, 0x7E, 0x53, 0xC2, 0x53, 0xD4, 0x3F, 0xD4, 0x3F, 0xD4, 0x3F, 0x6E, 0x65, 0x29, 0x53, 0xB5, 0x43, 0xD4, 0x30, 0xD4, 0x30, 0x6C, 0x9B, 0xBA, 0xB5, 0x09, 0x84, 0x3F, 0x01, 0x00, 0xE8, 0xFF, 0x00, 0xE7, 0x03, 0xB4, 0x01, 0x05, 0x00, 0x2E, 0x21, 0xF1, 0x00, 0x06, 0x00, 0x92, 0x00, 0xFF, 0xFF, 0xFF, 0xFF, 0x8D, 0xA9, 0xC1 };
        private byte[] peer1_8 = new byte [] { 0xC0, 0x03, 0x12, 0x11, 0x7C, 0xEC, 0x00, 0x99, 0x26, 0x10, 0x4C, 0xEC, 0x8A, 0x13, 0xEA, 0xFF, 0xE4, 0x1F, 0x4A, 0x0C, 0xE8, 0xEA, 0xBE, 0x52, 0xEC, 0xEA, 0xBA, 0xFA, 0x00, 0xC5, 0x3E, 0x14, 0xE2, 0x1F, 0x1E, 0x00, 0xCC, 0xFF, 0xDC, 0xFF, 0x2C, 0x00, 0xF6, 0xF7, 0x18, 0x06, 0x5E, 0xFA, 0xE0, 0x1F, 0x9C, 0x40, 0xCE, 0x7D, 0xE1, 0x62, 0x40, 0x38, 0x4A, 0x18, 0x6A, 0x7E, 0x97, 0xE8, 0x08, 0xE0, 0x1F, 0x08, 0x47, 0x8C, 0x59, 0x7D, 0xE0, 0xC3, 0xE0, 0x2E, 0xCA, 0xD0, 0x16, 0x8D, 0x64, 0x74, 0xE2, 0x1F, 0xE6, 0x53, 0x3A, 0x3F, 0xDE, 0x2D, 0x68, 0x23, 0xAA, 0x02, 0x80, 0x53, 0x7D, 0xE0, 0x53, 0xD6, 0x3F, 0xDA, 0x3F, 0xD6, 0x3F, 0x71, 0x65, 0x29, 0x53, 0xB9, 0x43, 0xD4, 0x30, 0xD4, 0x30, 0x6C, 0x9B, 0xBB, 0xB5, 0x09, 0x84, 0x3F, 0x01, 0x00, 0xE8, 0xFF, 0x00, 0xE7, 0x03, 0xB4, 0x01, 0x05, 0x00, 0x2E, 0x21, 0xF2, 0x00, 0x06, 0x00, 0x98, 0x00, 0xFF, 0xFF, 0xFF, 0xFF, 0x20, 0x4B, 0xC1 };
        private byte[] peer1_9 = new byte [] { 0xC0, 0x03, 0x18, 0x11, 0x84, 0xEC, 0x02, 0x99, 0x28, 0x10, 0x50, 0xEC, 0x84, 0x13, 0xEA, 0xFF, 0xE8, 0x1F, 0x48, 0x0C, 0xE6, 0xEA, 0xBE, 0x52, 0xEE, 0xEA, 0xBA, 0xFA, 0x00, 0xC5, 0x40, 0x14, 0xE2, 0x1F, 0x20, 0x00, 0xD0, 0xFF, 0xDA, 0xFF, 0x2E, 0x00, 0xE2, 0xF7, 0x1A, 0x06, 0x66, 0xFA, 0xE2, 0x1F, 0x9E, 0x40, 0xD0, 0x7D, 0xE1, 0x60, 0x40, 0x36, 0x4A, 0x14, 0x6A, 0x7C, 0x97, 0xE8, 0x08, 0xE2, 0x1F, 0x06, 0x47, 0x8A, 0x59, 0x7D, 0xE0, 0xC3, 0xDE, 0x2E, 0xCC, 0xD0, 0x1A, 0x8D, 0x64, 0x74, 0xE2, 0x1F, 0xE8, 0x53, 0x3E, 0x3F, 0xD4, 0x2D, 0x6C, 0x23, 0xAA, 0x02, 0x82, 0x53, 0xBE, 0x53, 0xD4, 0x3F, 0xD6, 0x3F, 0xDA, 0x3F, 0x73, 0x65, 0x2B, 0x53, 0xB9, 0x43, 0xD4, 0x30, 0xD4, 0x30, 0x6C, 0x9B, 0xBB, 0xB5, 0x09, 0x84, 0x3F, 0x01, 0x00, 0xE8, 0xFF, 0x00, 0xE7, 0x03, 0xB4, 0x01, 0x05, 0x00, 0x2E, 0x21, 0xF0, 0x00, 0x06, 0x00, 0x95, 0x00, 0xFF, 0xFF, 0xFF, 0xFF, 0xA3, 0x6D, 0xC1, 0x00 };
        private byte[] peer1_10 = new byte [] { 0xC0, 0x03, 0x12, 0x11, 0x82, 0xEC, 0xF8, 0x98, 0x28, 0x10, 0x48, 0xEC, 0x86, 0x13, 0xEA, 0xFF, 0xE4, 0x1F, 0x48, 0x0C, 0xE8, 0xEA, 0xBA, 0x52, 0xEA, 0xEA, 0xBC, 0xFA, 0xFE, 0xC4, 0x3C, 0x14, 0xE4, 0x1F, 0x20, 0x00, 0xCC, 0xFF, 0xDC, 0xFF, 0x2E, 0x00, 0x0C, 0xF8, 0x1A, 0x06, 0x60, 0xFA, 0xE2, 0x1F, 0x9E, 0x40, 0xD2, 0x7D, 0xE1, 0x52, 0x40, 0x34, 0x4A, 0x16, 0x6A, 0x7C, 0x97, 0xE4, 0x08, 0xE0, 0x1F, 0x04, 0x47, 0x8C, 0x59, 0xBE, 0xC3, 0xDC, 0x2E, 0xD0, 0xD0, 0x1A, 0x8D, 0x62, 0x74, 0xE2, 0x1F, 0xEA, 0x53, 0x3C, 0x3F, 0xD8, 0x2D, 0x64, 0x23, 0xAA, 0x02, 0x7C, 0x53, 0xBE, 0x53, 0xD6, 0x3F, 0xD6, 0x3F, 0xD4, 0x3F, 0x75, 0x65, 0x2D, 0x53, 0xBB, 0x43, 0xD4, 0x30, 0xD4, 0x30, 0x6C, 0x9B, 0xBB, 0xB5, 0x09, 0x84, 0x3F, 0x01, 0x00, 0xE8, 0xFF, 0x00, 0xE7, 0x03, 0xB4, 0x01, 0x05, 0x00, 0x2E, 0x21, 0xF0, 0x00, 0x06, 0x00, 0x95, 0x00, 0xFF, 0xFF, 0xFF, 0xFF, 0xBB, 0xB0, 0xC1 };
        private byte[] peer1_11 = new byte [] { 0xC0, 0x03, 0x1A, 0x11, 0x80, 0xEC, 0x00, 0x99, 0x26, 0x10, 0x4E, 0xEC, 0x88, 0x13, 0xEC, 0xFF, 0xE4, 0x1F, 0x48, 0x0C, 0xE6, 0xEA, 0xBE, 0x52, 0xE8, 0xEA, 0xBC, 0xFA, 0xFE, 0xC4, 0x42, 0x14, 0xE6, 0x1F, 0x1E, 0x00, 0xCE, 0xFF, 0xE0, 0xFF, 0x30, 0x00, 0x08, 0xF8, 0x1A, 0x06, 0x5E, 0xFA, 0xE4, 0x1F, 0xA0, 0x40, 0xD0, 0x7D, 0xE1, 0x5C, 0x40, 0x34, 0x4A, 0x16, 0x6A, 0x7A, 0x97, 0xE4, 0x08, 0xE4, 0x1F, 0x06, 0x47, 0x8C, 0x59, 0x7D, 0xE0, 0xC3, 0xDE, 0x2E, 0xCE, 0xD0, 0x16, 0x8D, 0x62, 0x74, 0xE4, 0x1F, 0xEA, 0x53, 0x3E, 0x3F, 0xD6, 0x2D, 0x6C, 0x23, 0xA6, 0x02, 0x7E, 0x53, 0xBC, 0x53, 0xD2, 0x3F, 0xD8, 0x3F, 0xD6, 0x3F, 0x77, 0x65, 0x2F, 0x53, 0xBD, 0x43, 0xD4, 0x30, 0xD4, 0x30, 0x6B, 0x9B, 0xBB, 0xB5, 0x09, 0x84, 0x3F, 0x01, 0x00, 0xE8, 0xFF, 0x00, 0xE7, 0x03, 0xB4, 0x01, 0x05, 0x00, 0x2E, 0x21, 0xF2, 0x00, 0x05, 0x00, 0x8A, 0x00, 0xFF, 0xFF, 0xFF, 0xFF, 0x9A, 0x03, 0xC1, 0x00 };
        private byte[] peer1_12 = new byte [] { 0xC0, 0x03, 0x14, 0x11, 0x86, 0xEC, 0xFE, 0x98, 0x24, 0x10, 0x48, 0xEC, 0x88, 0x13, 0xEC, 0xFF, 0xE4, 0x1F, 0x4A, 0x0C, 0xE8, 0xEA, 0xBC, 0x52, 0xEC, 0xEA, 0xBE, 0xFA, 0x00, 0xC5, 0x44, 0x14, 0xE6, 0x1F, 0x20, 0x00, 0xCA, 0xFF, 0xDE, 0xFF, 0x2E, 0x00, 0xF6, 0xF7, 0x18, 0x06, 0x62, 0xFA, 0xE2, 0x1F, 0x9E, 0x40, 0xCC, 0x7D, 0xE1, 0x5C, 0x40, 0x30, 0x4A, 0x18, 0x6A, 0x7A, 0x97, 0xDE, 0x08, 0xDE, 0x1F, 0x06, 0x47, 0x90, 0x59, 0x7D, 0xE0, 0xC3, 0xE0, 0x2E, 0xD0, 0xD0, 0x12, 0x8D, 0x64, 0x74, 0xE4, 0x1F, 0xEC, 0x53, 0x3A, 0x3F, 0xDC, 0x2D, 0x68, 0x23, 0xA8, 0x02, 0x7E, 0x53, 0xBA, 0x53, 0xD6, 0x3F, 0xD8, 0x3F, 0xD6, 0x3F, 0x79, 0x65, 0x33, 0x53, 0xBA, 0x43, 0xD4, 0x30, 0xD4, 0x30, 0x6B, 0x9B, 0xBA, 0xB5, 0x09, 0x84, 0x3F, 0x01, 0x00, 0xE8, 0xFF, 0x00, 0xE7, 0x03, 0xB4, 0x01, 0x05, 0x00, 0x2E, 0x21, 0xF0, 0x00, 0x06, 0x00, 0x94, 0x00, 0xFF, 0xFF, 0xFF, 0xFF, 0xFB, 0xBF, 0xC1, 0x00 };
        private byte[] peer1_13 = new byte [] { 0xC0, 0x03, 0x18, 0x11, 0x82, 0xEC, 0xFA, 0x98, 0x24, 0x10, 0x46, 0xEC, 0x86, 0x13, 0xEA, 0xFF, 0xE4, 0x1F, 0x48, 0x0C, 0xE8, 0xEA, 0xB6, 0x52, 0xEC, 0xEA, 0x7D, 0xE0, 0xFA, 0x02, 0xC5, 0x40, 0x14, 0xE2, 0x1F, 0x20, 0x00, 0xCE, 0xFF, 0xDA, 0xFF, 0x2C, 0x00, 0x04, 0xF8, 0x16, 0x06, 0x60, 0xFA, 0xE4, 0x1F, 0x9A, 0x40, 0xD0, 0x7D, 0xE1, 0x56, 0x40, 0x32, 0x4A, 0x18, 0x6A, 0x78, 0x97, 0xE2, 0x08, 0xE2, 0x1F, 0x04, 0x47, 0x90, 0x59, 0xBE, 0xC3, 0xDE, 0x2E, 0xD4, 0xD0, 0x18, 0x8D, 0x62, 0x74, 0xE0, 0x1F, 0xE6, 0x53, 0x42, 0x3F, 0xD8, 0x2D, 0x6C, 0x23, 0xAA, 0x02, 0x7E, 0x53, 0xBA, 0x53, 0xD4, 0x3F, 0xD6, 0x3F, 0xD4, 0x3F, 0x7E, 0x65, 0x36, 0x53, 0xBA, 0x43, 0xD4, 0x30, 0xD4, 0x30, 0x6C, 0x9B, 0xBA, 0xB5, 0x09, 0x84, 0x3F, 0x01, 0x00, 0xE8, 0xFF, 0x00, 0xE7, 0x03, 0xB4, 0x01, 0x05, 0x00, 0x2E, 0x21, 0xEF, 0x00, 0x06, 0x00, 0x90, 0x00, 0xFF, 0xFF, 0xFF, 0xFF, 0x66, 0xCC, 0xC1, 0x00 };
        private byte[] peer1_14 = new byte [] { 0xC0, 0x03, 0x1C, 0x11, 0x82, 0xEC, 0x00, 0x99, 0x24, 0x10, 0x4A, 0xEC, 0x8C, 0x13, 0xEC, 0xFF, 0xE2, 0x1F, 0x48, 0x0C, 0xE8, 0xEA, 0xB8, 0x52, 0xEE, 0xEA, 0xBA, 0xFA, 0x00, 0xC5, 0x3C, 0x14, 0xE4, 0x1F, 0x22, 0x00, 0xCE, 0xFF, 0xDC, 0xFF, 0x2E, 0x00, 0x0C, 0xF8, 0x18, 0x06, 0x60, 0xFA, 0xE4, 0x1F, 0x9C, 0x40, 0xD0, 0x7D, 0xE1, 0x5A, 0x40, 0x34, 0x4A, 0x14, 0x6A, 0x7C, 0x97, 0xE8, 0x08, 0xE6, 0x1F, 0x08, 0x47, 0x8C, 0x59, 0xBA, 0xC3, 0xE4, 0x2E, 0xCC, 0xD0, 0x1A, 0x8D, 0x68, 0x74, 0xE6, 0x1F, 0xEC, 0x53, 0x38, 0x3F, 0xD8, 0x2D, 0x6A, 0x23, 0xA6, 0x02, 0x7E, 0x53, 0x7D, 0xE0, 0x53, 0xD4, 0x3F, 0xDA, 0x3F, 0xDA, 0x3F, 0x82, 0x65, 0x37, 0x53, 0xBB, 0x43, 0xD4, 0x30, 0xD4, 0x30, 0x6C, 0x9B, 0xBA, 0xB5, 0x09, 0x84, 0x3F, 0x01, 0x00, 0xE8, 0xFF, 0x00, 0xE7, 0x03, 0xB4, 0x01, 0x05, 0x00, 0x2E, 0x21, 0xF1, 0x00, 0x05, 0x00, 0x8D, 0x00, 0xFF, 0xFF, 0xFF, 0xFF, 0xBB, 0xB0, 0xC1, 0x00 };
        private byte[] peer1_15 = new byte [] { 0xC0, 0x03, 0x16, 0x11, 0x80, 0xEC, 0xFE, 0x98, 0x22, 0x10, 0x46, 0xEC, 0x8A, 0x13, 0xEC, 0xFF, 0xE2, 0x1F, 0x4A, 0x0C, 0xE4, 0xEA, 0xBA, 0x52, 0xEC, 0xEA, 0xBC, 0xFA, 0x00, 0xC5, 0x40, 0x14, 0xE2, 0x1F, 0x20, 0x00, 0xD0, 0xFF, 0xDA, 0xFF, 0x2C, 0x00, 0x04, 0xF8, 0x18, 0x06, 0x5E, 0xFA, 0xE4, 0x1F, 0x9C, 0x40, 0xCC, 0x7D, 0xE1, 0x58, 0x40, 0x38, 0x4A, 0x12, 0x6A, 0x7A, 0x97, 0xE6, 0x08, 0xDE, 0x1F, 0x08, 0x47, 0x8E, 0x59, 0x7D, 0xE0, 0xC3, 0xDE, 0x2E, 0xD2, 0xD0, 0x16, 0x8D, 0x66, 0x74, 0xE4, 0x1F, 0xE2, 0x53, 0x40, 0x3F, 0xDA, 0x2D, 0x6A, 0x23, 0xAA, 0x02, 0x7C, 0x53, 0xBC, 0x53, 0xD8, 0x3F, 0xD4, 0x3F, 0xD4, 0x3F, 0x8C, 0x65, 0x47, 0x53, 0xB6, 0x43, 0xD4, 0x30, 0xD3, 0x30, 0x6C, 0x9B, 0xBA, 0xB5, 0x09, 0x84, 0x3F, 0x01, 0x00, 0xE8, 0xFF, 0x00, 0xE7, 0x03, 0xB4, 0x01, 0x05, 0x00, 0x2E, 0x21, 0xEF, 0x00, 0x06, 0x00, 0x94, 0x00, 0xFF, 0xFF, 0xFF, 0xFF, 0x0C, 0xFF, 0xC1, 0x00 };

        /// <summary>
        /// Sends one bundle as its own packet.
        /// </summary>
        private void WriteParam(ParamBundle param, string ip = null)
        {
            WriteParams(new[] { param }, ip);
        }

        /// <summary>
        /// Serializes the selected properties of every bundle into one buffer and sends it as a
        /// single packet to ip, or to the server's default target when ip is null. Nothing is sent
        /// while the IsQuite setting is on or while no client has registered a frame processor.
        /// </summary>
        internal void WriteParams(ParamBundle[] @params, string ip = null)
        {
            lock (_syncWrite)
            {
                if (Properties.Settings.Default.IsQuite)
                    return;

                // On an empty dictionary FirstOrDefault yields a default KeyValuePair whose Value
                // is null, so the check below covers the no-client case.
                var frameProcessor = _frameProcessors.FirstOrDefault().Value;
                if (frameProcessor == null)
                    return;

                using (var ms = new MemoryStream())
                {
                    foreach (var p in @params)
                    {
                        // A bundle without a Param ends the whole call before the packet is built,
                        // so bundles already serialized into the buffer are not sent either.
                        if (p.Param == null)
                            return;
                        // Only the Tag record is written for a removal; none of the checks below
                        // match "RemoveParam".
                        if (p.Property == "RemoveParam")
                        {
                            p.Param.Write(ParamType.Tag, ms);
                        }
                        // With All, Assigned and EngAssigned, Measured and Controlled are written
                        // when not null, and Wrong is always written. For example, Measured = 5
                        // with Assigned null yields a Measured record followed by a Wrong record.
                        // AllowableValue is not part of All.
                        bool all = p.Property == All;
                        if ((p.Property == "Assigned" || all) && p.Param.Assigned != null)
                        {
                            p.Param.Write(ParamType.Assigned, ms);
                            p.Param.Write(ParamType.EngAssigned, ms);
                        }
                        if ((p.Property == "Measured" || all) && p.Param.Measured != null)
                        {
                            p.Param.Write(ParamType.Measured, ms);
                        }
                        if ((p.Property == "Controlled" || all) && p.Param.Controlled != null)
                        {
                            p.Param.Write(ParamType.Controlled, ms);
                        }
                        // Wrong is written without a null check, unlike the value properties
                        // above.
                        if (p.Property == "Wrong" || (all))
                        {
                            p.Param.Write(ParamType.Wrong, ms);
                        }
                        if (p.Property == "AllowableValue")
                        {
                            p.Param.Write(ParamType.AllowableValue, ms);
                        }
                        // A Tag change on a sensor sends its current Measured value rather than a
                        // Tag record.
                        if (p.Property == "Tag" && p.Param.Info.Category == Category.Sensor)
                        {
                            p.Param.Write(ParamType.Measured, ms);
                        }
                    }
                    // CreatePacket wraps the concatenated records in a frame; an empty buffer
                    // still produces a packet.
                    _communicationManager.Write(frameProcessor.CreatePacket(ms.ToArray()), ip);
                }
            }

        }

        private void OnClientDisConnected(object sender, ClientStream clientstream)
        {
            FrameProcessor frameProcessor;
            // The removed processor is discarded; a client that was never registered is ignored.
            _frameProcessors.TryRemove(clientstream, out frameProcessor);
        }

        /// <summary>
        /// Runs on a worker thread under _sync. It registers the client's decoder, replaces the
        /// change tracker, schedules a full resend to this client after 2 s, and restarts the Wrong
        /// resend timer.
        /// </summary>
        private void OnClientConnected(object sender, ClientStream clientstream)
        {
            PanelThreadHelper.QueueUserWorkItem(() =>
            {
                lock (_sync)
                {
                    // Each decoded frame from this client is delivered to PacketReaded.
                    _frameProcessors[clientstream] = new FrameProcessor { PacketReaded = PacketReaded };
                    // Setting null first unsubscribes the old tracker, so edits during the switch
                    // are not forwarded; the new tracker starts tracking the current Devices.
                    ChangeTracker = null;
                    PanelThreadHelper.QueueUserWorkItem(() =>
                                                        {
                                                            // Delays the full resend by 2 s and runs it outside
                                                            // _sync, so the setup above finishes first.
                                                            Thread.Sleep(2000);
                                                            SendAllParams(clientstream.Address);
                                                        });
                    ChangeTracker = new ChangeTracker(Devices);
                    if (_wrongTimer != null) _wrongTimer.Dispose();
                    _wrongTimer = new Timer(SendWrongParams);
                    // The first Wrong resend runs at once, then every 2000 ms.
                    _wrongTimer.Change(0, 2000);
                }
            });
        }

        /// <summary>
        /// Decodes one frame into commands and applies each one. Commands for service device "N"
        /// may trigger replies, and any command whose device exists updates or creates the matching
        /// Param and raises ParamReceived.
        /// </summary>
        private void PacketReaded(ArraySegment<byte> data)
        {
            var serializer = new CommandSerializer();
            // Reads from the start of the underlying array and leaves out the final two bytes of
            // the frame's count. For example, a 10-byte frame has its first 8 bytes parsed.
            var commands = serializer.ReadCommands(data.Array.Take(data.Count - 2)).ToArray();

            foreach (var command in commands)
            {
                EventsLogger.Info(this, "Пришёл параметр {0}", command);
                var id = new DeviceId { Id = command.Device.Id, Number = command.Device.Number };

                var paramId = new Id(command.Device.Id, command.Device.Number, command.Param.Id);

                // After these replies the command continues to the device lookup below like any
                // other command.
                if (command.Device.Id == "N")
                {
                    if (command.Param.Id == "X")
                    {
                        
                        // Answers "X" with an Ack parameter of N1 whose Measured value is 1.
                        WriteParam(new ParamBundle(new Param("N", 1, "Ack", null) { Measured = 1 }, "Measured"));
                    }

                    if(command.Param.Id == "ReSendData")
                    {
                        // A resend requested by a client goes to the default target, because no
                        // address is passed.
                        SendAllParams();
                    }
                }

                // A null result means the device is unknown, and the command is ignored.
                var device = Devices[id];

                if (device != null)
                {
                    Param param = null;
                    var tmpCommand = command;
                    // Lookup and creation run through PanelThreadHelper.Invoke; tmpCommand gives
                    // the lambda its own copy of the loop variable. A missing parameter is added
                    // with empty ParamInfos.
                    PanelThreadHelper.Invoke(() =>
                    {
                        param = device.Params[paramId] ??
                                (device.Params[paramId] = new Param(tmpCommand.Device.Id, tmpCommand.Device.Number, tmpCommand.Param.Id, new ParamInfos(), null));
                    });

                    if (param != null)
                    {
                        // A command carrying several items stores the whole list; otherwise it
                        // stores the single Item.
                        object value = command.Data.Items.Count > 1 ? command.Data.Items : command.Data.Item;
                        object oldValue = null;
                        switch (command.Param.Type)
                        {
                            case ParamType.Measured:
                                {
                                    oldValue = param.Measured;
                                    param.Measured = value;
                                    break;
                                }
                            case ParamType.Assigned:
                                oldValue = param.Assigned;
                                param.Assigned = value;
                                break;

                            // EngAssigned updates the same Assigned value as Assigned.
                            case ParamType.EngAssigned:
                                oldValue = param.Assigned;
                                param.Assigned = value;
                                break;
                            case ParamType.Controlled:
                                oldValue = param.Controlled;
                                param.Controlled = value;
                                break;
                            case ParamType.Wrong:
                                // The cast throws when the value is not a bool. No old value is
                                // kept for Wrong, so ParamReceived gets null.
                                param.Wrong = (bool)value;
                                break;
                            // AllowableValue and Serial are accepted without storing anything.
                            case ParamType.AllowableValue:
                                break;
                            case ParamType.Serial:
                                break;
                            default:
                                // Any other type throws, which also skips the remaining commands
                                // of this frame; OnDataReceived logs the exception.
                                throw new ArgumentOutOfRangeException();
                        }
                        // Raised once for each command that matched a device, on the thread that
                        // decoded the frame.
                        if (ParamReceived != null)
                            ParamReceived(device, param, oldValue);
                    }
                }
            }
        }

        /// <summary>
        /// Arguments are the device, the parameter and its previous value, which is null for Wrong,
        /// AllowableValue and Serial.
        /// </summary>
        public event Action<Device, Param, object> ParamReceived;

        /// <summary>
        /// Timer callback: each sendable parameter with Wrong set goes out in its own packet
        /// carrying only its Wrong record.
        /// </summary>
        private void SendWrongParams(object state)
        {
            GetAllSendableParams()
                .Where(p => p.Wrong)
                .ToArray()
                .ProcessAll(p => WriteParam(new ParamBundle(p, "Wrong")));
        }

        /// <summary>
        /// Sends the full state: first the Version parameter of device C1, then every sendable
        /// parameter in its own packet, and finally N1's CF with Measured = 1. A null address
        /// leaves the target choice to the server.
        /// </summary>
        public void SendAllParams(string address = null)
        {
            var param = GetAllSendableParams().ToArray();

            // When there is no such parameter, the bundle below has a null Param and WriteParams
            // sends nothing for it; the loop still runs. A sendable Version is sent again inside
            // the loop.
            var version = param.FirstOrDefault(p => p.Id.DeviceId == "C" && p.Id.DeviceNumber == 1 && p.Id.ParamId == "Version");

            WriteParam(new ParamBundle(version, All), address);

            foreach (var p in param)
            {
                WriteParams(new[] { new ParamBundle(p, All) }, address);
            }

            // Closes the sequence after all parameters have been written.
            var cf = new Param("N", 1, "CF", ParamsInfo.AvailableDevices.ParamInfos) { Measured = 1 };
            WriteParam(new ParamBundle(cf, "Measured"), address);
        }



        /// <summary>
        /// A parameter counts as sendable only when its Tag is the boolean true, its info is not
        /// Integrable and its ParamId is not "S". The query is lazy, so each enumeration reads the
        /// current Devices.
        /// </summary>
        private IEnumerable<Param> GetAllSendableParams()
        {
            return Devices
                .SelectMany(device => device.Params, (device, param) => new { device, param })
                .Where(c => c.param.Tag is bool && (bool)c.param.Tag && (c.param.Info.Integrable == false) && c.param.Id.ParamId != ("S"))
                .Select(c => c.param);
        }

        public MultithreadedServer CommunicationManager
        {
            get { return _communicationManager; }
        }

        /// <summary>
        /// Does nothing while the server is already running. The port is re-read on each start, so
        /// the command-line override still applies after a Stop.
        /// </summary>
        public void Start()
        {
            if (CommunicationManager.IsWorking)
                return;
            CommunicationManager.Port = CommandLine.GcPort ?? Properties.Settings.Default.GcPort;
            CommunicationManager.Open();
        }


        public void Stop()
        {
            CommunicationManager.Close();
        }

        private byte[] GetUdpUnswer(IPAddress ip)
        {
            var command = new Command
            {
                Device = new Rennodex.Panel.CommonPM3.Device { Id = "VC", Number = 1 },
                Param = new Rennodex.Panel.CommonPM3.Param { Id = "SerialNumber", Type = Rennodex.Panel.CommonPM3.ParamType.Assigned },
                Data = new Rennodex.Panel.CommonPM3.Data { Type = Rennodex.Panel.CommonPM3.DataType.asciiz, Item = ("Emul@tor_PM3_" + Mac) }
            };

            var command2 = new Command()
            {
                Device = new Rennodex.Panel.CommonPM3.Device { Id = "VC", Number = 1 },
                Param = new Rennodex.Panel.CommonPM3.Param { Id = "IPAddr", Type = Rennodex.Panel.CommonPM3.ParamType.Assigned },
                Data = new Rennodex.Panel.CommonPM3.Data
                {
                    Type = Rennodex.Panel.CommonPM3.DataType.asciiz,
                    Items = new List<object>
                    {
                        ip.ToString(),
                        "255.255.255.0",
                        ip.ToString(),
                        "255.255.255.0"
                    }
                }
            };

            using (var strm = new MemoryStream())
            {
                var serializer = new CommandSerializer();
                serializer.WriteCommand(command, strm);
                serializer.WriteCommand(command2, strm);
                strm.Position = 0;
                // A fresh FrameProcessor is used only for framing and is not tied to any client.
                var segment = new FrameProcessor().CreatePacket(strm.ToArray());
                // The packet may sit at an offset inside a larger buffer, so only Count bytes
                // starting at Offset are copied.
                return segment.Array.Skip(segment.Offset).Take(segment.Count).ToArray();
            }
        }

        /// <summary>
        /// Returns the physical address of the first interface whose status is Up, or an empty
        /// string when there is none.
        /// </summary>
        private static string Mac
        {
            get
            {
                try
                {
                    if (_mac == null)
                    {
                        var firstAdapter = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(i => i.OperationalStatus == OperationalStatus.Up);
                        // An empty result is cached as well, so a later interface coming up is not
                        // picked up.
                        _mac = firstAdapter == null ? "" : firstAdapter.GetPhysicalAddress().ToString();
                    }
                    return _mac;
                }
                catch (Exception)
                {
                    // A failed lookup is not cached; the next read tries again.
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
        /// Feeds one received chunk to the sender's decoder under _syncReceive. Exceptions are
        /// logged and swallowed, so a bad frame does not reach the server's receive path.
        /// </summary>
        private void OnDataReceived(Stream stream, ClientStream clientStream)
        {

            lock (_syncReceive)
            {
                try
                {
                    FrameProcessor frameProcessor;
                    // Registration happens on a queued worker in OnClientConnected, so data that
                    // arrives before it runs is dropped here.
                    if (!_frameProcessors.TryGetValue(clientStream, out frameProcessor))
                        return;

                    // The whole stream is rewound and copied, so the decoder sees everything the
                    // server put into it.
                    stream.Position = 0;
                    var buf = new byte[stream.Length];
                    stream.Read(buf, 0, buf.Length);

                    frameProcessor.Read(new ArraySegment<byte>(buf));
                }
                catch (Exception ex)
                {
                    EventsLogger.Error(this, ex, "{81A2F8CE-C9F1-46EE-A278-5586AB57006C}");
                }
            }
        }

        /// <summary>
        /// False when no tracker exists, for instance during the switch in OnClientConnected.
        /// </summary>
        public bool IsChanged
        {
            get { return _changeTracker != null && _changeTracker.IsDirty; }
        }

        public Devices Devices
        {
            get { return _devices; }
            // A replaced collection gets a new tracker, and the ChangeTracker setter detaches the
            // handler from the old one.
            set
            {
                SetProperty(ref _devices, value, "Devices");
                ChangeTracker = new ChangeTracker(_devices);
            }
        }

        /// <summary>
        /// Reads the first parameter before removing the device because that parameter supplies the
        /// device Id and number for the "Lost" notice. A device without parameters is removed
        /// silently.
        /// </summary>
        public void RemoveDevice(Device device, bool removeFromCollection = true)
        {
            var param = device.Params.FirstOrDefault();

            if (removeFromCollection)
                Devices.Remove(device);

            if (param == null)
                return;
            // Announces the removal as Lost with Measured = 1, reusing the first parameter's info.
            WriteParam(new ParamBundle(new Param(param.Id.DeviceId, param.Id.DeviceNumber, "Lost", param.Info) { Measured = 1 }, "Measured"));
        }

        /// <summary>
        /// Recomputed on every read by enumerating all devices.
        /// </summary>
        public int ParamsCount
        {
            get { return GetAllSendableParams().ToArray().Length; }
        }

        private ChangeTracker ChangeTracker
        {
            get { return _changeTracker; }
            // Moves the Changed subscription from the old tracker to the new one, so at most one
            // tracker drives ChangeTrackerChanged.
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

        /// <summary>
        /// Forwards local edits. A property change on a sendable parameter sends that property,
        /// with Tag mapped to All; Tag turning off sends RemoveParam; added devices send all their
        /// tagged parameters. ParamsCount is always re-announced, even when no client is connected.
        /// </summary>
        private void ChangeTrackerChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged("ParamsCount");
            lock (_syncWrite)
            {
                if (!_communicationManager.IsWorking || _communicationManager.Clients.Count == 0)
                    return;
                var param = sender as Param;
                if (param != null)
                {
                    var propArgs = e as PropertyChangedEventArgs;
                    if (propArgs != null)
                    {
                        if (Equals(param.Tag, true))
                        {
                            // For example, a Measured change on a parameter with Tag true sends a
                            // "Measured" bundle. Setting Tag to true sends every value through
                            // All.
                            WriteParam(new ParamBundle(param, propArgs.PropertyName == "Tag" ? All : propArgs.PropertyName));
                        }
                        if (propArgs.PropertyName == "Tag")
                        {
                            if (!Equals(param.Tag, true))
                            {
                                // Runs when Tag becomes anything other than true, including null.
                                WriteParam(new ParamBundle(param, "RemoveParam"));
                            }
                        }
                    }
                }

                var args = e as NotifyCollectionChangedEventArgs;
                // Removals carry no NewItems and send nothing here.
                if (args != null && args.NewItems != null)
                {
                    foreach (var device in args.NewItems.OfType<Device>())
                    {
                        // This filter checks only Tag, not Integrable or the "S" id that
                        // GetAllSendableParams excludes.
                        foreach (var dParam in device.Params.Where(p => p.Tag is bool && (bool)p.Tag))
                        {
                            WriteParam(new ParamBundle(dParam, All));
                        }
                    }


                    return;
                }
            }
        }



        /// <summary>
        /// Writes a Devices root with one Device element per device (Id, Number) and one Param
        /// element per parameter. Null value properties are left out, while Wrong and Sendable (the
        /// Tag) are always written. The XmlWriter is closed here but the stream is not.
        /// </summary>
        public void Serialize(Stream stream)
        {
            using (var writer = XmlWriter.Create(stream))
            {
                writer.WriteStartElement("Devices");

                foreach (var device in Devices)
                {
                    writer.WriteStartElement("Device");

                    writer.WriteAttributeString("Id", device.Id.Id);
                    // The number is written with the invariant culture, so int.Parse in
                    // Deserialize reads it back regardless of locale.
                    writer.WriteAttributeString("Number", device.Id.Number.ToString(CultureInfo.InvariantCulture));

                    foreach (var param in device.Params)
                    {
                        writer.WriteStartElement("Param");
                        writer.WriteAttributeString("Id", param.Id.ParamId);
                        if (param.Assigned != null)
                            writer.WriteAttributeString("Assigned", (ToString(param.Assigned as IEnumerable ?? new[] { param.Assigned })));
                        if (param.Controlled != null)
                            writer.WriteAttributeString("Controlled", (ToString(param.Controlled as IEnumerable ?? new[] { param.Controlled })));
                        if (param.Measured != null)
                            writer.WriteAttributeString("Measured", (ToString(param.Measured as IEnumerable ?? new[] { param.Measured })));
                        if (param.AllowableValue != null)
                            writer.WriteAttributeString("Allowable", (ToString(param.AllowableValue as IEnumerable ?? new[] { param.AllowableValue })));
                        writer.WriteAttributeString("Wrong", ToString(new[] { param.Wrong }));
                        // A null Tag becomes an empty attribute, which Deserialize reads back as
                        // false.
                        writer.WriteAttributeString("Sendable", ToString(new[] { param.Tag }));

                        writer.WriteEndElement();
                    }

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Replaces the contents of the current Devices with what the stream holds. Because the
        /// collection is cleared and refilled rather than replaced, the existing tracker sees these
        /// changes. Elements are read in document order, so each Param belongs to the last accepted
        /// Device.
        /// </summary>
        public void Deserialize(Stream stream)
        {
            Devices.Clear();

            using (var reader = XmlReader.Create(stream))
            {
                Device device = null;
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == "Device")
                        {
                            // A device id missing from AvailableDevices sets device to null, so
                            // its Param children are skipped until the next known Device.
                            var di = ParamsInfo.AvailableDevices.Items[reader.GetAttribute("Id")];
                            if (di == null)
                            {
                                device = null;
                                continue;
                            }

                            // A missing Number becomes 0; a non-numeric one makes int.Parse throw.
                            var number = int.Parse(reader.GetAttribute("Number") ?? "0");
                            device = new Device(di, number);
                            // The device starts with an empty parameter list and is filled only
                            // from the Param elements that follow.
                            device.Params.Clear();
                            Devices.Add(device);
                        }

                        if (reader.Name == "Param" && device != null)
                        {
                            var paramId = reader.GetAttribute("Id");

                            // Parameter info is resolved from the shared ParamInfos of
                            // AvailableDevices, not from the file.
                            var param = new Param(device.Id.Id, device.Id.Number, paramId, ParamsInfo.AvailableDevices.ParamInfos);

                            var value = reader.GetAttribute("Assigned");
                            if (value != null)
                            {
                                // ProgInfo parameters hold lists, so the text is split into an
                                // ObservableCollection; others get a single converted value.
                                // Object is used when the info has no type.
                                if (param.Info is ProgInfo)
                                    param.Assigned = ToValues(value, param.Info.Type ?? typeof(object)).ToObservableCollection();
                                else
                                    param.Assigned = ToValue(value, param.Info.Type ?? typeof(Object));
                            }

                            value = reader.GetAttribute("Controlled");
                            if (value != null)
                            {
                                if (param.Info is ProgInfo)
                                    param.Controlled = ToValues(value, param.Info.Type ?? typeof(object)).ToObservableCollection();
                                else
                                    param.Controlled = ToValue(value, param.Info.Type ?? typeof(Object));
                            }

                            value = reader.GetAttribute("Measured");
                            if (value != null)
                            {
                                if (param.Info is ProgInfo)
                                    param.Measured = ToValues(value, param.Info.Type ?? typeof(object)).ToObservableCollection();
                                else
                                    param.Measured = ToValue(value, param.Info.Type ?? typeof(Object));
                            }

                            value = reader.GetAttribute("Allowable");
                            if (value != null)
                            {
                                // Allowable values are always read as a list, whatever the info
                                // type.
                                param.AllowableValue = ToValues(value, param.Info.Type ?? typeof(object)).ToObservableCollection();
                            }

                            value = reader.GetAttribute("Wrong");
                            // ToValue with typeof(bool) returns a bool in every path, so a missing
                            // or unparsable attribute becomes false.
                            param.Wrong = (bool)ToValue(value, typeof(bool));

                            value = reader.GetAttribute("Sendable");
                            param.Tag = (bool)ToValue(value, typeof(bool));

                            // Indexer assignment replaces an earlier parameter with the same Id.
                            device.Params[param.Id] = param;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes any existing file first, so CreateNew does not fail on an existing path.
        /// </summary>
        public void Serialize(string fileName)
        {
            if (File.Exists(fileName))
                File.Delete(fileName);

            using (var stream = new FileStream(fileName, FileMode.CreateNew, FileAccess.ReadWrite))
            {
                Serialize(stream);
            }
        }

        public void Deserialize(string fileName)
        {
            // A missing file yields a new empty device set, which also gets a new tracker, instead
            // of an error.
            if (!File.Exists(fileName))
            {
                Devices = new Devices();
                return;
            }
            using (var stream = new FileStream(fileName, FileMode.Open))
            {
                Deserialize(stream);
            }
        }

        /// <summary>
        /// Returns an event that is always set when the worker finishes, whether it succeeded,
        /// timed out or threw. Devices is replaced only when the import succeeded.
        /// </summary>
        public ManualResetEvent Import(ConnectionParameters parameters)
        {
            // Returned at once; the caller waits on it while the worker below runs.
            var end = new ManualResetEvent(false);

            PanelThreadHelper.QueueUserWorkItem(() =>
                {
                    var devices = new Devices();
                    var instrument = new Instrument();
                    var done = false;
                    try
                    {
                        var workEvent = new ManualResetEvent(false);
                        var allParamsEvent = new ManualResetEvent(false);

                        // Only a transition into the connected state releases the wait; a
                        // disconnect notice is ignored.
                        instrument.ConnectedStateChanged += (sender, args) =>
                            {
                                if (!instrument.IsConnected)
                                    return;
                                workEvent.Set();

                            };
                        instrument.AllParametersLoaded += i => allParamsEvent.Set();
                        // The connection parameters are passed in their serialized form.
                        instrument.Connect(parameters.Serialize());

                        // Gives the instrument 5 s to report a connected state and then 35 s to
                        // load all parameters. Either timeout ends the import and the current
                        // devices stay.
                        if (!workEvent.WaitOne(5000))
                            return;

                        if (!allParamsEvent.WaitOne(35000))
                            return;

                        // Waits another 3 s after the load notice before reading the instrument's
                        // parameters.
                        Thread.Sleep(3000);

                        // Parameters are ordered by OrderNumber and grouped by device id and
                        // number joined as text; for example, device "C" number 1 gives the key
                        // "C1".
                        foreach (var pg in instrument.Params.OrderBy(p => p.Info.OrderNumber).GroupBy(p => p.Id.DeviceId + p.Id.DeviceNumber).ToArray())
                        {
                            var p0 = pg.First();

                            // The device description is the Device of the first parameter's info
                            // in the group.
                            var deviceInfo = pg.Select(g => g.Info).GroupBy(i => i.Device).First();

                            var device = new Device(new ParamsInfo.DeviceInfoWrapper(deviceInfo), p0.Id.DeviceNumber);

                            device.Params.Clear();

                            // When the same ParamId appears twice, the first copy in OrderNumber
                            // order is kept. Each copy is marked sendable with Tag = true.
                            pg.ProcessAll(g =>
                                {
                                    if (device.Params.Any(p => p.Id.ParamId == g.Id.ParamId))
                                        return;
                                    device.Params.Add(new Param(g) { Tag = true });
                                });

                            devices.Add(device);
                        }
                        // Set only after every device is built, so an exception in the loop leaves
                        // the current Devices untouched.
                        done = true;
                    }
                    finally
                    {
                        // The instrument is disconnected and the event set on every exit path,
                        // including both timeouts.
                        instrument.Disconnect();
                        if (done)
                            Devices = devices;
                        end.Set();
                    }
                });
            return end;
        }

        /// <summary>
        /// Returns a string input unchanged. Any other sequence is joined with ", " after
        /// converting each item with the invariant culture and escaping embedded separators, so
        /// [1.5, 2] becomes "1.5, 2". A null item becomes an empty entry.
        /// </summary>
        private static string ToString(IEnumerable items)
        {
            string result = items as string;
            if (!(items is string))
            {
                result = string.Join(ItemsSeparator, items.Cast<object>().Select(item => Convert.ToString(item, CultureInfo.InvariantCulture).Replace(ItemsSeparator, SubstSeparator)));
            }
            return result;
        }


        /// <summary>
        /// Converts text with the invariant culture. Empty or null text for a non-string type, or a
        /// failed conversion, yields the type's default instance: ("3.5", double) gives 3.5, while
        /// ("abc", int) throws internally and gives 0. For typeof(object) the fallback is a new
        /// plain object.
        /// </summary>
        private static object ToValue(string value, Type type)
        {
            if (string.IsNullOrEmpty(value) && type != typeof(string))
            {
                return Activator.CreateInstance(type);
            }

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
        /// Splits on ", ", restores escaped separators and converts each piece, so "a,_b, c" yields
        /// "a, b" and "c". An empty string yields one default value. The result is lazy and is
        /// materialized by the ToObservableCollection call in Deserialize.
        /// </summary>
        private static IEnumerable<object> ToValues(string value, Type type)
        {
            return value
                .Split(new[] { ItemsSeparator }, StringSplitOptions.None)
                .Select(item => ToValue(item.Replace(SubstSeparator, ItemsSeparator), type));
        }
    }
}
