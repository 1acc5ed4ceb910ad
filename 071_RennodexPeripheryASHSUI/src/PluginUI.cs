/*
 * Entry point of the plugin's UI. The constructor registers resource managers with Enums, and
 * GetTabControls builds the tab list by inserting the bound config editor and appending the
 * service tab. GetColumnsControl adds the EvaporatorNumber, IncubationTime and UserDelay columns
 * bound under PeripheralSettings. ShowEditor selects the method in the method editor, and
 * GetUpControl supplies the HSTimeLine for a device. SecToMinConverter shows stored second values
 * as minutes and converts edited minutes back to seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Rennodex.Controls.Common;
using Rennodex.Panel.Peripheral.Common;
using Rennodex.Panel.Peripheral.Common.UI;
using Rennodex.Periphery.ASHS.UI.Properties;
using Rennodex.Periphery.ASService;
using Rennodex.Periphery.ASService.UI;
using Rennodex.PeripheryPlugin.Common;
using Rennodex.PeripheryPlugin.Common.UI;
using DependencyObject = System.Windows.DependencyObject;

namespace Rennodex.Periphery.ASHS.UI
{
    public class PluginUI : IPeripheralPluginUISpecialControls
    {
        public PluginUI()
        {
            // Passes three resource managers to Enums.AddResourceManager each time a PluginUI is
            // constructed.
            Controls.Common.Enums.AddResourceManager(global::Rennodex.Periphery.ASHS.Properties.Resources.ResourceManager);
            Controls.Common.Enums.AddResourceManager(ASCommon.Properties.Resources.ResourceManager);
            Controls.Common.Enums.AddResourceManager(global::Rennodex.PeripheryPlugin.Common.Properties.Resources.ResourceManager);
        }
        public string Id
        {
            // Also prefixes the column ids, for example
            // "Rennodex.Periphery.ASHS_EvaporatorNumber".
            get { return "Rennodex.Periphery.ASHS"; }
        }

        public IEnumerable<ITabControl> GetTabControls()
        {
            var list = new List<ITabControl>(ASControls.GetDefaultTabControls(false));
            var conf = new HSConfigEdit();
            BindingOperations.SetBinding(conf, HSConfigEdit.ConfigProperty, (ASControls.ConfigBinding));
            ASControls.ApplyTabNameBinding(conf, HSConfigEdit.TabNameProperty);
            // Insert(1, …) places the config editor second and needs the default list to hold at
            // least one tab, otherwise List.Insert throws ArgumentOutOfRangeException.
            list.Insert(1, conf);
            list.Add(new ServiceUI(DagType.HS));
            return list;
        }

        /// <summary>
        /// Получение колонок для виджетов
        /// </summary>
        /// <returns>колонки</returns>
        public IEnumerable<IColumnControl> GetColumnsControl()
        {
            // The method is an iterator, so the column controls are created only when the result
            // is enumerated, and again on each enumeration.
            foreach (var colControl in ASControls.GetDefaultColumnControls(Id))
                yield return colControl;
            yield return GetIntColumnControl(Resources.EvaporatorNumber, "EvaporatorNumber", Id + "_EvaporatorNumber");
            // IncubationTime and UserDelay go through SecToMinConverter, so a stored value of
            // seconds is shown and edited as minutes.
            yield return GetDoubleColumnControl(Resources.IncubationTime, "IncubationTime", Id + "_IncubationTime");
            yield return GetDoubleColumnControl(Resources.UserDelay, "UserDelay", Id + "_UserDelay");
        }

        /// <summary>
        /// Получить столбец типа int
        /// </summary>
        /// <param name="name">колонки</param>
        /// <param name="path">путь в конфигурации</param>
        /// <param name="id">идентификатор колонки</param>
        /// <returns>столбец</returns>
        public static IColumnControl GetIntColumnControl(string name, string path, string id)
        {
            return GetColumnControl(name, path, false, 
                new IntTextBlock(), FormatedTextBlock<int>.ValueProperty,
                new IntTextBox(), DigitTextBox<int>.ValueProperty, id);
        }

        /// <summary>
        /// Получить столбец типа double
        /// </summary>
        /// <param name="name">колонки</param>
        /// <param name="path">путь в конфигурации</param>
        /// <param name="id">идентификатор колонки</param>
        /// <returns>столбец</returns>
        public static IColumnControl GetDoubleColumnControl(string name, string path, string id)
        {
            return GetColumnControl(name, path, true,
                new DoubleTextBlock(), FormatedTextBlock<double>.ValueProperty,
                new DoubleTextBox(), DigitTextBox<double>.ValueProperty, id);
        }

        /// <summary>
        /// Получить колонку
        /// </summary>
        /// <param name="name">имя</param>
        /// <param name="path">путь в конфигруации</param>
        /// <param name="isTime">значение времени</param>
        /// <param name="readObj">контрол для отображения</param>
        /// <param name="readProp">зависимое свойство для отображения</param>
        /// <param name="writeObj">контрол для редактирования</param>
        /// <param name="writeProp">зависимое свойство для редактирования</param>
        /// <param name="id">идентификатор колонки</param>
        /// <returns>колонка</returns>
        private static IColumnControl GetColumnControl
            (string name, string path, bool isTime,
            FrameworkElement readObj, DependencyProperty readProp, FrameworkElement writeObj, 
            DependencyProperty writeProp, string id)
        {
            // Builds two separate bindings: OneWay for the display control and TwoWay for the
            // editor. Both use the path startPath + path, for example
            // "PeripheralSettings.IncubationTime".
            var col = new DefaultColumnControl { Name = name, Id = id };

            var bind = new Binding(startPath + path) { Mode = BindingMode.OneWay };
            if (isTime)
                bind.Converter = SecToMinConverter.Instance;
            BindingOperations.SetBinding(readObj, readProp, bind);
            col.Control = readObj;

            bind = new Binding(startPath + path) { Mode = BindingMode.TwoWay };
            if (isTime)
                bind.Converter = SecToMinConverter.Instance;
            BindingOperations.SetBinding(writeObj, writeProp, bind);
            col.EditingControl = writeObj;

            return col;
        }

        const string startPath = "PeripheralSettings.";

        #region Overrides of PeripheralPluginUi
        /// <summary>Отображение окна настройки периферийного модуля</summary>
        /// <param name="settings">настройки периферийного модуля</param>
        /// <param name="controls">контролы</param>
        public void ShowEditor(IPeripheralSettings settings, IEnumerable<ITabControl> controls)
        {
            if(controls == null) return;
            // The direct cast throws InvalidCastException when the settings are of another type.
            var hsSettings = (HSSettings) settings;
            // When no MethodEdit is among the controls, nothing is selected.
            var editor = controls.FirstOrDefault(a => a is MethodEdit) as MethodEdit;
            if (editor != null)
                editor.Select(hsSettings.Method);
        }

        /// <summary>Получить верхний контрол периферийного модуля</summary>
        /// <param name="device">периферийное устройство</param>
        /// <returns>контрол периферийного модуля</returns>
        public UIElement GetUpControl(IPeripheralDevice device)
        {
            // The as cast yields null for a device of another type. The setter's Subscribe ignores
            // null, so the timeline is then left empty and unsubscribed.
            return new HSTimeLine { HSDevice = device as HSDevice };
        }

        #endregion
    }

    public class SecToMinConverter : ValueConverter
    {
        private static SecToMinConverter _instance;
        public static SecToMinConverter Instance
        {
            get 
            { 
                return _instance ?? (_instance = new SecToMinConverter()); 
            }
        }

        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed int, and it is divided by 60.0, so 90 becomes 1.5.
            return (((int)value) / 60.0);
        }

        public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Rounds to whole seconds with midpoints away from zero: 1.25 minutes becomes 75, and
            // 0.025 minutes (1.5 s) becomes 2.
            return (int)Math.Round((double)value * 60.0, MidpointRounding.AwayFromZero);
        }
    }
}
