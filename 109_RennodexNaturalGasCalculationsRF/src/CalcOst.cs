using System.Collections.Generic;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using static Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7.PartsCalc;
using Rennodex.NaturalGas.Plugins.Base;
using Rennodex.IO.ProjectAccess;

namespace Rennodex.NaturalGas.Calculations.RFentaNix
{
	/// <summary>
	/// Утилитный класс для расчёта низших и высших теплот сгорания по ОСТ
	/// </summary>
	public class CalcOst
	{
		/// <summary>
		/// Расчёт для С3+высшие
		/// </summary>
		public OstResult C3 { get; private set; }
		/// <summary>
		/// Расчёт для С5+высшие
		/// </summary>
		public OstResult C5 { get; private set; }

		/// <summary>
		/// Главная функция
		/// </summary>
		/// <param name="settings">Настройки</param>
		/// <param name="checkChroms">Контрольные хроматограммы</param>
		public CalcOst( PluginFentaNixSettings settings, InjectionList checkChroms )
		{	
			// выполняем расчёт по ИСО6976
			var calc31369 = RFentaNix.ExecuteISO6976( settings, checkChroms, true );
			// список компонентов, входящих в состав, которые надо суммировать
			var c3Comps = new List<Component>();
			// A component with three to four carbons lands only in the C3 list, and one with five
			// or more lands in both lists, so the C5 sum is a subset of the C3 sum.
			var c5Comps = new List<Component>();
      
			foreach ( var comp in calc31369.GasParts.Components )
			{
				var refComp = RFentaNix.GetFromDic( comp );
				// смотрим, что надо включить
				if ( RFentaNix.IsOstComponent( refComp ) )
				{
					// The carbon count is read from the reference formula, not from the sample
					// component, so the reference entry decides the group.
					uint count = BaseFunction.GetCountC( refComp.Formula );

					// When a flag is off its list stays empty, and the matching OstResult comes
					// out with IsValid false and NaN values rather than being null.
					if ( settings.DoCalcC3Hi && count >= 3 )
						c3Comps.Add( comp );
					if ( settings.DoCalcC5Hi && count >= 5 )
						c5Comps.Add( comp );
				}
			}
		  
			// считаем результат
			this.C3 = new OstResult( c3Comps, calc31369.GasParts.Components, settings.TemperatureTokenMeasureOst, calc31369.GasProps.CompressFactor );
			// Both results share the one ISO 6976 compressibility factor of the whole gas, not a
			// factor for the group.
			this.C5 = new OstResult( c5Comps, calc31369.GasParts.Components, settings.TemperatureTokenMeasureOst, calc31369.GasProps.CompressFactor );
		}

		/// <summary>
		/// Holds the ideal, real and OST contents of one component group in g/m3, both from molar
		/// fractions and from mass fractions.
		/// </summary>
		public class OstResult
		{
			/// <summary>
			/// Давление, согласно ГОСТ30319.0 34. Подготовкл к расчётам по ГОСТ31369
			/// </summary>
			private const double P = 101325;
			/// <summary>
			/// Газовая постоянная
			/// </summary>
			private const double R = 8.31451;

			/// <summary>
			/// Корректен ли расчёт
			/// </summary>
			public bool IsValid { get; private set; }

			/// <summary>
			/// Атомарная масса в объёмных долях - идеальная
			/// </summary>
			public double AIdealMolar { get; private set; }
			/// <summary>
			/// Атомарная масса в массовых долях - идеальная
			/// </summary>
			public double AIdealMass { get; private set; }
			/// <summary>
			/// Атомарная масса в объёмных долях - реальная
			/// </summary>
			public double ARealMolar { get; private set; }
			/// <summary>
			/// Атомарная масса в массовых долях - реальная
			/// </summary>
			public double ARealMass { get; private set; }
			/// <summary>
			/// Атомарная масса в массовых долях по ОСТ
			/// </summary>
			public double AOstMass { get; private set; }
			/// <summary>
			/// Атомарная масса в объёмных долях по ОСТ
			/// </summary>
			public double AOstMolar { get; private set; }

			/// <summary>
			/// C3 + высшие
			/// </summary>
			public OstResult( List<Component> components, List<Component> allComponents, TemperatureToken temperatureToken, double Z )
			{
				// The same three out-variables are reused for the volume pass and the mass pass,
				// so each value must be copied out before the next call.
				double temp;
				double temp1;
				double temp2;

				// в объёмных долях
				IsValid = CalcRealIdealVolume( components, temperatureToken, Z, out temp, out temp1, out temp2 );
				AIdealMolar = temp1;
				ARealMolar = temp;
				AOstMolar = temp2;

				// в массовых долях
				CalcRealIdealMass( components, allComponents, temperatureToken, Z, out temp, out temp1, out temp2 );
				ARealMass = temp;
				AIdealMass = temp1;
				AOstMass = temp2;
			}

			/// <summary>
			/// Получение плотности
			/// </summary>
			private double GetDensity(RFentaNixComponent refComponent, TemperatureToken temperatureToken)
			{
				// получаем массу
				double mM = refComponent.MolarMass;

				// получаем температуру в кельвинах, заодно проверит, что такая температура существует
				double T = RFentaNix.TemperatureTokenToKelvin(temperatureToken);

				// по формуле на практическом занятии
				return (P * mM) / (R * T * 1000);
			}

			/// <summary>
			/// The OST density is taken only at 20 °C; any other temperature gives NaN, and that
			/// NaN then carries into the sum in CalcRealIdealVolume.
			/// </summary>
			private double GetDensityOst(RFentaNixComponent refComponent, TemperatureToken temperatureToken)
			{
				double dO = double.NaN;
				if (temperatureToken == TemperatureToken.C20)
				{
					dO = refComponent.DensityOst;
				}
				return dO;
			}

			/// <summary>
			///  Расчёт объёмов
			/// </summary>
			private bool CalcRealIdealVolume( List<Component> components, TemperatureToken temperatureToken, double z, out double real, out double ideal, out double ost)
			{
				real = double.NaN;
				ideal = double.NaN;
				ost = double.NaN;

				if ( components.Count == 0 )
					return false;
				// обнуляем
				real = 0;
				ideal = 0;
				ost = 0;

				// внутренние переменные
				RFentaNixComponent refComponent;
				double tm1;
				double dt;

				foreach ( var comp in components )
				{
					refComponent = RFentaNix.GetFromDic( comp );

					tm1 = comp.AmountMolar / 100;
					dt = GetDensity(refComponent, temperatureToken);

					// Mole percent is divided by 100 and density in kg/m3 is scaled by 1000,
					// giving g/m3. For example, 2 % of a gas at 1.83 kg/m3 gives 1000*0.02*1.83 =
					// 36.6.
					ideal += 1000 * tm1 * dt;

					dt = GetDensityOst(refComponent, temperatureToken);

					ost += 1000 * tm1 * dt;
				}

				// рассчитываем реальный 
				real = ideal / z;
				return true;
			}

			/// <summary>
			/// Получение идеального грамм-объёма
			/// </summary>
			private double GetVolume( TemperatureToken temperatureToken, double Z = 1)
			{
				// получаем температуру в кельвинах, заодно проверит, что такая температура существует
				double T = RFentaNix.TemperatureTokenToKelvin( temperatureToken );

				// по формуле на практическом занятии
				return ( Z * R * T * 1000 ) / P;
			}

			/// <summary>
			/// These molar volumes in dm3/mol apply at 0 °C and 20 °C only; any other temperature
			/// gives NaN, and so does the OST mass result.
			/// </summary>
			private double GetVolumeOST(TemperatureToken temperatureToken)
			{
				if (temperatureToken == TemperatureToken.C00)
				{
					return 22.41;
				}
				if (temperatureToken == TemperatureToken.C20)
				{
					return 23.9;
				}
				return double.NaN;
			}

			/// <summary>
			/// Расчёт атомарных масс:
			/// - real - атомарная масса в массовых долях, реальная
			/// - ideal - атомарная масса в массовых долях, идеальная
			/// - ost - атомарная масса в массовых долях по ОСТ
			/// </summary>
			private bool CalcRealIdealMass( List<Component> components, List<Component> allComponents, TemperatureToken temperatureToken, double z, out double real, out double ideal, out double ost )
			{
				real = double.NaN;
				ideal = double.NaN;
				ost = double.NaN;

				// For an empty group the outputs stay NaN, so readers cannot mistake them for a
				// zero content.
				if ( components.Count == 0 )
					return false;

				// считаем xi
				double xi = 0d;
				foreach ( var comp in components )
				{
					xi += comp.AmountMass / 100;
				}

				{
					// считаем grd
					double grd = 0d;
					{
						// внутренние переменные
						RFentaNixComponent refComponent;
						// The molar mass comes from all components of the gas, not just the group:
						// 1/Σ(wi/Mi) with mass fractions wi.
						foreach ( var comp in allComponents )
						{
							refComponent = RFentaNix.GetFromDic( comp );

							double xPrIndex = comp.AmountMass / 100d;
							double mgPrIndex = refComponent.MolarMassOst;

							grd += xPrIndex / mgPrIndex;
						}
					}
					// If all mass fractions are zero the sum is zero and grd becomes infinity,
					// with no exception thrown.
					grd = 1d / grd;

					// With Z passed, this is the real molar volume; with the default Z = 1 on the
					// next line it is the ideal one.
					double invGrd = GetVolume( temperatureToken, z );
					double invGrdIdeal = GetVolume( temperatureToken );
					double invGrdOst = GetVolumeOST(temperatureToken);

					{
						// реальная плотность
						double yrd = grd / invGrd;

						// Gas density in g/dm3 times 1000 gives g/m3, then times the group's mass
						// fraction xi. For example, 0.8 g/dm3 * 1000 * 0.05 = 40 g/m3.
						var mr = 1000 * yrd * xi;
						var mi = 1000 * grd / invGrdIdeal * xi;
						var mo = 1000 * grd / invGrdOst * xi;


						// рассчитываем реальные и идеальные массы  
						real = mr;
						ideal = mi;
						ost = mo;
					} 
				}

				return true;
			}
		}
	}
}
