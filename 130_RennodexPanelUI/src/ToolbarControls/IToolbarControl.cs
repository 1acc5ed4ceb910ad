namespace Rennodex.Panel.UI.ToolbarControls
{
    /// <summary>A control of the panel's toolbar, found by ToolBarControlPluginManager.</summary>
    public interface IToolbarControl
    {
        /// <summary>Name of the control in the toolbar's menu.</summary>
        string ControlName { get; }

        /// <summary>A new control to place on the toolbar.</summary>
        IToolbarControl GetControl();

        /// <summary>Shown until the user hides it.</summary>
        bool DefaultVisibility { get; }

        /// <summary>Place on the toolbar, in ascending order.</summary>
        int Index { get; }
    }

    /// <summary>A toolbar control the user can't hide.</summary>
    public interface IPermanentToolbarControl
    {
    }
}
