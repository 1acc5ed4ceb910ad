/*
 * Lets a property grid edit ReferenceSetPath. The selector opens a file dialog for reference-data
 * files. The converter shows the path as its file name, or as the standard set when the path is
 * empty, and maps that label back to an empty path.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;

namespace Rennodex.NaturalGas.Calculations.GOST31371P7.UI.Design
{
    /// <summary>
    /// Picks a reference-data file (.igc) for ReferenceSetPath.
    /// </summary>
    public class ReferenceSetSelector : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // Modal gives the grid value a button that opens EditValue.
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // The filter lists only files with ReferenceTable.FileExtension, and the dialog starts
            // on the current path.
            using (var dialog = new OpenFileDialog { Filter = string.Format("*.{0}|*.{0}", ReferenceTable.FileExtension), FileName = value as string })
            {
                if (dialog.ShowDialog() == DialogResult.OK)
                    return dialog.FileName;
            }
            // On cancel the old path is kept unchanged.
            return value;
        }
    }

    /// <summary>
    /// Shows ReferenceSetPath by file name, an empty path as the standard set.
    /// </summary>
    public class ReferenceSetPathConverter : StringConverter
    {
        private const string Standard = "Стандартный";

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
                return string.IsNullOrEmpty(value as string) ? Standard : Path.GetFileName((string)value);
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Typing the standard label back yields an empty path, so ConvertTo and ConvertFrom
            // round-trip the standard set.
            return value as string == Standard ? string.Empty : base.ConvertFrom(context, culture, value);
        }
    }
}
