/*
 * Plugin manager that discovers toolbar controls. It exposes one shared, lazily created instance
 * and adapts the base PluginManager through overrides for the file-name filter, the assembly to
 * use, and where errors and debug messages are logged.
 */
namespace Rennodex.Panel.UI.ToolbarControls
{
    using System;
    using System.Reflection;
    using Common.Helpers;
    using Converter.Logger;
    using Plugin.Common;

    /// <summary>
    ///     Specialized <see cref="PluginManager{T}" /> for toolbar control plugins.
    ///     Only files whose names contain the vendor name are taken into account.
    /// </summary>
    internal class ToolBarControlPluginManager : PluginManager<IToolbarControl>
    {
        #region Static Fields

        private static ToolBarControlPluginManager _instance;

        #endregion

        #region Ctors

        private ToolBarControlPluginManager()
        {
        }

        #endregion

        #region Properties

        public static ToolBarControlPluginManager Instance
        {
            get
            {
                // The instance is created on first access; the private constructor makes this
                // property the only way to obtain one.
                return _instance ?? (_instance = new ToolBarControlPluginManager());
            }
        }

        protected override string SubFolder => null;

        #endregion

        #region Methods

        protected override bool FileFilter(string fileName)
        {
            // Case-insensitive substring test: a file named rennodex.toolbar.dll matches, while a
            // null name is rejected instead of throwing.
            return (fileName != null) &&
                   (fileName.IndexOf("Rennodex", StringComparison.InvariantCultureIgnoreCase) >= 0);
        }

        protected override void OnError(Exception e, string message)
        {
            EventsLogger.Error(this, e, message);
        }

        protected override void OnDebug(string message)
        {
            EventsLogger.Debug(this, message);
        }

        #endregion

        /// <summary>
        /// Points the base manager at the assembly that contains this class.
        /// </summary>
        protected override Assembly UseOnlyAssebly => Assembly.GetAssembly(this.GetType());
    }
}
