using System;
using System.Collections.ObjectModel;
using System.Linq;
using PlugIn;
using PlugIn.Helpers;

namespace StoRenrilorPlugIn
{
    /// <summary>
    /// The calculation after STO 34.01-23-003-2019: the RD method's rows, rates and ratios, with
    /// the limits taken from the voltage subclass row of the standard (SetupTable rows with
    /// Guarantee above 4, named after the subclass). With the row's Multiple flag the H2, CH4,
    /// C2H2, C2H4 and C2H6 limits depend on the oil protection (Free = open conservator, Plen =
    /// sealed) and, for H2 and CH4, on more or less than 5 years in service; with MultipleCo2 the
    /// CO and CO2 limits depend on the protection and, for CO2, on 10 years in service.
    /// </summary>
    public class Calculation : CalculationPlugIn.Calculation
    {
        private const string OpenConservator = "открытый расширитель";

        public Calculation(bool recommendedOneAndHalf, int accuracy, bool showNotUsed)
            : base(recommendedOneAndHalf, accuracy, showNotUsed, false)
        {
        }

        protected override double Limit(string name, Transformer transformer, Analyse analyse, ObservableCollection<SetupTable> setupTables)
        {
            var row = setupTables.LastOrDefault(table => table.Guarantee > 4 && table.Name.Equals(transformer.VoltageSubclass));
            if (row == null)
                return base.Limit(name, transformer, analyse, setupTables);

            var free = transformer.OilProtectionType.Equals(OpenConservator);
            var years = DateTime.Now.Year - transformer.BeginWorkDate.Year;
            switch (name)
            {
                case "H2": return !row.Multiple ? row.H2 : years < 5 ? (free ? row.H2FreeBefore5 : row.H2PlenBefore5) : (free ? row.H2FreeAfter5 : row.H2PlenAfter5);
                case "CH4": return !row.Multiple ? row.Ch4 : years < 5 ? (free ? row.CH4FreeBefore5 : row.CH4PlenBefore5) : (free ? row.CH4FreeAfter5 : row.CH4PlenAfter5);
                case "C2H2": return !row.Multiple ? row.C2H2 : free ? row.C2H2Free : row.C2H2Plen;
                case "C2H4": return !row.Multiple ? row.C2H4 : free ? row.C2H4Free : row.C2H4Plen;
                case "C2H6": return !row.Multiple ? row.C2H6 : free ? row.C2H6Free : row.C2H6Plen;
                case "CO": return !row.MultipleCo2 ? row.CO : free ? row.MCoFree : row.MCoPlen;
                case "CO2": return !row.MultipleCo2 ? row.Co2 : years > 10 ? (free ? row.MCo2FreeAfter10 : row.MCo2PlenAfter10) : (free ? row.MCo2FreeBefore10 : row.MCo2PlenBefore10);
                case "O2": return row.O2;
                case "N2": return row.N2;
                case "H2O": return row.H2O;
                default: return row.Ionol;
            }
        }
    }
}
