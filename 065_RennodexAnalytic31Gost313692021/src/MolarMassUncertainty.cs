using Rennodex.Analytic31.Combine.Base;
using Rennodex.Chromatogram.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rennodex.Analytic31.Gost31369_2021
{
	/// <summary>
	/// Вычисление молярной массы
	/// </summary>
	public class MolarMassUncertainty
	{
		/// <summary>
		/// Молекулярная формула компонента
		/// </summary>
		public ChemFormulaInfo Formula { get; set; }
		/// <summary>
		/// Молярная масса и неопределённость
		/// </summary>
		public DeltaValue MolarMass { get; set; }
		public double ConcUncert2 { get; set; }
		/// <summary>
		/// Количество атомов C
		/// </summary>
		public double A { get; set; }
		/// <summary>
		/// Количество атомов H
		/// </summary>
		public double B { get; set; }
		/// <summary>
		/// Количество атомов N
		/// </summary>
		public double C { get; set; }
		/// <summary>
		/// Количество атомов O
		/// </summary>
		public double D { get; set; }
		/// <summary>
		/// Количество атомов S
		/// </summary>
		public double E { get; set; }
		/// <summary>
		/// Количество атомов He
		/// </summary>
		public double F { get; set; }
		/// <summary>
		/// Количество атомов Ne
		/// </summary>
		public double G { get; set; }
		/// <summary>
		/// Количество атомов Ar
		/// </summary>
		public double H { get; set; }
		/// <summary>
		/// Неопределённость A
		/// </summary>
		public double Ua { get; set; }
		/// <summary>
		/// Неопределённость B
		/// </summary>
		public double Ub { get; set; }
		/// <summary>
		/// Неопределённость C
		/// </summary>
		public double Uc { get; set; }
		/// <summary>
		/// Неопределённость D
		/// </summary>
		public double Ud { get; set; }
		/// <summary>
		/// Неопределённость E
		/// </summary>
		public double Ue { get; set; }
		/// <summary>
		/// Неопределённость F
		/// </summary>
		public double Uf { get; set; }
		/// <summary>
		/// Неопределённость G
		/// </summary>
		public double Ug { get; set; }
		/// <summary>
		/// Неопределённость H
		/// </summary>
		public double Uh { get; set; }
		/// <summary>
		/// Assigned nowhere in this class.
		/// </summary>
		public double R { get; set; }

		/// <summary>
		/// Произвольный пик из хроматограммы
		/// </summary>
		/// <param name="peak">Пик хроматограммы</param>
		/// <param name="id">Идентификатор пика</param>
		/// <param name="atoms">Атомы таблицы Менделеева</param>
		public MolarMassUncertainty(PeakWrapper peak, string id, IEnumerable<KeyValuePair<string, DeltaValue>> atoms)
		{
			// Atom counts come from this formula even when the peak supplies its own molar mass.
			this.Formula = new ChemFormulaInfo(peak.Formula(id));
			// NaN is the fallback that marks a peak without a stored molar mass.
			double _molarMass = peak.MolarMass(id, double.NaN);
			if (double.IsNaN(_molarMass))
				_molarMass = this.Formula.MolarMass;

			CalcCoefficients(atoms);
			// Per-atom uncertainties are combined in quadrature, weighted by atom count: 4 H at
			// 0.00007 and 1 C at 0.0008 give sqrt(0.0008² + 0.00028²) ≈ 0.00085.
			var _molarMassDelta = Math.Pow(A * Ua, 2) + Math.Pow(B * Ub, 2) + Math.Pow(C * Uc, 2) + Math.Pow(D * Ud, 2) + Math.Pow(E * Ue, 2) + Math.Pow(F * Uf, 2) + Math.Pow(G * Ug, 2) + Math.Pow(H * Uh, 2);
			double molarMassDelta = Math.Sqrt(_molarMassDelta);
			this.MolarMass = new DeltaValue { Value = _molarMass, Delta = molarMassDelta };
		}

		/// <summary>
		/// Неизвестный компонент
		/// </summary>
		/// <param name="atoms">Атомы таблицы Менделеева</param>
		/// <param name="molarMassU">Молярная масса неизвестного компонента с неопределённостью</param>
		public MolarMassUncertainty(IEnumerable<KeyValuePair<string, DeltaValue>> atoms, double molarMassU)
		{
			// A fixed composite formula stands for the unknown component; only its molar mass
			// value and atom counts are used, the uncertainty comes from molarMassU.
			const string _formula = "N2O2ArCO2NeHeCH4KrH2N2OCOXe";
			this.Formula = new ChemFormulaInfo(_formula);
			CalcCoefficients(atoms);
			this.MolarMass = new DeltaValue { Value = this.Formula.MolarMass, Delta = molarMassU };
		}

		/// <summary>
		/// Must run after Formula is set, since the counts are read from it.
		/// </summary>
		private void CalcCoefficients(IEnumerable<KeyValuePair<string, DeltaValue>> atoms)
		{
			this.A = this.Formula.AtomCount("C");
			this.B = this.Formula.AtomCount("H");
			this.C = this.Formula.AtomCount("N");
			this.D = this.Formula.AtomCount("O");
			this.E = this.Formula.AtomCount("S");
			this.F = this.Formula.AtomCount("He");
			this.G = this.Formula.AtomCount("Ne");
			this.H = this.Formula.AtomCount("Ar");
			// An element absent from atoms gives a default pair, so its delta is read from a
			// default DeltaValue; if DeltaValue is a class this throws.
			this.Ua = atoms.FirstOrDefault(i => i.Key == "C").Value.Delta;
			this.Ub = atoms.FirstOrDefault(i => i.Key == "H").Value.Delta;
			this.Uc = atoms.FirstOrDefault(i => i.Key == "N").Value.Delta;
			this.Ud = atoms.FirstOrDefault(i => i.Key == "O").Value.Delta;
			this.Ue = atoms.FirstOrDefault(i => i.Key == "S").Value.Delta;
			this.Uf = atoms.FirstOrDefault(i => i.Key == "He").Value.Delta;
			this.Ug = atoms.FirstOrDefault(i => i.Key == "Ne").Value.Delta;
			this.Uh = atoms.FirstOrDefault(i => i.Key == "Ar").Value.Delta;
		}
	}
}
