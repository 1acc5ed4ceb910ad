/*
 * A WPF user control that keeps the current view and passes each view assigned to it on to its
 * inner defEditor element.
 */
using System.Windows.Controls;
using Rennodex.Analytic31.CommonClasses;

namespace Rennodex.Analytic31.CalculationMiddle.SettingEdit
{
    public partial class CalculationMiddleSettingsEditControl : UserControl
    {
        public CalculationMiddleSettingsEditControl()
        {
            InitializeComponent();
        }
        public event System.Action<bool> DataValidChanged;

        private IAnalytic31View _view;
        public IAnalytic31View View
        {
            get { return _view; }
            set { 
                _view = value;
                // The view is stored before it is forwarded, so the getter returns the same view
                // that defEditor received.
                defEditor.View = value;
            }
        }

        public void RegisterIn(UniversalStorage storage)
        {
        }
    }
}
