/*
 * A DataGrid column that shows a range parameter of the row as text and edits it in a TextBox,
 * both through RangeToStringEx with a code chosen by ColumnType. Display cells share one cached
 * binding to BindingPath; each editor gets its own binding and converter carrying the row's value
 * from before the edit. The editor commits on Enter and rewrites the numpad decimal and Space
 * keys. Rows flagged by FakePropertyName are drawn through FakeTemplate and cannot be edited.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Rennodex.Controls.Common;

namespace Rennodex.MSD.Settings.UI.Classes
{
    /// <summary>
    /// Колонка, которая отображает или позволяет редактировать параметры: M, SL, SW, RM
    /// </summary>
    public class DataGridRangeColumn : DataGridBaseColumn
    {
        private BindingBase _customBinding;

        /// <summary>
        /// Привязка к свойству, код для обновления которого генерировать не надо
        /// </summary>
        public string BindingPath { get; set; }

        public RangeColumnType ColumnType { get; set; }

        public bool ShowFake { get; set; }

        public string FakePropertyName { get; set; }

        /// <summary>
        /// Maps ColumnType to the parameter string the converter expects; any other ColumnType
        /// yields null.
        /// </summary>
        private string GetConverterParam()
        {
            switch (ColumnType)
            {
                case RangeColumnType.Mass: return "M";
                case RangeColumnType.ScanLength: return "SL";
                case RangeColumnType.SimWidth: return "SW";
                case RangeColumnType.RangeMass: return "RM";
                default: return null;
            }
        }

        /// <summary>
        /// Created on first read and then reused for every display cell, so BindingPath and
        /// ColumnType must be set before cells are generated.
        /// </summary>
        public BindingBase CustomBinding
        {
            get { return _customBinding ?? (_customBinding = CreateCustomBinding()); }
        }

        private BindingBase CreateCustomBinding()
        {
            return new Binding(BindingPath)
                        {
                            Converter = RangeToStringEx.Instance,
                            ConverterParameter = GetConverterParam()
                        };
        }

        /// <summary>
        /// A new converter per editor keeps PrevValue local to one edit instead of sharing the
        /// singleton used for display; a value that is not a RangeParameter becomes null.
        /// </summary>
        private BindingBase CreateCustomEditBinding(object prevValue)
        {
            var b = new Binding(BindingPath)
                        {
                            ConverterParameter = GetConverterParam()
                        };

            var converter = new RangeToStringEx {PrevValue = prevValue as RangeParameter};
            b.Converter = converter;

            return b;
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            if (dataItem.IsFake(FakePropertyName)) return LoadTemplateContent(false, dataItem, cell);

            //Display new data item placeholder row as empty
            if (dataItem == CollectionView.NewItemPlaceholder)
            {
                return new TextBlock();
            }

            // Assigns the cached display binding to the column's Binding before ApplyBinding is
            // called without an explicit binding.
            Binding = CustomBinding;

            var textBlock = new TextBlock();
            SyncProperties(textBlock);
            ApplyStyle(false, false, textBlock);
            ApplyBinding(textBlock, TextBlock.TextProperty);
            return textBlock;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            if (dataItem.IsFake(FakePropertyName)) return LoadTemplateContent(true, dataItem, cell);

            if (IsReadOnly) 
                return null;

            //Display new data item placeholder row as empty
            if (dataItem == CollectionView.NewItemPlaceholder)
            {
                return null;
            }

            // Reads the row's current value through BindingPath before the editor exists, so the
            // converter knows what was there before the edit.
            BindingBase binding = CreateCustomEditBinding(Common.GetValue(dataItem, BindingPath));

            var ret = new TextBox();
            ret.PreviewKeyDown += new KeyEventHandler(textBox_PreviewKeyDown);
            SetupBorderThickness(ret);
            SyncProperties(ret);
            ApplyStyle(true, false, ret);
            ApplyBinding(ret, TextBox.TextProperty, binding);
            return ret;
        }

        #region Fake

        /// <summary>
        /// Editing or a missing FakeTemplate gives no element; otherwise a ContentPresenter whose
        /// Content is bound, by an empty Binding, to its DataContext (the row item) is drawn with
        /// FakeTemplate.
        /// </summary>
        private  FrameworkElement LoadTemplateContent(bool isEditing, object dataItem, DataGridCell cell)
        {
            if (isEditing)
                return null;

            var fakeTemplate = FakeTemplate;
            if (fakeTemplate == null)
                return null;

            var presenter = new ContentPresenter();
            BindingOperations.SetBinding(presenter, ContentPresenter.ContentProperty, new Binding());
            presenter.ContentTemplate = fakeTemplate;
            return presenter;
        }

        public DataTemplate FakeTemplate { get; set; }

        #endregion

        /// <summary>
        /// Enter pushes the text to the source at once instead of waiting for the binding's normal
        /// update; the numpad decimal key and Space are replaced by "." and ", " through PutSymbol
        /// and marked handled, so their usual input is suppressed.
        /// </summary>
        private void textBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var control = sender as TextBox;
            if (ReferenceEquals(control, null))
                return;

            switch (e.Key)
            {
                case Key.Return:
                    {
                        BindingExpression expr = control.GetBindingExpression(TextBox.TextProperty);
                        if (expr != null)
                            expr.UpdateSource();
                        break;
                    }
                case Key.Decimal:
                    {
                        control.PutSymbol(".");
                        e.Handled = true;
                        break;
                    }
                case Key.Space:
                    {
                        control.PutSymbol(", ");
                        e.Handled = true;
                        break;
                    }
            }
        }
    }

}
