namespace PlugIn
{
    /// <summary>
    /// Gas ratios of one analysis. For a transformer the pairs are CH4/H2 and C2H4/C2H6; for a
    /// bushing (isTransform false) CH4DivH2 holds H2/CH4 and C2H4DivC2H6 holds C2H6/C2H4, as the
    /// column headers of the plug-ins show. The Doernenburg ratios are always as named. The defect
    /// keys are set by the method that reads the ratios.
    /// </summary>
    public class Attitude
    {
        public Attitude(double h2, double ch4, double c2h2, double c2h4, double c2h6, double co, double co2, bool isTransform)
        {
            C2H2DivC2H4 = c2h2 / c2h4;
            CH4DivH2 = isTransform ? ch4 / h2 : h2 / ch4;
            C2H4DivC2H6 = isTransform ? c2h4 / c2h6 : c2h6 / c2h4;
            CO2DivCO = co2 / co;
            C2H6DivCH4 = c2h6 / ch4;
            CH4DivH2Doernenburg = ch4 / h2;
            C2H2DivC2H4Doernenburg = c2h2 / c2h4;
            C2H2DivCH4Doernenburg = c2h2 / ch4;
            C2H6DivC2H2Doernenburg = c2h6 / c2h2;
        }

        public double C2H2DivC2H4 { get; set; }
        public double CH4DivH2 { get; set; }
        public double C2H4DivC2H6 { get; set; }
        public double CO2DivCO { get; set; }
        public double C2H6DivCH4 { get; set; }
        public double CH4DivH2Doernenburg { get; set; }
        public double C2H2DivC2H4Doernenburg { get; set; }
        public double C2H2DivCH4Doernenburg { get; set; }
        public double C2H6DivC2H2Doernenburg { get; set; }

        /// <summary>
        /// Key of the defect character by the ratios (table Defects).
        /// </summary>
        public int AttitudeDefect { get; set; }
        /// <summary>
        /// Key of the defect kind (table ViewDefects).
        /// </summary>
        public int ViewDefect { get; set; }
        /// <summary>
        /// Key of the refinement by CO2/CO (table ElaborationDefects).
        /// </summary>
        public int ElaborationDefect { get; set; }
    }
}
