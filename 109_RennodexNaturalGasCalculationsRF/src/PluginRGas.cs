/*
 * Plugs the gas composition calculation into the host. SetupCalculation shows the settings dialog
 * and warns when the protection device is inactive. StartCalculation then reads the options that
 * setup produced, loads channel data, builds an RFentaNixCalculation and hands it to the web and
 * XML report builders. The two calls share only the CalculationSetupData passed in, so
 * SetupResult.Options must hold a PluginFentaNixSettings before the start call casts it.
 */
using Rennodex.IO.ProjectAccess;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using Rennodex.NaturalGas.Calculations.GOST_P_53367_2009;
using Rennodex.NaturalGas.IO;
using Rennodex.NaturalGas.Plugins.Utils;
using Rennodex.NaturalGas.UI.Forms;
using System;
using System.Windows.Forms;
using Rennodex.NaturalGas.Calculations.RFentaNix.Properties;

namespace Rennodex.NaturalGas.Calculations.RFentaNix
{
	/// <summary>
	/// Реализация задачи определения состава ПНГ в соответствии с Р_Газпром 5.9
	/// </summary>
	public sealed class PluginRGas : IDynamicCalculation
	{
		/// <summary>
		/// Описание плагина
		/// </summary>
		public CalculationDescription Description { get; private set; }

		/// <summary>
		/// Производит настройку плагина. Если в результате настройки перерасчета необходимо сформировать отчет без применения аппаратного ключа,
		/// метод возвращает значение true. В противном случае возвращает результат диалога настройки
		/// </summary>
		/// <param name="sdta">Параметры настройки</param>
		/// <returns></returns>
		public bool SetupCalculation(CalculationSetupData sdta)
		{
			CalculationSetupDialog dialog = new CalculationSetupDialog(sdta, Description);

			// Setup returns false only when the dialog result is not OK. With no active protection
			// device the user is warned and setup still returns true, so StartCalculation runs but
			// skips the calculation and both reports.
			if (dialog.ShowDialog(sdta.MainForm) != DialogResult.OK)
				return false;

			if (!sdta.ProtectionDevice.IsActive())
				MessageShowDialog.Show(sdta.MainForm, "Ключ аппаратной защиты не обнаружен", "Без ключа защиты выполнение расчета невозможно. Сейчас будет сформирован демонстрационный отчет. Для выполнения реальных расчетов необходим перезапуск программы с установленным ключом аппаратной защиты.");

			return true;
		}

		/// <summary>
		/// Выполняет расчет
		/// </summary>
		/// <param name="sdta">Параметры перерасчета</param>
		/// <returns></returns>
		public bool StartCalculation(CalculationSetupData sdta)
		{
			string errMessage;
			// The check on the named library runs first, before any data is touched, and its
			// result and message go to AlgorithmException.Assert.
			AlgorithmException.Assert(SignOperations.CheckOneDll("Calculation.R-FentaNix_5_9-2010.dll", out errMessage), errMessage);

			CalculationData setupData = sdta.SetupResult;
			PluginFentaNixSettings setting = (PluginFentaNixSettings)sdta.SetupResult.Options;


			InjectionList chroms = new InjectionList(setupData.InjectionsUsed);

			// The zero run named in the settings is added to the list given to LoadChannels only
			// when it is found, and at most once. RFentaNixCalculation.CalcSignalNoise later reads
			// that run's Channels.
			Injection zeroChrom = setupData.InjectionsFull.Find(setting.ZeroChrom);

			if (!ReferenceEquals(zeroChrom, null) && !chroms.Contains(zeroChrom))
			{
				chroms.Add(zeroChrom);
			}


			sdta.ProjectAccessManager.Provider.LoadChannels(chroms);

			if (sdta.ProtectionDevice.IsActive())
			{
				// The dictionary must be updated before the calculation is built. The constructor
				// creates component wrappers whose base constructor looks each component up in
				// RFentaNixDictionary.
				RFentaNix.RFentaNixDictionary.Update(setting.ReferenceSetPath);
				var calc = new RFentaNixCalculation(sdta.SetupResult);
				// Both report builders receive the same calculation object, which has already
				// computed everything in its constructor.
				var webBuilder = new WebReportBuilderRFentaNixCalculation(calc);
				webBuilder.BuildReport(sdta);
				var xmlBuilder = new PluginRGas_XMLReport(calc);
				xmlBuilder.BuildReport(sdta);
			}

			// Returns true whenever the assertion passes, whether or not a calculation was done.
			return true;
		}

		public PluginRGas()
		{
			// Names PluginFentaNixSettings, the type StartCalculation casts the setup options to.
			// SetupCalculation passes this Description to the setup dialog.
			Description = new CalculationDescription(
				"Определение состава ПНГ по Р Газпром 5.9",
				"Состав ПНГ по Р Газпром 5.9",
				"FentaNix",
				Resources.FentaNix,
				8,
				1,
				null,
				typeof(PluginFentaNixSettings),
				typeof(PluginFentaNix_SettingsPresenter));
		}
	}
}
