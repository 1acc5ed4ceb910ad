/*
 * Copies the contents of an Access database into an existing SQLite database, table by table, and
 * fills two observable collections with the stations and places it copies. Connect opens the
 * Access file named by FileName and then the SQLite file, given by dbPath or read from the
 * registry. It clears the collections and runs Convert. Convert loads each source table whole and
 * turns every row into an INSERT statement built as text, or for some key-1 rows an UPDATE. It
 * runs the rows of each table in their own transaction, in a fixed order ending with stations and
 * their places. Whatever the outcome, Convert closes both connections and sets them to null;
 * errors are logged and returned as false, and a message box appears only when a connection cannot
 * be made.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.Windows;
using PlugIn.Connections;
using PlugIn.Helpers;
using SysavanPlugin.Properties;

namespace SysavanPlugin.AccessConverter
{
    /// <summary>
    /// Holds the Access connection, the SQLite connection and the collections that Convert fills;
    /// derives from BasePropertyChanged so that changes to FileName can be observed.
    /// </summary>
    public class AccessToSqliteConverter : BasePropertyChanged
    {
        /// <summary>
        /// SQLite target connection; assigned by ConnectLiteDb, used by every table block in
        /// Convert, and closed, disposed and set to null in Convert's finally block.
        /// </summary>
        SQLiteConnection _liteConnection;
        readonly IFormatProvider _culture = new CultureInfo("ru-RU", true);
        /// <summary>
        /// Backing field for FileName, the Access database path that Connect passes to
        /// AccessConnection.Open.
        /// </summary>
        string _fileName;

        /// <summary>
        /// Creates the Access connection object and two empty collections; no database is opened
        /// until Connect runs.
        /// </summary>
        public AccessToSqliteConverter()
        {
            AccessConnection = new AccessConnection();
            TransformerStations = new ObservableCollection<TransformerStation>();
            TransformerPlaces = new ObservableCollection<TransformerPlace>();
        }
        /// <summary>
        /// Private setter; Convert sets this to null after closing it, so it is null after any call
        /// that reached Convert.
        /// </summary>
        public AccessConnection AccessConnection { get; private set; }
        /// <summary>
        /// Path of the source Access file; it must be set before calling Connect with oldExists
        /// true, because Connect hands it straight to AccessConnection.Open.
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
                // Raises the change notification with the property name so that anything bound to
                // FileName sees the new path.
                OnPropertyChanged("FileName");
            }
        }
        /// <summary>
        /// Stations copied by Convert, in source row order; this is a public field, so assigning a
        /// new collection raises no notification, while Add and Clear on it do.
        /// </summary>
        public ObservableCollection<TransformerStation> TransformerStations;
        /// <summary>
        /// Places copied by Convert, holding each PlaceKey at most once across all stations;
        /// emptied before each conversion by ClearCollections.
        /// </summary>
        public ObservableCollection<TransformerPlace> TransformerPlaces;
        /// <summary>
        /// Метод подключения осуществляет подключение к базе данных указанной в пути
        /// и записывает в нее информацию из предыдущей базы данных.
        /// </summary>
        /// <param name="oldExists">Параметр обознчает наличие базы данных SqLite (передаем в програму как аргумент если из вне).</param>
        /// <param name="dbPath">Параметр для передачи пути к базе данных смежной с этой прогамой (передаем в програму как аргумент если из вне).</param>
        /// <returns>Метод возвращает результат успешно/нет.</returns>
        public bool Connect(bool oldExists, string dbPath)
        {
            // With oldExists false nothing is opened, no message is shown and the result is false.
            if (oldExists)
            {
                // Both connections must open before anything is cleared; if the Access open fails,
                // ConnectLiteDb is not attempted.
                if (AccessConnection.Open(FileName))
                {
                    if (ConnectLiteDb(dbPath))
                    {
                        // Clearing right before Convert means the collections only ever hold rows
                        // from the latest conversion, not leftovers from an earlier run.
                        ClearCollections();
                        // Convert's result is returned directly, so a failed conversion is only
                        // logged and shows no message box; the box below is reached only when a
                        // connection fails.
                        return Convert();
                    }
                }

                // Reached when either open fails; the dialog text and caption come from resource
                // strings, and the method then falls through to return false.
                MessageBox.Show(Resources.EnergyViewModel_Initialization_ConnectionFailed, Resources.EnergyViewModel_Initialization_ConnectionError, MessageBoxButton.OK, MessageBoxImage.Hand);
            }

            return false;
        }

        /// <summary>
        /// Called only from Connect, just before Convert appends the new stations and places.
        /// </summary>
        private void ClearCollections()
        {
            TransformerStations.Clear();
            TransformerPlaces.Clear();
        }

        private void NonExecuteQuery(string commandText)
        {
            using (SQLiteCommand command = new SQLiteCommand(_liteConnection))
            {
                using (SQLiteTransaction transact = _liteConnection.BeginTransaction())
                {
                    command.CommandText = commandText;
                    command.ExecuteNonQuery();
                    transact.Commit();
                }
            }
        }

        /// <summary>
        /// Lets a value sit inside a single-quoted SQL literal by doubling every single quote, so
        /// it's becomes it''s; null stays null, and a null concatenated into the command text adds
        /// nothing, giving the empty literal ''.
        /// </summary>
        private static string Escape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Основной алгоритм конвертации.
        /// </summary>
        /// <returns>В случае успешной конвертации возвращает True.</returns>
        private bool Convert()
        {
            // Any exception from any table block lands in the catch below, so the method returns
            // true only when all fifteen table blocks have committed.
            try
            {
                // Each source table gets its own command and transaction; once a block commits,
                // its rows stay in SQLite even if a later block throws, while the block that
                // throws is disposed uncommitted and its rows are rolled back.
                using (SQLiteCommand command = new SQLiteCommand(_liteConnection))
                {
                    using (SQLiteTransaction transact = _liteConnection.BeginTransaction())
                    {
                        // GetDataTable loads the whole source table in one call; columns are then
                        // read by position, so the code depends on the order of the source
                        // columns, not on their names.
                        var tableAnalysOperator = AccessConnection.GetDataTable("SELECT * FROM AnalysOperator");
                        // An empty source table just commits an empty transaction and leaves the
                        // target table as it was.
                        foreach (DataRow row in tableAnalysOperator.Rows)
                        {
                            AnalysOperator analysOperator = new AnalysOperator();
                            // The (int) cast unboxes directly, so a key column that is not a
                            // 32-bit integer or holds DBNull throws InvalidCastException and ends
                            // the whole conversion through the catch block.
                            analysOperator.AnalysOperatorKey = (int)row[0];
                            analysOperator.AnalysOperatorName = row[1].ToString();

                            // Values are written inside quotes even for integer keys; SQLite type
                            // affinity stores a quoted number such as '5' as an integer in a
                            // column declared INTEGER.
                            string commandText = "INSERT INTO AnalysOperator(AnalysOperatorKey, AnalysOperator) VALUES ('" + analysOperator.AnalysOperatorKey + "','" + Escape(analysOperator.AnalysOperatorName) + "');";
                            // Key 1 is handled apart: a name of "-" leaves the target untouched,
                            // and any other name replaces the existing key-1 row through an UPDATE
                            // instead of adding a second row with the same key.
                            if (analysOperator.AnalysOperatorKey == 1)
                            {
                                if (analysOperator.AnalysOperatorName == "-")
                                    continue;

                                // An UPDATE that matches no row changes nothing and raises no
                                // error, so if the target has no key-1 row, the source key-1 name
                                // is not copied.
                                commandText = "UPDATE AnalysOperator SET AnalysOperator='" + Escape(analysOperator.AnalysOperatorName) + "' WHERE AnalysOperatorKey=1;";
                            }
                            // The same command object is reused for every row, with only its text
                            // changing, and it runs on the connection that holds the transaction
                            // opened above.
                            command.CommandText = commandText;
                            command.ExecuteNonQuery();
                        }
                        transact.Commit();
                    }
                }
                using (SQLiteCommand command = new SQLiteCommand(_liteConnection))
                {
                    using (SQLiteTransaction transact = _liteConnection.BeginTransaction())
                    {
                        // Passport rows are read by position 0 to 30; position 4 is read twice,
                        // once as the sampling operator and once as the analysis operator.
                        var tableAnalysPassportTable = AccessConnection.GetDataTable("SELECT * FROM AnalysPassportTable");
                        foreach (DataRow row in tableAnalysPassportTable.Rows)
                        {
                            AnalysPassportTable analysPassportTable = new AnalysPassportTable();
                            // The transformer key is copied as is, so it matches the transformer
                            // key written later in the TransformerPassportTable block.
                            analysPassportTable.AnalysPassportTableKey = (int)row[0];
                            analysPassportTable.TransformerKey = (int)row[1];
                            // Dates and most measured values are carried as text from ToString, so
                            // a DBNull becomes an empty string and a date keeps whatever text form
                            // the Access provider's value gives under the current culture.
                            analysPassportTable.SamplingDate = row[2].ToString();
                            analysPassportTable.SamplingPlace = row[3].ToString();
                            analysPassportTable.SamplingOperatorKey = (int)row[4];
                            analysPassportTable.SamplingReasonKey = (int)row[5];
                            analysPassportTable.ChargeInSampling = row[6].ToString();
                            analysPassportTable.OilTemperature = row[7].ToString();
                            analysPassportTable.AnalyseDate = row[8].ToString();
                            analysPassportTable.AnalyseOperatorKey = (int)row[9];
                            analysPassportTable.ChromName = row[10].ToString();
                            // A gas value without a plus sign gets "+0+0" appended so every gas
                            // field has the plus-separated form: "12.5" becomes "12.5+0+0", a
                            // value already containing "+" is kept, and an empty DBNull value
                            // becomes "+0+0".
                            analysPassportTable.H2 = row[11].ToString().Contains("+") ? row[11].ToString() : row[11] + "+0+0";
                            analysPassportTable.CH4 = row[12].ToString().Contains("+") ? row[12].ToString() : row[12] + "+0+0";
                            analysPassportTable.C2H2 = row[13].ToString().Contains("+") ? row[13].ToString() : row[13] + "+0+0";
                            analysPassportTable.C2H4 = row[14].ToString().Contains("+") ? row[14].ToString() : row[14] + "+0+0";
                            analysPassportTable.C2H6 = row[15].ToString().Contains("+") ? row[15].ToString() : row[15] + "+0+0";
                            analysPassportTable.CO = row[16].ToString().Contains("+") ? row[16].ToString() : row[16] + "+0+0";
                            analysPassportTable.CO2 = row[17].ToString().Contains("+") ? row[17].ToString() : row[17] + "+0+0";
                            analysPassportTable.O2 = row[18].ToString().Contains("+") ? row[18].ToString() : row[18] + "+0+0";
                            analysPassportTable.N2 = row[19].ToString().Contains("+") ? row[19].ToString() : row[19] + "+0+0";
                            analysPassportTable.H2O = row[20].ToString().Contains("+") ? row[20].ToString() : row[20] + "+0+0";
                            analysPassportTable.Ionol = row[21].ToString().Contains("+") ? row[21].ToString() : row[21] + "+0+0";
                            analysPassportTable.Volume = row[22].ToString();
                            analysPassportTable.CC = row[23].ToString();
                            analysPassportTable.DD = row[24].ToString();
                            analysPassportTable.VOil = row[25].ToString();
                            analysPassportTable.VGas = row[26].ToString();
                            analysPassportTable.DOil = row[27].ToString();
                            analysPassportTable.DGas = row[28].ToString();
                            analysPassportTable.DChrom = row[29].ToString();
                            analysPassportTable.Buble = (int)row[30];
                            // These fields have no source column and get fixed starting values:
                            // FreeGas 0 and both factors 1.
                            analysPassportTable.FreeGas = 0;
                            analysPassportTable.FactorIncrease = 1;
                            analysPassportTable.FactorDecrease = 1;
                            // Reads column 4 again, so the analysis operator key written for a row
                            // equals its sampling operator key, not the analysis operator key in
                            // column 9.
                            analysPassportTable.OperatorAnalysis = (int)row[4];

                            // Each gas value has dots replaced by commas before quoting, so
                            // "12.5+0+0" is stored as "12,5+0+0". OilTemperature goes to
                            // OilTemperatureInSampling, AnalyseDate to AnalysDate and Ionol to a
                            // column with a Cyrillic name. IsVerified receives the constant 1 for
                            // every copied row.
                            string commandText = "INSERT INTO AnalysPassportTable(AnalysPassportTableKey,TransformerKey,SamplingDate,SamplingPlace,SamplingOperatorKey,SamplingReasonKey,ChargeInSampling,OilTemperatureInSampling,AnalysDate,AnalysOperatorKey,ChromName,H2,CH4,C2H2,C2H4,C2H6,CO,CO2,O2,N2,H2O,Ионол,Volume,CC,DD,VOil,VGas,DOil,DGas,DChrom,Buble,FreeGas,FactorIncreaseKey,FactorDecreaseKey, IsVerified, OperatorAnalysisKey) VALUES ('" +
                                analysPassportTable.AnalysPassportTableKey + "','" +
                                analysPassportTable.TransformerKey + "','" +
                                Escape(analysPassportTable.SamplingDate) + "','" +
                                Escape(analysPassportTable.SamplingPlace) + "','" +
                                analysPassportTable.SamplingOperatorKey + "','" +
                                analysPassportTable.SamplingReasonKey + "','" +
                                Escape(analysPassportTable.ChargeInSampling) + "','" +
                                Escape(analysPassportTable.OilTemperature) + "','" +
                                Escape(analysPassportTable.AnalyseDate) + "','" +
                                analysPassportTable.AnalyseOperatorKey + "','" +
                                Escape(analysPassportTable.ChromName) + "','" +
                                Escape(analysPassportTable.H2.Replace(".", ",")) + "','" +
                                Escape(analysPassportTable.CH4.Replace(".", ",")) + "','" +
                                Escape(analysPassportTable.C2H2.Replace(".", ",")) + "','" +
                                Escape(analysPassportTable.C2H4.Replace(".", ",")) + "','" +
                                Escape(analysPassportTable.C2H6.Replace(".", ",")) + "','" +
                                Escape(analysPassportTable.CO.Replace(".", ",")) + "','" +
                                Escape(analysPassportTable.CO2.Replace(".", ",")) + "','" +
                                Escape(analysPassportTable.O2.Replace(".", ",")) + "','" +
                                Escape(analysPassportTable.N2.Replace(".", ",")) + "','" +
                                Escape(analysPassportTable.H2O.Replace(".", ",")) + "','" +
                                Escape(analysPassportTable.Ionol.Replace(".", ",")) + "','" +
                                Escape(analysPassportTable.Volume) + "','" +
                                Escape(analysPassportTable.CC) + "','" +
                                Escape(analysPassportTable.DD) + "','" +
                                Escape(analysPassportTable.VOil) + "','" +
                                Escape(analysPassportTable.VGas) + "','" +
                                Escape(analysPassportTable.DOil) + "','" +
                                Escape(analysPassportTable.DGas) + "','" +
                                Escape(analysPassportTable.DChrom) + "','" +
                                analysPassportTable.Buble + "','" +
                                analysPassportTable.FreeGas + "','" +
                                analysPassportTable.FactorIncrease + "','" +
                                analysPassportTable.FactorDecrease + "','" +
                                1 + "','" +
                                analysPassportTable.OperatorAnalysis +
                                "');";
                            command.CommandText = commandText;
                            command.ExecuteNonQuery();
                        }
                        // Commits all passport rows together; a row that throws before this point
                        // discards every passport row of this block.
                        transact.Commit();
                    }
                }
                using (SQLiteCommand command = new SQLiteCommand(_liteConnection))
                {
                    using (SQLiteTransaction transact = _liteConnection.BeginTransaction())
                    {
                        // The COCO2 minimum and maximum are numbers, not text, so they go through
                        // double.Parse.
                        var tableCoCo2 = AccessConnection.GetDataTable("SELECT * FROM COCO2");
                        foreach (DataRow row in tableCoCo2.Rows)
                        {
                            CoCo2 cocO2 = new CoCo2();
                            cocO2.CoCo2Key = (int)row[0];
                            // double.Parse uses the thread's current culture; a source value that
                            // does not parse under that culture, including the empty text of a
                            // DBNull, throws FormatException and aborts the conversion.
                            cocO2.CoCo2Min = double.Parse(row[1].ToString());
                            cocO2.CoCo2Max = double.Parse(row[2].ToString());

                            // Concatenating a double formats it with the current culture as well,
                            // so under a comma-decimal culture 0.5 is written as '0,5'.
                            string commandText = "INSERT INTO COCO2(COCO2Key,COCO2Min,COCO2Max) VALUES ('" +
                                cocO2.CoCo2Key + "','" +
                                cocO2.CoCo2Min + "','" +
                                cocO2.CoCo2Max + "');";
                            command.CommandText = commandText;
                            command.ExecuteNonQuery();
                        }
                        // Ranges are committed before the calibration block starts, independent of
                        // what happens later.
                        transact.Commit();
                    }
                }
                using (SQLiteCommand command = new SQLiteCommand(_liteConnection))
                {
                    using (SQLiteTransaction transact = _liteConnection.BeginTransaction())
                    {
                        // Calibration points are copied with their passport key, so they stay
                        // linked to the passport rows copied in the earlier block.
                        var tabelGasCalibration = AccessConnection.GetDataTable("SELECT * FROM GasCalibration");
                        foreach (DataRow row in tabelGasCalibration.Rows)
                        {
                            GasCalibration gasCalibration = new GasCalibration();

                            gasCalibration.Key = (int)row[0];
                            gasCalibration.AnalysPassportTableKey = (int)row[1];
                            gasCalibration.GasName = row[2].ToString();
                            // X and Y follow the same parse-and-format path as the COCO2 bounds,
                            // using the current culture in both directions.
                            gasCalibration.X = double.Parse(row[3].ToString());
                            gasCalibration.Y = double.Parse(row[4].ToString());
                            gasCalibration.Athers = row[5].ToString();

                            // Key is used as a column name as written; GasName and Athers go
                            // through Escape, while the numbers need no quote doubling.
                            string commandText = "INSERT INTO GasCalibration(Key,AnalysPassportTableKey,GasName,X,Y,Athers) VALUES ('" +
                                gasCalibration.Key + "','" +
                                gasCalibration.AnalysPassportTableKey + "','" +
                                Escape(gasCalibration.GasName) + "','" +
                                gasCalibration.X + "','" +
                                gasCalibration.Y + "','" +
                                Escape(gasCalibration.Athers) + "');";
                            command.CommandText = commandText;
                            command.ExecuteNonQuery();
                        }
                        transact.Commit();
                    }
                }
                using (SQLiteCommand command = new SQLiteCommand(_liteConnection))
                {
                    using (SQLiteTransaction transact = _liteConnection.BeginTransaction())
                    {
                        // Copied in full, with both columns read as integers.
                        var tabelLastSelect = AccessConnection.GetDataTable("SELECT * FROM LastSelect");
                        foreach (DataRow row in tabelLastSelect.Rows)
                        {
                            LastSelect lastSelect = new LastSelect();
                            lastSelect.LastSelectKey = (int)row[0];
                            // The second column is read as an int even though the field is named
                            // as a name, and it is written to the LastSelect column as a number.
                            lastSelect.LastSelectName = (int)row[1];

                            string commandText = "INSERT INTO LastSelect(LastSelectKey,LastSelect) VALUES ('" +
                                lastSelect.LastSelectKey + "','" +
                                lastSelect.LastSelectName + "');";
                            command.CommandText = commandText;
                            command.ExecuteNonQuery();
                        }
                        transact.Commit();
                    }
                }
                using (SQLiteCommand command = new SQLiteCommand(_liteConnection))
                {
                    using (SQLiteTransaction transact = _liteConnection.BeginTransaction())
                    {
                        // The lookup blocks from here to TransformerModel follow one pattern: a
                        // fixed set of keys is skipped and every other row is inserted.
                        var tabelOilProtectionType = AccessConnection.GetDataTable("SELECT * FROM OilProtectionType");
                        foreach (DataRow row in tabelOilProtectionType.Rows)
                        {
                            TransformerOilProtectionType oilProtectionType = new TransformerOilProtectionType();
                            oilProtectionType.OilProtectionTypeKey = (int)row[0];
                            oilProtectionType.OilProtectionType = row[1].ToString();

                            // Rows with keys 1, 2, 3, 5, 6 or 7 are not written; a row with key 4
                            // or 8, for example, is inserted.
                            if (oilProtectionType.OilProtectionTypeKey != 1 &&
                                oilProtectionType.OilProtectionTypeKey != 2 &&
                                oilProtectionType.OilProtectionTypeKey != 3 &&
                                oilProtectionType.OilProtectionTypeKey != 5 &&
                                oilProtectionType.OilProtectionTypeKey != 6 &&
                                oilProtectionType.OilProtectionTypeKey != 7)
                            {
                                string commandText = "INSERT INTO OilProtectionType(OilProtectionTypeKey,OilProtectionType) VALUES ('" +
                                    oilProtectionType.OilProtectionTypeKey + "','" +
                                    Escape(oilProtectionType.OilProtectionType) + "');";
                                command.CommandText = commandText;
                                command.ExecuteNonQuery();
                            }
                        }
                        // The commit runs even if every row was skipped, which leaves the target
                        // table as it was.
                        transact.Commit();
                    }
                }
                using (SQLiteCommand command = new SQLiteCommand(_liteConnection))
                {
                    using (SQLiteTransaction transact = _liteConnection.BeginTransaction())
                    {
                        var tableOilType = AccessConnection.GetDataTable("SELECT * FROM OilType");
                        foreach (DataRow row in tableOilType.Rows)
                        {
                            TransformerOilType transformerOilType = new TransformerOilType();
                            transformerOilType.OilTypeKey = (int)row[0];
                            transformerOilType.OilType = row[1].ToString();

                            // Rows with keys 1, 2, 12, 13, 14 or 15 are skipped; any other oil
                            // type, such as key 3 or 16, is inserted.
                            if (transformerOilType.OilTypeKey != 1 &&
                                transformerOilType.OilTypeKey != 2 &&
                                transformerOilType.OilTypeKey != 12 &&
                                transformerOilType.OilTypeKey != 13 &&
                                transformerOilType.OilTypeKey != 14 &&
                                transformerOilType.OilTypeKey != 15)
                            {
                                string commandText = "INSERT INTO OilType(OilTypeKey,OilType) VALUES ('" +
                                    transformerOilType.OilTypeKey + "','" +
                                    Escape(transformerOilType.OilType) + "');";
                                command.CommandText = commandText;
                                command.ExecuteNonQuery();
                            }
                        }
                        transact.Commit();
                    }
                }
                using (SQLiteCommand command = new SQLiteCommand(_liteConnection))
                {
                    using (SQLiteTransaction transact = _liteConnection.BeginTransaction())
                    {
                        // Every plant row is copied, with no keys skipped, before the transformer
                        // passports that refer to plant keys.
                        var tablePlant = AccessConnection.GetDataTable("SELECT * FROM Plant");
                        foreach (DataRow row in tablePlant.Rows)
                        {
                            TransformerPlant transformerPlant = new TransformerPlant();
                            transformerPlant.PlantnKey = (int)row[0];
                            transformerPlant.Plant = row[1].ToString();

                            string commandText = "INSERT INTO Plant(PlantKey,Plant) VALUES ('" +
                                transformerPlant.PlantnKey + "','" +
                                Escape(transformerPlant.Plant) + "');";
                            command.CommandText = commandText;
                            command.ExecuteNonQuery();
                        }
                        transact.Commit();
                    }
                }
                using (SQLiteCommand command = new SQLiteCommand(_liteConnection))
                {
                    using (SQLiteTransaction transact = _liteConnection.BeginTransaction())
                    {
                        var tableReport = AccessConnection.GetDataTable("SELECT * FROM Report");
                        foreach (DataRow row in tableReport.Rows)
                        {
                            Report report = new Report();
                            report.ReportKey = (int)row[0];
                            report.ReportName = row[1].ToString();
                            // Report data is read as text through ToString and escaped the same
                            // way as the name.
                            report.ReportData = row[2].ToString();

                            string commandText = "INSERT INTO Report(ReportKey,ReportName,ReportData) VALUES ('" +
                                report.ReportKey + "','" +
                                Escape(report.ReportName) + "','" +
                                Escape(report.ReportData) + "');";

                            command.CommandText = commandText;
                            command.ExecuteNonQuery();
                        }
                        transact.Commit();
                    }
                }
                using (SQLiteCommand command = new SQLiteCommand(_liteConnection))
                {
                    using (SQLiteTransaction transact = _liteConnection.BeginTransaction())
                    {
                        // Each operator row is written to two target tables, SamplingOperator and
                        // OperatorAnalysis, with the same key and name; this matches the passport
                        // rows, whose analysis operator key came from the sampling operator
                        // column.
                        var tableSamplingOperator = AccessConnection.GetDataTable("SELECT * FROM SamplingOperator");
                        foreach (DataRow row in tableSamplingOperator.Rows)
                        {
                            SamplingOperator samplingOperator = new SamplingOperator();
                            samplingOperator.SamplingOperatorKey = (int)row[0];
                            samplingOperator.SamplingOperatorName = row[1].ToString();

                            string commandText = "INSERT INTO SamplingOperator(SamplingOperatorKey,SamplingOperator) VALUES ('" +
                                samplingOperator.SamplingOperatorKey + "','" +
                                Escape(samplingOperator.SamplingOperatorName) + "');";

                            // Same key-1 rule as for analysis operators: "-" skips the row, and
                            // any other name updates the existing key-1 row.
                            if (samplingOperator.SamplingOperatorKey == 1)
                            {
                                // This continue skips both writes for the row, the
                                // SamplingOperator one and the OperatorAnalysis one below.
                                if (samplingOperator.SamplingOperatorName == "-")
                                    continue;

                                commandText = "UPDATE SamplingOperator SET SamplingOperator='" + Escape(samplingOperator.SamplingOperatorName) + "' WHERE SamplingOperatorKey=1;";
                            }

                            command.CommandText = commandText;
                            command.ExecuteNonQuery();

                            // Built from the same values as the first statement, so both tables
                            // get identical keys and names for each copied operator.
                            string appendText = "INSERT INTO OperatorAnalysis(OperatorAnalysisKey,OperatorAnalysis) VALUES ('" +
                            samplingOperator.SamplingOperatorKey + "','" +
                            Escape(samplingOperator.SamplingOperatorName) + "');";

                            if (samplingOperator.SamplingOperatorKey == 1)
                            {
                                if (samplingOperator.SamplingOperatorName == "-")
                                    continue;

                                appendText = "UPDATE OperatorAnalysis SET OperatorAnalysis='" + Escape(samplingOperator.SamplingOperatorName) + "' WHERE OperatorAnalysisKey=1;";
                            }

                            // Runs on the same command and transaction, so both writes for an
                            // operator commit or roll back with the rest of this block.
                            command.CommandText = appendText;
                            command.ExecuteNonQuery();
                        }
                        transact.Commit();
                    }
                }
                using (SQLiteCommand command = new SQLiteCommand(_liteConnection))
                {
                    using (SQLiteTransaction transact = _liteConnection.BeginTransaction())
                    {
                        // Sampling reasons are copied in full, with no key handled apart.
                        var tableSamplingReason = AccessConnection.GetDataTable("SELECT * FROM SamplingReason");
                        foreach (DataRow row in tableSamplingReason.Rows)
                        {
                            SamplingReason samplingReason = new SamplingReason();
                            samplingReason.SamplingReasonKey = (int)row[0];
                            samplingReason.SamplingReasonName = row[1].ToString();

                            string commandText = "INSERT INTO SamplingReason(SamplingReasonKey,SamplingReason) VALUES ('" +
                                samplingReason.SamplingReasonKey + "','" +
                                Escape(samplingReason.SamplingReasonName) + "');";
                            command.CommandText = commandText;
                            command.ExecuteNonQuery();
                        }
                        transact.Commit();
                    }
                }
                using (SQLiteCommand command = new SQLiteCommand(_liteConnection))
                {
                    using (SQLiteTransaction transact = _liteConnection.BeginTransaction())
                    {
                        var tableTransformerCapacity = AccessConnection.GetDataTable("SELECT * FROM TransformerCapacity");
                        foreach (DataRow row in tableTransformerCapacity.Rows)
                        {
                            TransformerCapacity transformerCapacity = new TransformerCapacity();
                            transformerCapacity.CapacityKey = (int)row[0];
                            transformerCapacity.Capacity = row[1].ToString();

                            // Capacities with keys 1 to 5 are skipped; any key outside that set,
                            // such as 6, is inserted.
                            if (transformerCapacity.CapacityKey != 1 &&
                                transformerCapacity.CapacityKey != 2 &&
                                transformerCapacity.CapacityKey != 3 &&
                                transformerCapacity.CapacityKey != 4 &&
                                transformerCapacity.CapacityKey != 5)
                            {
                                string commandText = "INSERT INTO TransformerCapacity(TransformerCapacityKey,TransformerCapacity) VALUES ('" +
                                    transformerCapacity.CapacityKey + "','" +
                                    Escape(transformerCapacity.Capacity) + "');";
                                command.CommandText = commandText;
                                command.ExecuteNonQuery();
                            }
                        }
                        transact.Commit();
                    }
                }
                using (SQLiteCommand command = new SQLiteCommand(_liteConnection))
                {
                    using (SQLiteTransaction transact = _liteConnection.BeginTransaction())
                    {
                        var tableTransformerModel = AccessConnection.GetDataTable("SELECT * FROM TransformerModel");
                        foreach (DataRow row in tableTransformerModel.Rows)
                        {
                            TransformerModel transformerModel = new TransformerModel();
                            transformerModel.ModelKey = (int)row[0];
                            transformerModel.Model = row[1].ToString();

                            // Models with keys 1, 2 and 3 are skipped; every other model key is
                            // inserted.
                            if (transformerModel.ModelKey != 1 &&
                                transformerModel.ModelKey != 2 &&
                                transformerModel.ModelKey != 3)
                            {
                                string commandText = "INSERT INTO TransformerModel(TransformerModelKey,TransformerModel) VALUES ('" +
                                    transformerModel.ModelKey + "','" +
                                    Escape(transformerModel.Model) + "');";
                                command.CommandText = commandText;
                                command.ExecuteNonQuery();
                            }
                        }
                        transact.Commit();
                    }
                }
                using (SQLiteCommand command = new SQLiteCommand(_liteConnection))
                {
                    using (SQLiteTransaction transact = _liteConnection.BeginTransaction())
                    {
                        // Passport rows carry the station, place, plant, model, capacity, oil type
                        // and oil protection keys; station and place rows themselves are copied
                        // only in the block after this one.
                        var tableTransformerPassportTable = AccessConnection.GetDataTable("SELECT * FROM TransformerPassportTable");
                        foreach (DataRow row in tableTransformerPassportTable.Rows)
                        {
                            TransformerPassportTable transformerPassportTable = new TransformerPassportTable();
                            // Source positions 0 to 14 are read; every field set after
                            // NextAnalyseDate has no source column and receives a fixed value.
                            transformerPassportTable.Key = (int)row[0];
                            transformerPassportTable.StationKey = (int)row[1];
                            transformerPassportTable.PlaceKey = (int)row[2];
                            transformerPassportTable.ReportName = row[3].ToString();
                            transformerPassportTable.TransformerName = row[4].ToString();
                            transformerPassportTable.PlantKey = (int)row[5];
                            transformerPassportTable.PlantNum = row[6].ToString();
                            transformerPassportTable.CreateDate = row[7].ToString();
                            transformerPassportTable.BeginWorkDate = row[8].ToString();
                            transformerPassportTable.TransformerModelKey = (int)row[9];
                            transformerPassportTable.VoltageClassKey = (int)row[10];
                            transformerPassportTable.TransformerCapacityKey = (int)row[11];
                            transformerPassportTable.OilTypeKey = (int)row[12];
                            transformerPassportTable.OilProtectionTypeKey = (int)row[13];
                            transformerPassportTable.NextAnalyseDate = row[14].ToString();
                            // Fixed starting values for every copied transformer: the text
                            // "Black", defect keys 14, 5, 28, 29 and 17, an empty volume, and
                            // VoltageSubclassKey and RpnTypeKey of 1.
                            transformerPassportTable.FrequentlyControlled = "Black";
                            transformerPassportTable.KeyDefect = 14;
                            transformerPassportTable.ViewDefect = 5;
                            transformerPassportTable.MainGasDefect = 28;
                            transformerPassportTable.RelativeSpeedDefect = 29;
                            transformerPassportTable.ElaborationDefect = 17;
                            transformerPassportTable.Volume = string.Empty;
                            transformerPassportTable.VoltageSubclassKey = 1;
                            transformerPassportTable.RpnTypeKey = 1;

                            // The field Key goes to the TransformerKey column, and the ViewDefect,
                            // MainGasDefect, RelativeSpeedDefect and ElaborationDefect fields go
                            // to the KeyViewDefect, KeyMainGasDefect, KeyRelativeSpeedDefect and
                            // KeyElaboration columns; the constant and empty values are
                            // concatenated without Escape.
                            string commandText = "INSERT INTO TransformerPassportTable(TransformerKey,TransformerStationKey,TransformerPlaceKey,ReportName,TransformerName,PlantKey,PlantNum,CreateDate,BeginWorkDate,TransformerModelKey,VoltageClassKey,TransformerCapacityKey,OilTypeKey,OilProtectionTypeKey,NextAnalysDate,FrequentlyControlled, KeyDefect, KeyViewDefect, KeyMainGasDefect, KeyRelativeSpeedDefect, KeyElaboration, Volume, VoltageSubclassKey, RpnTypeKey) VALUES ('" +
                                transformerPassportTable.Key + "','" +
                                transformerPassportTable.StationKey + "','" +
                                transformerPassportTable.PlaceKey + "','" +
                                Escape(transformerPassportTable.ReportName) + "','" +
                                Escape(transformerPassportTable.TransformerName) + "','" +
                                transformerPassportTable.PlantKey + "','" +
                                Escape(transformerPassportTable.PlantNum) + "','" +
                                Escape(transformerPassportTable.CreateDate) + "','" +
                                Escape(transformerPassportTable.BeginWorkDate) + "','" +
                                transformerPassportTable.TransformerModelKey + "','" +
                                transformerPassportTable.VoltageClassKey + "','" +
                                transformerPassportTable.TransformerCapacityKey + "','" +
                                transformerPassportTable.OilTypeKey + "','" +
                                transformerPassportTable.OilProtectionTypeKey + "','" +
                                Escape(transformerPassportTable.NextAnalyseDate) + "','" +
                                transformerPassportTable.FrequentlyControlled + "','" +
                                transformerPassportTable.KeyDefect + "','" +
                                transformerPassportTable.ViewDefect + "','" +
                                transformerPassportTable.MainGasDefect + "','" +
                                transformerPassportTable.RelativeSpeedDefect + "','" +
                                transformerPassportTable.ElaborationDefect + "','" +
                                transformerPassportTable.Volume + "','" +
                                transformerPassportTable.VoltageSubclassKey + "','" +
                                transformerPassportTable.RpnTypeKey +
                                "');";
                            command.CommandText = commandText;
                            command.ExecuteNonQuery();
                        }
                        // Commits all transformer passports at once; the station block below reads
                        // places from the Access copy of this table, not from the rows just
                        // written.
                        transact.Commit();
                    }
                }
                using (SQLiteCommand command = new SQLiteCommand(_liteConnection))
                {
                    using (SQLiteTransaction transact = _liteConnection.BeginTransaction())
                    {
                        // Each station is written to SQLite and added to TransformerStations, and
                        // its places are then looked up in the source and copied.
                        var tableTransformerStation = AccessConnection.GetDataTable("SELECT * FROM TransformerStation");
                        foreach (DataRow row in tableTransformerStation.Rows)
                        {
                            TransformerStation transformerStation = new TransformerStation();
                            transformerStation.StationKey = (int)row[0];
                            transformerStation.Station = row[1].ToString();
                            // The station is added before its insert runs, so if the insert
                            // throws, the collection already holds this station while the
                            // transaction discards it.
                            TransformerStations.Add(transformerStation);

                            string commandText = "INSERT INTO TransformerStation(TransformerStationKey,TransformerStation) VALUES ('" +
                                transformerStation.StationKey + "','" +
                                Escape(transformerStation.Station) + "');";
                            command.CommandText = commandText;
                            command.ExecuteNonQuery();

                            //разбор таблицы мест расположения
                            // получить  места расположения которые содержит текущая  станция
                            var selectPlaces = AccessConnection.GetDataTable("SELECT DISTINCT TransformerPassportTable.TransformerPlaceKey, TransformerPlace.TransformerPlace, TransformerStation.TransformerStationKey FROM TransformerStation INNER JOIN (TransformerPlace INNER JOIN TransformerPassportTable ON TransformerPlace.TransformerPlaceKey = TransformerPassportTable.TransformerPlaceKey) ON TransformerStation.TransformerStationKey = TransformerPassportTable.TransformerStationKey WHERE TransformerStation.TransformerStationKey=" + transformerStation.StationKey + ";");
                            //для каждой найденной строки
                            foreach (DataRow rows in selectPlaces.Rows)
                            {
                                //создать таблицу места расположения которая будет из записана в новую БД
                                TransformerPlace place = new TransformerPlace();
                                //заполнить значения кей и имени для созданной таблицы
                                place.PlaceKey = (int)rows[0];
                                // The place query joins stations, places and transformer passports
                                // in the source, so only places that some transformer of this
                                // station points to are returned; DISTINCT removes repeats within
                                // one station, and column 1 holds the place name.
                                place.Place = rows[1].ToString();

                                // Duplicates are checked by place key, so every key is inserted
                                // once, even when two places share the same name.
                                bool containsFlag = false;
                                //проверить есть ли эти значения в соответствующей таблице вцелом
                                foreach (TransformerPlace transformerPlace in TransformerPlaces)
                                {
                                    // Linear scan over every place collected so far, across all
                                    // stations handled earlier in this loop; a place shared by two
                                    // stations is found here while handling the second station.
                                    if (transformerPlace.PlaceKey == place.PlaceKey)
                                    {
                                        containsFlag = true;
                                    }
                                }

                                // Only a new PlaceKey is added and inserted; for example, place 7
                                // used by stations 1 and 3 is written only while station 1 is
                                // handled.
                                if (!containsFlag)
                                {
                                    // если нет - добавить с компоненте преобразоания 
                                    //и записать в ново созданную базу
                                    TransformerPlaces.Add(place);

                                    string commandText2 = "INSERT INTO TransformerPlace(TransformerPlaceKey,TransformerPlace) VALUES ('" +
                                        place.PlaceKey + "','" +
                                        Escape(place.Place) + "');";
                                    // Reuses the station command inside the same transaction, so
                                    // places and stations commit together at the commit below.
                                    command.CommandText = commandText2;
                                    command.ExecuteNonQuery();
                                }
                            }
                        }
                        // Stations and places commit as one unit; a failure on any station or
                        // place discards all of them, while earlier tables stay committed.
                        transact.Commit();
                    }
                }
                // The finally block still runs after this return and closes both connections.
                return true;
            }
            catch (Exception ex)
            {
                // Logs and falls through to return false; the transaction of the failing block was
                // already disposed uncommitted when the exception left its using block.
                Logger.Write(ex);
            }
            finally
            {
                // Runs on success and failure alike; setting AccessConnection to null drops the
                // object created in the constructor once a conversion has run.
                AccessConnection.Close();
                AccessConnection = null;

                // The SQLite connection is closed, disposed and cleared, so a later conversion
                // must go through ConnectLiteDb again to get a new one.
                _liteConnection.Close();
                _liteConnection.Dispose();
                _liteConnection = null;
            }
            // Reached only after the catch block, meaning some step threw.
            return false;
        }

        /// <summary>
        /// Метод производит подключение к SQLite базе данных (подкорректированной), т.е. готовой к конвертации.
        /// </summary>
        /// <param name="dbPath">Передаем путь к базе в случае вызова из основного плагина. Если дочерняя прога, то параметр не обязателен.</param>
        /// <returns>Метод возвращает результат успешно/неуспешно.</returns>
        private bool ConnectLiteDb(string dbPath)
        {
            // Opening errors are caught here and turned into false, which makes Connect show its
            // connection-failure message.
            try
            {
                // A null or empty dbPath falls back to a registry value; any other string is used
                // as the file path unchanged.
                if (string.IsNullOrEmpty(dbPath))
                {
                    // The registry lookup result is used as is and becomes the Data Source of the
                    // connection string.
                    string pathToDatabase = Registr.GetRegistrValue("\\Rennodex\\Energetic3", "DataBase");
                    _liteConnection = new SQLiteConnection("Data Source=" + pathToDatabase + "; Version=3;", true);
                }
                else
                {
                    _liteConnection = new SQLiteConnection("Data Source=" + dbPath + "; Version=3;", true);
                }
                // Opening is where a bad path or an unreadable file surfaces as an exception,
                // caught below.
                _liteConnection.Open();
                return true;
            }
            catch (Exception ex)
            {
                // Logs the error; Connect then shows its message and does not run Convert.
                Logger.Write(ex);
                return false;
            }
        }
    }
}
