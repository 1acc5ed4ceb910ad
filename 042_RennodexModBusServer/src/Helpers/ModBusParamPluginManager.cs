/*
 * Builds one instance of each type that TypesCollector reports for ModBusParam when the static
 * Instance is first initialized. Each instance is keyed by its simple type name, so callers can
 * list all of them or look one up by that name. A later type with the same name replaces the
 * earlier one.
 */
using System.Collections.Concurrent;
using System.Linq;
using Rennodex.ModBusServer.Model;
using Rennodex.Panel.Common.Helpers;

namespace Rennodex.ModBusServer.Helpers;

public class ModBusParamPluginManager
{
    #region constructors

    private ModBusParamPluginManager()
    {
        foreach (var type in TypesCollector.GetTypes<ModBusParam>())
        {
            _plugins[type.Name] = (ModBusParam)System.Activator.CreateInstance(type)!;
        }
    }

    #endregion
    #region properties

    public ModBusParam[] Plugins => _plugins.Values.ToArray();

    /// <summary>
    /// An unknown id yields null rather than throwing.
    /// </summary>
    public ModBusParam? this[string id] => _plugins.TryGetValue(id, out var prop) ? prop : null;
    #endregion

    #region static

    public static ModBusParamPluginManager Instance = new ModBusParamPluginManager();

    #endregion

    #region private

    private readonly ConcurrentDictionary<string, ModBusParam> _plugins = new ConcurrentDictionary<string, ModBusParam>();

    #endregion
}
