/*
 * Describes one component as measured in one analysis. It holds the base concentration, a
 * predefined concentration with a min/max range, an integer function selector with its factors,
 * uncertainty, response and identification method, plus a link to its owning analysis.
 */
namespace Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7
{
	public sealed class AnalyseComponent : BasicComponent
	{
		public double ConcentrationPredefined { get; set; }

		public double ConcentrationMinimum { get; set; }

		public double ConcentrationMaximum { get; set; }

		public int Function { get; set; }

		public double[] FunctionFactors { get; set; }

		public double Uncertainty { get; set; }

		public double Response { get; set; }

		public IdentityMethod Identity { get; set; }

		public Analyse Analyse { get; set; }

		public AnalyseComponent(string name, string group, double concentration,
			double concentrationPredefined, double concentrationMinimum, double concentrationMaximum,
			int function, double[] functionFactors, double uncertainty, double response,
			IdentityMethod identity)
			: base(name, group, concentration)
		{
			this.ConcentrationPredefined = concentrationPredefined;
			this.ConcentrationMinimum = concentrationMinimum;
			this.ConcentrationMaximum = concentrationMaximum;
			this.Function = function;
			this.FunctionFactors = functionFactors;
			this.Uncertainty = uncertainty;
			this.Response = response;
			this.Identity = identity;
		}

		/// <summary>
		/// Passes the same FunctionFactors array to the copy, so both share it. Analyse is left
		/// unset; adding the copy to an AnalyseComponentList assigns it.
		/// </summary>
		public AnalyseComponent Clone()
		{
			return new AnalyseComponent(this.Name, this.Group, this.Concentration,
				this.ConcentrationPredefined, this.ConcentrationMinimum, this.ConcentrationMaximum,
				this.Function, this.FunctionFactors, this.Uncertainty, this.Response,
				this.Identity);
		}

		public override string ToString()
		{
			// Falls back to Group when Name is null or empty.
			if (!string.IsNullOrEmpty(this.Name))
			{
				return this.Name;
			}

			return this.Group;
		}
	}
}
