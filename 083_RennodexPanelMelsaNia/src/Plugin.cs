namespace Rennodex.Panel.MelsaNia;

using System;
using System.Collections.Generic;
using System.Net;
using Rennodex.Panel.Common;
using Rennodex.Panel.Common.Primitives.Helpers;
using Rennodex.Panel.MelsaNia.Helpers;
using Rennodex.Panel.Plugin.Common;

/// <summary>
/// Entry point of the plug-in. It supplies the metadata, the default connection settings, the
/// instrument and the discovery calls.
/// </summary>
public class Plugin : IPlugin, IDevicePlugin, IPluginInfo, IPluginMetadata, IPluginSearch, IPluginSearchState
{
    //
    // Public constants.
    //

    /// <summary>
    /// Plugin identifier.
    /// </summary>
    public const string Id = "MelsaNia";

    #region IPlugin

    /// <summary>
    /// Gets the plugin identifier.
    /// </summary>
    /// <value>
    /// The plugin identifier.
    /// </value>
    string Rennodex.Panel.Plugin.Common.IPluginMetadata.Id => Id;

    /// <summary>
    /// Gets the name.
    /// </summary>
    /// <value>
    /// The name.
    /// </value>
    public string Name => Id;

    /// <summary>
    /// Gets the description.
    /// </summary>
    /// <value>
    /// The description.
    /// </value>
    public string Description => Id;

    /// <summary>
    /// Gets the instrument.
    /// </summary>
    /// <returns>Returns the instance of the <see cref="IInstrument"/> interface.</returns>
    IInstrument IPlugin.GetInstrument() => new Instrument();

    /// <summary>
    /// Get the icon.
    /// </summary>
    /// <value>
    /// The name.
    /// </value>
    public string PluginIcon => Properties.Resources.PluginIcon;

    /// <summary>
    /// Gets or sets the svg.
    /// </summary>
    /// <value>
    /// The svg.
    /// </value>
    public string PluginSvg { get; set; }

    /// <summary>
    /// Get the default connection parameters.
    /// </summary>
    /// <value>
    /// The default connection parameters.
    /// </value>
    public string DefaultConnectionParameters => Serializer.SerializeToStrig(new ConnectionParameters
    {
        Address = (uint)IPAddress.Parse("192.168.1.201").Address,
        Port = 9720,
        ConnectionType = ConnectionType.Tcp,
        DeviceType = DeviceType.Analyzer,
    });

    /// <summary>
    /// Gets the supported connection types.
    /// </summary>
    /// <value>
    /// The supported connection types.
    /// </value>
    IEnumerable<ConnectionType> IPlugin.SupportedConnectionTypes
    {
        // Only TCP connections are offered.
        get
        {
            yield return ConnectionType.Tcp;
        }
    }

    #endregion

    #region IDevicePlugin

    /// <summary>
    /// Gets the type of the device.
    /// </summary>
    /// <value>
    /// The type of the device.
    /// </value>
    public DeviceType DeviceType => DeviceType.Analyzer;

    /// <summary>
    /// Gets the catalog.
    /// </summary>
    /// <value>
    /// The catalog.
    /// </value>
    public InstrumentCategory InstrumentCategory => InstrumentCategory.Gc;

    #endregion

    #region IPluginSearch

    /// <summary>
    /// Searches the plugin using the specified find action.
    /// </summary>
    /// <param name="findedAction">The find action.</param>
    public void Search(Action<ConnectionParameters> findedAction)
    {
        // Discovery is handed to the shared Searcher, which calls findedAction once for each
        // instrument it finds.
        Searcher.Search(findedAction);
    }

    #endregion

    #region IPluginSearchState

    /// <summary>
    /// Gets a value indicating whether is search pending.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is search pending; otherwise, <c>false</c>.
    /// </value>
    public bool IsSearchPending => Searcher.IsSearchPending;

    #endregion
}
