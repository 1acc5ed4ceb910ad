/*
 * Supplies the MSDCompare settings editor through one MSDCompareSettingsEditControl that is
 * created on first use. It relays that control's DataValidChanged event and forwards View and
 * RegisterIn calls to it. The View getter and setter, RegisterIn and GetSettingsEditControl all go
 * through SettingsEditControl, so they act on the same instance.
 */
using System;
using Rennodex.Analytic31.Calculation;
using Rennodex.Analytic31.CommonClasses;
using Rennodex.A4MSD.ChannelBuilder.UI.Classes;
using System.Windows;

namespace Rennodex.Analytic31.MSDCompare.SettingsEdit
{
    public class MSDCompareSettingsEditor : IExtensionSettingsEditor, IControl
    {
        #region IExtensionSettingsEditor Members

        public event Action<bool> DataValidChanged;

        public void RegisterIn(UniversalStorage storage)
        {
            SettingsEditControl.RegisterIn(storage);
        }

        public void Refresh()
        {
        }

        #endregion

        public string IdCalculation
        {
            get { return "Rennodex.Analytic31.MSDCompare"; }
        }

        public IAnalytic31View View
        {
            get { return SettingsEditControl.View; }
            set { SettingsEditControl.View = value; }
        }


        public object GetSettingsEditControl()
        {
            return SettingsEditControl;
        }

        private MSDCompareSettingsEditControl _settingsEditControl;

        public MSDCompareSettingsEditControl SettingsEditControl
        {
            get
            {
                // The first read creates the control and stores it, and later reads return that
                // stored instance.
                return _settingsEditControl ?? (_settingsEditControl = CreateSettingsEdit());
            }
        }

        private MSDCompareSettingsEditControl CreateSettingsEdit()
        {
            var control = new MSDCompareSettingsEditControl();
            // DataValidChanged is checked when the control raises, so handlers added to this
            // editor after the control exists still get its events.
            control.DataValidChanged += b =>
                                        {
                                            if (DataValidChanged != null)
                                                DataValidChanged(b);
                                        };
            return control;
        }
    }
}
