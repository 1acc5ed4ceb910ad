namespace Rennodex.NaturalGas.Calculations.GOST31371P1_2
{
	/// <summary>
	/// Доверительная вероятность
	/// </summary>
    public enum AlphaSize 
    { 
		/// <summary>95%</summary>
		Alpha95,
		/// <summary>99%</summary>
		Alpha99
	};
}
