/*
 * Property-grid presenter for the calibration control settings, showing the reference data set
 * path under its own expanded category.
 */
using System.ComponentModel;
using System.Drawing.Design;

using Rennodex.NaturalGas.Calculations;
using Rennodex.NaturalGas.Calculations.GOST31371P7.UI.Design;
using Rennodex.NaturalGas.Plugins.Base;
using Rennodex.NaturalGas.UI.Design;
using Rennodex.IO.ProjectAccess;

namespace MI_01.Calc.GradControl
{
	[ExpandedCategory(CategoryMIGradControl)]
	[TypeConverter(typeof(SortableTypeConverter))]
	public class MI_GradControl_Settings_SettingsPresenter : BaseSettingsPresenter<MI_GradControl_Settings>
	{

		protected const string CategoryMIGradControl = "Контроль градуировочной характеристики по М-МВИ-270-13";

		public MI_GradControl_Settings_SettingsPresenter(MI_GradControl_Settings options, CalculationSetupData csdata) : base(options, csdata) { }

		/// <summary>
		/// Reads and writes straight through to the wrapped options; the selector editor and the
		/// converter handle picking and displaying the path.
		/// </summary>
		[PropertyOrder(1)]
		[Editor(typeof(ReferenceSetSelector), typeof(UITypeEditor))]
		[Category(CategoryMIGradControl)]
		[DisplayName("Набор справочных данных")]
		[Description("Путь к файлу с набором справочных данных")]
		[TypeConverter(typeof(ReferenceSetPathConverter))]
		public string ReferenceSetPath
		{
			get
			{
				return m_options.ReferenceSetPath;
			}
			set
			{
				m_options.ReferenceSetPath = value;
			}
		}

		/// <summary>
		/// The path counts as changed, and is serialized, only when it differs from the path in the
		/// reference options.
		/// </summary>
		public bool ShouldSerializeReferenceSetPath()
		{
			return (m_options.ReferenceSetPath != m_refoptions.ReferenceSetPath);
		}
	}
}
