/*
 * Wraps one SQLite connection and turns the rows of a transformer-oil gas analysis database into
 * the Helpers model objects (transformers, analyses, limit rows, stations, places), and turns
 * those objects back into INSERT and UPDATE statements. Open must succeed before any other call,
 * since every query goes through the shared _connection field; Close and Dispose release it. Reads
 * go through GetReader and are parsed column by column, with dates and measured gas values in the
 * ru-RU culture and limit values in the invariant culture. Writes resolve lookup texts to keys
 * with lookup-or-insert helpers, take new keys as the current maximum plus one, and run through
 * NonExecuteQuery or the batched SerializeWithTransaction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using PlugIn.Helpers;
using System.Data.SQLite;
using Element = PlugIn.Helpers.Element;
using Transformer = PlugIn.Helpers.Transformer;
using PlugIn.Properties;

namespace PlugIn.Connections
{
    /// <summary>
    /// Содержит основные методы для взаимодейтсвия с SQLite базой данных
    /// </summary>
    public class EnergyConnection : IDisposable
    {
        #region Fields and Constructor

        /// <summary>
        /// Соединение с БД
        /// </summary>
        private SQLiteConnection _connection;

        /// <summary>
        /// Culture for every DateTime.Parse of stored dates, for dates written back, and for
        /// measured gas values and the limit strings built from them in GetTransformerFromPlace. In
        /// ru-RU the decimal separator is a comma and the day comes before the month, so "12,5"
        /// parses to 12.5. That is why the insert and update methods replace '.' with ',' in gas
        /// values: it lets them read back through this culture.
        /// </summary>
        private readonly IFormatProvider _culture = new CultureInfo("ru-RU", true);

        /// <summary>
        /// Создает объект класса EnergyConnection
        /// </summary>
        public EnergyConnection()
        {
        }

        #endregion


        #region Query methods

        /// <summary>
        /// Возвращает строку запроса содержащую все поля из таблиц
        /// </summary>
        /// <returns></returns>
        public string SelectTransformers(int placeKey)
        {
            // Builds the per-place transformer query. Every lookup table is joined with INNER
            // JOIN, so a transformer that lacks any lookup key drops out of the result. Analyses
            // are LEFT JOINed, so a transformer with no analyses still appears, with AnalysCount 0
            // and a null MaxAnalysDate. GROUP BY folds the joined analysis rows into one row per
            // transformer so that Max and Count can aggregate them. GetTransformersByPlaceId reads
            // these exact column names and aliases, so renaming a selected column means changing
            // that reader too.
            return "SELECT TransformerPassportTable.TransformerKey, TransformerStation.TransformerStation, " +
                   "TransformerPlace.TransformerPlace, TransformerCapacity.TransformerCapacity, TransformerPassportTable.TransformerName," +
                   " Plant.Plant, TransformerPassportTable.PlantNum, TransformerPassportTable.CreateDate, TransformerPassportTable.BeginWorkDate, TransformerModel.TransformerModel," +
                   " VoltageClass.VoltageClass, TransformerPassportTable.NextAnalysDate, OilType.OilType, OilProtectionType.OilProtectionType, RpnType.RpnType, VoltageSubclass.VoltageSubclassName, TransformerPassportTable.FrequentlyControlled, VoltageClass.Transformer, OilType.OilTypeKey, OilProtectionType.OilProtectionTypeKey, VoltageSubclass.VoltageSubclassKey, TransformerPassportTable.ReportName," +
                   " Max(AnalysPassportTable.AnalysDate) AS MaxAnalysDate, Count(AnalysPassportTable.AnalysPassportTableKey) AS AnalysCount, TransformerPassportTable.KeyDefect, TransformerPassportTable.KeyViewDefect, TransformerPassportTable.KeyMainGasDefect, TransformerPassportTable.KeyRelativeSpeedDefect, TransformerPassportTable.KeyElaboration, TransformerPassportTable.Volume " +
                   "FROM VoltageClass INNER JOIN (RpnType INNER JOIN" +
                   " (TransformerPlace INNER JOIN (TransformerStation INNER JOIN (TransformerCapacity INNER JOIN (Plant INNER JOIN (TransformerModel INNER JOIN (OilProtectionType INNER JOIN (OilType INNER JOIN (VoltageSubclass INNER JOIN (TransformerPassportTable LEFT JOIN AnalysPassportTable ON" +
                   " TransformerPassportTable.TransformerKey = AnalysPassportTable.TransformerKey) ON VoltageSubclass.VoltageSubclassKey = TransformerPassportTable.VoltageSubclassKey) ON OilType.OilTypeKey = TransformerPassportTable.OilTypeKey)" +
                   " ON OilProtectionType.OilProtectionTypeKey = TransformerPassportTable.OilProtectionTypeKey)" +
                   " ON TransformerModel.TransformerModelKey = TransformerPassportTable.TransformerModelKey) ON Plant.PlantKey = TransformerPassportTable.PlantKey)" +
                   " ON TransformerCapacity.TransformerCapacityKey = TransformerPassportTable.TransformerCapacityKey)" +
                   " ON TransformerStation.TransformerStationKey = TransformerPassportTable.TransformerStationKey) ON TransformerPlace.TransformerPlaceKey = TransformerPassportTable.TransformerPlaceKey) ON RpnType.RpnTypeKey = TransformerPassportTable.RpnTypeKey) ON" +
                   " VoltageClass.VoltageClassKey = TransformerPassportTable.VoltageClassKey WHERE TransformerPlace.TransformerPlaceKey='" + placeKey + "' GROUP BY TransformerPassportTable.TransformerKey, TransformerStation.TransformerStation, TransformerPlace.TransformerPlace, TransformerCapacity.TransformerCapacity, TransformerPassportTable.TransformerName, Plant.Plant, TransformerPassportTable.PlantNum, TransformerPassportTable.CreateDate, TransformerPassportTable.BeginWorkDate, TransformerModel.TransformerModel," +
                   " VoltageClass.VoltageClass, TransformerPassportTable.NextAnalysDate, OilType.OilType, OilProtectionType.OilProtectionType, TransformerPassportTable.FrequentlyControlled, VoltageClass.Transformer, OilType.OilTypeKey, OilProtectionType.OilProtectionTypeKey,TransformerPassportTable.ReportName;";
        }

        /// <summary>
        /// Возвращает строку запроса содержащую все поля из таблиц
        /// </summary>
        /// <returns></returns>
        public string LastTransformer(int index)
        {
            // Uses the same column list, joins and grouping as SelectTransformers but filters on
            // TransformerKey instead of the place, so at most one grouped row comes back.
            // LastSelectedTransformer reads that row with the same column names, so an edit to
            // either query string usually has to be mirrored in the other.
            return "SELECT TransformerPassportTable.TransformerKey, TransformerStation.TransformerStation, " +
                   "TransformerPlace.TransformerPlace, TransformerCapacity.TransformerCapacity, TransformerPassportTable.TransformerName," +
                   " Plant.Plant, TransformerPassportTable.PlantNum, TransformerPassportTable.CreateDate, TransformerPassportTable.BeginWorkDate, TransformerModel.TransformerModel," +
                   " VoltageClass.VoltageClass, TransformerPassportTable.NextAnalysDate, OilType.OilType, OilProtectionType.OilProtectionType, RpnType.RpnType, VoltageSubclass.VoltageSubclassName, TransformerPassportTable.FrequentlyControlled, VoltageClass.Transformer, OilType.OilTypeKey, OilProtectionType.OilProtectionTypeKey, VoltageSubclass.VoltageSubclassKey, TransformerPassportTable.ReportName," +
                   " Max(AnalysPassportTable.AnalysDate) AS MaxAnalysDate, Count(AnalysPassportTable.AnalysPassportTableKey) AS AnalysCount, TransformerPassportTable.KeyDefect, TransformerPassportTable.KeyViewDefect, TransformerPassportTable.KeyMainGasDefect, TransformerPassportTable.KeyRelativeSpeedDefect, TransformerPassportTable.KeyElaboration, TransformerPassportTable.Volume " +
                   "FROM VoltageClass INNER JOIN (RpnType INNER JOIN" +
                   " (TransformerPlace INNER JOIN (TransformerStation INNER JOIN (TransformerCapacity INNER JOIN (Plant INNER JOIN (TransformerModel INNER JOIN (OilProtectionType INNER JOIN (OilType INNER JOIN (VoltageSubclass INNER JOIN (TransformerPassportTable LEFT JOIN AnalysPassportTable ON" +
                   " TransformerPassportTable.TransformerKey = AnalysPassportTable.TransformerKey) ON VoltageSubclass.VoltageSubclassKey = TransformerPassportTable.VoltageSubclassKey) ON OilType.OilTypeKey = TransformerPassportTable.OilTypeKey)" +
                   " ON OilProtectionType.OilProtectionTypeKey = TransformerPassportTable.OilProtectionTypeKey)" +
                   " ON TransformerModel.TransformerModelKey = TransformerPassportTable.TransformerModelKey) ON Plant.PlantKey = TransformerPassportTable.PlantKey)" +
                   " ON TransformerCapacity.TransformerCapacityKey = TransformerPassportTable.TransformerCapacityKey)" +
                   " ON TransformerStation.TransformerStationKey = TransformerPassportTable.TransformerStationKey) ON TransformerPlace.TransformerPlaceKey = TransformerPassportTable.TransformerPlaceKey) ON RpnType.RpnTypeKey = TransformerPassportTable.RpnTypeKey) ON" +
                   " VoltageClass.VoltageClassKey = TransformerPassportTable.VoltageClassKey WHERE TransformerPassportTable.TransformerKey='" + index +
                   "' GROUP BY TransformerPassportTable.TransformerKey, TransformerStation.TransformerStation, TransformerPlace.TransformerPlace, TransformerCapacity.TransformerCapacity, TransformerPassportTable.TransformerName, Plant.Plant, TransformerPassportTable.PlantNum, TransformerPassportTable.CreateDate, TransformerPassportTable.BeginWorkDate, TransformerModel.TransformerModel," +
                   " VoltageClass.VoltageClass, TransformerPassportTable.NextAnalysDate, OilType.OilType, OilProtectionType.OilProtectionType, TransformerPassportTable.FrequentlyControlled, VoltageClass.Transformer, OilType.OilTypeKey, OilProtectionType.OilProtectionTypeKey,TransformerPassportTable.ReportName;";
        }
        
        /// <summary>
        /// Возвращает строку запроса содержащую все поля из таблицы
        /// </summary>
        /// <returns></returns>
        public string SelectAnalyse(int key)
        {
            // The analysis Volume is named explicitly: the joined passport table has a Volume column
            // too, and SQLite would name the second one "Volume:1".
            return "SELECT AnalysPassportTable.AnalysPassportTableKey, AnalysPassportTable.SamplingPlace," +
                   " AnalysPassportTable.TransformerKey, TransformerStation.TransformerStation, TransformerPlace.TransformerPlace, TransformerPassportTable.TransformerName," +
                   " TransformerCapacity.TransformerCapacity, AnalysPassportTable.SamplingDate, SamplingOperator.SamplingOperator, OperatorAnalysis.OperatorAnalysis, AnalysOperator.AnalysOperator, SamplingReason.SamplingReason," +
                   " AnalysPassportTable.ChargeInSampling, AnalysPassportTable.OilTemperatureInSampling, AnalysPassportTable.AnalysDate, AnalysPassportTable.ChromName, AnalysPassportTable.H2," +
                   " AnalysPassportTable.CH4, AnalysPassportTable.C2H2, AnalysPassportTable.C2H4, AnalysPassportTable.C2H6, AnalysPassportTable.CO, AnalysPassportTable.CO2, AnalysPassportTable.O2," +
                   " AnalysPassportTable.N2, AnalysPassportTable.H2O, AnalysPassportTable.Ионол, AnalysPassportTable.Volume AS Volume, AnalysPassportTable.CC, AnalysPassportTable.DD, AnalysPassportTable.VOil," +
                   " AnalysPassportTable.VGas, AnalysPassportTable.DOil, AnalysPassportTable.DGas, AnalysPassportTable.DChrom," +
                   " AnalysPassportTable.Buble, AnalysPassportTable.FreeGas, FactorIncrease.FactorIncrease, FactorDecrease.FactorDecrease, AnalysPassportTable.IsVerified " +
                   "FROM AnalysOperator INNER JOIN (OperatorAnalysis INNER JOIN (SamplingOperator INNER JOIN" +
                   " (TransformerPlace INNER JOIN (TransformerStation INNER JOIN (SamplingReason INNER JOIN (FactorIncrease INNER JOIN (FactorDecrease INNER JOIN (TransformerCapacity INNER JOIN" +
                   " (TransformerPassportTable INNER JOIN AnalysPassportTable ON TransformerPassportTable.TransformerKey = AnalysPassportTable.TransformerKey) ON TransformerCapacity.TransformerCapacityKey = TransformerPassportTable.TransformerCapacityKey) ON FactorDecrease.FactorDecreaseKey=AnalysPassportTable.FactorDecreaseKey) ON FactorIncrease.FactorIncreaseKey=AnalysPassportTable.FactorIncreaseKey) ON SamplingReason.SamplingReasonKey = AnalysPassportTable.SamplingReasonKey) ON TransformerStation.TransformerStationKey = TransformerPassportTable.TransformerStationKey) ON TransformerPlace.TransformerPlaceKey = TransformerPassportTable.TransformerPlaceKey) ON" +
                   " SamplingOperator.SamplingOperatorKey = AnalysPassportTable.SamplingOperatorKey) ON OperatorAnalysis.OperatorAnalysisKey = AnalysPassportTable.OperatorAnalysisKey) ON AnalysOperator.AnalysOperatorKey = AnalysPassportTable.AnalysOperatorKey WHERE AnalysPassportTable.TransformerKey = " + key +
                   " ORDER BY (substr(AnalysPassportTable.AnalysDate, 7, 4) || '-' || substr(AnalysPassportTable.AnalysDate, 4, 2) || '-' || substr(AnalysPassportTable.AnalysDate, 1, 2) || ' ' ||" +
                   " CASE WHEN length(AnalysPassportTable.AnalysDate)> 18 THEN substr(AnalysPassportTable.AnalysDate, 12, length(AnalysPassportTable.AnalysDate)) " +
                   "ELSE '0' || substr(AnalysPassportTable.AnalysDate, 12, length(AnalysPassportTable.AnalysDate)) END);";
        }

        /// <summary>
        /// Возвращает строку с запросом кэтегории напряжения
        /// </summary>
        /// <returns></returns>
        public string SelectVoltage()
        {
            // Returns one row per SetupTable entry joined to its voltage class. Numeric limits are
            // cast to text so GetSetupTables can parse them with the invariant culture. The CAST
            // expressions carry no alias, so SQLite names each of those columns by the expression
            // text itself, and GetSetupTables looks them up by exactly those strings, for example
            // "CAST(SetupTable.H2 AS VARCHAR(15))". Adding an alias here would break those
            // lookups.
            return  
                   "SELECT VoltageClass.VoltageClassKey, SetupTable.SetupTableKey, SetupTable.VoltageSubclassKey, VoltageClass.VoltageClass, SetupTable.MultipleCO2, CAST(SetupTable.H2 AS VARCHAR(15)), CAST(SetupTable.CH4 AS VARCHAR(15)), CAST(SetupTable.C2H2 AS VARCHAR(15)), CAST(SetupTable.C2H4 AS VARCHAR(15)),"+
                   "CAST(SetupTable.C2H6 AS VARCHAR(15)), CAST(SetupTable.CO AS VARCHAR(15)), CAST(SetupTable.CO2 AS VARCHAR(15)), CAST(SetupTable.MCOPlen AS VARCHAR(15)), CAST(SetupTable.MCOFree AS VARCHAR(15)), CAST(SetupTable.MCO2PlenBefore10 AS VARCHAR(15)), CAST(SetupTable.MCO2FreeBefore10 AS VARCHAR(15)), CAST(SetupTable.MCO2PlenAfter10 AS VARCHAR(15)), CAST(SetupTable.MCO2FreeAfter10 AS VARCHAR(15)), CAST(SetupTable.ECxHy AS VARCHAR(15)), SetupTable.Guarantee, SetupTable.Multiple, CAST(SetupTable.H2PlenBefore5 AS VARCHAR(15)),"+
                   "CAST(SetupTable.H2FreeBefore5 AS VARCHAR(15)), CAST(SetupTable.H2PlenAfter5 AS VARCHAR(15)), CAST(SetupTable.H2FreeAfter5 AS VARCHAR(15)), CAST(SetupTable.CH4PlenBefore5 AS VARCHAR(15)), CAST(SetupTable.CH4FreeBefore5 AS VARCHAR(15)), CAST(SetupTable.CH4PlenAfter5 AS VARCHAR(15)), CAST(SetupTable.CH4FreeAfter5 AS VARCHAR(15)),"+
                   "CAST(SetupTable.ECxHyPlenBefore5 AS VARCHAR(15)), CAST(SetupTable.ECxHyFreeBefore5 AS VARCHAR(15)), CAST(SetupTable.ECxHyPlenAfter5 AS VARCHAR(15)), CAST(SetupTable.ECxHyFreeAfter5 AS VARCHAR(15)), CAST(SetupTable.C2H2Plen AS VARCHAR(15)), CAST(SetupTable.C2H2Free AS VARCHAR(15)), CAST(SetupTable.C2H4Plen AS VARCHAR(15)), CAST(SetupTable.C2H4Free AS VARCHAR(15)), CAST(SetupTable.C2H6Plen AS VARCHAR(15)), CAST(SetupTable.C2H6Free AS VARCHAR(15)), CAST(SetupTable.O2 AS VARCHAR(15)),"+
                   " CAST(SetupTable.N2 AS VARCHAR(15)), CAST(SetupTable.H2O AS VARCHAR(15)), CAST(SetupTable.Ионол AS VARCHAR(15))"+
                   "FROM VoltageClass INNER JOIN SetupTable ON VoltageClass.VoltageClassKey = SetupTable.VoltageClassKey;";
        }
        #endregion
        /// <summary>
        /// Возвращает строку подключения к БД по указанному пути
        /// </summary>
        /// <returns></returns>
        public string ConnectionString(string fileName)
        {
            // Builds the System.Data.SQLite connection string used by both Open and
            // BackupDatabase; Version=3 selects the SQLite 3 file format.
            return string.Format("Data Source={0}; Version=3;", fileName);
        }
        /// <summary>
        /// Открывает соединение с БД по указанному пути
        /// </summary>
        /// <returns></returns>
        public bool Open(string fileName, bool convert)
        {
            // Opens the shared connection. On failure it logs and returns false instead of
            // throwing, both when the file is absent and when opening fails.
            try
            {
                // With convert false, a missing file is rejected before any connection is made.
                // With convert true the existence check is skipped, so a path that does not exist
                // yet is still handed to SQLite.
                if (!convert && !File.Exists(fileName))
                    return false;

                // This assignment overwrites the field. The method does not close a connection
                // that is already open, so call Close before switching to another file.
                _connection = new SQLiteConnection(ConnectionString(fileName), true);
                _connection.Open();
                return true;
            }
            catch (Exception e)
            {
                Logger.Write(e);
                // On the failure path, Close drops the half-built connection. If the constructor
                // itself threw, the field still holds whatever it held before, and Close logs any
                // error it hits.
                Close();
                return false;
            }
        }
        /// <summary>
        /// Закрывает соединение с БД
        /// </summary>
        public void Close()
        {
            try
            {
                // Close, then Dispose, then set the field to null, in that order, so that
                // IsConnectionState reports false afterwards. When the field is already null, the
                // first call throws NullReferenceException, which is only logged, so calling Close
                // twice just adds a log entry.
                _connection.Close();
                _connection.Dispose();
                _connection = null;
            }
            catch (Exception e)
            {
                Logger.Write(e);
            }
        }
        /// <summary>
        /// Проверяет соединение с БД
        /// </summary>
        /// <returns></returns>
        public bool IsConnectionState()
        {
            try
            {
                // A null field means Open was never called, failed, or Close already ran. Any
                // state other than Open also counts as not connected, for example Closed after
                // BackupDatabase has disposed the connection.
                if (_connection == null)
                    return false;

                if (_connection.State == System.Data.ConnectionState.Open)
                    return true;

                return false;
            }
            catch (Exception e)
            {
                Logger.Write(e);
                return false;
            }
        }
        /// <summary>
        /// Выполняет SQL запрос не возвращающий результат
        /// </summary>
        public void NonExecuteQuery(string commandText)
        {
            // Runs one statement inside its own serializable transaction. If ExecuteNonQuery
            // throws, Commit is skipped and disposing the transaction rolls the statement back.
            // Nothing here catches the exception, so it reaches the caller.
            using (var command = new SQLiteCommand(_connection))
            {
                using (var transaction = _connection.BeginTransaction(System.Data.IsolationLevel.Serializable))
                {
                    command.CommandText = commandText;
                    command.ExecuteNonQuery();
                    transaction.Commit();
                }
            }
        }
        /// <summary>
        /// Выполняет пакет SQL запросов
        /// </summary>
        public void SerializeWithTransaction(List<string> queryList)
        {
            // Runs the whole list inside one transaction, so it is all or nothing: every statement
            // is committed, or, if any throws, the using block disposes the uncommitted
            // transaction and none are kept. An empty list commits an empty transaction.
            // InsertAnalyseToBase and AddTransformerFromExternalDb rely on this for their batches.
            using (var transaction = _connection.BeginTransaction(System.Data.IsolationLevel.Serializable))
            {
                foreach (var q in queryList)
                    using (var command = new SQLiteCommand(q, _connection))
                        command.ExecuteNonQuery();

                transaction.Commit();
            }
        }
        /// <summary>
        /// Выполняет SQL запрос и возвращает объект комманды
        /// </summary>
        public object ExecuteScalar(string commandText)
        {
            object o;
            using (var command = new SQLiteCommand(_connection))
            {
                command.CommandText = commandText;
                // ExecuteScalar yields the first column of the first row, or null when the query
                // returns no rows. GetSetupTables calls ToString on this result directly, so its
                // subclass query must find a row.
                o = command.ExecuteScalar();
            }
            return o;
        }
        /// <summary>
        /// Возвращает читатель с строками для SQL запроса
        /// </summary>
        public SQLiteDataReader GetReader(string commandText)
        {
            // The command is not disposed here. Callers must dispose the reader. SQLite names a
            // selected column without its table prefix (TransformerPlace.TransformerPlaceKey comes
            // back as TransformerPlaceKey), so rows are read by the bare column name.
            var command = _connection.CreateCommand();
            command.CommandText = commandText;
            return command.ExecuteReader();
        }
        /// <summary>
        /// Возвращает ключи для SQL запрса
        /// </summary>
        public ObservableCollection<int> GetIdCollection(string query, string value)
        {
            // Collects one integer per row from the named column. Each value is turned to text and
            // parsed with int.Parse, so a NULL column (DBNull prints as an empty string) or
            // non-integer text throws FormatException to the caller.
            var idCollection = new ObservableCollection<int>();
            using (var reader = GetReader(query))
            {
                while (reader.Read())
                {
                    var id = int.Parse(reader[value].ToString());
                    idCollection.Add(id);
                }
            }
            return idCollection;
        }
        /// <summary>
        /// Возвращает коллекцию строк для SQL запрса
        /// </summary>
        public ObservableCollection<string> GetStringCollection(string query, string value)
        {
            var stringCollection = new ObservableCollection<string>();
            using (var reader = GetReader(query))
            {
                while (reader.Read())
                {
                    // Same loop as GetIdCollection, but it keeps the raw text, so NULL columns
                    // come back as empty strings instead of throwing.
                    var stringValue = reader[value].ToString();
                    stringCollection.Add(stringValue);
                }
            }
            return stringCollection;
        }
        /// <summary>
        /// Запрос последнего ID выбранной таблицы
        /// </summary>
        public int GetLastId(string table, string idName)
        {
            // Finds the largest key in a table so callers can use it plus one as the next key. It
            // reads the whole table with SELECT * and parses the key column row by row.
            var idCollection = new ObservableCollection<int>();
            try
            {
                var query = string.Format("SELECT * FROM {0}", table);
                idCollection = GetIdCollection(query, idName);
            }
            catch (Exception e) { Logger.Write(e); }
            // Adding 0 before Max keeps Max from throwing on an empty collection. An empty table,
            // or a failed query that was logged, therefore yields 0, and the first new key becomes
            // 1. Example: keys 1, 4 and 7 give 7, and the caller inserts 8.
            idCollection.Add(0);
            return idCollection.Max();
        }
        /// <summary>
        /// Экранирует строковое значение для вставки в SQL запрос
        /// </summary>
        private static string SqlText(string value)
        {
            // Doubles single quotes so the value can sit inside a '...' SQL literal: it's becomes
            // it''s. A null value stays null; string concatenation treats it as empty, but a
            // chained .Replace on the result throws NullReferenceException.
            return value == null ? null : value.Replace("'", "''");
        }
        /// <summary>
        /// Возвращает ключ записи таблицы по значению указанного поля
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="recordName"></param>
        /// <param name="value"></param>
        /// <param name="idName"></param>
        /// <returns></returns>
        public int GetIdByName(string tableName, string recordName, string value, string idName)
        {
            ObservableCollection<int> idCollection;
            try
            {
                // Builds an equality lookup on one column and reads the key column from every
                // matching row. The value is escaped and quoted. Table and column names are
                // inserted verbatim, so they must be real identifiers.
                var query = string.Format("SELECT * FROM {0} WHERE {1}='{2}'", tableName, recordName, SqlText(value));
                idCollection = GetIdCollection(query, idName);
            }
            catch (Exception e)
            {
                Logger.Write(e);
                // Any failure in the query or in parsing is logged and turned into key 1 instead
                // of an exception.
                return 1;
            }
            // When several rows share the value, only the first matching key is used. An empty
            // result makes this index throw ArgumentOutOfRangeException, which is outside the try
            // and reaches the caller.
            return idCollection[0];
        }
        /// <summary>
        /// Возвращает коллекцию оборудования вне нормы
        /// </summary>
        public ObservableCollection<DefectiveTransformer> GetTransformerFromPlace(int placeKey)
        {
            // Builds the list of transformers on one place, each with its latest analysis and a
            // defect flag. It works in two passes: the first reader fills the list and is disposed
            // before the second pass runs one more query per transformer, so only one reader is
            // open at a time.
            var defTransformers = new ObservableCollection<DefectiveTransformer>();
            //создаем запрос для получения информации об по трансформаторе по ключу
            string queryTransformer =
                "SELECT TransformerStation.TransformerStation, TransformerPlace.TransformerPlace, TransformerPassportTable.TransformerKey, TransformerPassportTable.TransformerName, TransformerPassportTable.PlantNum, TransformerPassportTable.BeginWorkDate, VoltageClass.VoltageClass, VoltageClass.Transformer, "+
                "OilType.OilType, OilProtectionType.OilProtectionType FROM TransformerPlace INNER JOIN("+
                "OilType INNER JOIN(OilProtectionType INNER JOIN(VoltageClass INNER JOIN(TransformerStation INNER JOIN TransformerPassportTable ON TransformerStation.TransformerStationKey = TransformerPassportTable.TransformerStationKey) ON VoltageClass.VoltageClassKey = TransformerPassportTable.VoltageClassKey) ON OilProtectionType.OilProtectionTypeKey = TransformerPassportTable.OilProtectionTypeKey) ON OilType.OilTypeKey = TransformerPassportTable.OilTypeKey) ON TransformerPlace.TransformerPlaceKey = TransformerPassportTable.TransformerPlaceKey WHERE TransformerPlace.TransformerPlaceKey = " + placeKey + ";";
            //заполняем лист объектов с характеристиками оборудования
            using (var reader = GetReader(queryTransformer))
                while (reader.Read())
                {
                    var defectiveTransformer = new DefectiveTransformer();
                    defectiveTransformer.Key = Convert.ToInt32(reader["TransformerKey"].ToString());
                    defectiveTransformer.Station = reader["TransformerStation"].ToString();
                    defectiveTransformer.Place = reader["TransformerPlace"].ToString();
                    defectiveTransformer.TransformerName = reader["TransformerName"].ToString();
                    defectiveTransformer.PlantNum = reader["PlantNum"].ToString();
                    // BeginWorkDate is stored as text and parsed day-first in ru-RU. This method
                    // has no try, so an unparsable date throws out of it.
                    defectiveTransformer.BeginWorkDate = DateTime.Parse(reader["BeginWorkDate"].ToString(), _culture);
                    defectiveTransformer.VoltageClass = reader["VoltageClass"].ToString();
                    // The VoltageClass.Transformer column holds an integer that is cast straight
                    // to DeviceType. SaveVoltageClass writes 0 there for transformer classes and 1
                    // for others, so the numeric values of DeviceType decide how those stored
                    // numbers are classified.
                    defectiveTransformer.DeviceType = (DeviceType) int.Parse(reader["Transformer"].ToString());
                    defectiveTransformer.OilType = reader["OilType"].ToString();
                    defectiveTransformer.OilProtectionType = reader["OilProtectionType"].ToString();

                    defTransformers.Add(defectiveTransformer);
                }
            //для каждого из набора оборудования смотрим какой последний характер имел их анализ на газ
            foreach (var transformer in defTransformers)
            {
                //задаем необходимые пределы по газам
                var setupTable = GetLimitsByTransformer(transformer);

                // Selects the newest analysis of one transformer. AnalysDate is day-first text
                // that does not sort by time, so the expression rebuilds it as a sortable key:
                // characters 7–10 give the year, 4–5 the month, 1–2 the day, and everything from
                // character 12 the time. A 19-character dd.MM.yyyy HH:mm:ss value keeps its time.
                // An 18-character value with a one-digit hour gets a leading '0', so 9:15:00
                // becomes 09:15:00 and sorts before 14:15:00. LIMIT 1 after the descending sort
                // keeps only the newest row.
                string queryLastAnalyse =
                    "SELECT AnalysPassportTable.AnalysPassportTableKey, AnalysPassportTable.AnalysDate, AnalysOperator.AnalysOperator, AnalysPassportTable.H2, AnalysPassportTable.CH4, AnalysPassportTable.C2H2, AnalysPassportTable.C2H4, AnalysPassportTable.C2H6, AnalysPassportTable.CO, AnalysPassportTable.CO2, AnalysPassportTable.O2, AnalysPassportTable.N2, AnalysPassportTable.H2O, AnalysPassportTable.Ионол,"+
                    "(substr(AnalysPassportTable.AnalysDate, 7, 4) || '-' || substr(AnalysPassportTable.AnalysDate, 4, 2) || '-' || substr(AnalysPassportTable.AnalysDate, 1, 2) || ' ' ||" +
                                " CASE WHEN length(AnalysPassportTable.AnalysDate)> 18 THEN substr(AnalysPassportTable.AnalysDate, 12, length(AnalysPassportTable.AnalysDate)) " +
                                "ELSE '0' || substr(AnalysPassportTable.AnalysDate, 12, length(AnalysPassportTable.AnalysDate)) END ) " +
                                "AS AnalyseDate FROM AnalysPassportTable INNER JOIN AnalysOperator ON AnalysPassportTable.AnalysOperatorKey = AnalysOperator.AnalysOperatorKey WHERE TransformerKey=" + transformer.Key +
                    " ORDER BY AnalyseDate DESC LIMIT 1;";

                // At most one row is read. For a transformer with no analyses, LastAnalyse stays
                // unset and IsDefective and ECxHy are left untouched.
                using (var reader = GetReader(queryLastAnalyse))
                    while (reader.Read())
                    {
                        var analyse = new Analyse();
                        analyse.Key = Convert.ToInt32(reader["AnalysPassportTableKey"].ToString());
                        analyse.AnalyseDate = reader["AnalysDate"].ToString();
                        analyse.AnalyseOperator = reader["AnalysOperator"].ToString();
                        // Each element starts Black, with its limit from the setup row formatted
                        // in ru-RU, so IsExistDefect can parse the limit back with the same
                        // culture.
                        analyse.H2 = new Element {MeasuredValue = reader["H2"].ToString(), Color = "Black", LimitValue = setupTable.H2.ToString(_culture)};
                        analyse.CH4 = new Element { MeasuredValue = reader["CH4"].ToString(), Color = "Black", LimitValue = setupTable.Ch4.ToString(_culture) };
                        analyse.C2H2 = new Element { MeasuredValue = reader["C2H2"].ToString(), Color = "Black", LimitValue = setupTable.C2H2.ToString(_culture) };
                        analyse.C2H4 = new Element { MeasuredValue = reader["C2H4"].ToString(), Color = "Black", LimitValue = setupTable.C2H4.ToString(_culture) };
                        analyse.C2H6 = new Element { MeasuredValue = reader["C2H6"].ToString(), Color = "Black", LimitValue = setupTable.C2H6.ToString(_culture) };
                        analyse.CO = new Element { MeasuredValue = reader["CO"].ToString(), Color = "Black", LimitValue = setupTable.CO.ToString(_culture) };
                        analyse.CO2 = new Element { MeasuredValue = reader["CO2"].ToString(), Color = "Black", LimitValue = setupTable.Co2.ToString(_culture) };
                        analyse.Ionol = new Element { MeasuredValue = reader["Ионол"].ToString(), Color = "Black", LimitValue = setupTable.Ionol.ToString(_culture) };
                        //проверяем есть ли дефекты
                        var eCxHy = double.Parse(analyse.CH4.MeasuredValue.Split('+')[0], _culture) + double.Parse(analyse.C2H2.MeasuredValue.Split('+')[0], _culture) + 
                                    double.Parse(analyse.C2H4.MeasuredValue.Split('+')[0], _culture) + double.Parse(analyse.C2H6.MeasuredValue.Split('+')[0], _culture);
                        // The sum above adds CH4, C2H2, C2H4 and C2H6, each taken as the number
                        // before any '+' in its stored text. For example, 10, 2+1, 5 and 3 give 10
                        // + 2 + 5 + 3 = 20. A value that is empty or is not a ru-RU number throws
                        // out of the method.
                        transformer.ECxHy = eCxHy;
                        // As a side effect, IsExistDefect recolours the elements Red or Black, so
                        // LastAnalyse carries that colouring. IsDefective is only ever set to true
                        // here; nothing resets it.
                        if (IsExistDefect(analyse, transformer.DeviceType, setupTable.ECxHy, transformer.ECxHy))
                            transformer.IsDefective = true;
                        transformer.LastAnalyse = analyse;
                    }
            }
            return defTransformers;
        }
        /// <summary>
        /// Возвращает предельные значения для указанного трнаформаора\реактора
        /// </summary>
        private SetupTable GetLimitsByTransformer(Transformer transformer)
        {
            // Picks the limit row for a transformer or other device and adjusts it. GetSetupTables
            // builds new objects from the database on every call, so the adjustments below change
            // only this method's result and no shared state.
            var setupTableCollection = GetSetupTables();
            var limits = new SetupTable();
            foreach (var setupTable in setupTableCollection)
            {
                // A row qualifies when its Name equals the device's voltage class text. For
                // DeviceType.Transformer only rows with Guarantee below 4 count, for
                // DeviceType.Enter only Guarantee 2, and other device types match nothing. When
                // several rows qualify, the last one in query order wins; when none does, the
                // default SetupTable created above is used unchanged.
                if (setupTable.Name.Equals(transformer.VoltageClass))
                    if (transformer.DeviceType == DeviceType.Transformer && setupTable.Guarantee < 4)
                        limits = setupTable;
                    else if (transformer.DeviceType == DeviceType.Enter && setupTable.Guarantee == 2)
                        limits = setupTable;
            }
            //для трансформатора делаем проверку для CO и CO2          
            if (transformer.DeviceType == DeviceType.Transformer)
            {
                // With MultipleCo2 set, the CO and CO2 limits come from the M* columns, chosen by
                // oil protection type and by age. Without it, the row's plain CO and CO2 values
                // stay.
                if (limits.MultipleCo2)
                {
                    if (transformer.OilProtectionType.Equals("открытый расширитель"))
                    {
                        limits.CO = limits.MCoFree;
                        // Age is the difference of calendar years only, whatever the month. A unit
                        // that started 11 calendar years before the current year takes the After10
                        // value; one that started exactly 10 years before takes Before10.
                        limits.Co2 = (DateTime.Now.Year - transformer.BeginWorkDate.Year) > 10 ? limits.MCo2FreeAfter10 : limits.MCo2FreeBefore10;
                    }
                    else
                    {
                        limits.CO = limits.MCoPlen;
                        limits.Co2 = (DateTime.Now.Year - transformer.BeginWorkDate.Year) > 10 ? limits.MCo2PlenAfter10 : limits.MCo2PlenBefore10;
                    }
                }
                else
                {
                    limits.CO = limits.CO;
                    limits.Co2 = limits.Co2;
                }
            }
            else
            {
                // For non-transformer devices only H2, C2H2 and ECxHy are set, because
                // IsExistDefect checks nothing else for them. Each stored value is multiplied by
                // 10^-4, so a stored 1000 becomes 0.1.
                if (transformer.OilType.Equals("Т-750"))
                {
                    limits.H2 = limits.H2 * Math.Pow(10, -4);
                    limits.C2H2 = limits.C2H2 * Math.Pow(10, -4);
                    limits.ECxHy = limits.ECxHy * Math.Pow(10, -4);
                }
                else if (transformer.OilType.Equals("ГК"))
                {
                    // For this oil type the limits are taken from other columns of the same row,
                    // each scaled by 10^-4: C2H4 feeds H2, C2H6 feeds C2H2, and CH4 feeds ECxHy.
                    // GetAllAnalyses uses the same column mapping for H2 and C2H2, but without the
                    // scaling.
                    limits.H2 = limits.C2H4 * Math.Pow(10, -4);
                    limits.C2H2 = limits.C2H6 * Math.Pow(10, -4);
                    limits.ECxHy = limits.Ch4 * Math.Pow(10, -4);
                }
                else
                {
                    // Any other oil type gets fixed limits instead of table values: 1000, 5 and
                    // 300, scaled by 10^-4 to 0.1, 0.0005 and 0.03.
                    limits.H2 = 1000 * Math.Pow(10, -4);
                    limits.C2H2 = 5 * Math.Pow(10, -4);
                    limits.ECxHy = 300 * Math.Pow(10, -4);
                }
            }
            return limits;
        }
        /// <summary>
        /// Проверяет наличие газов вне нормы для оборудования
        /// </summary>
        private bool IsExistDefect(Analyse analyse, DeviceType deviceType, double setupTableECxHy, double eCxHy)
        {
            // Colours each checked element Red when its measured value exceeds its limit, Black
            // otherwise, and returns true if anything is Red. Only the part of the measured value
            // before '+' is used, and both sides are parsed in ru-RU. A value equal to the limit
            // is not a defect: 50 against a limit of 50 stays Black.
            if (deviceType == DeviceType.Transformer)
            {
                analyse.H2.Color = double.Parse(analyse.H2.MeasuredValue.Split('+')[0], _culture) > double.Parse(analyse.H2.LimitValue, _culture) ? "Red" : "Black";
                analyse.CH4.Color = double.Parse(analyse.CH4.MeasuredValue.Split('+')[0], _culture) > double.Parse(analyse.CH4.LimitValue, _culture) ? "Red" : "Black";
                analyse.C2H2.Color = double.Parse(analyse.C2H2.MeasuredValue.Split('+')[0], _culture) > double.Parse(analyse.C2H2.LimitValue, _culture) ? "Red" : "Black";
                analyse.C2H4.Color = double.Parse(analyse.C2H4.MeasuredValue.Split('+')[0], _culture) > double.Parse(analyse.C2H4.LimitValue, _culture) ? "Red" : "Black";
                analyse.C2H6.Color = double.Parse(analyse.C2H6.MeasuredValue.Split('+')[0], _culture) > double.Parse(analyse.C2H6.LimitValue, _culture) ? "Red" : "Black";
                analyse.CO.Color = double.Parse(analyse.CO.MeasuredValue.Split('+')[0], _culture) > double.Parse(analyse.CO.LimitValue, _culture) ? "Red" : "Black";
                analyse.CO2.Color = double.Parse(analyse.CO2.MeasuredValue.Split('+')[0], _culture) > double.Parse(analyse.CO2.LimitValue, _culture) ? "Red" : "Black";

                // For transformers, only these seven gases decide the result; O2, N2, H2O and
                // Ionol are neither coloured nor checked.
                return (analyse.H2.Color.Equals("Red") || analyse.CH4.Color.Equals("Red") ||
                        analyse.C2H2.Color.Equals("Red") || analyse.C2H4.Color.Equals("Red") ||
                        analyse.C2H6.Color.Equals("Red") || analyse.CO.Color.Equals("Red") || analyse.CO2.Color.Equals("Red"));

            }
            else
            {
                // Other devices check H2 and C2H2 against their limits, plus the summed
                // hydrocarbons against the ECxHy limit. That last test sets no colour, so a device
                // can be reported defective while every element stays Black.
                analyse.H2.Color = double.Parse(analyse.H2.MeasuredValue.Split('+')[0], _culture) > double.Parse(analyse.H2.LimitValue, _culture) ? "Red" : "Black";
                analyse.C2H2.Color = double.Parse(analyse.C2H2.MeasuredValue.Split('+')[0], _culture) > double.Parse(analyse.C2H2.LimitValue, _culture) ? "Red" : "Black";
                return (analyse.H2.Color.Equals("Red") || analyse.C2H2.Color.Equals("Red") || eCxHy > setupTableECxHy);
            }
        }
        /// <summary>
        /// Возвращает имена, цвета и ключи трансформаторов для SQL запроса
        /// </summary>
        public ObservableCollection<Tuple<string, string, int>> GetTransformersAndColor(string query, string tName,
            string tColor, string tKey)
        {
            // Reads three columns, named by the caller, into tuples of name, colour text and key.
            // The key column must parse as int, or the exception reaches the caller.
            var items = new ObservableCollection<Tuple<string, string, int>>();
            using (var reader = GetReader(query))
                while (reader.Read())
                {
                    var transformerName = reader[tName].ToString();
                    var transformerColor = reader[tColor].ToString();
                    var transformerKey = int.Parse(reader[tKey].ToString());
                    items.Add(new Tuple<string, string, int>(transformerName, transformerColor, transformerKey));
                }
            return items;
        }
        /// <summary>
        /// Возвращает список цветов из базы для трансформаторов
        /// </summary>
        public ObservableCollection<TransformerColor> GetTransformerColors()
        {
            // Each distinct FrequentlyControlled value becomes one entry whose value and display
            // name are the same stored text, including an empty string for NULL.
            const string query = "SELECT DISTINCT FrequentlyControlled FROM TransformerPassportTable;";
            var transformerColors = new ObservableCollection<TransformerColor>();
            using (var reader = GetReader(query))
                while (reader.Read())
                {
                    var name = reader["FrequentlyControlled"].ToString();
                    transformerColors.Add(new TransformerColor {ColorValue = name, ColorName = name});
                }
            return transformerColors;
        }
        /// <summary>
        /// Возвращает иерархическое дерево TransformerStation->TransformerPlace->TransformerPassportTable для формы moveTree
        /// </summary>
        /// <returns></returns>
        public List<TransformerStation> GetStationsForMoving()
        {
            var stationsList = new List<TransformerStation>();
            // GROUP BY on the station name returns one row per distinct name, so two keys that
            // share a name appear once, with whichever key SQLite takes for that group.
            const string stationsQuery = "SELECT DISTINCT * FROM TransformerStation GROUP BY TransformerStation;";
            try
            {
                using (var reader = GetReader(stationsQuery))
                    while (reader.Read())
                    {
                        var stationId = int.Parse(reader["TransformerStationKey"].ToString());
                        var transformerStation = new TransformerStation();
                        transformerStation.StationKey = stationId;
                        transformerStation.Station = reader["TransformerStation"].ToString();
                        // Each station row calls GetPlacesForMoving, which in turn runs
                        // GetTransformersForMoving for each place, all while this reader is still
                        // open. Building the tree therefore costs one query per station and one
                        // per place. A failure anywhere is logged, and the stations read so far
                        // are returned.
                        transformerStation.Places = new List<TransformerPlace>(GetPlacesForMoving(stationId));
                        stationsList.Add(transformerStation);
                    }
            }
            catch (Exception e) { Logger.Write(e); }
            return stationsList;
        }
        /// <summary>
        /// Возвращает список подстанций
        /// </summary>
        public List<Station> GetStations(string query)
        {
            var stationsList = new List<Station>();
            try
            {
                using (var reader = GetReader(query))
                    while (reader.Read())
                    {
                        // Columns are read by position, so the caller's query must select the key
                        // first and the name second, and the key must parse as int.
                        var stationId = int.Parse(reader[0].ToString());
                        var stationWithId = reader[1];
                        var station = new Station();
                        station.StationKey = stationId;
                        station.StationName = stationWithId.ToString();
                        stationsList.Add(station);
                    }
            }
            catch (Exception e) { Logger.Write(e); }
            return stationsList;
        }
        /// <summary>
        /// Возвращает присоединения подстанции вместе с их трансформаторами для формы moveTree
        /// </summary>
        public ObservableCollection<TransformerPlace> GetPlacesForMoving(int stationId)
        {
            var placesList = new List<TransformerPlace>();
            // Only places that hold at least one transformer of this station appear, because both
            // joins are inner. GROUP BY TransformerPlace folds rows with the same place name into
            // one, so the key read below is one of that group's keys.
            var placesQuery = "SELECT TransformerPlace.TransformerPlaceKey, TransformerPlace.TransformerPlace, TransformerPassportTable.TransformerKey " +
                              "FROM TransformerPlace INNER JOIN (TransformerStation INNER JOIN TransformerPassportTable ON TransformerPassportTable.TransformerStationKey=TransformerStation.TransformerStationKey) " +
                              "ON TransformerPlace.TransformerPlaceKey=TransformerPassportTable.TransformerPlaceKey WHERE TransformerStation.TransformerStationKey=" + stationId +
                              " GROUP BY TransformerPlace;";
            try
            {
                using (var reader = GetReader(placesQuery))
                    while (reader.Read())
                    {
                        var placeId = int.Parse(reader["TransformerPlaceKey"].ToString());
                        var transformerPlace = new TransformerPlace();
                        transformerPlace.PlaceKey = placeId;
                        transformerPlace.Place = reader["TransformerPlace"].ToString();
                        // Transformers are fetched again by both station key and place key, so
                        // each place node lists only this station's units.
                        transformerPlace.Transformers = new List<TransformerTree>(GetTransformersForMoving(stationId, placeId));
                        placesList.Add(transformerPlace);
                    }
            }
            catch (Exception e) { Logger.Write(e); }
            return new ObservableCollection<TransformerPlace>(placesList);
        }
        /// <summary>
        /// Возвращает список присоединений
        /// </summary>
        public List<Place> GetPlaces(string query)
        {
            var placesList = new List<Place>();
            try
            {
                using (var reader = GetReader(query))
                    while (reader.Read())
                    {
                        // The caller's query must return columns named TransformerPlaceKey and
                        // TransformerPlace. A missing column or a non-integer key stops the loop;
                        // the error is logged and the places read so far are returned.
                        var placeWithId = int.Parse(reader["TransformerPlaceKey"].ToString());
                        var place = new Place
                        {
                            PlaceKey = placeWithId,
                            PlaceName = reader["TransformerPlace"].ToString()
                        };
                        placesList.Add(place);
                    }
            }
            catch (Exception e) { Logger.Write(e); }
            return placesList;
        }
        /// <summary>
        /// Возвращает список Analyse для трансформатора
        /// </summary>
        public List<Analyse> GetAnalysesByTransformerId(int transformerId)
        {
            var analyses = new List<Analyse>();
            // Uses SelectAnalyse, so rows come back in chronological order of AnalysDate. Only
            // analyses whose lookup keys all resolve through its inner joins are listed.
            var query = SelectAnalyse(transformerId);
            try
            {
                using (var reader = GetReader(query))
                    while (reader.Read())
                    {
                        // Every element gets limit "0" and colour Black, so this list carries no
                        // comparison with setup limits; GetAllAnalyses is the variant that fills
                        // in limits. Buble, FreeGas and IsVerified are true only when the stored
                        // text is exactly "1".
                        var analyse = new Analyse
                        {
                            Key = int.Parse(reader["AnalysPassportTableKey"].ToString()),
                            SamplingDate = reader["SamplingDate"].ToString(),
                            SamplingPlace = reader["SamplingPlace"].ToString(),
                            SamplingOperator = reader["SamplingOperator"].ToString(),
                            AnalyseOperator = reader["AnalysOperator"].ToString(),
                            OperatorAnalysis = reader["OperatorAnalysis"].ToString(),
                            SamplingReason = reader["SamplingReason"].ToString(),
                            ChargeInSampling = reader["ChargeInSampling"].ToString(),
                            OilTemperature = reader["OilTemperatureInSampling"].ToString(),
                            AnalyseDate = reader["AnalysDate"].ToString(),
                            ChromName = reader["ChromName"].ToString(),
                            H2 =
                                new Element
                                {
                                    MeasuredValue = reader["H2"].ToString(),
                                    Color = "Black",
                                    LimitValue = "0"
                                },
                            CH4 =
                                new Element
                                {
                                    MeasuredValue = reader["CH4"].ToString(),
                                    Color = "Black",
                                    LimitValue = "0"
                                },
                            C2H2 =
                                new Element
                                {
                                    MeasuredValue = reader["C2H2"].ToString(),
                                    Color = "Black",
                                    LimitValue = "0"
                                },
                            C2H4 =
                                new Element
                                {
                                    MeasuredValue = reader["C2H4"].ToString(),
                                    Color = "Black",
                                    LimitValue = "0"
                                },
                            C2H6 =
                                new Element
                                {
                                    MeasuredValue = reader["C2H6"].ToString(),
                                    Color = "Black",
                                    LimitValue = "0"
                                },
                            CO =
                                new Element
                                {
                                    MeasuredValue = reader["CO"].ToString(),
                                    Color = "Black",
                                    LimitValue = "0"
                                },
                            CO2 =
                                new Element
                                {
                                    MeasuredValue = reader["CO2"].ToString(),
                                    Color = "Black",
                                    LimitValue = "0"
                                },
                            O2 =
                                new Element
                                {
                                    MeasuredValue = reader["O2"].ToString(),
                                    Color = "Black",
                                    LimitValue = "0"
                                },
                            N2 =
                                new Element
                                {
                                    MeasuredValue = reader["N2"].ToString(),
                                    Color = "Black",
                                    LimitValue = "0"
                                },
                            H2O =
                                new Element
                                {
                                    MeasuredValue = reader["H2O"].ToString(),
                                    Color = "Black",
                                    LimitValue = "0"
                                },
                            Ionol =
                                new Element
                                {
                                    MeasuredValue = reader["Ионол"].ToString(),
                                    Color = "Black",
                                    LimitValue = "0"
                                },
                            Volume = reader["Volume"].ToString(),
                            CC = reader["CC"].ToString(),
                            DD = reader["DD"].ToString(),
                            VOil = reader["VOil"].ToString(),
                            VGas = reader["VGas"].ToString(),
                            DOil = reader["DOil"].ToString(),
                            DGas = reader["DGas"].ToString(),
                            DChrom = reader["DChrom"].ToString(),
                            Buble = reader["Buble"].ToString().Equals("1"),
                            FreeGas = reader["FreeGas"].ToString().Equals("1"),
                            FactorIncrease = reader["FactorIncrease"].ToString(),
                            FactorDecrease = reader["FactorDecrease"].ToString(),
                            IsVerified = reader["IsVerified"].ToString().Equals("1")
                        };
                        analyses.Add(analyse);
                    }
            }
            catch (Exception e) { Logger.Write(e); }
            return analyses;
        }
        /// <summary>
        /// Возвращает список трансформаторов
        /// </summary>
        public ObservableCollection<TransformerTree> GetTransformersForMoving(int stationId, int placeId)
        {
            var transformers = new List<TransformerTree>();
            // Selects units by both station key and place key, so a place shared by several
            // stations shows only this station's units.
            var transformersQuery = "SELECT * FROM TransformerPassportTable WHERE" +
                                    " TransformerStationKey=" + stationId +
                                    " AND" +
                                    " TransformerPlaceKey=" + placeId + ";";
            try
            {
                using (var reader = GetReader(transformersQuery))
                    while (reader.Read())
                    {
                        var transformer = new TransformerTree();
                        transformer.TransformerKey = int.Parse(reader["TransformerKey"].ToString());
                        transformer.TransformerName = reader["TransformerName"].ToString();
                        transformers.Add(transformer);
                    }
            }
            catch (Exception e) { Logger.Write(e); }
            return new ObservableCollection<TransformerTree>(transformers);
        }
        /// <summary>
        /// Возвращает список анализов
        /// </summary>
        public ObservableCollection<Analyse> GetAllAnalyses(Transformer selectedTransformer)
        {
            // Without a transformer or an oil type there is nothing to pick limits from, so an
            // empty collection is returned without querying.
            if (selectedTransformer == null || string.IsNullOrEmpty(selectedTransformer.OilType))
                return new ObservableCollection<Analyse>();

            // The last setup row whose Name matches the voltage class wins. Unlike
            // GetLimitsByTransformer, this does not check Guarantee. With no match, the default
            // SetupTable is used.
            var oilCompareAnalyses = new SetupTable();
            foreach (var setupTable in GetSetupTables())
                if (setupTable.Name.Equals(selectedTransformer.VoltageClass))
                    oilCompareAnalyses = setupTable;

            // The CO and CO2 limits follow the same rule as GetLimitsByTransformer: when
            // MultipleCo2 is set, the M* columns chosen by protection type and by calendar-year
            // age above 10; otherwise the plain columns. Here the protection type is compared with
            // a resource string instead of a literal.
            double coNonGerm, co2NonGerm;
            if (oilCompareAnalyses.MultipleCo2)
            {
                if (selectedTransformer.OilProtectionType.Equals(Resources.EnergyConnection_GetAllAnalyses_открытый_расширитель))
                {
                    coNonGerm = oilCompareAnalyses.MCoFree;
                    co2NonGerm = (DateTime.Now.Year - selectedTransformer.BeginWorkDate.Year) > 10
                        ? oilCompareAnalyses.MCo2FreeAfter10
                        : oilCompareAnalyses.MCo2FreeBefore10;
                }
                else
                {
                    coNonGerm = oilCompareAnalyses.MCoPlen;
                    co2NonGerm = (DateTime.Now.Year - selectedTransformer.BeginWorkDate.Year) > 10
                        ? oilCompareAnalyses.MCo2PlenAfter10
                        : oilCompareAnalyses.MCo2PlenBefore10;
                }
            }
            else
            {
                coNonGerm = oilCompareAnalyses.CO;
                co2NonGerm = oilCompareAnalyses.Co2;
            }

            // h2Germ and C2H2Germ are the H2 and C2H2 limits for non-transformer devices. They
            // stay 0 for any oil type other than the two handled below. Unlike
            // GetLimitsByTransformer, they are not scaled by 10^-4 and have no fixed fallback
            // values.
            double h2Germ = 0;
            double C2H2Germ = 0;
            if (selectedTransformer.OilType.Equals(Resources.EnergyConnection_GetAllAnalyses_Т_750))
            {
                h2Germ = oilCompareAnalyses.H2;
                C2H2Germ = oilCompareAnalyses.C2H2;
            }
            else if (selectedTransformer.OilType.Equals(Resources.EnergyConnection_GetAllAnalyses_ГК))
            {
                h2Germ = oilCompareAnalyses.C2H4;
                C2H2Germ = oilCompareAnalyses.C2H6;
            }


            var analyses = new ObservableCollection<Analyse>();
            var query = SelectAnalyse(selectedTransformer.Key);
            try
            {
                using (var reader = GetReader(query))
                    while (reader.Read())
                    {
                        // Limits are formatted with "R" in the current thread culture.
                        // Transformers get a limit on every element. Other devices get h2Germ and
                        // C2H2Germ on H2 and C2H2, and "0" everywhere else. Every colour starts
                        // Black; nothing here compares values with limits.
                        var analyse = new Analyse
                        {
                            Key = int.Parse(reader["AnalysPassportTableKey"].ToString()),
                            SamplingDate = reader["SamplingDate"].ToString(),
                            SamplingPlace = reader["SamplingPlace"].ToString(),
                            SamplingOperator = reader["SamplingOperator"].ToString(),
                            AnalyseOperator = reader["AnalysOperator"].ToString(),
                            OperatorAnalysis = reader["OperatorAnalysis"].ToString(),
                            SamplingReason = reader["SamplingReason"].ToString(),
                            ChargeInSampling = reader["ChargeInSampling"].ToString(),
                            OilTemperature = reader["OilTemperatureInSampling"].ToString(),
                            AnalyseDate = reader["AnalysDate"].ToString(),
                            ChromName = reader["ChromName"].ToString(),
                            H2 =
                                new Element
                                {
                                    MeasuredValue = reader["H2"].ToString(),
                                    Color = "Black",
                                    LimitValue = selectedTransformer.DeviceType == DeviceType.Transformer ? oilCompareAnalyses.H2.ToString("R") : h2Germ.ToString("R")
                                },
                            CH4 =
                                new Element
                                {
                                    MeasuredValue = reader["CH4"].ToString(),
                                    Color = "Black",
                                    LimitValue = selectedTransformer.DeviceType == DeviceType.Transformer ? oilCompareAnalyses.Ch4.ToString("R") : "0"
                                },
                            C2H2 =
                                new Element
                                {
                                    MeasuredValue = reader["C2H2"].ToString(),
                                    Color = "Black",
                                    LimitValue = selectedTransformer.DeviceType == DeviceType.Transformer ? oilCompareAnalyses.C2H2.ToString("R") : C2H2Germ.ToString("R")
                                },
                            C2H4 =
                                new Element
                                {
                                    MeasuredValue = reader["C2H4"].ToString(),
                                    Color = "Black",
                                    LimitValue = selectedTransformer.DeviceType == DeviceType.Transformer ? oilCompareAnalyses.C2H4.ToString("R") : "0"
                                },
                            C2H6 =
                                new Element
                                {
                                    MeasuredValue = reader["C2H6"].ToString(),
                                    Color = "Black",
                                    LimitValue = selectedTransformer.DeviceType == DeviceType.Transformer ? oilCompareAnalyses.C2H6.ToString("R") : "0"
                                },
                            CO =
                                new Element
                                {
                                    MeasuredValue = reader["CO"].ToString(),
                                    Color = "Black",
                                    LimitValue = selectedTransformer.DeviceType == DeviceType.Transformer ? coNonGerm.ToString("R") : "0"
                                },
                            CO2 =
                                new Element
                                {
                                    MeasuredValue = reader["CO2"].ToString(),
                                    Color = "Black",
                                    LimitValue = selectedTransformer.DeviceType == DeviceType.Transformer ? co2NonGerm.ToString("R") : "0"
                                },
                            O2 =
                                new Element
                                {
                                    MeasuredValue = reader["O2"].ToString(),
                                    Color = "Black",
                                    LimitValue = selectedTransformer.DeviceType == DeviceType.Transformer ? oilCompareAnalyses.O2.ToString("R") : "0"
                                },
                            N2 =
                                new Element
                                {
                                    MeasuredValue = reader["N2"].ToString(),
                                    Color = "Black",
                                    LimitValue = selectedTransformer.DeviceType == DeviceType.Transformer ? oilCompareAnalyses.N2.ToString("R") : "0"
                                },
                            H2O =
                                new Element
                                {
                                    MeasuredValue = reader["H2O"].ToString(),
                                    Color = "Black",
                                    LimitValue = selectedTransformer.DeviceType == DeviceType.Transformer ? oilCompareAnalyses.H2O.ToString("R") : "0"
                                },
                            Ionol =
                                new Element
                                {
                                    MeasuredValue = reader["Ионол"].ToString(),
                                    Color = "Black",
                                    LimitValue = selectedTransformer.DeviceType == DeviceType.Transformer ? oilCompareAnalyses.Ionol.ToString("R") : "0"
                                },
                            Volume = reader["Volume"].ToString(),
                            CC = reader["CC"].ToString(),
                            DD = reader["DD"].ToString(),
                            VOil = reader["VOil"].ToString(),
                            VGas = reader["VGas"].ToString(),
                            DOil = reader["DOil"].ToString(),
                            DGas = reader["DGas"].ToString(),
                            DChrom = reader["DChrom"].ToString(),
                            Buble = reader["Buble"].ToString().Equals("1"),
                            FreeGas = reader["FreeGas"].ToString().Equals("1"),
                            FactorIncrease = reader["FactorIncrease"].ToString(),
                            FactorDecrease = reader["FactorDecrease"].ToString(),
                            IsVerified = reader["IsVerified"].ToString().Equals("1")
                        };
                        analyses.Add(analyse);
                    }
            }
            catch (Exception e) { Logger.Write(e); }
            return analyses;
        }
        /// <summary>
        /// Получает список категорий напряжения
        /// </summary>
        public ObservableCollection<SetupTable> GetSetupTables()
        {
            // Loads every setup row with its voltage class name. A parse error on any row is
            // logged and stops the loop, so the collection may hold only the rows read before it.
            var setupTables = new ObservableCollection<SetupTable>();
            var registryQuery = SelectVoltage();
            try
            {
                using (var reader = GetReader(registryQuery))
                    while (reader.Read())
                    {
                        var setupTable = new SetupTable();
                        setupTable.KeyVolt = int.Parse(reader["VoltageClassKey"].ToString());
                        setupTable.SetupKey = int.Parse(reader["SetupTableKey"].ToString());
                        setupTable.Name = reader["VoltageClass"].ToString();
                        // Flags are read as true only when the stored value prints as "1".
                        setupTable.MultipleCo2 = reader["MultipleCO2"].ToString().Equals("1");
                        setupTable.Guarantee = int.Parse(reader["Guarantee"].ToString());
                        // The cast limits come back as invariant-culture text with '.' decimals,
                        // so they are parsed with InvariantCulture instead of the ru-RU culture
                        // used for measured values. A NULL limit becomes an empty string and
                        // throws.
                        setupTable.H2 = double.Parse(reader["CAST(SetupTable.H2 AS VARCHAR(15))"].ToString(), CultureInfo.InvariantCulture);
                        setupTable.Ch4 = double.Parse(reader["CAST(SetupTable.CH4 AS VARCHAR(15))"].ToString(), CultureInfo.InvariantCulture);
                        setupTable.C2H2 = double.Parse(reader["CAST(SetupTable.C2H2 AS VARCHAR(15))"].ToString(), CultureInfo.InvariantCulture);
                        setupTable.C2H4 = double.Parse(reader["CAST(SetupTable.C2H4 AS VARCHAR(15))"].ToString(), CultureInfo.InvariantCulture);
                        setupTable.C2H6 = double.Parse(reader["CAST(SetupTable.C2H6 AS VARCHAR(15))"].ToString(), CultureInfo.InvariantCulture);
                        setupTable.CO = double.Parse(reader["CAST(SetupTable.CO AS VARCHAR(15))"].ToString(), CultureInfo.InvariantCulture);
                        setupTable.Co2 = double.Parse(reader["CAST(SetupTable.CO2 AS VARCHAR(15))"].ToString(), CultureInfo.InvariantCulture);
                        setupTable.ECxHy = double.Parse(reader["CAST(SetupTable.ECxHy AS VARCHAR(15))"].ToString(), CultureInfo.InvariantCulture);
                        setupTable.MCoFree = double.Parse(reader["CAST(SetupTable.MCOFree AS VARCHAR(15))"].ToString(), CultureInfo.InvariantCulture);
                        setupTable.MCoPlen = double.Parse(reader["CAST(SetupTable.MCOPlen AS VARCHAR(15))"].ToString(), CultureInfo.InvariantCulture);
                        setupTable.MCo2FreeBefore10 = double.Parse(reader["CAST(SetupTable.MCO2FreeBefore10 AS VARCHAR(15))"].ToString(), CultureInfo.InvariantCulture);
                        setupTable.MCo2PlenBefore10 = double.Parse(reader["CAST(SetupTable.MCO2PlenBefore10 AS VARCHAR(15))"].ToString(), CultureInfo.InvariantCulture);
                        setupTable.MCo2FreeAfter10 = double.Parse(reader["CAST(SetupTable.MCO2FreeAfter10 AS VARCHAR(15))"].ToString(), CultureInfo.InvariantCulture);
                        setupTable.MCo2PlenAfter10 = double.Parse(reader["CAST(SetupTable.MCO2PlenAfter10 AS VARCHAR(15))"].ToString(), CultureInfo.InvariantCulture);
                        setupTable.Multiple = reader["Multiple"].ToString().Equals("1");
                        setupTable.H2PlenBefore5 = double.Parse(reader["CAST(SetupTable.H2PlenBefore5 AS VARCHAR(15))"].ToString(), CultureInfo.InvariantCulture);
                        setupTable.H2FreeBefore5 = double.Parse(reader["CAST(SetupTable.H2FreeBefore5 AS VARCHAR(15))"].ToString(), CultureInfo.InvariantCulture);
                        setupTable.H2PlenAfter5 = double.Parse(reader["CAST(SetupTable.H2PlenAfter5 AS VARCHAR(15))"].ToString(), CultureInfo.InvariantCulture);
                        setupTable.H2FreeAfter5 = double.Parse(reader["CAST(SetupTable.H2FreeAfter5 AS VARCHAR(15))"].ToString(), CultureInfo.InvariantCulture);
                        setupTable.CH4PlenBefore5 = double.Parse(reader["CAST(SetupTable.CH4PlenBefore5 AS VARCHAR(15))"].ToString(), CultureInfo.InvariantCulture);
                        setupTable.CH4FreeBefore5 = double.Parse(reader["CAST(SetupTable.CH4FreeBefore5 AS VARCHAR(15))"].ToString(), CultureInfo.InvariantCulture);
                        setupTable.CH4PlenAfter5 = double.Parse(reader["CAST(SetupTable.CH4PlenAfter5 AS VARCHAR(15))"].ToString(), CultureInfo.InvariantCulture);
                        setupTable.CH4FreeAfter5 = double.Parse(reader["CAST(SetupTable.CH4FreeAfter5 AS VARCHAR(15))"].ToString(), CultureInfo.InvariantCulture);
                        setupTable.ECxHyPlenBefore5 = double.Parse(reader["CAST(SetupTable.ECxHyPlenBefore5 AS VARCHAR(15))"].ToString(), CultureInfo.InvariantCulture);
                        setupTable.ECxHyFreeBefore5 = double.Parse(reader["CAST(SetupTable.ECxHyFreeBefore5 AS VARCHAR(15))"].ToString(), CultureInfo.InvariantCulture);
                        setupTable.ECxHyPlenAfter5 = double.Parse(reader["CAST(SetupTable.ECxHyPlenAfter5 AS VARCHAR(15))"].ToString(), CultureInfo.InvariantCulture);
                        setupTable.ECxHyFreeAfter5 = double.Parse(reader["CAST(SetupTable.ECxHyFreeAfter5 AS VARCHAR(15))"].ToString(), CultureInfo.InvariantCulture);
                        setupTable.C2H2Plen = double.Parse(reader["CAST(SetupTable.C2H2Plen AS VARCHAR(15))"].ToString(), CultureInfo.InvariantCulture);
                        setupTable.C2H2Free = double.Parse(reader["CAST(SetupTable.C2H2Free AS VARCHAR(15))"].ToString(), CultureInfo.InvariantCulture);
                        setupTable.C2H4Plen = double.Parse(reader["CAST(SetupTable.C2H4Plen AS VARCHAR(15))"].ToString(), CultureInfo.InvariantCulture);
                        setupTable.C2H4Free = double.Parse(reader["CAST(SetupTable.C2H4Free AS VARCHAR(15))"].ToString(), CultureInfo.InvariantCulture);
                        setupTable.C2H6Plen = double.Parse(reader["CAST(SetupTable.C2H6Plen AS VARCHAR(15))"].ToString(), CultureInfo.InvariantCulture);
                        setupTable.C2H6Free = double.Parse(reader["CAST(SetupTable.C2H6Free AS VARCHAR(15))"].ToString(), CultureInfo.InvariantCulture);
                        setupTable.O2 = double.Parse(reader["CAST(SetupTable.O2 AS VARCHAR(15))"].ToString(), CultureInfo.InvariantCulture);
                        setupTable.N2 = double.Parse(reader["CAST(SetupTable.N2 AS VARCHAR(15))"].ToString(), CultureInfo.InvariantCulture);
                        setupTable.H2O = double.Parse(reader["CAST(SetupTable.H2O AS VARCHAR(15))"].ToString(), CultureInfo.InvariantCulture);
                        setupTable.Ionol = double.Parse(reader["CAST(SetupTable.Ионол AS VARCHAR(15))"].ToString(), CultureInfo.InvariantCulture);
                        setupTable.VoltageSubclass = int.Parse(reader["VoltageSubclassKey"].ToString());
                        // Rows with Guarantee above 4 are renamed to their voltage subclass name,
                        // looked up by a separate scalar query while this reader stays open.
                        // GetLimitsByTransformer and GetAllAnalyses match on Name, so such rows
                        // then match only a device whose VoltageClass text equals that subclass
                        // name.
                        if (setupTable.Guarantee > 4)
                            setupTable.Name = ExecuteScalar("SELECT VoltageSubclass.VoltageSubclassName FROM VoltageSubclass INNER JOIN SetupTable ON SetupTable.VoltageSubclassKey=VoltageSubclass.VoltageSubclassKey WHERE SetupTable.VoltageSubclassKey=" + setupTable.VoltageSubclass + ";").ToString();
                        setupTables.Add(setupTable);
                    }
            }
            catch (Exception e) { Logger.Write(e); }
            return setupTables;
        }
        /// <summary>
        /// Возвращает список классов и групп напряжений
        /// </summary>
        public ObservableCollection<VoltageClass> GetVoltageClasses()
        {
            // Groups setup rows under each voltage class. The setup rows are loaded once up front;
            // the class keys, and each class name, come from separate queries.
            var setupTables = GetSetupTables();
            var voltageClasses = new ObservableCollection<VoltageClass>();
            var idVoltClasses = GetStringCollection("SELECT * FROM VoltageClass;", "VoltageClassKey");
            try
            {
                foreach (var idVoltClass in idVoltClasses)
                {
                    var setupTableCollection = new ObservableCollection<SetupTable>();
                    foreach (var setupTable in setupTables)
                        if (idVoltClass.Equals(setupTable.KeyVolt.ToString())) setupTableCollection.Add(setupTable);
                    var list = setupTableCollection.ToList();
                    // Within a class, rows are ordered by ascending Guarantee. For a
                    // non-transformer class saved by SaveVoltageClass, that gives the order 1, 2,
                    // 3.
                    if (setupTableCollection.Count > 1) list.Sort((a, b) => a.Guarantee.CompareTo(b.Guarantee));
                    // The name is fetched by another query per class, taking index 0. A failure is
                    // logged and the classes built so far are returned.
                    var voltageClass = new VoltageClass
                    {
                        Name =
                            GetStringCollection("SELECT * FROM VoltageClass WHERE VoltageClassKey=" + idVoltClass + ";", "VoltageClass")
                                [0],
                        SetupTables = new ObservableCollection<SetupTable>(list)
                    };
                    voltageClasses.Add(voltageClass);
                }
            }
            catch (Exception e) { Logger.Write(e); }
            return voltageClasses;
        }
        /// <summary>
        /// Возвращает список трансформаторов
        /// </summary>
        public ObservableCollection<Transformer> GetTransformersByPlaceId(int placeId)
        {
            // Maps each grouped row from SelectTransformers to a Transformer. Unlike
            // LastSelectedTransformer, it does not fill MaxAnalyseDate.
            var transformers = new ObservableCollection<Transformer>();
            var query = SelectTransformers(placeId);
            try
            {
                using (var reader = GetReader(query))
                    while (reader.Read())
                    {
                        var transformer = new Transformer();
                        transformer.Key = int.Parse(reader["TransformerKey"].ToString());
                        transformer.Station = reader["TransformerStation"].ToString();
                        transformer.Place = reader["TransformerPlace"].ToString();
                        transformer.TransformerName = reader["TransformerName"].ToString();
                        transformer.ReportName = reader["ReportName"].ToString();
                        transformer.VoltageClass = reader["VoltageClass"].ToString();
                        var analyse = reader["NextAnalysDate"].ToString();
                        // NextAnalysDate, CreateDate and BeginWorkDate are parsed day-first in
                        // ru-RU. An empty or malformed date stops the loop; it is logged and the
                        // transformers read so far are returned.
                        transformer.NextAnalyseDate = DateTime.Parse(analyse, _culture);
                        transformer.OilProtectionType = reader["OilProtectionType"].ToString();
                        transformer.TransformerModel = reader["TransformerModel"].ToString();
                        transformer.TransformerCapacity = reader["TransformerCapacity"].ToString();
                        transformer.OilType = reader["OilType"].ToString();
                        transformer.Plant = reader["Plant"].ToString();
                        transformer.PlantNum = reader["PlantNum"].ToString();
                        transformer.CreateDate = DateTime.Parse(reader["CreateDate"].ToString(), _culture);
                        transformer.BeginWorkDate = DateTime.Parse(reader["BeginWorkDate"].ToString(), _culture);
                        transformer.Color = reader["FrequentlyControlled"].ToString();
                        // AnalysCount is the COUNT over the left-joined analyses, so it is 0 for a
                        // transformer with none.
                        transformer.AnalysCount = int.Parse(reader["AnalysCount"].ToString());
                        // The defect keys below are parsed as int, so a NULL in any of them stops
                        // the loop the same way a bad date does.
                        transformer.DeviceType = (DeviceType)int.Parse(reader["Transformer"].ToString());
                        transformer.KeyDefect = int.Parse(reader["KeyDefect"].ToString());
                        transformer.ViewDefect = int.Parse(reader["KeyViewDefect"].ToString());
                        transformer.MainGasDefect = int.Parse(reader["KeyMainGasDefect"].ToString());
                        transformer.RelativeSpeedDefect =
                            int.Parse(reader["KeyRelativeSpeedDefect"].ToString());
                        transformer.ElaborationDefect = int.Parse(reader["KeyElaboration"].ToString());
                        transformer.Volume = reader["Volume"].ToString();
                        transformer.VoltageSubclass = reader["VoltageSubclassName"].ToString();
                        transformer.RpnType = reader["RpnType"].ToString();

                        transformers.Add(transformer);
                    }
            }
            catch (Exception e) { Logger.Write(e); }
            return transformers;
        }

        /// <summary>
        /// Finds a transformer's latest analysis date by parsing every stored AnalysDate in ru-RU
        /// and keeping the greatest. It compares DateTime values rather than text, so day-first
        /// strings still compare in time order.
        /// </summary>
        private DateTime GetAnMaxAnalyseDate(int transformerKey)
        {
            var query = "SELECT AnalysDate FROM AnalysPassportTable INNER JOIN " +
                        "TransformerPassportTable ON AnalysPassportTable.TransformerKey=TransformerPassportTable.TransformerKey " +
                        "WHERE TransformerPassportTable.TransformerKey=" + transformerKey + ";";

            var collection = GetStringCollection(query, "AnalysDate");
            var list = new List<DateTime>();
            foreach (var analyse in collection)
            {
                list.Add(DateTime.Parse(analyse, _culture));
            }

            // new DateTime() is DateTime.MinValue, which is what comes back when the transformer
            // has no analyses.
            var maxDate = new DateTime();

            foreach (var dateTime in list)
            {
                if (dateTime > maxDate)
                {
                    maxDate = dateTime;
                }
            }

            return maxDate;

        }

        /// <summary>
        /// Возвращает трансформатор по ключу
        /// </summary>
        public Transformer LastSelectedTransformer(int indexTransformer)
        {
            // Returns an unfilled Transformer when the key matches no row, and a partly filled one
            // when parsing fails midway. Callers can tell these cases apart only by the default
            // field values.
            var transformer = new Transformer();
            var query = LastTransformer(indexTransformer);
            try
            {
                using (var reader = GetReader(query))
                    while (reader.Read())
                    {
                        transformer.Key = int.Parse(reader["TransformerKey"].ToString());
                        transformer.Station = reader["TransformerStation"].ToString();
                        transformer.Place = reader["TransformerPlace"].ToString();
                        transformer.TransformerName = reader["TransformerName"].ToString();
                        transformer.ReportName = reader["ReportName"].ToString();
                        // Runs another query for the latest analysis date while this reader is
                        // still open. It uses the requested key rather than the key just read; for
                        // a matching row the two are the same.
                        transformer.MaxAnalyseDate = GetAnMaxAnalyseDate(indexTransformer);
                        transformer.VoltageClass = reader["VoltageClass"].ToString();
                        var analyse = reader["NextAnalysDate"].ToString();
                        transformer.NextAnalyseDate = DateTime.Parse(analyse, _culture);
                        transformer.OilProtectionType = reader["OilProtectionType"].ToString();
                        transformer.TransformerModel = reader["TransformerModel"].ToString();
                        transformer.TransformerCapacity = reader["TransformerCapacity"].ToString();
                        transformer.OilType = reader["OilType"].ToString();
                        transformer.Plant = reader["Plant"].ToString();
                        transformer.PlantNum = reader["PlantNum"].ToString();
                        transformer.CreateDate = DateTime.Parse(reader["CreateDate"].ToString(), _culture);
                        transformer.BeginWorkDate = DateTime.Parse(reader["BeginWorkDate"].ToString() ,_culture);
                        transformer.Color = reader["FrequentlyControlled"].ToString();
                        transformer.AnalysCount = int.Parse(reader["AnalysCount"].ToString());
                        transformer.DeviceType = (DeviceType)int.Parse(reader["Transformer"].ToString());
                        transformer.KeyDefect = int.Parse(reader["KeyDefect"].ToString());
                        transformer.ViewDefect = int.Parse(reader["KeyViewDefect"].ToString());
                        transformer.MainGasDefect = int.Parse(reader["KeyMainGasDefect"].ToString());
                        transformer.RelativeSpeedDefect =
                            int.Parse(reader["KeyRelativeSpeedDefect"].ToString());
                        transformer.ElaborationDefect = int.Parse(reader["KeyElaboration"].ToString());
                        transformer.Volume = reader["Volume"].ToString();
                        transformer.VoltageSubclass = reader["VoltageSubclassName"].ToString();
                        transformer.RpnType = reader["RpnType"].ToString();
                    }
            }
            catch (Exception e) { Logger.Write(e); }
            return transformer;
        }
        /// <summary>
        /// Возвращает список VoltageClassFilter для формы FilterForm
        /// </summary>
        public ObservableCollection<VoltageClassFilter> GetVoltageClassForFilter(int isTransform)
        {
            // An isTransform above 1 lists every class. Otherwise the value is matched against the
            // Transformer column, which SaveVoltageClass fills with 0 for transformer classes and
            // 1 for others.
            var query = isTransform > 1 
                ? "SELECT VoltageClassKey, VoltageClass FROM VoltageClass;" 
                : string.Format("SELECT VoltageClassKey, VoltageClass FROM VoltageClass WHERE Transformer={0}", isTransform);
            // The collection always begins with a checked catch-all entry of key 0; the loaded
            // classes follow, unchecked.
            var voltageClassFilters = new ObservableCollection<VoltageClassFilter>{new VoltageClassFilter{Key = 0, Name = "Все", IsChecked = true}};
           
            using (var reader = GetReader(query))
                while (reader.Read())
                {
                    var voltageClassFilter = new VoltageClassFilter();
                    voltageClassFilter.Key = int.Parse(reader["VoltageClassKey"].ToString());
                    voltageClassFilter.Name = reader["VoltageClass"].ToString();
                    voltageClassFilter.IsChecked = false;
                    // Classes whose name contains "IEEE Level" are left out of the filter list.
                    if (voltageClassFilter.Name.Contains("IEEE Level"))
                        continue;

                    voltageClassFilters.Add(voltageClassFilter);
                }
            
            return voltageClassFilters;
        }
        /// <summary>
        /// Добавляет новое значение в таблицу при перемещении
        /// </summary>
        /// <param name="newValue">новое значение</param>
        /// <param name="tableName">имя таблицы \ пункты меню</param>
        public void AddNewValueToBase(string newValue, string tableName)
        {
            var query = "";
            // The value is escaped once here and then used by whichever case below builds the
            // insert.
            newValue = SqlText(newValue);
            // Each case builds the same two-column INSERT, with a key equal to the table's current
            // maximum plus one. A tableName outside these six leaves the query empty.
            switch (tableName)
            {
                case "TransformerStation":
                    query = "INSERT INTO TransformerStation(TransformerStationKey, TransformerStation) VALUES ('"+(GetLastId("TransformerStation", "TransformerStationKey") + 1)+"','" + newValue + "')";
                    break;
                case "TransformerPlace":
                    query = "INSERT INTO TransformerPlace(TransformerPlaceKey, TransformerPlace) VALUES ('" + (GetLastId("TransformerPlace", "TransformerPlaceKey") + 1) + "','" + newValue + "')";
                    break;
                case "Plant":
                    query = "INSERT INTO Plant(PlantKey, Plant) VALUES ('" + (GetLastId("Plant", "PlantKey") + 1) + "','" + newValue + "')";
                    break;
                case "TransformerCapacity":
                    query = "INSERT INTO TransformerCapacity(TransformerCapacityKey, TransformerCapacity) VALUES ('" + (GetLastId("TransformerCapacity", "TransformerCapacityKey") + 1) + "','" + newValue + "')";
                    break;
                case "OilType":
                    query = "INSERT INTO OilType(OilTypeKey, OilType) VALUES ('" + (GetLastId("OilType", "OilTypeKey") + 1) + "','" + newValue + "');";
                    break;
                case "TransformerModel":
                    query = "INSERT INTO TransformerModel(TransformerModelKey, TransformerModel) VALUES ('" + (GetLastId("TransformerModel", "TransformerModelKey") + 1) + "','" + newValue + "');";
                    break;
            }
            // Runs in its own transaction through NonExecuteQuery; errors are not caught and reach
            // the caller.
            NonExecuteQuery(query);
        }
        /// <summary>
        /// Сохраняет оборудоание
        /// </summary>
        public void SaveVoltageClass(string nameVoltClass, List<SetupTable> voltClass, bool isTransform)
        {
            try
            {
                // Saves a new voltage class with its limit rows. Each statement runs through
                // NonExecuteQuery in its own transaction, so if a later insert fails, the class
                // row and any earlier setup rows remain; the exception is only logged.
                var voltClassKey = GetLastId("VoltageClass", "VoltageClassKey") + 1;
                // The Transformer column gets 0 for transformer classes and 1 for others, and
                // COCO2Key gets 1 or 2 by the same choice.
                string queryVoltageClass =
                    "INSERT INTO VoltageClass (VoltageClassKey, VoltageClass, Transformer, COCO2Key) VALUES ('" +
                    voltClassKey + "','" + SqlText(nameVoltClass) + "','" + (isTransform ? 0 : 1) +
                    "','" + (isTransform ? 1 : 2) + "')";

                NonExecuteQuery(queryVoltageClass);
                if (isTransform)
                {
                    // Transformer classes get one setup row built from voltClass[0], so the list
                    // must hold at least one entry. Inside this branch isTransform is true, so
                    // Guarantee is always written as 0, which passes GetLimitsByTransformer's
                    // "below 4" test.
                    string queryTransformerSetupTable = "INSERT INTO SetupTable ( SetupTableKey, VoltageClassKey, MultipleCO2, " +
                                                        "Guarantee, ECxHy, " +
                                                        "H2, CH4, C2H2, C2H4, C2H6, CO, CO2, " +
                                                        "MCOPlen, MCOFree, MCO2PlenBefore10, MCO2FreeBefore10, MCO2PlenAfter10, MCO2FreeAfter10, " +
                                                        "O2, N2, H2O, Ионол, " +
                                                        "Multiple, H2PlenBefore5, H2FreeBefore5, H2PlenAfter5, H2FreeAfter5, CH4PlenBefore5, CH4FreeBefore5, CH4PlenAfter5, CH4FreeAfter5, ECxHyPlenBefore5, ECxHyFreeBefore5, ECxHyPlenAfter5, ECxHyFreeAfter5, C2H2Plen, C2H2Free," +
                                                        "C2H4Plen, C2H4Free, C2H6Plen, C2H6Free, VoltageSubclassKey) " +
                                                        "VALUES('" +
                                                        (GetLastId("SetupTable", "SetupTableKey") + 1) + "','" + voltClassKey + "','" +
                                                        (voltClass[0].MultipleCo2 ? 1 : 0) + "','" +
                                                        (isTransform ? 0 : 1) + "','" + voltClass[0].ECxHy.ToString(CultureInfo.InvariantCulture) + "','" +
                                                        voltClass[0].H2.ToString(CultureInfo.InvariantCulture) + "','" + voltClass[0].Ch4.ToString(CultureInfo.InvariantCulture) + "','" +
                                                        voltClass[0].C2H2.ToString(CultureInfo.InvariantCulture) + "','" + voltClass[0].C2H4.ToString(CultureInfo.InvariantCulture) + "','" +
                                                        voltClass[0].C2H6.ToString(CultureInfo.InvariantCulture) + "','" + voltClass[0].CO.ToString(CultureInfo.InvariantCulture) + "','" +
                                                        voltClass[0].Co2.ToString(CultureInfo.InvariantCulture) + "','" +
                                                        voltClass[0].MCoPlen.ToString(CultureInfo.InvariantCulture) + "','" + voltClass[0].MCoFree.ToString(CultureInfo.InvariantCulture) + "','" + 
                                                        voltClass[0].MCo2PlenBefore10.ToString(CultureInfo.InvariantCulture) + "','" + voltClass[0].MCo2FreeBefore10.ToString(CultureInfo.InvariantCulture) + "','" + 
                                                        voltClass[0].MCo2PlenAfter10.ToString(CultureInfo.InvariantCulture) + "','" + voltClass[0].MCo2FreeAfter10.ToString(CultureInfo.InvariantCulture) + "','" +
                                                        voltClass[0].O2.ToString(CultureInfo.InvariantCulture) + "','" + 
                                                        voltClass[0].N2.ToString(CultureInfo.InvariantCulture) + "','" + voltClass[0].H2O.ToString(CultureInfo.InvariantCulture) + "','" + voltClass[0].Ionol.ToString(CultureInfo.InvariantCulture) + "','" + (voltClass[0].Multiple ? 1 : 0) + "','" +
                                                        voltClass[0].H2PlenBefore5.ToString(CultureInfo.InvariantCulture) + "','" + voltClass[0].H2FreeBefore5.ToString(CultureInfo.InvariantCulture) + "','" + voltClass[0].H2PlenAfter5.ToString(CultureInfo.InvariantCulture) + "','" + voltClass[0].H2FreeAfter5.ToString(CultureInfo.InvariantCulture) + "','" +
                                                        voltClass[0].CH4PlenBefore5.ToString(CultureInfo.InvariantCulture) + "','" +
                                                        voltClass[0].CH4FreeBefore5.ToString(CultureInfo.InvariantCulture) + "','" + voltClass[0].CH4PlenAfter5.ToString(CultureInfo.InvariantCulture) + "','" +
                                                        voltClass[0].CH4FreeAfter5.ToString(CultureInfo.InvariantCulture) + "','" + voltClass[0].ECxHyPlenBefore5.ToString(CultureInfo.InvariantCulture) + "','" +
                                                        voltClass[0].ECxHyFreeBefore5.ToString(CultureInfo.InvariantCulture) + "','" + voltClass[0].ECxHyPlenAfter5.ToString(CultureInfo.InvariantCulture) + "','" +
                                                        voltClass[0].ECxHyFreeAfter5.ToString(CultureInfo.InvariantCulture) + "','" + voltClass[0].C2H2Plen.ToString(CultureInfo.InvariantCulture) + "','" +
                                                        voltClass[0].C2H2Free.ToString(CultureInfo.InvariantCulture) + "','" + voltClass[0].C2H4Plen.ToString(CultureInfo.InvariantCulture) + "','" +
                                                        voltClass[0].C2H4Free.ToString(CultureInfo.InvariantCulture) + "','" + voltClass[0].C2H6Plen.ToString(CultureInfo.InvariantCulture) + "','" +
                                                        voltClass[0].C2H6Free.ToString(CultureInfo.InvariantCulture) + "','" + voltClass[0].VoltageSubclass + "')";
                    NonExecuteQuery(queryTransformerSetupTable);
                }
                else
                {
                    //если не трансформатор сохраняем реактор 3 раза
                    for (int i = 0; i < 3; i++)
                    {
                        // Other devices get three setup rows, with Guarantee 2, 1 and 3 for i = 0,
                        // 1 and 2, so voltClass must hold at least three entries.
                        // GetLimitsByTransformer picks the Guarantee 2 row for DeviceType.Enter.
                        var guarant = 0;
                        if (i == 0) guarant = 2;
                        if (i == 1) guarant = 1;
                        if (i == 2) guarant = 3;

                        // The gas and CO columns come from voltClass[i], but Multiple and every
                        // Plen/Free/Before/After column after Ionol come from voltClass[0], so all
                        // three rows share those values. SetupTableKey is recomputed in each
                        // iteration, and each insert commits before the next maximum is read, so
                        // the three keys run consecutively.
                        string queryMagneticSetupTable = "INSERT INTO SetupTable ( SetupTableKey, VoltageClassKey, MultipleCO2, " +
                                                         "Guarantee, ECxHy, " +
                                                         "H2, CH4, C2H2, C2H4, C2H6, CO, CO2, " +
                                                         "MCOPlen, MCOFree, MCO2PlenBefore10, MCO2FreeBefore10, MCO2PlenAfter10, MCO2FreeAfter10, " +
                                                         "O2, N2, H2O, Ионол, " +
                                                         "Multiple, H2PlenBefore5, H2FreeBefore5, H2PlenAfter5, H2FreeAfter5, CH4PlenBefore5, CH4FreeBefore5, CH4PlenAfter5, CH4FreeAfter5, ECxHyPlenBefore5, ECxHyFreeBefore5, ECxHyPlenAfter5, ECxHyFreeAfter5, C2H2Plen, C2H2Free," +
                                                         "C2H4Plen, C2H4Free, C2H6Plen, C2H6Free, VoltageSubclassKey) " +
                                                         "VALUES('" +
                                                         (GetLastId("SetupTable", "SetupTableKey") + 1) + "','" + voltClassKey + "','" +
                                                         (voltClass[i].MultipleCo2 ? 1 : 0) + "','" + guarant +
                                                         "','" + voltClass[i].ECxHy.ToString(CultureInfo.InvariantCulture) + "','" +
                                                         voltClass[i].H2.ToString(CultureInfo.InvariantCulture) + "','" + voltClass[i].Ch4.ToString(CultureInfo.InvariantCulture) + "','" +
                                                         voltClass[i].C2H2.ToString(CultureInfo.InvariantCulture) + "','" + voltClass[i].C2H4.ToString(CultureInfo.InvariantCulture) + "','" +
                                                         voltClass[i].C2H6.ToString(CultureInfo.InvariantCulture) + "','" + voltClass[i].CO.ToString(CultureInfo.InvariantCulture) + "','" +
                                                         voltClass[i].Co2.ToString(CultureInfo.InvariantCulture) + "','" + voltClass[i].MCoPlen.ToString(CultureInfo.InvariantCulture) +
                                                         "','" + voltClass[i].MCoFree.ToString(CultureInfo.InvariantCulture) + "','" + voltClass[i].MCo2PlenBefore10.ToString(CultureInfo.InvariantCulture) + "','" + 
                                                         voltClass[i].MCo2FreeBefore10.ToString(CultureInfo.InvariantCulture) + "','" +
                                                         voltClass[i].MCo2PlenAfter10.ToString(CultureInfo.InvariantCulture) + "','" + 
                                                         voltClass[i].MCo2FreeAfter10.ToString(CultureInfo.InvariantCulture) + "','" + 
                                                         voltClass[i].O2.ToString(CultureInfo.InvariantCulture) + "','" +
                                                         voltClass[i].N2.ToString(CultureInfo.InvariantCulture) + "','" + voltClass[i].H2O.ToString(CultureInfo.InvariantCulture) + "','" +
                                                         voltClass[i].Ionol.ToString(CultureInfo.InvariantCulture) + "','" + (voltClass[0].Multiple ? 1 : 0) + "','" + 
                                                         voltClass[0].H2PlenBefore5.ToString(CultureInfo.InvariantCulture) + "','" + voltClass[0].H2FreeBefore5.ToString(CultureInfo.InvariantCulture) + "','" + 
                                                         voltClass[0].H2PlenAfter5.ToString(CultureInfo.InvariantCulture) + "','" + voltClass[0].H2FreeAfter5.ToString(CultureInfo.InvariantCulture) +
                                                         "','" + voltClass[0].CH4PlenBefore5.ToString(CultureInfo.InvariantCulture) + "','" + voltClass[0].CH4FreeBefore5.ToString(CultureInfo.InvariantCulture) + "','" +
                                                         voltClass[0].CH4PlenAfter5.ToString(CultureInfo.InvariantCulture) + "','" + voltClass[0].CH4FreeAfter5.ToString(CultureInfo.InvariantCulture) + "','" +
                                                        voltClass[0].ECxHyPlenBefore5.ToString(CultureInfo.InvariantCulture) + "','" + voltClass[0].ECxHyFreeBefore5.ToString(CultureInfo.InvariantCulture) + "','" +
                                                        voltClass[0].ECxHyPlenAfter5.ToString(CultureInfo.InvariantCulture) + "','" + voltClass[0].ECxHyFreeAfter5.ToString(CultureInfo.InvariantCulture) + "','" +
                                                         voltClass[0].C2H2Plen.ToString(CultureInfo.InvariantCulture) + "','" + voltClass[0].C2H2Free.ToString(CultureInfo.InvariantCulture) + "','" +
                                                        voltClass[0].C2H4Plen.ToString(CultureInfo.InvariantCulture) + "','" + voltClass[0].C2H4Free.ToString(CultureInfo.InvariantCulture) + "','" +
                                                         voltClass[0].C2H6Plen.ToString(CultureInfo.InvariantCulture) + "','" + voltClass[0].C2H6Free.ToString(CultureInfo.InvariantCulture) + "','" +
                                                        voltClass[0].VoltageSubclass + "')";
                        NonExecuteQuery(queryMagneticSetupTable);
                    }
                }
            }
            catch (Exception e) { Logger.Write(e); }
        }
        /// <summary>
        /// Сохраняет анализы
        /// </summary>
        public void InsertAnalyseToBase(List<Analyse> analyseList, int transformerKey)
        {
            try
            {
                // Every INSERT is built first, then all run as one batch. Building has side
                // effects: CheckAvailabilityAnalyseProperty inserts missing operator and reason
                // names immediately, each in its own transaction, so those rows persist even if
                // the batch later fails.
                var queryList = new List<string>();
                foreach (var analyse in analyseList)
                {
                    // The analysis key is taken from analyse.Key as given, not generated. Gas
                    // values have '.' replaced by ',' so they read back in ru-RU, and an empty
                    // SamplingPlace is stored as "-". FactorIncrease and FactorDecrease are looked
                    // up without inserting. An unknown factor name makes GetIdByName throw, and
                    // the outer catch logs it.
                    string query =
                        "INSERT INTO AnalysPassportTable( AnalysPassportTableKey, TransformerKey, " +
                        "SamplingDate, SamplingPlace, SamplingOperatorKey, SamplingReasonKey, ChargeInSampling, OilTemperatureInSampling, AnalysDate, AnalysOperatorKey," +
                        " ChromName, H2, CH4, C2H2, C2H4, C2H6, CO, CO2, O2, N2, H2O, Ионол, Volume, CC," +
                        " DD, VOil, VGas, DOil, DGas, DChrom, Buble, FreeGas, FactorIncreaseKey,FactorDecreaseKey, IsVerified, OperatorAnalysisKey) " +
                        "VALUES('" + analyse.Key + "','" + transformerKey + "','" + SqlText(analyse.SamplingDate) + "','" + (string.IsNullOrEmpty( analyse.SamplingPlace) ? "-" : SqlText(analyse.SamplingPlace)) +
                        "','" + CheckAvailabilityAnalyseProperty("SamplingOperator", "SamplingOperator", analyse.SamplingOperator) + "','" +
                        CheckAvailabilityAnalyseProperty("SamplingReason", "SamplingReason", analyse.SamplingReason) + "','" + SqlText(analyse.ChargeInSampling) + "','" + SqlText(analyse.OilTemperature) +
                        "','" + SqlText(analyse.AnalyseDate) + "','" + CheckAvailabilityAnalyseProperty("AnalysOperator", "AnalysOperator", analyse.AnalyseOperator) + "','" + SqlText(analyse.ChromName) + "','" + SqlText(analyse.H2.MeasuredValue).Replace('.', ',') + "','" +
                        SqlText(analyse.CH4.MeasuredValue).Replace('.', ',') + "','" + SqlText(analyse.C2H2.MeasuredValue).Replace('.', ',') + "','" + SqlText(analyse.C2H4.MeasuredValue).Replace('.', ',') + "','" + SqlText(analyse.C2H6.MeasuredValue).Replace('.', ',') +
                        "','" + SqlText(analyse.CO.MeasuredValue).Replace('.', ',') + "','" + SqlText(analyse.CO2.MeasuredValue).Replace('.', ',') + "','" + SqlText(analyse.O2.MeasuredValue).Replace('.', ',') + "','" + SqlText(analyse.N2.MeasuredValue).Replace('.', ',') +
                        "','" + SqlText(analyse.H2O.MeasuredValue).Replace('.', ',') + "','" + SqlText(analyse.Ionol.MeasuredValue).Replace('.', ',') + "','" + SqlText(analyse.Volume) + "','" + SqlText(analyse.CC) +
                        "','" + SqlText(analyse.DD) + "','" + SqlText(analyse.VOil) + "','" + SqlText(analyse.VGas) + "','" + SqlText(analyse.DOil) + "','" + SqlText(analyse.DGas) + "','" + SqlText(analyse.DChrom) + "','" + (analyse.Buble ? 1 : 0) + "','" +
                        (analyse.FreeGas ? 1 : 0) + "','" + GetIdByName("FactorIncrease", "FactorIncrease", analyse.FactorIncrease, "FactorIncreaseKey") + "','" + 
                        GetIdByName("FactorDecrease", "FactorDecrease", analyse.FactorDecrease, "FactorDecreaseKey") + "','" + (analyse.IsVerified ? 1 : 0) +
                        "','" + CheckAvailabilityAnalyseProperty("OperatorAnalysis", "OperatorAnalysis", analyse.OperatorAnalysis) + "');";

                    queryList.Add(query);
                }

                // A failure in the batch, or while building any statement, is logged and
                // swallowed, so callers get no signal that nothing was inserted.
                SerializeWithTransaction(queryList);
            }
            catch (Exception e) { Logger.Write(e); }
        }
        /// <summary>
        /// Когда пользователь вносит изменения урежим Analyse Edit
        /// </summary>
        public void UpdateAnalyseInBase(Analyse analyse, int selectedTransformerKey)
        {
            // Rewrites every column of the analysis row with this key and may move it to another
            // transformer through TransformerKey. IsVerified is always reset to 0, so an edited
            // analysis has to be verified again. The lookups run, and may insert, before the
            // update itself.
            var query = "UPDATE AnalysPassportTable SET TransformerKey=" + selectedTransformerKey + ", SamplingDate='" + SqlText(analyse.SamplingDate) + "', SamplingPlace='" + SqlText(analyse.SamplingPlace) +
                        "', SamplingOperatorKey=" + CheckAvailabilityAnalyseProperty("SamplingOperator", "SamplingOperator", analyse.SamplingOperator) + ", SamplingReasonKey=" + CheckAvailabilityAnalyseProperty("SamplingReason", "SamplingReason", analyse.SamplingReason) + 
                        ", ChargeInSampling='" + SqlText(analyse.ChargeInSampling) + "', OilTemperatureInSampling='" + SqlText(analyse.OilTemperature) + "', AnalysDate='" + SqlText(analyse.AnalyseDate) + "', AnalysOperatorKey=" + CheckAvailabilityAnalyseProperty("AnalysOperator", "AnalysOperator", analyse.AnalyseOperator) +
                        ", ChromName='" + SqlText(analyse.ChromName) + "', H2='" + SqlText(analyse.H2.MeasuredValue).Replace('.', ',') + "', CH4='" + SqlText(analyse.CH4.MeasuredValue).Replace('.', ',') + "', C2H2='" +
                        SqlText(analyse.C2H2.MeasuredValue).Replace('.', ',') + "', C2H4='" + SqlText(analyse.C2H4.MeasuredValue).Replace('.', ',') + "', C2H6='" + SqlText(analyse.C2H6.MeasuredValue).Replace('.', ',') + "', CO='" + SqlText(analyse.CO.MeasuredValue).Replace('.', ',') + "', CO2='" +
                        SqlText(analyse.CO2.MeasuredValue).Replace('.', ',') + "', O2='" + SqlText(analyse.O2.MeasuredValue).Replace('.', ',') + "', N2='" + SqlText(analyse.N2.MeasuredValue).Replace('.', ',') + "', H2O='" + SqlText(analyse.H2O.MeasuredValue).Replace('.', ',') + "', Ионол='" + SqlText(analyse.Ionol.MeasuredValue).Replace('.', ',') +
                        "' , Volume='" + SqlText(analyse.Volume) + "', CC='" + SqlText(analyse.CC) + "', DD='" + SqlText(analyse.DD) + "', VOil='" + SqlText(analyse.VOil) + "', VGas='" + SqlText(analyse.VGas) +
                        "', DOil='" + SqlText(analyse.DOil) + "', DGas='" + SqlText(analyse.DGas) + "', DChrom='" + SqlText(analyse.DChrom) + "', Buble='" + (analyse.Buble ? 1 : 0) + "', FreeGas='" + (analyse.FreeGas ? 1 : 0) +
                        "', FactorIncreaseKey='" + GetIdByName("FactorIncrease", "FactorIncrease", analyse.FactorIncrease, "FactorIncreaseKey") + "', FactorDecreaseKey='" +
                        GetIdByName("FactorDecrease", "FactorDecrease", analyse.FactorDecrease, "FactorDecreaseKey") + "', IsVerified='0', OperatorAnalysisKey='" + CheckAvailabilityAnalyseProperty("OperatorAnalysis", "OperatorAnalysis", analyse.OperatorAnalysis) +
                        "' WHERE AnalysPassportTableKey=" + analyse.Key + ";";
            // Unlike InsertAnalyseToBase, this method does not catch errors; they reach the
            // caller.
            NonExecuteQuery(query);
        }
        
        /// <summary>
        /// Проверяет наличие значения в базе данных
        /// </summary>
        private int CheckAvailabilityAnalyseProperty(string tableName, string propertyName, string propertyValue)
        {
            // Resolves a lookup text to its key, inserting the text under the next free key when
            // it is missing. The key column is named propertyName + "Key" and the text column
            // propertyName.
            int key = 0;
            var query = "SELECT " + propertyName + "Key FROM " + tableName + " WHERE " + propertyName + "='" + SqlText(propertyValue) + "';";
            using (var reader = GetReader(query))
                while (reader.Read())
                {
                    // When several rows hold the same text, the key of the last row read is kept.
                    key = int.Parse(reader[propertyName + "Key"].ToString());
                }
            // A key of 0 is taken to mean that no row was found.
            if (key == 0)
            {
                // Example: for an operator name not yet stored, in a table whose highest key is
                // 12, the name is inserted with key 13 and 13 is returned.
                key = (GetLastId(tableName, propertyName + "Key")) + 1;
                var queryInsert = "INSERT INTO " + tableName + "(" + propertyName + "Key, " + propertyName + ") VALUES('" + key + "', '" + SqlText(propertyValue) + "');";
                NonExecuteQuery(queryInsert);
            }

            return key;
        }

        public void SavingChangesVoltageClass(SetupTable selectedSetupTable)
        {
            // Overwrites every limit column of the setup row identified by both its voltage class
            // key and its setup key, writing those keys back unchanged. Numbers use the invariant
            // culture, matching how GetSetupTables reads them back.
            var query = "UPDATE SetupTable SET SetupTableKey=" + selectedSetupTable.SetupKey + ", VoltageClassKey=" + selectedSetupTable.KeyVolt +
                        ", MultipleCO2='" + (selectedSetupTable.MultipleCo2 ? 1 : 0) + "', Guarantee='" + selectedSetupTable.Guarantee + "', ECxHy='" + selectedSetupTable.ECxHy.ToString(CultureInfo.InvariantCulture) + "', H2='" +
                        selectedSetupTable.H2.ToString(CultureInfo.InvariantCulture) + "', CH4='" + selectedSetupTable.Ch4.ToString(CultureInfo.InvariantCulture) + "', C2H2='" + selectedSetupTable.C2H2.ToString(CultureInfo.InvariantCulture) +
                        "', C2H4='" + selectedSetupTable.C2H4.ToString(CultureInfo.InvariantCulture) + "', C2H6='" + selectedSetupTable.C2H6.ToString(CultureInfo.InvariantCulture) + "', CO='" + selectedSetupTable.CO.ToString(CultureInfo.InvariantCulture) + "', CO2='" +
                        selectedSetupTable.Co2.ToString(CultureInfo.InvariantCulture) + "', MCOPlen='" + selectedSetupTable.MCoPlen.ToString(CultureInfo.InvariantCulture) +
                        "', MCOFree='" + selectedSetupTable.MCoFree.ToString(CultureInfo.InvariantCulture) + "', MCO2PlenBefore10='" + selectedSetupTable.MCo2PlenBefore10.ToString(CultureInfo.InvariantCulture) +
                        "', MCO2FreeBefore10='" + selectedSetupTable.MCo2FreeBefore10.ToString(CultureInfo.InvariantCulture) + "', MCO2PlenAfter10='" + selectedSetupTable.MCo2PlenAfter10.ToString(CultureInfo.InvariantCulture) +
                        "', MCO2FreeAfter10='" + selectedSetupTable.MCo2FreeAfter10.ToString(CultureInfo.InvariantCulture) +
                        "', O2='" + selectedSetupTable.O2.ToString(CultureInfo.InvariantCulture) + "', N2='" + selectedSetupTable.N2.ToString(CultureInfo.InvariantCulture) + "', H2O='" + selectedSetupTable.H2O.ToString(CultureInfo.InvariantCulture) +
                        "', Ионол='" + selectedSetupTable.Ionol.ToString(CultureInfo.InvariantCulture) + "', Multiple='" + (selectedSetupTable.Multiple ? 1 : 0) + "', H2PlenBefore5='" +
                        selectedSetupTable.H2PlenBefore5.ToString(CultureInfo.InvariantCulture) + "', H2FreeBefore5='" + selectedSetupTable.H2FreeBefore5.ToString(CultureInfo.InvariantCulture) + "', H2PlenAfter5='" +
                        selectedSetupTable.H2PlenAfter5.ToString(CultureInfo.InvariantCulture) + "', H2FreeAfter5='" + selectedSetupTable.H2FreeAfter5.ToString(CultureInfo.InvariantCulture) + "', CH4PlenBefore5='" +
                        selectedSetupTable.CH4PlenBefore5.ToString(CultureInfo.InvariantCulture) + "', CH4FreeBefore5='" + selectedSetupTable.CH4FreeBefore5.ToString(CultureInfo.InvariantCulture) + "', CH4PlenAfter5='" +
                        selectedSetupTable.CH4PlenAfter5.ToString(CultureInfo.InvariantCulture) + "', CH4FreeAfter5='" + selectedSetupTable.CH4FreeAfter5.ToString(CultureInfo.InvariantCulture) + "', ECxHyPlenBefore5='" +
                        selectedSetupTable.ECxHyPlenBefore5.ToString(CultureInfo.InvariantCulture) + "', ECxHyFreeBefore5='" + selectedSetupTable.ECxHyFreeBefore5.ToString(CultureInfo.InvariantCulture) + "', ECxHyPlenAfter5='" +
                        selectedSetupTable.ECxHyPlenAfter5.ToString(CultureInfo.InvariantCulture) + "', ECxHyFreeAfter5='" + selectedSetupTable.ECxHyFreeAfter5.ToString(CultureInfo.InvariantCulture) + "', C2H2Plen='" +
                        selectedSetupTable.C2H2Plen.ToString(CultureInfo.InvariantCulture) + "', C2H2Free='" + selectedSetupTable.C2H2Free.ToString(CultureInfo.InvariantCulture) + "', C2H4Plen='" + selectedSetupTable.C2H4Plen.ToString(CultureInfo.InvariantCulture) +
                        "', C2H4Free='" + selectedSetupTable.C2H4Free.ToString(CultureInfo.InvariantCulture) + "', C2H6Plen='" + selectedSetupTable.C2H6Plen.ToString(CultureInfo.InvariantCulture) + "', C2H6Free='" + selectedSetupTable.C2H6Free.ToString(CultureInfo.InvariantCulture) +
                        "', VoltageSubclassKey='"+ selectedSetupTable.VoltageSubclass +
                        "' WHERE VoltageClassKey=" + selectedSetupTable.KeyVolt + " AND SetupTableKey="+ selectedSetupTable.SetupKey +";";
            // Runs in its own transaction; errors reach the caller.
            NonExecuteQuery(query);
        }

        /// <summary>
        /// Проверяет наличие значения в базе данных
        /// </summary>
        private int CheckAvailabilityTransformerProperty(string propertyName, string tableName, string propertyValue)
        {
            // Same lookup-or-insert as CheckAvailabilityAnalyseProperty, but the arguments come in
            // the order propertyName, then tableName.
            int key = 0;
            var query = "SELECT " + propertyName + "Key FROM " + tableName + " WHERE " + propertyName + "='" + SqlText(propertyValue) + "';";
            // VoltageSubclass keeps its name in the VoltageSubclassName column. The insert below
            // writes to that column as well.
            if (propertyName.Equals("VoltageSubclass"))
                query = "SELECT VoltageSubclassKey FROM VoltageSubclass WHERE VoltageSubclassName='" + SqlText(propertyValue) +
                        "';";
            using (var reader = GetReader(query))
                while (reader.Read())
                {
                    // For VoltageSubclass the query selects VoltageSubclassKey, which equals
                    // propertyName + "Key", so the same column lookup works for both query shapes.
                    key = int.Parse(reader[propertyName + "Key"].ToString());
                }
            if (key == 0)
            {
                // A missing text is inserted under the table's largest key plus one. Only the key
                // and name columns are written, so for VoltageClass the Transformer and COCO2Key
                // columns are not set by this insert.
                key = (GetLastId(tableName, propertyName + "Key")) + 1;
                var queryInsert = "INSERT INTO " + tableName + "(" + propertyName + "Key, " + (propertyName.Equals("VoltageSubclass") ? "VoltageSubclassName" : propertyName) + ") VALUES('" + key + "', '" + SqlText(propertyValue) + "');";
                NonExecuteQuery(queryInsert);
            }

            return key;
        }
        /// <summary>
        /// Вставляет набор трансформаторов из внешней базы данных
        /// </summary>
        /// <param name="transformers"></param>
        public void AddTransformerFromExternalDb(List<Transformer> transformers)
        {
            // Copies transformers from another database, keeping their own keys.
            var queryList = new List<string>();
            foreach (var transformer in transformers)
            {
                // Each lookup text is resolved to a key while the statement is built. Missing
                // texts are inserted right away, before the batch runs, so they remain even if the
                // batch fails. Dates are written in ru-RU format to match the ru-RU parsing on
                // read, and ReportName is always the fixed text report.
                var query = "INSERT INTO TransformerPassportTable(TransformerKey, TransformerStationKey, TransformerPlaceKey, " +
                    "ReportName, TransformerName, PlantKey, PlantNum, CreateDate, " +
                    "BeginWorkDate, TransformerModelKey, VoltageClassKey, TransformerCapacityKey, OilTypeKey, OilProtectionTypeKey," +
                    "NextAnalysDate, FrequentlyControlled, KeyDefect, KeyViewDefect, KeyMainGasDefect, KeyRelativeSpeedDefect, " +
                    "KeyElaboration, Volume, VoltageSubclassKey, RpnTypeKey) " +
                    "VALUES ('" + transformer.Key + "','" + SqlText(transformer.Station) + "','" + SqlText(transformer.Place) + "','report','" + SqlText(transformer.TransformerName) + "','" +
                    CheckAvailabilityTransformerProperty("Plant", "Plant", transformer.Plant) + "','" + SqlText(transformer.PlantNum) + "','" + transformer.CreateDate.ToString(_culture)  +
                    "','" + transformer.BeginWorkDate.ToString(_culture) + "','" + CheckAvailabilityTransformerProperty("TransformerModel", "TransformerModel", transformer.TransformerModel) + 
                    "','" + CheckAvailabilityTransformerProperty("VoltageClass", "VoltageClass", transformer.VoltageClass) + "','" + 
                    CheckAvailabilityTransformerProperty("TransformerCapacity", "TransformerCapacity", transformer.TransformerCapacity) +
                    "','" + CheckAvailabilityTransformerProperty("OilType", "OilType", transformer.OilType) + "','" + CheckAvailabilityTransformerProperty("OilProtectionType", "OilProtectionType", transformer.OilProtectionType) + 
                    "','" + transformer.NextAnalyseDate.ToString(_culture) + "','" + SqlText(transformer.Color) + "','" + transformer.KeyDefect + "','" + transformer.ViewDefect +
                    "','" + transformer.MainGasDefect + "','" + transformer.RelativeSpeedDefect + "','" + transformer.ElaborationDefect + "','" + SqlText(transformer.Volume) + "','" +
                    CheckAvailabilityTransformerProperty("VoltageSubclass", "VoltageSubclass", transformer.VoltageSubclass) + "','" +
                    CheckAvailabilityTransformerProperty("RpnType", "RpnType", transformer.RpnType) + "');";
                queryList.Add(query);
            }
            // All transformer rows go in as one transaction. Errors are not caught here and reach
            // the caller.
            SerializeWithTransaction(queryList);
        }

        /// <summary>
        /// Copies the database of the open connection into the file at backupPath.
        /// </summary>
        public void BackupDatabase(string backupPath)
        {
            // The connection opened on backupPath is passed as the destination argument of
            // BackupDatabase, which is called on the shared connection, so data flows from the
            // open database into that file.
            using (var sourceConnection = new SQLiteConnection(ConnectionString(backupPath)))
            using (var destConnection = _connection)
            {
                sourceConnection.Open();
                // The page count -1 copies all pages in one step, with no progress callback. When
                // the block ends, the second using disposes the shared connection as well, so Open
                // is needed again before further queries. The field still holds the disposed
                // object, and IsConnectionState then reports false.
                destConnection.BackupDatabase(sourceConnection, "main", "main", -1, null, 0);
            }
        }

        #region Implementation of IDisposable

        /// <summary>
        /// Releases the connection through Close, so disposing an object whose connection is
        /// already gone only logs the resulting error.
        /// </summary>
        public void Dispose()
        {
            Close();
        }
        #endregion
    }
}
