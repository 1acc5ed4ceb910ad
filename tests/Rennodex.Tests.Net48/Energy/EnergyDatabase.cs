/*
 * Creates a throwaway SQLite database for the Energetic3 connection tests and fills it through
 * EnergyConnection itself. The constructor opens a file, a fresh temporary one unless a path is
 * given, and runs the table definitions and lookup inserts in order; Dispose closes the connection
 * and deletes the file. Limits and Analyse build the row objects the tests pass to
 * EnergyConnection. AddTransformer stores the station and place first and then the equipment that
 * refers to them by key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PlugIn;
using PlugIn.Connections;
using PlugIn.Helpers;

namespace Rennodex.Tests.Net48.Energy
{
    /// <summary>
    /// An Energetic3 database on a temporary file, made through EnergyConnection: the tables the
    /// queries of 084 read, the lookup rows a delivered database holds (factors, subclass "-",
    /// RPN type "-"), then station, place, voltage class and equipment through EnergyConnection's
    /// own methods.
    /// </summary>
    internal sealed class EnergyDatabase : IDisposable
    {
        /// <summary>
        /// The CREATE statements have to come before the INSERTs, which need their tables. The
        /// lookup rows give key 1 to the "-" entries that Limits and AddTransformer point at by
        /// default. Subclass key 2 is the row the upgrade test assigns to its delivered limits.
        /// </summary>
        private static readonly string[] Schema =
        {
            "CREATE TABLE TransformerStation (TransformerStationKey INTEGER PRIMARY KEY, TransformerStation TEXT)",
            "CREATE TABLE TransformerPlace (TransformerPlaceKey INTEGER PRIMARY KEY, TransformerPlace TEXT)",
            "CREATE TABLE Plant (PlantKey INTEGER PRIMARY KEY, Plant TEXT)",
            "CREATE TABLE TransformerCapacity (TransformerCapacityKey INTEGER PRIMARY KEY, TransformerCapacity TEXT)",
            "CREATE TABLE OilType (OilTypeKey INTEGER PRIMARY KEY, OilType TEXT)",
            "CREATE TABLE OilProtectionType (OilProtectionTypeKey INTEGER PRIMARY KEY, OilProtectionType TEXT)",
            "CREATE TABLE TransformerModel (TransformerModelKey INTEGER PRIMARY KEY, TransformerModel TEXT)",
            "CREATE TABLE VoltageClass (VoltageClassKey INTEGER PRIMARY KEY, VoltageClass TEXT, Transformer INTEGER, COCO2Key INTEGER)",
            "CREATE TABLE VoltageSubclass (VoltageSubclassKey INTEGER PRIMARY KEY, VoltageSubclassName TEXT)",
            "CREATE TABLE RpnType (RpnTypeKey INTEGER PRIMARY KEY, RpnType TEXT)",
            "CREATE TABLE SamplingOperator (SamplingOperatorKey INTEGER PRIMARY KEY, SamplingOperator TEXT)",
            "CREATE TABLE SamplingReason (SamplingReasonKey INTEGER PRIMARY KEY, SamplingReason TEXT)",
            "CREATE TABLE AnalysOperator (AnalysOperatorKey INTEGER PRIMARY KEY, AnalysOperator TEXT)",
            "CREATE TABLE OperatorAnalysis (OperatorAnalysisKey INTEGER PRIMARY KEY, OperatorAnalysis TEXT)",
            "CREATE TABLE FactorIncrease (FactorIncreaseKey INTEGER PRIMARY KEY, FactorIncrease TEXT)",
            "CREATE TABLE FactorDecrease (FactorDecreaseKey INTEGER PRIMARY KEY, FactorDecrease TEXT)",
            "CREATE TABLE TransformerPassportTable (TransformerKey INTEGER PRIMARY KEY, TransformerStationKey INTEGER, TransformerPlaceKey INTEGER, ReportName TEXT, " +
            "TransformerName TEXT, PlantKey INTEGER, PlantNum TEXT, CreateDate TEXT, BeginWorkDate TEXT, TransformerModelKey INTEGER, VoltageClassKey INTEGER, " +
            "TransformerCapacityKey INTEGER, OilTypeKey INTEGER, OilProtectionTypeKey INTEGER, NextAnalysDate TEXT, FrequentlyControlled TEXT, KeyDefect INTEGER, " +
            "KeyViewDefect INTEGER, KeyMainGasDefect INTEGER, KeyRelativeSpeedDefect INTEGER, KeyElaboration INTEGER, Volume TEXT, VoltageSubclassKey INTEGER, RpnTypeKey INTEGER)",
            "CREATE TABLE AnalysPassportTable (AnalysPassportTableKey INTEGER PRIMARY KEY, TransformerKey INTEGER, SamplingDate TEXT, SamplingPlace TEXT, " +
            "SamplingOperatorKey INTEGER, SamplingReasonKey INTEGER, ChargeInSampling TEXT, OilTemperatureInSampling TEXT, AnalysDate TEXT, AnalysOperatorKey INTEGER, " +
            "ChromName TEXT, H2 TEXT, CH4 TEXT, C2H2 TEXT, C2H4 TEXT, C2H6 TEXT, CO TEXT, CO2 TEXT, O2 TEXT, N2 TEXT, H2O TEXT, Ионол TEXT, Volume TEXT, CC TEXT, " +
            "DD TEXT, VOil TEXT, VGas TEXT, DOil TEXT, DGas TEXT, DChrom TEXT, Buble INTEGER, FreeGas INTEGER, FactorIncreaseKey INTEGER, FactorDecreaseKey INTEGER, " +
            "IsVerified INTEGER, OperatorAnalysisKey INTEGER)",
            "CREATE TABLE SetupTable (SetupTableKey INTEGER PRIMARY KEY, VoltageClassKey INTEGER, MultipleCO2 INTEGER, Guarantee INTEGER, ECxHy REAL, H2 REAL, CH4 REAL, " +
            "C2H2 REAL, C2H4 REAL, C2H6 REAL, CO REAL, CO2 REAL, MCOPlen REAL, MCOFree REAL, MCO2PlenBefore10 REAL, MCO2FreeBefore10 REAL, MCO2PlenAfter10 REAL, " +
            "MCO2FreeAfter10 REAL, O2 REAL, N2 REAL, H2O REAL, Ионол REAL, Multiple INTEGER, H2PlenBefore5 REAL, H2FreeBefore5 REAL, H2PlenAfter5 REAL, " +
            "H2FreeAfter5 REAL, CH4PlenBefore5 REAL, CH4FreeBefore5 REAL, CH4PlenAfter5 REAL, CH4FreeAfter5 REAL, ECxHyPlenBefore5 REAL, ECxHyFreeBefore5 REAL, " +
            "ECxHyPlenAfter5 REAL, ECxHyFreeAfter5 REAL, C2H2Plen REAL, C2H2Free REAL, C2H4Plen REAL, C2H4Free REAL, C2H6Plen REAL, C2H6Free REAL, VoltageSubclassKey INTEGER)",
            "INSERT INTO FactorIncrease (FactorIncreaseKey, FactorIncrease) VALUES (1, '-')",
            "INSERT INTO FactorDecrease (FactorDecreaseKey, FactorDecrease) VALUES (1, '-')",
            "INSERT INTO VoltageSubclass (VoltageSubclassKey, VoltageSubclassName) VALUES (1, '-')",
            "INSERT INTO VoltageSubclass (VoltageSubclassKey, VoltageSubclassName) VALUES (2, 'Т 110 кВ')",
            "INSERT INTO RpnType (RpnTypeKey, RpnType) VALUES (1, '-')"
        };

        /// <summary>
        /// This is the file Dispose deletes, either the caller's path or the temporary one.
        /// </summary>
        private readonly string _path;

        static EnergyDatabase()
        {
            // The runner loads the assemblies from a shadow copy, where the native SQLite.Interop.dll
            // that System.Data.SQLite imports is missing: put the built one beside it.
            var built = Path.Combine(Path.GetDirectoryName(new Uri(typeof(EnergyDatabase).Assembly.CodeBase).LocalPath), "SQLite.Interop.dll");
            // CodeBase still points at the build folder, while Location gives the folder the
            // runner actually loaded System.Data.SQLite from. The copy is made only when that
            // folder lacks the file, so later runs leave it alone.
            var loaded = Path.Combine(Path.GetDirectoryName(typeof(System.Data.SQLite.SQLiteConnection).Assembly.Location), "SQLite.Interop.dll");
            if (File.Exists(built) && !File.Exists(loaded))
                File.Copy(built, loaded);
        }

        public EnergyDatabase(string path = null)
        {
            // The GUID in the name gives each instance its own file, so tests never share data.
            _path = path ?? Path.Combine(Path.GetTempPath(), "energetic3-" + Guid.NewGuid().ToString("N") + ".db");
            Connection = new EnergyConnection();
            // Open reports failure by returning false. Throwing here stops a test from going on
            // with a connection that has no database behind it.
            if (!Connection.Open(_path, true))
                throw new InvalidOperationException("database not opened");
            // The statements run in list order, so each insert finds its table already created.
            Connection.SerializeWithTransaction(new List<string>(Schema));
        }

        public EnergyConnection Connection { get; private set; }

        public void Dispose()
        {
            // The connection is closed before the delete because the file stays held while it is
            // open.
            Connection.Dispose();
            File.Delete(_path);
        }

        /// <summary>
        /// Limit row of a transformer voltage class (Guarantee 0), as the limit dialog fills it.
        /// </summary>
        public static SetupTable Limits(double h2, double ch4, double c2h2, double c2h4, double c2h6, double co, double co2)
        {
            // ECxHy, O2, N2, H2O and Ionol get fixed values that no test varies. VoltageSubclass 1
            // points at the "-" subclass row.
            return new SetupTable { H2 = h2, Ch4 = ch4, C2H2 = c2h2, C2H4 = c2h4, C2H6 = c2h6, CO = co, Co2 = co2, ECxHy = 0.1, O2 = 1, N2 = 8, H2O = 20, Ionol = 0.1, VoltageSubclass = 1 };
        }

        /// <summary>
        /// Station, place and equipment as the equipment import stores them (station and place given
        /// by key); returns the equipment key.
        /// </summary>
        public int AddTransformer(int key, string station, string place, string name, string voltageClass, string protection, DateTime beginWork, string subclass = "-")
        {
            // The station and place names are added first so their keys can be looked up by name
            // next. The import takes those keys as text in Station and Place.
            Connection.AddNewValueToBase(station, "TransformerStation");
            Connection.AddNewValueToBase(place, "TransformerPlace");
            // beginWork serves as the creation date, the start of work and the next analysis date
            // alike. The CO and CO2 limit test derives the equipment's age from it.
            Connection.AddTransformerFromExternalDb(new List<Transformer>
            {
                new Transformer
                {
                    // The caller's key becomes the equipment key. The same number is returned so
                    // that tests can attach analyses to it.
                    Key = key,
                    Station = Connection.GetIdByName("TransformerStation", "TransformerStation", station, "TransformerStationKey").ToString(),
                    Place = Connection.GetIdByName("TransformerPlace", "TransformerPlace", place, "TransformerPlaceKey").ToString(),
                    TransformerName = name, Plant = "ЗТЗ", PlantNum = "1234", TransformerModel = "ТДН-16000/110", VoltageClass = voltageClass,
                    TransformerCapacity = "16000", OilType = "ГК", OilProtectionType = protection, Color = "Black", Volume = "10",
                    VoltageSubclass = subclass, RpnType = "-", CreateDate = beginWork, BeginWorkDate = beginWork, NextAnalyseDate = beginWork
                }
            });
            return key;
        }

        /// <summary>
        /// An analysis of the gases H2, CH4, C2H2, C2H4, C2H6, CO, CO2 (% vol, written with a point
        /// as the lab enters them).
        /// </summary>
        public static Analyse Analyse(int key, string date, params string[] gases)
        {
            // Every element starts with limit "0" and colour Black. The limits and colours the
            // tests read back are computed by the connection, not carried over from here.
            Func<string, Element> element = value => new Element { MeasuredValue = value, LimitValue = "0", Color = "Black" };
            // gases must hold at least seven values; with fewer, the indexing throws
            // IndexOutOfRangeException. O2, N2, H2O and Ionol are fixed, and the remaining
            // passport text fields are left empty.
            return new Analyse
            {
                Key = key, SamplingDate = date, AnalyseDate = date, SamplingOperator = "Иванов", SamplingReason = "плановый", AnalyseOperator = "-",
                OperatorAnalysis = "Петров", ChargeInSampling = "50", OilTemperature = "40", ChromName = "-", SamplingPlace = "бак",
                H2 = element(gases[0]), CH4 = element(gases[1]), C2H2 = element(gases[2]), C2H4 = element(gases[3]), C2H6 = element(gases[4]),
                CO = element(gases[5]), CO2 = element(gases[6]), O2 = element("0.5"), N2 = element("6"), H2O = element("10"), Ionol = element("0.2"),
                FactorIncrease = "-", FactorDecrease = "-", Volume = "", CC = "", DD = "", VOil = "", VGas = "", DOil = "", DGas = "", DChrom = ""
            };
        }
    }
}
