/*
 * An extension settings editor that creates one settings control on first use and routes all of
 * its work through that control. Reading or setting View, GetSettingsEditControl and RegisterIn
 * each go through SettingsEditControl, so whichever is called first creates the control. The
 * editor raises its own DataValidChanged whenever the control raises the same event.
 */
using Rennodex.Analytic31.Calculation;
using Rennodex.Analytic31.CommonClasses;

namespace Rennodex.Analytic31.CalculationMiddle.SettingEdit
{
    public class CalculationMiddleSettingsEditor : IExtensionSettingsEditor, IControl

    {
        #region fields
        #endregion

        #region properties
        private CalculationMiddleSettingsEditControl _settingsEditControl;
        /// <summary>
        /// The control is created lazily on first access, and every later call reuses that same
        /// instance.
        /// </summary>
        public CalculationMiddleSettingsEditControl SettingsEditControl => _settingsEditControl ?? (_settingsEditControl = CreateSettingsEditControl());
        #endregion

        #region constructors

        private CalculationMiddleSettingsEditControl CreateSettingsEditControl()
        {
            var c = new CalculationMiddleSettingsEditControl();
            // The editor's event is read when the control raises its event, not when the handler
            // is attached. As a result, handlers added to the editor after the control exists are
            // still notified, and nothing happens if there are none.
            c.DataValidChanged += (b) => DataValidChanged?.Invoke(b);
            return c;
        }

        #endregion

        #region events
        #endregion

        #region methods

        public void Refresh()
        {
        }

        public string IdCalculation => "Rennodex.Analytic31.Calculation.CalculationMiddle";

        public IAnalytic31View View
        {
            get { return SettingsEditControl.View; }
            set
            {
                SettingsEditControl.View = value;
            }
        }

        public object GetSettingsEditControl()
        {
            return SettingsEditControl;
        }

        public event System.Action<bool> DataValidChanged;

        public void RegisterIn(UniversalStorage storage)
        {
            SettingsEditControl.RegisterIn(storage);
        }

        #endregion
    }
}
