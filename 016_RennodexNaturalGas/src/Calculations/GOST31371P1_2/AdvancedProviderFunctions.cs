/*
 * Reads chromatography component rows for one injection from a Firebird project database and
 * writes calibration function coefficients back. It gets the injection's provider object through
 * reflection and borrows that provider's connection and transaction. GetComponentListFromTable
 * reads rows through InjectionComponentDatareader, builds components with their calibration-point
 * injections, then links each one to its standard. StartNewTransaction commits the provider's
 * transaction and opens a writable one held in Transaction, and WriteGradFunctionToTable updates
 * rows inside it. CommitCurTransaction or EscapeCurTransaction ends that transaction and hands the
 * provider a fresh read transaction. The static fields track one provider at a time, so a second
 * StartNewTransaction replaces the first provider's references.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Rennodex.IO.ProjectAccess;
using FirebirdSql.Data.FirebirdClient;
using Rennodex.NaturalGas.Algorithms.GOST31369GOST31371P7;

namespace Rennodex.NaturalGas.Calculations.GOST31371P1_2
{
    /// <summary>
    /// Provides methods and functions for working with the extended Analytic v2.5 project provider
    /// </summary>
    public static class AdvancedProviderFunctions
    {
        #region Data
        /// <summary>
        /// Provider type and instance captured by StartNewTransaction; RecreateOwnTrans needs both
        /// to write the provider's private transaction field.
        /// </summary>
        private static Type _tProv = null;
        private static object _prov = null;
        /// <summary>
        /// Connection and transaction taken from the provider; after each commit or rollback,
        /// _ownTrans is the read transaction handed back to the provider.
        /// </summary>
        private static FbTransaction _ownTrans = null;
        private static FbConnection _ownConn = null;
        private static CultureInfo cultureInfo;
        private static Predicate<double> ds;
        #endregion  Data

        /// <summary>
        /// Gets a list of project components incl. their grouping factors
        /// </summary>
        /// <param name="injection"> INjection for wich a component list needs to created </param>
        /// <param name="passUnityFromGroup"> Indicates that measurement units must be different for different groups </param>
        /// <param name="includeEmpties"> Represents whether the empty (no iFs) components should be included in the list </param>
        /// <returns></returns>
        public static Injection.ComponentList GetComponentListFromTable(Injection injection, bool passUnityFromGroup, bool includeEmpties)
        {
            /* 
             * Evil workaround for the provider's lack of grouping factors
             * Direct access to the database is important for receiving custom (not standard) extra fields
             */
            var tProv = injection.GetType();
            // Reads the private field m_provider from the injection, then m_connection and
            // m_transaction from the provider, so the queries below run on the provider's
            // connection inside its current transaction; if a field with that name is absent,
            // InvokeMember throws.
            var prov = tProv.InvokeMember("m_provider", System.Reflection.BindingFlags.NonPublic
                | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.GetField, null, injection, null);
            tProv = prov.GetType();
            var conn = (FbConnection)tProv.InvokeMember("m_connection", System.Reflection.BindingFlags.NonPublic
                | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.GetField, null, prov, null);
            var trans = (FbTransaction)tProv.InvokeMember("m_transaction", System.Reflection.BindingFlags.NonPublic
                | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.GetField, null, prov, null);
            /* The hack ends here (or not?) */
            Injection.ComponentList result = new Injection.ComponentList(injection);
            // The reader runs its component query as soon as it is constructed.
            InjectionComponentDatareader rdr = new InjectionComponentDatareader(conn, trans, injection);
            // Maps each component's database ID to its standard ID and built component, so
            // standard references can be resolved once all rows are read; a repeated ID makes Add
            // throw.
            Dictionary<string,KeyValuePair<String, Injection.Component>> intele = new Dictionary<string, KeyValuePair<String, Injection.Component>>();
            while (rdr.Read())
            {
                // Undetected components are skipped entirely, so they are neither returned nor
                // available as standards.
                if (rdr.Identification != IdentityMethod.Undetected)
                {
                    // Factors are kept in K0..K3 order, and a NULL column reads as NaN.
                    var facts = new double[] 
                    { rdr.K0, rdr.K1, rdr.K2, rdr.K3 };
                    // With includeEmpties false, a component is dropped only when all four factors
                    // are NaN; {NaN, 1.2, NaN, NaN} is kept.
                    if (!includeEmpties)
                        if (!Array.Exists(facts, k => !double.IsNaN(k)))
                            continue;
                    // With passUnityFromGroup, group and concentration unit are joined by a
                    // newline, so one group stored with two different units yields two distinct
                    // group strings.
                    var newComp = new Injection.Component() 
                    {
                        Name = rdr.Name,
                        Function = rdr.Function,
                        FunctionFactors = facts,
                        ConcentrationPredefined = rdr.ConcentrationPredefined,
                        ConcentrationMinimum = rdr.ConcentrationMinimum,
                        ConcentrationMaximum = rdr.ConcentrationMaximum,
                        Detection = rdr.Identification,
                        Group = passUnityFromGroup ? String.Format("{0}\n{1}", rdr.Group, rdr.ConcentrationUnit) : rdr.Group,
                        Uncertainty = rdr.Uncertainty
                    };
                    // A stored maximum of zero is read as no upper limit and becomes NaN.
                    if (newComp.ConcentrationMaximum == 0.0)
                        newComp.ConcentrationMaximum = Double.NaN;
                    // some shitty tables have this fields not initialized
                    // fill the empty ones by default values

                    FbCommand cmd = new FbCommand(@"SELECT C.InjectionID FROM PROC_Calpoints(@ComponentID) C WHERE ((C.IsCalRej IS NULL) OR (C.IsCalRej = 0))", conn, trans);
                    // Calibration points come from PROC_Calpoints; points flagged as rejected are
                    // excluded, and a NULL flag counts as accepted.
                    cmd.Parameters.Add(new FbParameter("@ComponentID", rdr.Identifier));
                    FbDataReader injRdr = cmd.ExecuteReader();
                    System.Collections.Generic.List<String> injs = new System.Collections.Generic.List<String>();
                    while (injRdr.Read())
                    {
                        injs.Add(injRdr.GetString(0));
                    }
                    // Graduation holds the injection IDs of the accepted calibration points, or an
                    // empty array when there are none.
                    newComp.Graduation = injs.ToArray();

                    result.Add(newComp);
                    intele.Add(rdr.Identifier, new KeyValuePair<String, Injection.Component>(rdr.StandartIdentifier, newComp));
                }
            }
            // Standards are linked in a second pass because a standard may come later in
            // retention-time order than the component that refers to it.
            foreach (var rec in intele.Values)
            {
                KeyValuePair<String, Injection.Component> std;
                if (rec.Key != null && intele.TryGetValue(rec.Key, out std))
                {
                    // The referenced standard is linked only when it is itself in the list; if it
                    // was skipped as unidentified or empty, the component is left without one.
                    rec.Value.Standart = std.Value;
                }
            }
            // Components appear in the query's retention-time order.
            return result;
        }

        /// <summary>
        /// Begins a new provider-compatible transaction
        /// </summary>
        /// <param name="injection"></param>
        /// <returns> <c>true</c> if a new transaction has been successfully initialized; <c>false</c> otherwise </returns>
        public static Boolean StartNewTransaction(Injection injection)
        {
            // Any failure, whether a missing field, a failed commit or a failed BeginTransaction,
            // returns false; fields assigned before the failure keep their new values.
            try
            {
                // get explicit access to private resources
                Type _tInj = injection.GetType();
                _prov = _tInj.InvokeMember("m_provider", System.Reflection.BindingFlags.NonPublic
                    | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.GetField, null, injection, null);
                _tProv = _prov.GetType();
                _ownConn = (FbConnection)_tProv.InvokeMember("m_connection", System.Reflection.BindingFlags.NonPublic
                    | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.GetField, null, _prov, null);
                _ownTrans = (FbTransaction)_tProv.InvokeMember("m_transaction", System.Reflection.BindingFlags.NonPublic
                    | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.GetField, null, _prov, null);
                // commit provider transaction and open ours
                _ownTrans.Commit();
                // The new transaction is writable, read-committed and no-wait, so an update on a
                // locked row fails at once instead of waiting. It goes into Transaction only; the
                // provider's field still refers to the committed transaction until
                // RecreateOwnTrans runs.
                Transaction = _ownConn.BeginTransaction(new FbTransactionOptions { TransactionBehavior = FbTransactionBehavior.ReadCommitted | FbTransactionBehavior.RecVersion | FbTransactionBehavior.Write | FbTransactionBehavior.NoWait });
                // A copy of the current culture, changed to use "." as the decimal separator.
                cultureInfo = (CultureInfo)CultureInfo.CurrentCulture.Clone();
                cultureInfo.NumberFormat.NumberDecimalSeparator = ".";
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Gets the transaction active at the moment.
        /// </summary>
        public static FbTransaction Transaction
        {
            // Null until StartNewTransaction succeeds, and null again after a commit or rollback.
            get;
            private set;
        }

        /// <summary>
        /// Writes the graduation function for specified injection(?) and component to project
        /// </summary>
        /// <param name="injection"></param>
        /// <param name="name"> Component name </param>
        /// <param name="function"> Graduation function type </param>
        /// <param name="functionFactors"> Function factors </param>
        /// <returns><c>True</c> if succeeded; <c>false</c> otherwise</returns>
        public static bool WriteGradFunctionToTable(Injection injection, String name, int function, double[] functionFactors)
        {
            // Writes happen only inside a transaction opened by StartNewTransaction; otherwise
            // nothing touches the database.
            if (Transaction == null)
            {
                return false;
            }
            try
            {
                // Rows are matched by injection ID and component name, so every row with that name
                // in the injection is updated; when no row matches, the method still returns true.
                String cmdstr = "UPDATE TBL_Components SET CalFuncTypeID=@CalFuncTypeID, K3=@K3, K2=@K2, K1=@K1, K0=@K0 WHERE InjectionID=@InjectionID and Name=@Name";
                FbCommand cmd = new FbCommand(cmdstr, Transaction.Connection, Transaction);
                cmd.Parameters.Add(new FbParameter("@CalFuncTypeID", function));
                // functionFactors needs four elements; a shorter array throws, which is caught and
                // returns false. NaN is stored as NULL, matching how NULL reads back as NaN in
                // UpdateKoefs and in the reader.
                cmd.Parameters.Add(new FbParameter("@K3", double.IsNaN(functionFactors[3]) ? DBNull.Value : functionFactors[3]));
                cmd.Parameters.Add(new FbParameter("@K2", double.IsNaN(functionFactors[2]) ? DBNull.Value : functionFactors[2]));
                cmd.Parameters.Add(new FbParameter("@K1", double.IsNaN(functionFactors[1]) ? DBNull.Value : functionFactors[1]));
                cmd.Parameters.Add(new FbParameter("@K0", double.IsNaN(functionFactors[0]) ? DBNull.Value : functionFactors[0]));
                // Only the injection's identifier is used to select the rows.
                cmd.Parameters.Add(new FbParameter("@InjectionID", injection.Identifier));
                cmd.Parameters.Add(new FbParameter("@Name", name));
                cmd.ExecuteNonQuery();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Escapes the current transaction and opens a new one
        /// </summary>
        public static void EscapeCurTransaction()
        {
            // Does nothing when no transaction is open.
            if (Transaction != null)
            {
                // Discards every WriteGradFunctionToTable update made since StartNewTransaction.
                Transaction.Rollback();
                Transaction = null;
                // The provider needs a new transaction because its original one was committed in
                // StartNewTransaction.
                RecreateOwnTrans();
            }
        }

        /// <summary>
        /// Commits the current transaction
        /// </summary>
        public static void CommitCurTransaction()
        {
            if (Transaction != null)
            {
                // Makes the coefficient updates permanent before the provider gets its new
                // transaction.
                Transaction.Commit();
                Transaction = null;
                RecreateOwnTrans();
            }
        }

        /// <summary>
        /// Opens a read-only, read-committed transaction and stores it in the provider's private
        /// m_transaction field, so later provider queries run in a live transaction; does nothing
        /// if StartNewTransaction never captured a connection.
        /// </summary>
        private static void RecreateOwnTrans()
        {
            if (_ownConn != null)
            {
                _ownTrans = _ownConn.BeginTransaction(new FbTransactionOptions { TransactionBehavior = FbTransactionBehavior.ReadCommitted | FbTransactionBehavior.RecVersion | FbTransactionBehavior.Read | FbTransactionBehavior.NoWait });
                // give provider new transaction
                _tProv.InvokeMember("m_transaction", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance
                    | System.Reflection.BindingFlags.SetField, null, _prov, new Object[] { _ownTrans });
            }
        }

        /// <summary>
        /// Updates the function properties of specified component with the values from the DB
        /// </summary>
        /// <param name="component"> Component whose coefficients need to be updated </param>
        public static void UpdateKoefs(Injection.Component component)
        {
            // Returns silently, leaving the component unchanged, until StartNewTransaction has
            // captured the provider's resources.
            if (_ownTrans == null || _ownConn == null)
            {
                return;
            }
            // Uses the writable Transaction while one is open, so uncommitted updates are visible;
            // otherwise it uses the provider's read transaction.
            FbCommand cmd = new FbCommand(@"SELECT C.CalFuncTypeID, C.K0, C.K1, C.K2, C.K3 FROM TBL_Components C WHERE InjectionID=@InjectionID and Name=@Name", _ownConn, Transaction ?? _ownTrans);
            cmd.Parameters.Add(new FbParameter("@InjectionID", component.Injection.Identifier));
            cmd.Parameters.Add(new FbParameter("@Name", component.Name));
            FbDataReader rdr = cmd.ExecuteReader();
            // Only the first matching row is used; if there is none, Read returns false and
            // GetValue throws.
            rdr.Read();
            var val = rdr.GetValue(0);
            // A NULL function type becomes 0 and NULL factors become NaN; the casts need the
            // columns to arrive as Int32 and Double.
            component.Function = System.DBNull.Value == val ? 0 : (int)val;
            component.FunctionFactors = new double[4];
            for (int i = 0; i < 4; i++)
            {
                val = rdr.GetValue(i + 1);
                component.FunctionFactors[i] = System.DBNull.Value == val ? double.NaN : (double)val;
            }
        }
    }

    /// <summary>
    /// Iterates the TBL_Components rows of one injection; each property reads a column of the
    /// current row by its position in RequestDataOrder.
    /// </summary>
    internal class InjectionComponentDatareader
    {
        /// <summary>
        /// The member order must match the SELECT column order exactly, because each member's
        /// ordinal is used as the column index.
        /// </summary>
        private enum RequestDataOrder
        {
            Identifier, StandartIdentifier, Name, Group, FunctionType, K0, K1, K2, K3, IdentMethod, 
            ConcentrationPredefined, ConcentrationMinimum, ConcentrationMaximum, ConcentrationUnit,
            AbsStdError
        }

        /// <summary>
        /// Holds the current row; it is allocated on the first Read and reused for later rows.
        /// </summary>
        private object[] _mData = null;
        private readonly FbDataReader _mReader;

        public InjectionComponentDatareader(FbConnection connection, FbTransaction transaction, Injection injection)
        {
            // The project version decides whether AbsStdError exists; below 10 a null column is
            // selected instead, so the column count and positions stay the same. A non-numeric
            // version makes Convert.ToInt32 throw.
            FbCommand hack_cmd = new FbCommand("SELECT ValueStr FROM TBL_ProjectProps WHERE ID = 'PROJECT_VERSION'", connection, transaction);
            Int32 prver = Convert.ToInt32(hack_cmd.ExecuteScalar());
            FbCommand cmd = new FbCommand(
                    "SELECT C.ID, C.StandardID, C.Name, C.SumGroup, C.CalFuncTypeID, C.K0, C.K1, C.K2, C.K3, C.IdentifyTypeID, C.Concentration, C.MinConcentration, C.MaxConcentration, C.ConcentrationUnit, " +
                    ((prver < 10) ? "null as AbsStdError " : "C.AbsStdError ") + 
                    "FROM TBL_Components C WHERE InjectionID=@InjectionID ORDER BY C.RetentionTime",
                    connection, transaction);
            cmd.Parameters.Add(new FbParameter("@InjectionID", injection.Identifier));
            // Rows are ordered by retention time, and that order carries through to the component
            // list.
            _mReader = cmd.ExecuteReader();
        }

        public string Identifier
        {
            // Required columns pass an error message, so a NULL value throws; optional columns
            // pass null and get the default instead.
            get { return SafeExtract<string>(_mData, RequestDataOrder.Identifier, String.Empty, "Не удалось получить идентификатор компонента."); }
        }

        public string StandartIdentifier
        {
            // Defaults to null, so a row without a standard gets no standard link.
            get { return SafeExtract<string>(_mData, RequestDataOrder.StandartIdentifier, null, null); }
        }
        
        public string Name
        {
            get { return SafeExtract<string>(_mData, RequestDataOrder.Name, String.Empty, "В одной из хроматограмм не определено имя компонента."); }
        }

        public string Group
        {
            get { return SafeExtract<string>(_mData, RequestDataOrder.Group, String.Empty, null); }
        }

        public double ConcentrationPredefined
        {
            get { return SafeExtract<double>(_mData, RequestDataOrder.ConcentrationPredefined, Double.NaN, null); }
        }

        public double ConcentrationMinimum
        {
            get { return SafeExtract<double>(_mData, RequestDataOrder.ConcentrationMinimum, Double.NaN, null); }
        }

        public double ConcentrationMaximum
        {
            get { return SafeExtract<double>(_mData, RequestDataOrder.ConcentrationMaximum, Double.NaN, null); }
        }

        public string ConcentrationUnit
        {
            // The unit used when the column is NULL.
            get { return SafeExtract<string>(_mData, RequestDataOrder.ConcentrationUnit, "мол. ед.", null); }
        }

		public int Function
		{
			// The error message reads Name first, so a NULL name throws before the function type
			// is checked.
			get { return SafeExtract<int>(_mData, RequestDataOrder.FunctionType, 0, String.Format("Тип градуировочной функции для компонента '{0}' не определен.", Name)); }
		}

        public double K0
        {
            get { return SafeExtract<double>(_mData, RequestDataOrder.K0, Double.NaN, null); }
        }

        public double K1
        {
            get { return SafeExtract<double>(_mData, RequestDataOrder.K1, Double.NaN, null); }
        }

        public double K2
        {
            get { return SafeExtract<double>(_mData, RequestDataOrder.K2, Double.NaN, null); }
        }

        public double K3
        {
            get { return SafeExtract<double>(_mData, RequestDataOrder.K3, Double.NaN, null); }
        }

        public IdentityMethod Identification
        {
            // A NULL identification method throws; otherwise the integer is cast to
            // IdentityMethod.
            get { return (IdentityMethod)SafeExtract<int>(_mData, RequestDataOrder.IdentMethod, 0, String.Format("Метод идентификации компонента '{0}' не определен.", Name)); }
        }

        public double Uncertainty
        {
            // NaN for projects below version 10, where the column is selected as null.
            get { return SafeExtract<double>(_mData, RequestDataOrder.AbsStdError, Double.NaN, null); }
        }

        /// <summary>
        /// Properties may be read only after Read has returned true, because _mData stays null
        /// until the first row is loaded.
        /// </summary>
        public bool Read()
        {
            if (!_mReader.Read())
                return false;
            if (_mData == null)
                _mData = new object[_mReader.FieldCount];
            _mReader.GetValues(_mData);
            return true;
        }

		/// <summary>
		/// A NULL value yields defval when errormsg is null and throws otherwise. A non-NULL value
		/// must already be of type T, with no conversion, so a column that comes back as float or
		/// decimal for T double throws the type-mismatch error.
		/// </summary>
		private static T SafeExtract<T>(object[] values, Enum index, T defval, string errormsg)
        {
            object obj = values[Convert.ToInt32(index)];
            if (DBNull.Value == obj)
            {
                if (errormsg == null)
                    return defval;
                else
                    throw new Exception("Ошибка при получении данных из проекта Аналитик 2.5. " + errormsg);
            }
            if (obj is T)
                return (T)obj;
            throw new Exception("Ошибка при получении данных из проекта Аналитик 2.5. " + String.Format("Тип данных ({0}) не соответствует ожидаемому ({1}).", obj.GetType(), typeof(T)));
        }
    }
}
