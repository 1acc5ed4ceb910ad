/*
 * Builds a reference table and a criteria table in memory and saves both to one file with
 * KritTable.Save. Each component row is unpacked by position. Its compressibility factor at 0, 15
 * and 20 °C is one minus the square of the summation factor, and the heats of combustion at those
 * temperatures come from the 25 °C value through Superior and Inferior. Each criterion becomes a
 * named item whose values hold the 95 % and 99 % critical values for each n.
 */
using System.Collections.Generic;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7.Source;

namespace Rennodex.NaturalGas.Example
{
    /// <summary>
    /// Writes a reference-data file (.igc) the algorithms load through CalculationOptions.ReferenceSetPath:
    /// component data of GOST 31369 / ISO 6976 for the components the example injections hold, and
    /// the critical values of the Grubbs and Student criteria (ISO 5725-2).
    /// </summary>
    public static class ReferenceData
    {
        // name, M g/mol, summation factor at 0/15/20 °C, superior heat of combustion at 25 °C kJ/mol, mol of water formed, formula (alias)
        private static readonly object[][] components =
        {
            new object[] { "Метан", 16.043, 0.0490, 0.0447, 0.0436, 890.58, 2, "CH4" },
            new object[] { "Этан", 30.070, 0.1000, 0.0922, 0.0894, 1560.69, 3, "C2H6" },
            new object[] { "Пропан", 44.097, 0.1453, 0.1338, 0.1288, 2219.17, 4, "C3H8" },
            new object[] { "изо-Бутан", 58.123, 0.2049, 0.1871, 0.1789, 2868.20, 5, "i-C4H10" },
            new object[] { "н-Бутан", 58.123, 0.2142, 0.1991, 0.1919, 2877.40, 5, "C4H10" },
            new object[] { "изо-Пентан", 72.150, 0.2510, 0.2345, 0.2280, 3528.83, 6, "i-C5H12" },
            new object[] { "н-Пентан", 72.150, 0.2711, 0.2516, 0.2437, 3535.77, 6, "C5H12" },
            new object[] { "нео-Пентан", 72.150, 0.2062, 0.2000, 0.1960, 3514.61, 6, "neo-C5H12" },
            new object[] { "Гексаны", 86.177, 0.3512, 0.3243, 0.3137, 4194.95, 7, "C6H14" },
            new object[] { "C6+", 86.177, 0.3512, 0.3243, 0.3137, 4194.95, 7, null },
            new object[] { "Гептаны", 100.204, 0.4318, 0.3962, 0.3836, 4853.43, 8, "C7H16" },
            new object[] { "Октаны", 114.231, 0.5235, 0.4782, 0.4625, 5511.80, 9, "C8H18" },
            new object[] { "Бензол", 78.114, 0.2996, 0.2793, 0.2706, 3301.43, 3, "C6H6" },
            new object[] { "Толуол", 92.141, 0.4000, 0.3707, 0.3601, 3947.89, 4, "C7H8" },
            new object[] { "Водород", 2.0159, 0.0, 0.0, 0.0, 285.83, 1, "H2" },
            new object[] { "Сероводород", 34.082, 0.1020, 0.1000, 0.0980, 562.01, 1, "H2S" },
            new object[] { "Гелий", 4.0026, 0.0, 0.0, 0.0, 0.0, 0, "He" },
            new object[] { "Аргон", 39.948, 0.0283, 0.0265, 0.0245, 0.0, 0, "Ar" },
            new object[] { "Азот", 28.0135, 0.0173, 0.0170, 0.0148, 0.0, 0, "N2" },
            new object[] { "Кислород", 31.9988, 0.0265, 0.0245, 0.0224, 0.0, 0, "O2" },
            new object[] { "Диоксид углерода", 44.010, 0.0819, 0.0752, 0.0728, 0.0, 0, "CO2" },
            new object[] { "Воздух", 28.9626, 0.0243, 0.0205, 0.0192, 0.0, 0, null },
        };

        // Heat of combustion at t °C from its 25 °C value (about 0.01 % per kelvin), inferior one less
        // the condensation heat of the water formed (44.01 kJ/mol at 25 °C).
        private static double Superior(double hs25, double t) { return hs25 * (1 + 1.05e-4 * (25 - t)); }
        /// <summary>
        /// Per mole of water, the subtracted heat grows by 0.0435 kJ per kelvin below 25 °C. At 0
        /// °C it is 44.01 + 0.0435·25 = 45.0975, so methane (2 mol of water) gets 890.58·1.002625 ≈
        /// 892.92 superior and 892.92 − 90.195 ≈ 802.72 inferior kJ/mol.
        /// </summary>
        private static double Inferior(double hs25, int water, double t) { return Superior(hs25, t) - water * (44.01 + 0.0435 * (25 - t)); }

        // criterion name, then rows of n, 95 %, 99 %
        private static readonly KeyValuePair<string, double[][]>[] criteria =
        {
            Crit("Граббса 1", new[] { 3, 1.155, 1.155 }, new[] { 4, 1.481, 1.496 }, new[] { 5, 1.715, 1.764 }, new[] { 6, 1.887, 1.973 }, new[] { 8, 2.126, 2.274 }, new[] { 10, 2.290, 2.482 }, new[] { 20, 2.709, 3.001 }),
            Crit("Граббса 2 (1 высокий и 1 низкий)", new[] { 4, 0.0002, 0.0000 }, new[] { 5, 0.0090, 0.0018 }, new[] { 6, 0.0349, 0.0116 }, new[] { 8, 0.1101, 0.0563 }, new[] { 10, 0.1864, 0.1150 }, new[] { 20, 0.4401, 0.3608 }),
            Crit("Стьюдента", new[] { 2, 12.706, 63.657 }, new[] { 3, 4.303, 9.925 }, new[] { 4, 3.182, 5.841 }, new[] { 5, 2.776, 4.604 }, new[] { 6, 2.571, 4.032 }, new[] { 10, 2.262, 3.250 }, new[] { 20, 2.093, 2.861 }),
        };

        /// <summary>
        /// Wraps a name and its rows so the criteria array can be written inline.
        /// </summary>
        private static KeyValuePair<string, double[][]> Crit(string name, params double[][] rows)
        {
            return new KeyValuePair<string, double[][]>(name, rows);
        }

        /// <summary>
        /// Fills both tables from the arrays above and saves them together to path.
        /// </summary>
        public static void Write(string path)
        {
            var table = new ReferenceTable();
            foreach (var c in components)
            {
                // Positions follow the layout comment on the components array: 2–4 are the
                // summation factors, 5 the 25 °C superior heat and 6 the water count. An entry of
                // another boxed type in those slots makes the cast throw.
                double s0 = (double)c[2], s15 = (double)c[3], s20 = (double)c[4], hs = (double)c[5];
                int w = (int)c[6];
                // Compressibility is 1 − s², so methane at 15 °C gives 1 − 0.0447² ≈ 0.99800, and
                // components with s = 0, such as hydrogen and helium, get exactly 1.
                var item = new ReferenceTableItem
                {
                    Name = (string)c[0],
                    MolarMass = (double)c[1],
                    CompressFactor00 = 1 - s0 * s0, SummationFactor00 = s0, QMolarSuperior00 = Superior(hs, 0), QMolarInferior00 = Inferior(hs, w, 0),
                    CompressFactor15 = 1 - s15 * s15, SummationFactor15 = s15, QMolarSuperior15 = Superior(hs, 15), QMolarInferior15 = Inferior(hs, w, 15),
                    CompressFactor20 = 1 - s20 * s20, SummationFactor20 = s20, QMolarSuperior20 = Superior(hs, 20), QMolarInferior20 = Inferior(hs, w, 20),
                    QMolarSuperior25 = hs, QMolarInferior25 = Inferior(hs, w, 25),
                };
                // Rows with a null formula (C6+ and air) get no alias. ComponentDictionary.Load
                // takes the first alias shaped like a chemical formula as the component's formula.
                if (c[7] != null) item.Aliases.Add((string)c[7]);
                table.Add(item);
            }
            var krit = new KritTable();
            foreach (var c in criteria)
            {
                // Values is created here because the item is filled row by row below.
                var item = new KritTableItem { Name = c.Key, Values = new List<MeasureValue>() };
                foreach (var row in c.Value)
                    item.Values.Add(new MeasureValue((uint)row[0], row[1], row[2], 3, 3));
                krit.Add(item);
            }
            // Both tables go into the single file whose component part ComponentDictionary.Load
            // reads back through ReferenceTable.Load.
            KritTable.Save(table, krit, path);
        }
    }
}
