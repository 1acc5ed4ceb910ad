/*
 * Runs EnergyConnection against a temporary database supplied by EnergyDatabase. The tests store
 * equipment and analyses and read them back, check that an edit replaces an analysis and that
 * analyses are ordered by date, and trace the out-of-norm verdict against the limits of one
 * voltage class. The CO and CO2 limits that depend on oil protection and age are covered as well.
 * Each test opens its own database in a using block, so its file is removed even when an assertion
 * fails. The last test also runs the schema upgrade against a delivered database placed in the
 * working directory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PlugIn;
using PlugIn.Helpers;
using SysavanPlugin.Helpers;
using Xunit;

namespace Rennodex.Tests.Net48.Energy
{
    /// <summary>
    /// 084's EnergyConnection on a database file: what Energetic3 does once its licence check has
    /// passed (the tests start there; the check itself refuses here).
    /// </summary>
    public class EnergyConnectionTests
    {
        private const string VoltageClass = "Т 110 кВ";
        /// <summary>
        /// The two oil protection types are stored as text on the equipment. When MultipleCo2 is
        /// set, they choose which pair of CO and CO2 limits applies.
        /// </summary>
        private const string Sealed = "пленочная защита";
        private const string Open = "открытый расширитель";

        /// <summary>
        /// The limits are H2 0.01, CH4 0.01, C2H2 0.001, C2H4 0.01, C2H6 0.005, CO 0.05 and CO2
        /// 0.6. Every colour and defect assertion below is judged against these values unless a
        /// test saves its own.
        /// </summary>
        private static EnergyDatabase Database()
        {
            var db = new EnergyDatabase();
            db.Connection.SaveVoltageClass(VoltageClass,
                new List<SetupTable> { EnergyDatabase.Limits(0.01, 0.01, 0.001, 0.01, 0.005, 0.05, 0.6) }, true);
            return db;
        }

        [Fact]
        public void StoredEquipmentAndAnalysesAreReadBackWithTheirLimits()
        {
            using (var db = Database())
            {
                var key = db.AddTransformer(1, "ПС Северная", "Т-1", "АТ-1", VoltageClass, Sealed, new DateTime(2020, 5, 1));
                db.Connection.InsertAnalyseToBase(new List<Analyse>
                {
                    EnergyDatabase.Analyse(1, "01.02.2024 10:00:00", "0.002", "0.003", "0.0001", "0.004", "0.001", "0.02", "0.3"),
                    EnergyDatabase.Analyse(2, "01.05.2024 10:00:00", "0.004", "0.005", "0.0001", "0.006", "0.002", "0.03", "0.4")
                }, key);

                var transformer = db.Connection.GetTransformersByPlaceId(1).Single();
                Assert.Equal("АТ-1", transformer.TransformerName);
                Assert.Equal("ПС Северная", transformer.Station);
                Assert.Equal(VoltageClass, transformer.VoltageClass);
                Assert.Equal(DeviceType.Transformer, transformer.DeviceType);
                Assert.Equal(2, transformer.AnalysCount);

                var analyses = db.Connection.GetAllAnalyses(transformer);
                // Values entered with a decimal point come back with a comma, so the connection
                // reformats them on reading. The limit comes back the same way, which is why the
                // comma is replaced before parsing with the invariant culture.
                Assert.Equal(new[] { "0,002", "0,004" }, analyses.Select(a => a.H2.MeasuredValue));
                Assert.Equal(0.01, double.Parse(analyses[0].H2.LimitValue.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        [Fact]
        public void AnalysesAreListedByDate()
        {
            using (var db = Database())
            {
                var key = db.AddTransformer(1, "ПС Северная", "Т-1", "АТ-1", VoltageClass, Sealed, new DateTime(2020, 5, 1));
                db.Connection.InsertAnalyseToBase(new List<Analyse>
                {
                    EnergyDatabase.Analyse(1, "15.01.2024 10:00:00", "0.002", "0.003", "0.0001", "0.004", "0.001", "0.02", "0.3"),
                    EnergyDatabase.Analyse(2, "02.03.2024 10:00:00", "0.004", "0.005", "0.0001", "0.006", "0.002", "0.03", "0.4")
                }, key);

                var analyses = db.Connection.GetAllAnalyses(db.Connection.GetTransformersByPlaceId(1).Single());
                // The first analysis has the larger day number but the earlier month. A plain text
                // sort of these day-first strings would therefore list key 2 first, so the
                // expected order 1, 2 shows the list follows the parsed sampling date.
                Assert.Equal(new[] { 1, 2 }, analyses.Select(a => a.Key));
            }
        }

        [Fact]
        public void AnEditedAnalysisIsStoredLikeANewOne()
        {
            using (var db = Database())
            {
                var key = db.AddTransformer(1, "ПС Северная", "Т-1", "АТ-1", VoltageClass, Sealed, new DateTime(2020, 5, 1));
                db.Connection.InsertAnalyseToBase(new List<Analyse>
                {
                    EnergyDatabase.Analyse(1, "01.02.2024 10:00:00", "0.002", "0.003", "0.0001", "0.004", "0.001", "0.02", "0.3")
                }, key);

                // This has the same key and date as the stored analysis, with CH4 raised from
                // 0.003 to 0.004. The read-back finds a single analysis, so the edit replaced the
                // stored one instead of adding a second.
                db.Connection.UpdateAnalyseInBase(EnergyDatabase.Analyse(1, "01.02.2024 10:00:00", "0.002", "0.004", "0.0001", "0.004", "0.001", "0.02", "0.3"), key);

                Assert.Equal("0,004", db.Connection.GetAllAnalyses(db.Connection.GetTransformersByPlaceId(1).Single()).Single().CH4.MeasuredValue);
                // ECxHy here is the hydrocarbon sum of the edited analysis: CH4 0.004 + C2H2
                // 0.0001 + C2H4 0.004 + C2H6 0.001 = 0.0091. The total is therefore recomputed
                // from the edited values.
                Assert.Equal(0.0091, db.Connection.GetTransformerFromPlace(1).Single().ECxHy, 10);
            }
        }

        [Fact]
        public void EquipmentOfANewVoltageSubclassIsStored()
        {
            using (var db = Database())
            {
                // The subclass name is not among the lookup rows, which hold only keys 1 and 2.
                // The equipment must still be stored and read back.
                db.AddTransformer(1, "ПС Северная", "Т-1", "АТ-1", VoltageClass, Sealed, new DateTime(2020, 5, 1), "Т 35 кВ");

                Assert.Equal("АТ-1", db.Connection.GetTransformersByPlaceId(1).Single().TransformerName);
            }
        }

        [Fact]
        public void OnlyEquipmentWhoseLastAnalysisExceedsALimitIsOutOfNorm()
        {
            using (var db = Database())
            {
                // Both units are stored under the same place, and GetTransformerFromPlace(1)
                // returns them together.
                var over = db.AddTransformer(1, "ПС Северная", "Т-1", "АТ-1", VoltageClass, Sealed, new DateTime(2020, 5, 1));
                var norm = db.AddTransformer(2, "ПС Северная", "Т-1", "АТ-2", VoltageClass, Sealed, new DateTime(2020, 5, 1));
                // АТ-1 was within norm and its last analysis is over the C2H2 limit; АТ-2 the reverse.
                db.Connection.InsertAnalyseToBase(new List<Analyse>
                {
                    EnergyDatabase.Analyse(1, "01.02.2024 10:00:00", "0.002", "0.003", "0.0001", "0.004", "0.001", "0.02", "0.3"),
                    EnergyDatabase.Analyse(2, "01.05.2024 10:00:00", "0.002", "0.003", "0.0015", "0.004", "0.001", "0.02", "0.3")
                }, over);
                db.Connection.InsertAnalyseToBase(new List<Analyse>
                {
                    EnergyDatabase.Analyse(3, "01.02.2024 10:00:00", "0.02", "0.003", "0.0001", "0.004", "0.001", "0.02", "0.3"),
                    EnergyDatabase.Analyse(4, "01.05.2024 10:00:00", "0.002", "0.003", "0.0001", "0.004", "0.001", "0.02", "0.3")
                }, norm);

                var transformers = db.Connection.GetTransformerFromPlace(1);

                var defective = transformers.Single(t => t.Key == over);
                Assert.True(defective.IsDefective);
                Assert.Equal(2, defective.LastAnalyse.Key);
                // Only the last analysis decides the verdict. Its C2H2 of 0.0015 is over the 0.001
                // limit and turns red, while its H2 of 0.002 stays under 0.01. The other unit's
                // earlier H2 of 0.02 was over its limit, but its last analysis is not, so it stays
                // in norm.
                Assert.Equal("Red", defective.LastAnalyse.C2H2.Color);
                Assert.Equal("Black", defective.LastAnalyse.H2.Color);
                // 0.003 + 0.0015 + 0.004 + 0.001 = 0.0095, the hydrocarbon sum of the last
                // analysis.
                Assert.Equal(0.0095, defective.ECxHy, 10);
                Assert.False(transformers.Single(t => t.Key == norm).IsDefective);
            }
        }

        [Fact]
        public void CarbonOxideLimitsFollowOilProtectionAndAge()
        {
            using (var db = new EnergyDatabase())
            {
                var limits = EnergyDatabase.Limits(0.01, 0.01, 0.001, 0.01, 0.005, 0.05, 0.6);
                // With MultipleCo2 set, the single CO and CO2 limits are replaced by pairs chosen
                // by protection type and by whether the unit is under or over ten years old; the
                // next two lines set those pairs.
                limits.MultipleCo2 = true;
                limits.MCoFree = 0.06; limits.MCoPlen = 0.05;
                limits.MCo2FreeBefore10 = 0.4; limits.MCo2FreeAfter10 = 0.8; limits.MCo2PlenBefore10 = 0.5; limits.MCo2PlenAfter10 = 0.7;
                db.Connection.SaveVoltageClass(VoltageClass, new List<SetupTable> { limits }, true);
                // Begin dates are counted back from the current year, so the ages stay 12 and 3
                // whenever the test runs. The analyses then go to keys 1 and 2, the keys
                // AddTransformer returned.
                db.AddTransformer(1, "ПС Северная", "Т-1", "АТ-1", VoltageClass, Open, new DateTime(DateTime.Now.Year - 12, 1, 1));
                db.AddTransformer(2, "ПС Северная", "Т-1", "АТ-2", VoltageClass, Sealed, new DateTime(DateTime.Now.Year - 3, 1, 1));
                // Both analyses carry CO 0.055 and CO2 0.75, which lie between the two units'
                // limits.
                db.Connection.InsertAnalyseToBase(new List<Analyse> { EnergyDatabase.Analyse(1, "01.02.2024 10:00:00", "0.002", "0.003", "0.0001", "0.004", "0.001", "0.055", "0.75") }, 1);
                db.Connection.InsertAnalyseToBase(new List<Analyse> { EnergyDatabase.Analyse(2, "01.02.2024 10:00:00", "0.002", "0.003", "0.0001", "0.004", "0.001", "0.055", "0.75") }, 2);

                var transformers = db.Connection.GetTransformerFromPlace(1);

                // Open conservator, 12 years: CO 0.06 and CO2 0.8 are not exceeded.
                var old = transformers.Single(t => t.Key == 1);
                // The CO2 limit shown on the analysis is the age-and-protection value 0.8, not the
                // class's plain 0.6.
                Assert.Equal("0,8", old.LastAnalyse.CO2.LimitValue);
                Assert.False(old.IsDefective);
                // Sealed, 3 years: CO 0.05 and CO2 0.5 are.
                var young = transformers.Single(t => t.Key == 2);
                Assert.Equal("Red", young.LastAnalyse.CO.Color);
                Assert.Equal("Red", young.LastAnalyse.CO2.Color);
                Assert.True(young.IsDefective);
            }
        }

        [Fact]
        public void SubclassLimitsAreCopiedOnAStartAfterOneWithoutTheDeliveredDatabase()
        {
            // A runner thread may carry an ambient transaction that another test left; both databases would
            // enlist in it, and the delivered one would stay locked by its own writes.
            using (new System.Transactions.TransactionScope(System.Transactions.TransactionScopeOption.Suppress))
            using (var db = Database())
            {
                // Dropping the column returns the database to the older layout. The first upgrade
                // then runs while no delivered database exists in the working directory.
                db.Connection.NonExecuteQuery("ALTER TABLE SetupTable DROP COLUMN VoltageSubclassKey");
                new DatabaseModificator(db.Connection).DatabaseTablesModificator();
                // The delivered database beside the program, where the upgrade looks for it.
                using (var delivered = new EnergyDatabase(Environment.CurrentDirectory + "\\temp_with_data.db"))
                {
                    delivered.Connection.SaveVoltageClass(VoltageClass, new List<SetupTable> { EnergyDatabase.Limits(0.01, 0.01, 0.001, 0.01, 0.005, 0.05, 0.6) }, true);
                    // This marks the delivered limit row with values the test database lacks,
                    // Guarantee 5 and subclass key 2. The count below can only succeed if the
                    // second upgrade copied that row across.
                    delivered.Connection.NonExecuteQuery("UPDATE SetupTable SET Guarantee=5, VoltageSubclassKey=2");
                    // The second upgrade runs while the delivered file is present. Leaving the
                    // inner using disposes that database, which also deletes its file from the
                    // working directory.
                    new DatabaseModificator(db.Connection).DatabaseTablesModificator();
                }

                // Exactly one row of the test database must carry the marked values.
                Assert.Equal(1, Convert.ToInt32(db.Connection.ExecuteScalar("SELECT COUNT(*) FROM SetupTable WHERE Guarantee=5 AND VoltageSubclassKey=2")));
            }
        }
    }
}
