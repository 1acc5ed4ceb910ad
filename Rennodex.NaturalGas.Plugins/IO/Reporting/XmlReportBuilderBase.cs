using System;
using System.Data;
using Rennodex.NaturalGas.Calculations;

namespace Rennodex.NaturalGas.IO.Reporting
{
    /// <summary>
    /// XML report of a calculation: named tables of typed columns, saved as a data set named by the
    /// report token to the XML report path of the setup result.
    /// </summary>
    public abstract class XmlReportBuilderBase<T> where T : class
    {
        private DataSet data;
        private DataTable table;

        protected CalculationSetupData SetupData { get; private set; }

        protected T Options { get { return SetupData.SetupResult.Options as T; } }

        protected abstract string GetReportToken();

        protected abstract void BuildReportBody();

        public void BuildReport(CalculationSetupData sdta)
        {
            SetupData = sdta;
            data = new DataSet(GetReportToken());
            table = null;
            BuildReportBody();
            FinishTable();
            data.WriteXml(sdta.SetupResult.ReportPathXml, XmlWriteMode.WriteSchema);
        }

        /// <summary>
        /// Makes the named table current, adding it on first use.
        /// </summary>
        protected void SelectTable(string name)
        {
            FinishTable();
            table = data.Tables.Contains(name) ? data.Tables[name] : data.Tables.Add(name);
        }

        /// <summary>
        /// Ends the rows of the current table.
        /// </summary>
        protected void FinishTable()
        {
            if (table != null) table.AcceptChanges();
            table = null;
        }

        protected void AddColumn(string name, Type type, bool notNull = false, bool unique = false)
        {
            if (table.Columns.Contains(name)) return;
            var column = table.Columns.Add(name, type);
            column.AllowDBNull = !notNull;
            column.Unique = unique;
        }

        /// <summary>
        /// A column holding one value, in the current table's single row.
        /// </summary>
        protected void AddColumnWV(string name, object value)
        {
            AddColumn(name, value == null ? typeof(string) : value.GetType());
            if (table.Rows.Count == 0) table.Rows.Add(table.NewRow());
            table.Rows[0][name] = value ?? DBNull.Value;
        }

        protected void AddRow(params object[] values)
        {
            var row = table.NewRow();
            for (int i = 0; i < values.Length && i < table.Columns.Count; i++)
                row[i] = values[i] ?? DBNull.Value;
            table.Rows.Add(row);
        }
    }
}
