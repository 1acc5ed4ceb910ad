using System;
using System.Data;
using System.Data.OleDb;
using PlugIn.Helpers;

namespace SysavanPlugin.AccessConverter
{
    /// <summary>
    /// Read access to an Energetic 2 Access database (.mdb) through the Jet OLE DB provider.
    /// </summary>
    public class AccessConnection
    {
        private OleDbConnection _connection;

        public bool Open(string fileName)
        {
            try
            {
                _connection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + fileName + ";");
                _connection.Open();
                return true;
            }
            catch (Exception e)
            {
                Logger.Write(e);
                return false;
            }
        }

        /// <summary>
        /// Rows of the query as a table.
        /// </summary>
        public DataTable GetDataTable(string commandText)
        {
            var table = new DataTable();
            using (var adapter = new OleDbDataAdapter(commandText, _connection))
                adapter.Fill(table);
            return table;
        }

        public void Close()
        {
            if (_connection == null) return;
            _connection.Close();
            _connection.Dispose();
            _connection = null;
        }
    }
}
