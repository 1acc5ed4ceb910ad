/*
 * A DataGrid column whose cells show the bound selected value as plain text and switch to a
 * ComboBox for editing. SelectedValueBinding feeds both modes, ItemsSourceBinding feeds only the
 * editor, and DisplayMemberPath and SelectedValuePath are copied onto each editor ComboBox. Rows
 * whose FakePropertyName property holds true get no element in either mode.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Rennodex.Controls.Common;

namespace Rennodex.MSD.Settings.UI.Classes
{
    public class DataGridComboBoxColumnEx : DataGridBaseColumn
    {
        public BindingBase SelectedValueBinding { get; set; }

        public BindingBase ItemsSourceBinding { get; set; }

        private BindingBase _displayBinding;

        private ComboBox _fuckComboBox;

        #region Fake

        public string FakePropertyName { get; set; }

        #endregion

        public string SelectedValuePath { get; set; }

        public string DisplayMemberPath { get; set; }

        /// <summary>
        /// Built once from DisplayMemberPath on first read and cached, so a later change to
        /// DisplayMemberPath does not reach it.
        /// </summary>
        public BindingBase DisplayBinding
        {
            get { return _displayBinding ?? (_displayBinding = new Binding(DisplayMemberPath)); }
        }

        /// <summary>
        /// Creates a detached ComboBox on the first call, binding only its SelectedValue, and keeps
        /// it for later calls; the result is that ComboBox's ItemsSource.
        /// </summary>
        public IEnumerable GetItems()
        {
            if (ReferenceEquals(_fuckComboBox, null))
            {
                _fuckComboBox = new ComboBox();
                BindingOperations.SetBinding(_fuckComboBox, ComboBox.SelectedValueProperty, SelectedValueBinding);
            }

            return _fuckComboBox.ItemsSource;
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            if (dataItem.IsFake(FakePropertyName)) return null;

            //Display new data item placeholder row as empty
            if (dataItem == CollectionView.NewItemPlaceholder)
            {
                return new TextBlock();
            }

            var textBlock = new TextBlock();
            SyncProperties(textBlock);
            ApplyStyle(false, false, textBlock);
            // The text comes from SelectedValueBinding, so the cell shows the raw selected value
            // rather than the DisplayMemberPath of a matching item.
            ApplyBinding(textBlock, TextBlock.TextProperty, SelectedValueBinding);
            return textBlock;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            if (dataItem.IsFake(FakePropertyName)) return null;

            // Read-only columns and the new-item placeholder row get no editor.
            if (IsReadOnly)
                return null;

            //Display new data item placeholder row as empty
            if (dataItem == CollectionView.NewItemPlaceholder)
            {
                return null;
            }

            var ret = new ComboBox {DisplayMemberPath = DisplayMemberPath, SelectedValuePath = SelectedValuePath};

            BindingOperations.SetBinding(ret, ComboBox.SelectedValueProperty, SelectedValueBinding);
            BindingOperations.SetBinding(ret, ComboBox.ItemsSourceProperty, ItemsSourceBinding);

            SetupBorderThickness(ret);
            SyncProperties(ret);
            ApplyStyle(true, false, ret);
            return ret;
        }
    }
}
