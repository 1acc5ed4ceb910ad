using System;
using Rennodex.Analytic31.CommonClasses;

namespace Rennodex.Analytic31.Calculation
{
    /// <summary>The settings editor of a calculation extension, found by the calculation's id.</summary>
    public interface IExtensionSettingsEditor
    {
        string IdCalculation { get; }

        /// <summary>Told whether the settings entered are valid.</summary>
        event Action<bool> DataValidChanged;

        /// <summary>Keeps the editor's state in storage.</summary>
        void RegisterIn(UniversalStorage storage);

        /// <summary>Shows the settings again.</summary>
        void Refresh();
    }

    /// <summary>An editor that gives the program a control for a view.</summary>
    public interface IControl
    {
        IAnalytic31View View { get; set; }

        object GetSettingsEditControl();
    }
}
