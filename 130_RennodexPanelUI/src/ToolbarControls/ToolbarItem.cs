/*
 * Bindable toolbar entry pairing a control identifier and position with the visual control.
 * Visibility is not stored separately: IsActive reads and writes the control's Visibility, and
 * assigning Control resets that visibility to the control's default.
 */
namespace Rennodex.Panel.UI.ToolbarControls
{
    using System;
    using Rennodex.Panel.Common.Helpers;
    using System.Windows;

    /// <summary>
    ///     Toolbar item.
    /// </summary>
    [Serializable]
    public class ToolbarItem : NotifyPropertyChanged
    {
        #region Static Fields

        /// <summary>
        /// Property names passed to SetProperty and RaisePropertyChanged, so change notifications
        /// carry the property names.
        /// </summary>
        public static string ControlIdPropertyName = nameof(ControlId);


        public static string PositionPropertyName = nameof(Position);

        public static string IsActivePropertyName = nameof(IsActive);

        public static string ControlPropertyName = nameof(Control);

        #endregion

        #region Fields

        private FrameworkElement _control;

        private string _controlId;

        private int _position;

        #endregion

        #region Properties

        /// <summary>
        ///     Идентификатор модуля
        /// </summary>
        public string ControlId
        {
            get { return _controlId; }
            set { SetProperty(ref _controlId, value, ControlIdPropertyName); }
        }

        /// <summary>
        ///     Положение модуля
        /// </summary>
        public int Position
        {
            get { return _position; }
            set { SetProperty(ref _position, value, PositionPropertyName); }
        }

        /// <summary>
        ///     Показан ли модуль
        /// </summary>
        public bool IsActive
        {
            // Hidden counts as inactive just like Collapsed, and having no control also means
            // inactive.
            get { return (Control != null) && (Control.Visibility == Visibility.Visible); }
            set
            {
                // Without a control there is no Visibility to change, so the value is dropped and
                // no notification is raised.
                if (Control == null)
                {
                    return;
                }

                Control.Visibility = value
                                         ? Visibility.Visible
                                         : Visibility.Collapsed;

                RaisePropertyChanged(IsActivePropertyName);
            }
        }

        public FrameworkElement Control
        {
            get { return _control; }
            set
            {
                SetProperty(ref _control, value, ControlPropertyName);
                // This runs after the field is stored because IsActive works through Control. The
                // new control must be non-null and implement IToolbarControl, or the cast or
                // property access throws.
                IsActive = ((IToolbarControl)_control).DefaultVisibility;
            }
        }

        #endregion
    }
}
