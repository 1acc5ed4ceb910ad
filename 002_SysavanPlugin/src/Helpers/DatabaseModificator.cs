using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using PlugIn;
using PlugIn.Connections;
using PlugIn.Helpers;

namespace SysavanPlugin.Helpers
{
    /// <summary>
    /// Модификатор базы данных.
    /// </summary>
    public class DatabaseModificator
    {
        /// <summary>
        /// Only stores the connection. No method here opens, closes or disposes it, so its lifetime
        /// stays with the caller.
        /// </summary>
        public DatabaseModificator(EnergyConnection connection)
        {
            Connection = connection;
        }
        
        /// <summary>
        /// Only the constructor assigns this. Every query in the class runs on it, except the reads
        /// from the side database in VoltageClassAddColumn.
        /// </summary>
        public EnergyConnection Connection { get; private set; }

        /// <summary>
        /// Создает колонку IsVerified в таблице AnalysPassportTable.
        /// </summary>
        public void ModificationIsVerified()
        {
            // Whatever message the try or catch sets is shown by the finally block, so each call
            // shows the user exactly one outcome.
            string message = string.Empty;

            try
            {
                //проверяем, есть ли уже колонка с именем IsVerified
                bool isFounded = false;
                var columnNames = Connection.GetStringCollection("PRAGMA table_info(AnalysPassportTable);", "name");
                foreach (string t in columnNames)
                {
                    // The comparison is exact and case-sensitive.
                    if (t.Equals("IsVerified"))
                    {
                        isFounded = true;
                    }
                }

                if (!isFounded)
                {
                    // After ALTER TABLE, existing rows hold NULL in the new column until the
                    // UPDATE below runs.
                    string query1 = "ALTER TABLE `AnalysPassportTable` ADD COLUMN `IsVerified` INTEGER;";
                    Connection.NonExecuteQuery(query1);

                    // Marks every row present at upgrade time as verified (1).
                    string query2 = "UPDATE AnalysPassportTable SET IsVerified=1;";
                    Connection.NonExecuteQuery(query2);
                    message = "Таблица БД успешно модифицирована";
                }
                else
                {
                    message = "Поле в таблице уже существует!";
                }
            }
            catch (Exception ex)
            {
                // If the ALTER succeeded but the UPDATE failed, the column remains with NULLs, and
                // the next call reports it as already existing.
                Logger.Write(ex);
                message = "Произошла ошибка во время модификации таблицы БД!";
            }
            finally
            {
                MessageBox.Show(message);
            }
        }

        /// <summary>
        /// Метод создает таблицу OperatorAnalysis, если ее нет, и добавляет колонку OperatorAnalysisKey в таблицу AnalysPassportTable.
        /// </summary>
        public void AddOperatorAnalysisTable()
        {
            try
            {                
                // The table's presence is the only guard for all four statements. If the table
                // exists, the column and the UPDATE are not attempted again.
                if (Convert.ToInt32(Connection.ExecuteScalar("SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name='OperatorAnalysis';")) == 0)
                {
                    string query = "CREATE TABLE `OperatorAnalysis` (`OperatorAnalysisKey` INTEGER PRIMARY KEY AUTOINCREMENT, `OperatorAnalysis` TEXT)";
                    Connection.NonExecuteQuery(query);

                    // Key 1 with the value '-' is the placeholder that query3 points every
                    // existing passport row at.
                    string invisibleLine = "INSERT INTO OperatorAnalysis(OperatorAnalysisKey, OperatorAnalysis) VALUES(1, '-')";
                    Connection.NonExecuteQuery(invisibleLine);

                    string query2 = "ALTER TABLE `AnalysPassportTable` ADD COLUMN `OperatorAnalysisKey` TEXT;";
                    Connection.NonExecuteQuery(query2);

                    string query3 = "UPDATE AnalysPassportTable SET OperatorAnalysisKey=1;";
                    Connection.NonExecuteQuery(query3);
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged. No message is shown, and the caller gets no sign of
                // them.
                Logger.Write(ex);
            }
        }

        /// <summary>
        /// Вызов метода модификации.
        /// </summary>
        public void DatabaseTablesModificator()
        {
            // The private steps called below have no try of their own. An exception in any step
            // skips every later step and lands in this catch.
            try
            {
                //удаляем модификации базы
                int b = Convert.ToInt32(Connection.ExecuteScalar("SELECT COUNT(*) FROM SetupTable WHERE SetupTable.Guarantee>4;"));
                // Rows with Guarantee above 4 are the same set that VoltageClassAddColumn later
                // copies in from the side database.
                string deleteFourModification = "DELETE FROM SetupTable WHERE Guarantee>4;";
                // Deletes only when exactly 12 such rows exist. A count of 11 or 13 leaves the
                // table as is.
                if (b == 12)
                {
                    Connection.NonExecuteQuery(deleteFourModification);
                }                

                //Удаляем значения классов напряжения: Т 110 кВ, Т 220 кВ, Р 110 кВ
                if (Convert.ToInt32(Connection.ExecuteScalar("SELECT COUNT(*) FROM VoltageClass WHERE VoltageClass='Т 110 кВ' OR VoltageClass='Т 220 кВ' OR VoltageClass='Р 110 кВ';")) == 3)
                {
                    // Runs only when the count of the three values is exactly 3. If one is already
                    // gone, the other two stay.
                    var volt = new List<string>();
                    volt.Add("Т 110 кВ");
                    volt.Add("Т 220 кВ");
                    volt.Add("Р 110 кВ");
                    
                    foreach (string item in volt)
                    {
                        string deleteVolt = $"DELETE FROM VoltageClass WHERE VoltageClass.VoltageClass='{item}';";
                        Connection.NonExecuteQuery(deleteVolt);
                    }
                }

                //Модификация таблицы TransformerModel: добавлены записи: ТФЗМ и НАМИ
                if (Convert.ToInt32(Connection.ExecuteScalar("SELECT COUNT(*) FROM TransformerModel WHERE TransformerModel='ТФЗМ' OR TransformerModel='НАМИ';")) != 2)
                {
                    // New keys continue from GetLastId plus one. For example, if it returns 7,
                    // ТФЗМ gets 8 and НАМИ gets 9.
                    var models = new List<string> { "ТФЗМ", "НАМИ" };
                    int curKey = Connection.GetLastId("TransformerModel", "TransformerModelKey") + 1;
                    for (int i = 0; i < models.Count; i++)
                    {
                        string addRecords = $"INSERT INTO TransformerModel(TransformerModelKey, TransformerModel) VALUES({curKey + i},'{models[i]}')";
                        Connection.NonExecuteQuery(addRecords);
                    }
                }

                //Добавление таблицы подклассов класса напряжения
                AddTableVoltageSubclass();

                //Модификация таблицы TransformerPassportTable (добавлены колонки в таблице: VoltageSubclassKey, Volume)
                ModTransformerPasspotTable();

                //Добавление колонок в таблицу со значениями предельных значений по НОРМАТИВНОМУ РУКОВОДЯЩЕМУ ДОКУМЕНТУ «МЕТОДИКА ОЦЕНКИ СОСТОЯНИЯ ТРАНСФОРМАТОРОВ И ШУНТИРУЮЩИХ РЕАКТОРОВ НАПРЯЖЕНИЕМ 110 кВ И ВЫШЕ ПО РЕЗУЛЬТАТАМ ХРОМАТОГРАФИЧЕСКОГО АНАЛИЗА РАСТВОРЕННЫХ В МАСЛЕ ГАЗОВ»  Дата:  30.06.2014 
                SetupTableAddColumnRenrilor();

                //Добавление колонки подкласса напряжения в таблицу SetupTable
                VoltageClassAddColumn();

                //Добавление таблицы типов РПН и колонки в таблицу трансформаторов
                AddRpnTypeTableAndColumnToTransformer();
            }
            catch (Exception ex)
            {
                // Steps that finished before the exception stay applied.
                Logger.Write(ex);
            }
        }

        /// <summary>
        /// Добавляет колонку VoltageSubclassKey в таблицу SetupTable и переносит записи из временной базы.
        /// </summary>
        private void VoltageClassAddColumn()
        {
            // The REFERENCES target comes from AddTableVoltageSubclass, which runs earlier in
            // DatabaseTablesModificator. Key 1 there is '-', so the UPDATE gives existing rows the
            // placeholder subclass.
            string addColumnVoltageSubclassKey = "ALTER TABLE `SetupTable` ADD COLUMN `VoltageSubclassKey` INTEGER REFERENCES `VoltageSubclass`;";
            string updColumnVoltageSubclassKey = "UPDATE SetupTable SET VoltageSubclassKey=1;";

            bool isFounded = false;
            // SetupTableAddColumnRenrilor runs before this method. It must, because the INSERT
            // below names Multiple and the limit columns that it adds.
            var columnNames = Connection.GetStringCollection("PRAGMA table_info(SetupTable)", "name");
            foreach (string item in columnNames)
            {
                if (item.Equals("VoltageSubclassKey"))
                {
                    isFounded = true;
                }
            }

            if (!isFounded)
            {
                // Read-only source of SetupTable rows. Nothing is written to it.
                var tempConnection = new EnergyConnection();
                // Resolved from the process working directory, not the assembly location, so the
                // file is found only when the app starts from its own folder. Without it the column
                // is not added either, so a later start still copies the rows.
                string newPath = Environment.CurrentDirectory + "\\temp_with_data.db";
                if (!tempConnection.Open(newPath, false))
                    return;

                // The schema is changed only after the side database has opened, so a missing file
                // leaves SetupTable untouched.
                Connection.NonExecuteQuery(addColumnVoltageSubclassKey);
                Connection.NonExecuteQuery(updColumnVoltageSubclassKey);
                // Reads the SetupTable rows of the side database as objects whose fields feed the
                // INSERT below.
                var setupTables = tempConnection.GetSetupTables();
                foreach (var item in setupTables)
                {
                    // Only rows with Guarantee above 4 are copied. The rest are expected to be
                    // present in the main database already.
                    if (item.Guarantee > 4)
                    {
                        // The key is recomputed for every row as GetLastId plus one, because each
                        // insert changes the last id. Doubles use InvariantCulture, so 0.5 is
                        // written as "0.5" and not "0,5" under a comma locale, and booleans become
                        // 1 or 0. Every value is quoted, and SQLite type affinity stores such text
                        // as numbers in INTEGER and REAL columns. The value order must match the
                        // column list.
                        string t = "INSERT INTO SetupTable ( SetupTableKey, VoltageClassKey, MultipleCO2, Guarantee, ECxHy, H2, CH4, C2H2, C2H4, C2H6, CO, CO2, MCOPlen, MCOFree, MCO2PlenBefore10, MCO2FreeBefore10, MCO2PlenAfter10, MCO2FreeAfter10, O2, N2, H2O, Ионол, Multiple, H2PlenBefore5, H2FreeBefore5, H2PlenAfter5, H2FreeAfter5, CH4PlenBefore5, CH4FreeBefore5, CH4PlenAfter5, CH4FreeAfter5, ECxHyPlenBefore5, ECxHyFreeBefore5, ECxHyPlenAfter5, ECxHyFreeAfter5, C2H2Plen, C2H2Free,C2H4Plen, C2H4Free, C2H6Plen, C2H6Free, VoltageSubclassKey) VALUES('"
                            + (Connection.GetLastId("SetupTable", "SetupTableKey") + 1) + "','" + item.KeyVolt + "','" + (item.MultipleCo2 ? 1 : 0) + "','" + item.Guarantee + "','" + item.ECxHy.ToString(CultureInfo.InvariantCulture) + "','" + item.H2.ToString(CultureInfo.InvariantCulture) + "','" + item.Ch4.ToString(CultureInfo.InvariantCulture) + "','" + item.C2H2.ToString(CultureInfo.InvariantCulture) + "','" + item.C2H4.ToString(CultureInfo.InvariantCulture) + "','" + item.C2H6.ToString(CultureInfo.InvariantCulture) + "','" + item.CO.ToString(CultureInfo.InvariantCulture) + "','" + item.Co2.ToString(CultureInfo.InvariantCulture) + "','" + item.MCoPlen.ToString(CultureInfo.InvariantCulture) + "','" + item.MCoFree.ToString(CultureInfo.InvariantCulture) + "','" + item.MCo2PlenBefore10.ToString(CultureInfo.InvariantCulture) + "','" + item.MCo2FreeBefore10.ToString(CultureInfo.InvariantCulture) + "','" + item.MCo2PlenAfter10.ToString(CultureInfo.InvariantCulture) + "','" + item.MCo2FreeAfter10.ToString(CultureInfo.InvariantCulture) + "','" + item.O2.ToString(CultureInfo.InvariantCulture) + "','" + item.N2.ToString(CultureInfo.InvariantCulture) + "','" + item.H2O.ToString(CultureInfo.InvariantCulture) + "','" + item.Ionol.ToString(CultureInfo.InvariantCulture) + "','" + (item.Multiple ? 1 : 0) + "','" + item.H2PlenBefore5.ToString(CultureInfo.InvariantCulture) + "','" + item.H2FreeBefore5.ToString(CultureInfo.InvariantCulture) + "','" + item.H2PlenAfter5.ToString(CultureInfo.InvariantCulture) + "','" + item.H2FreeAfter5.ToString(CultureInfo.InvariantCulture) + "','" + item.CH4PlenBefore5.ToString(CultureInfo.InvariantCulture) + "','" + item.CH4FreeBefore5.ToString(CultureInfo.InvariantCulture) + "','" + item.CH4PlenAfter5.ToString(CultureInfo.InvariantCulture) + "','" + item.CH4FreeAfter5.ToString(CultureInfo.InvariantCulture) + "','" + item.ECxHyPlenBefore5.ToString(CultureInfo.InvariantCulture) + "','" + item.ECxHyFreeBefore5.ToString(CultureInfo.InvariantCulture) + "','" + item.ECxHyPlenAfter5.ToString(CultureInfo.InvariantCulture) + "','" + item.ECxHyFreeAfter5.ToString(CultureInfo.InvariantCulture) + "','" + item.C2H2Plen.ToString(CultureInfo.InvariantCulture) + "','" + item.C2H2Free.ToString(CultureInfo.InvariantCulture) + "','" + item.C2H4Plen.ToString(CultureInfo.InvariantCulture) + "','" + item.C2H4Free.ToString(CultureInfo.InvariantCulture) + "','" + item.C2H6Plen.ToString(CultureInfo.InvariantCulture) + "','" + item.C2H6Free.ToString(CultureInfo.InvariantCulture) + "','" + item.VoltageSubclass + "')";
                        Connection.NonExecuteQuery(t);
                    }
                }
                // Releases the side database after the copy loop finishes.
                tempConnection.Dispose();
            }
        }

        /// <summary>
        /// Создает таблицу подклассов класса напряжения, если ее еще нет.
        /// </summary>
        private void AddTableVoltageSubclass()
        {
            // The list order defines the keys: index i gets key i+1. So '-' is key 1, the default
            // that other steps assign to existing rows.
            var subclasses = new List<string>()
            {
                "-",
                "Т 35 кВ",
                "Т 110 кВ",
                "Т 220 кВ",
                "Р 110 кВ",
                "ТТ 110 кВ",
                "ТТ 220 кВ",
                "ТН 110-220 кВ",
                "В 110 кВ",
                "В 220 кВ"
            };
            
            // The list is written only when the table is created. An existing table is never
            // refilled.
            if (Convert.ToInt32(Connection.ExecuteScalar("SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name='VoltageSubclass';")) == 0)
            {
                string createTableVoltageSubclass = "CREATE TABLE `VoltageSubclass` (`VoltageSubclassKey` INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, `VoltageSubclassName` TEXT);";
                Connection.NonExecuteQuery(createTableVoltageSubclass);

                for (int i = 0; i < subclasses.Count; i++)
                {
                    // For example, "Т 110 кВ" at index 2 is stored with key 3.
                    string voltageSubclasses = $"INSERT INTO VoltageSubclass(VoltageSubclassKey, VoltageSubclassName) VALUES({i + 1}, '{subclasses[i]}')";
                    Connection.NonExecuteQuery(voltageSubclasses);
                }
            }
        }

        /// <summary>
        /// Добавляет поля в таблицу TransformerPassportTable.
        /// </summary>
        private void ModTransformerPasspotTable()
        {
            //проверяем имя колонки
            bool isFounded = false;
            // This column list is read once, before any rebuild, and reused at the Volume check
            // below. That check therefore sees the schema as it was on entry.
            var columnNames = Connection.GetStringCollection("PRAGMA table_info(TransformerPassportTable);", "name");
            foreach (string item in columnNames)
            {
                // The old layout is marked by a column named VoltageSubclass. Its presence
                // triggers the rebuild that replaces it with VoltageSubclassKey.
                if (item.Equals("VoltageSubclass"))
                {
                    isFounded = true;
                }
            }

            //пересоздание таблицы TransformerPassportTable с заменой колонки VoltageSubclass на VoltageSubclassKey
            if (isFounded)
            {
                // The script creates a copy of the table without VoltageSubclass, copies the rows,
                // drops the old table, renames the copy, then adds VoltageSubclassKey set to 1.
                // The INSERT ... SELECT lists columns in the same order as the new definition and
                // reads Volume from the old table. Foreign keys are switched off around the drop
                // and rename.
                string modSqliteDb1 = "CREATE TABLE `sqlitebrowser_rename_column_new_table` (`TransformerKey`	" +
                                      "INTEGER PRIMARY KEY AUTOINCREMENT," + "`TransformerStationKey`	" +
                                      "INTEGER," + "`TransformerPlaceKey`	" + "INTEGER," +
                                      "`ReportName`	" + "TEXT," + "`TransformerName`	" + "TEXT," +
                                      "`PlantKey`	" + "INTEGER," + "`PlantNum`	" + "TEXT," +
                                      "`CreateDate`	" + "TEXT," + "`BeginWorkDate`	" + "TEXT," +
                                      "`TransformerModelKey`	" + "INTEGER," + "`VoltageClassKey`	" +
                                      "INTEGER," + "`TransformerCapacityKey`	" + "INTEGER," +
                                      "`OilTypeKey`	" + "INTEGER," + "`OilProtectionTypeKey`	" +
                                      "INTEGER," + "`NextAnalysDate`	" + "TEXT," +
                                      "`FrequentlyControlled`	" + "TEXT," + "`KeyDefect`	" +
                                      "INTEGER," + "`KeyViewDefect`	" + "INTEGER," + "`KeyMainGasDefect`	" +
                                      "INTEGER," + "`KeyRelativeSpeedDefect`	" + "INTEGER," +
                                      "`KeyElaboration`	" + "INTEGER," + "`Volume`	" + "TEXT," +
                                      "FOREIGN KEY(`TransformerStationKey`) REFERENCES `TransformerStation`," +
                                      "FOREIGN KEY(`TransformerPlaceKey`) REFERENCES `TransformerPlace`," +
                                      "FOREIGN KEY(`PlantKey`) REFERENCES `Plant`,FOREIGN KEY(`TransformerModelKey`) " +
                                      "REFERENCES `TransformerModel`,FOREIGN KEY(`VoltageClassKey`) REFERENCES `VoltageClass`," +
                                      "FOREIGN KEY(`TransformerCapacityKey`) REFERENCES `TransformerCapacity`,FOREIGN KEY(`OilTypeKey`) " +
                                      "REFERENCES `OilType`,FOREIGN KEY(`OilProtectionTypeKey`) REFERENCES " +
                                      "`OilProtectionType`,FOREIGN KEY(`KeyDefect`) REFERENCES `Defects`,FOREIGN KEY(`KeyViewDefect`) " +
                                      "REFERENCES `ViewDefects`,FOREIGN KEY(`KeyMainGasDefect`) REFERENCES " +
                                      "`MainGasDefects`,FOREIGN KEY(`KeyRelativeSpeedDefect`) REFERENCES `RelativeSpeedDefects`," +
                                      "FOREIGN KEY(`KeyElaboration`) REFERENCES `ElaborationDefects`);" +
                                      "INSERT INTO sqlitebrowser_rename_column_new_table SELECT `TransformerKey`,`TransformerStationKey`,`TransformerPlaceKey`," +
                                      "`ReportName`,`TransformerName`,`PlantKey`,`PlantNum`,`CreateDate`,`BeginWorkDate`,`TransformerModelKey`,`VoltageClassKey`," +
                                      "`TransformerCapacityKey`,`OilTypeKey`,`OilProtectionTypeKey`,`NextAnalysDate`,`FrequentlyControlled`,`KeyDefect`,`KeyViewDefect`,`KeyMainGasDefect`,`KeyRelativeSpeedDefect`,`KeyElaboration`,`Volume` FROM `TransformerPassportTable`;" +
                                      "PRAGMA foreign_keys=off;DROP TABLE `TransformerPassportTable`;ALTER TABLE `sqlitebrowser_rename_column_new_table` RENAME TO `TransformerPassportTable`;" +
                                      "ALTER TABLE `TransformerPassportTable` ADD COLUMN `VoltageSubclassKey` INTEGER REFERENCES `VoltageSubclass`;UPDATE TransformerPassportTable SET VoltageSubclassKey=1;" +
                                      "PRAGMA foreign_keys=on;";
                // The whole script goes in one string, so this call has to run every statement it
                // contains for the rebuild to complete.
                Connection.NonExecuteQuery(modSqliteDb1);
            }
                        
            // Volume is looked up in the pre-rebuild list, stopping at the first match.
            bool isFoundedVolume = false;
            foreach (string colName in columnNames)
            {
                if(colName.Equals("Volume"))
                {
                    isFoundedVolume = true;
                    break;
                }
            }

            if(!isFoundedVolume)
            {
                // VoltageSubclassKey defaults to 1, the '-' subclass, the same value the rebuild
                // path sets with its UPDATE.
                var queries = new string[]
                {
                    "ALTER TABLE `TransformerPassportTable` ADD COLUMN `Volume` INTEGER DEFAULT 0;",
                    "ALTER TABLE `TransformerPassportTable` ADD COLUMN `VoltageSubclassKey` INTEGER DEFAULT 1;"
                };
                // Both ALTER statements are passed together to SerializeWithTransaction.
                Connection.SerializeWithTransaction(queries.ToList());
            }
        }

        /// <summary>
        /// Создает таблицу RpnType и добавляет колонку RpnTypeKey в TransformerPassportTable.
        /// </summary>
        private void AddRpnTypeTableAndColumnToTransformer()
        {
            // Index i becomes key i+1, so '-' is key 1, which the UPDATE below assigns to every
            // transformer.
            var rpnTypes = new List<string> {"-", "RS-3", "RS-4" };
            
            // Если таблица RpnType не создана, то создаем и заполняем значениями и добавляем колонку в TransformerPassportTable
            if (Convert.ToInt32(Connection.ExecuteScalar("SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name='RpnType';")) == 0)
            {
                // Only a missing RpnType table triggers this step. If the table exists, the
                // RpnTypeKey column is assumed present.
                Connection.NonExecuteQuery("CREATE TABLE `RpnType` (`RpnTypeKey` INTEGER PRIMARY KEY AUTOINCREMENT, `RpnType` TEXT)");
                for (int i = 0; i < rpnTypes.Count; i++)
                {
                    string query = "INSERT INTO RpnType(RpnTypeKey, RpnType) VALUES(" + (i + 1) + ", '" + rpnTypes[i] + "');";
                    Connection.NonExecuteQuery(query);
                }

                // The column is added only in the same call that created the table.
                Connection.NonExecuteQuery("ALTER TABLE `TransformerPassportTable` ADD COLUMN `RpnTypeKey` INTEGER REFERENCES `RpnType`;");
                Connection.NonExecuteQuery("UPDATE TransformerPassportTable SET RpnTypeKey=1;");
            }
        }

        /// <summary>
        /// Добавляем колонки к таблице SetupTable, после того, как добавили поля предельные значения
        /// содержания газов согласно нормативного документа «МЕТОДИКА ОЦЕНКИ СОСТОЯНИЯ ТРАНСФОРМАТОРОВ И ШУНТИРУЮЩИХ РЕАКТОРОВ НАПРЯЖЕНИЕМ 110 кВ И ВЫШЕ ПО РЕЗУЛЬТАТАМ ХРОМАТОГРАФИЧЕСКОГО АНАЛИЗА РАСТВОРЕННЫХ В МАСЛЕ ГАЗОВ» 
        /// Дата:  30.06.2014.
        /// </summary>
        private void SetupTableAddColumnRenrilor()
        {
            // 19 columns: Multiple plus the H2, CH4, ECxHy, C2H2, C2H4 and C2H6 limits. Each has
            // DEFAULT 0, so existing rows get 0, and Multiple reads as false.
            string[] queries =
            {
                "ALTER TABLE `SetupTable` ADD COLUMN `Multiple` INTEGER DEFAULT 0;",
                "ALTER TABLE `SetupTable` ADD COLUMN `H2PlenBefore5` REAL DEFAULT 0;",
                "ALTER TABLE `SetupTable` ADD COLUMN `H2FreeBefore5` REAL DEFAULT 0;",
                "ALTER TABLE `SetupTable` ADD COLUMN `H2PlenAfter5` REAL DEFAULT 0;",
                "ALTER TABLE `SetupTable` ADD COLUMN `H2FreeAfter5` REAL DEFAULT 0;",
                "ALTER TABLE `SetupTable` ADD COLUMN `CH4PlenBefore5` REAL DEFAULT 0;",
                "ALTER TABLE `SetupTable` ADD COLUMN `CH4FreeBefore5` REAL DEFAULT 0;",
                "ALTER TABLE `SetupTable` ADD COLUMN `CH4PlenAfter5` REAL DEFAULT 0;",
                "ALTER TABLE `SetupTable` ADD COLUMN `CH4FreeAfter5` REAL DEFAULT 0;",
                "ALTER TABLE `SetupTable` ADD COLUMN `ECxHyPlenBefore5` REAL DEFAULT 0;",
                "ALTER TABLE `SetupTable` ADD COLUMN `ECxHyFreeBefore5` REAL DEFAULT 0;",
                "ALTER TABLE `SetupTable` ADD COLUMN `ECxHyPlenAfter5` REAL DEFAULT 0;",
                "ALTER TABLE `SetupTable` ADD COLUMN `ECxHyFreeAfter5` REAL DEFAULT 0;",
                "ALTER TABLE `SetupTable` ADD COLUMN `C2H2Plen` REAL DEFAULT 0;",
                "ALTER TABLE `SetupTable` ADD COLUMN `C2H2Free` REAL DEFAULT 0;",
                "ALTER TABLE `SetupTable` ADD COLUMN `C2H4Plen` REAL DEFAULT 0;",
                "ALTER TABLE `SetupTable` ADD COLUMN `C2H4Free` REAL DEFAULT 0;",
                "ALTER TABLE `SetupTable` ADD COLUMN `C2H6Plen` REAL DEFAULT 0;",
                "ALTER TABLE `SetupTable` ADD COLUMN `C2H6Free` REAL DEFAULT 0;"
            };

            // Multiple alone marks the whole batch. If it exists, none of the other 18 columns are
            // added, even if some are missing.
            bool isFounded = false;
            var columnNames = Connection.GetStringCollection("PRAGMA table_info(SetupTable)", "name");
            foreach (string item in columnNames)
            {
                if (item.Equals("Multiple"))
                {
                    isFounded = true;
                }
            }

            if (!isFounded)
            {
                // All 19 statements go to SerializeWithTransaction as one batch.
                Connection.SerializeWithTransaction(queries.ToList());
            }
        }
    }
}
