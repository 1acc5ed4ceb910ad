using System;
using System.Windows;
using System.Windows.Forms;
using Rennodex.LiquidChromatograph.Properties;

namespace Rennodex.LiquidChromatograph.Helpers
{
    /// <summary>
    /// Класс управляет значком в области уведомлений. Нужен, чтобы сворачивать окно в трей
    /// </summary>
    public class NotifyManager
    {
        #region Constants

        private static readonly string BalloonTitle = Resources.Configurator_Name;

        #endregion

        #region Fields

        private readonly NotifyIcon _notifyIcon;
        private readonly Window _owner;

        #endregion

        #region Constructor

        public NotifyManager(Window owner)
        {
            _owner = owner;

            _notifyIcon = new NotifyIcon();
            _notifyIcon.Text = BalloonTitle;

            ChangeIcon();

            // Hooked to Click, so a single click reopens the window.
            _notifyIcon.Click += IconDoubleClick;
            _notifyIcon.Visible = true;

            // Shown after the icon is visible; timeout is 1000 ms.
            _notifyIcon.ShowBalloonTip(1000, BalloonTitle, Resources.NotifyManager_NotifyManager_Запущен, ToolTipIcon.Info);

            //Кнопка "нажми сюда, чтобы закрыться" для иконки трея
            var mnuExit = new ToolStripMenuItem(Resources.NotifyManager_NotifyManager_Выход);
            mnuExit.Click += CloseOwner;
            var cm = new ContextMenuStrip();
            cm.Items.Add(mnuExit);
            _notifyIcon.ContextMenuStrip = cm;

            //Предотвращение повторного создания трея
            Caurrent = this;
        }

        #endregion

        #region Methods

        private void OnServiceStatusChanged(object sender, EventArgs e)
        {
        }

        /// <summary> Смена иконки в трее </summary>
        private void ChangeIcon()
        {
            _notifyIcon.Icon = Resources.LCIcon;
        }

        /// <summary> Очень хардовый способ закрыть главное окно, обходит кучу проверок и прочей ерунды для спокойного закрытия </summary>
        private void CloseOwner(object sender, EventArgs e)
        {
            // Set before Close, so handlers of the owner's closing already see it true.
            ClosingFlag = true;
            _owner.Close();
        }

        #endregion

        #region Properties

        public bool ClosingFlag { get; private set; }

        /// <summary>
        /// Holds the most recently constructed instance; only the constructor sets it.
        /// </summary>
        public static NotifyManager Caurrent { get; private set; }

        #endregion

        #region Event handlers

        private void IconDoubleClick(object sender, EventArgs e)
        {
            // Brings back a window hidden to the tray, then gives it focus.
            _owner.Visibility = Visibility.Visible;
            if (_owner.Visibility == Visibility.Visible)
                _owner.Activate();
        }
        #endregion

        public void Close()
        {
            // Hidden first so the icon leaves the tray at once instead of lingering until the
            // mouse passes over it.
            _notifyIcon.Visible = false;
            _notifyIcon.Dispose();
        }
    }
}
