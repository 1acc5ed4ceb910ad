/*
 * Exposes the calibration-check settings to a property grid, showing the reference data set path
 * under one expanded category with its own selector editor and converter.
 */
using System.ComponentModel;
using System.Drawing.Design;

using Rennodex.NaturalGas.Calculations;
using Rennodex.NaturalGas.Calculations.GOST31371P7.UI.Design;
using Rennodex.NaturalGas.Plugins.Base;
using Rennodex.NaturalGas.UI.Design;
using Rennodex.IO.ProjectAccess;

namespace MI_01.Calc.GradCheck
{
	[TypeConverter(typeof(SortableTypeConverter))]
	[ExpandedCategory(CategoryMIGradCheck)]
	public class MI_GradCheck_Settings_Presenter : BaseSettingsPresenter<MI_GradCheck_Settings>
	{


		protected const string CategoryMIGradCheck = "3. МИ № Г.001-2015 Определение градуировочной характеристики";


		public MI_GradCheck_Settings_Presenter(MI_GradCheck_Settings options, CalculationSetupData csdata)
			: base(options, csdata)
		{
		}

        [PropertyOrder(1)]
        [Category(CategoryMIGradCheck)]
		[Editor(typeof(ReferenceSetSelector), typeof(UITypeEditor))]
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
		/// By the ShouldSerialize naming convention, the grid treats the path as changed only when
		/// it differs from the path in the reference options m_refoptions.
		/// </summary>
		public bool ShouldSerializeReferenceSetPath()
		{
			return (m_options.ReferenceSetPath != m_refoptions.ReferenceSetPath);
		}
	}
}
