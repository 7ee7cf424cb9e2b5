/*
 * Builds parameterized insert, update and delete statements for one table over a single SqlDb
 * connection. A caller sets TableName and fills Columns with column-name/value pairs, and sets
 * PrimaryKey and PrimaryValue for Update or Delete. AddNew and Update turn each column into a
 * parameter named "@" plus the column name. For a transaction the order is OpenConnection,
 * BeginTransaction, the writes, then CommitTransaction or RollbackTransaction, then
 * CloseConnection, because SqlDb only starts a transaction on an open connection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
namespace KartIslemleri
{
    public class InsertUpdateUtil
    {
        private SqlDb db;
        /// <summary>
        /// isRfyV10 picks the database catalog inside SqlDb, and the server is whatever Util.Server
        /// holds when this constructor runs.
        /// </summary>
        public InsertUpdateUtil(bool isRfyV10)
        {
            db = new SqlDb(isRfyV10);
        }
        string _TableName;
        public string TableName
        {
            get { return _TableName; }
            set { _TableName = value; }
        }
        string _PrimaryKey;
        public string PrimaryKey
        {
            get { return _PrimaryKey; }
            set { _PrimaryKey = value; }
        }

        /// <summary>
        /// The same dictionary lives as long as the object, so entries from an earlier AddNew or
        /// Update stay unless the caller removes them.
        /// </summary>
        Dictionary<string, object> _Columns = new Dictionary<string, object>();
        public Dictionary<string, object> Columns
        {
            get { return _Columns; }
        }
        int _PrimaryValue;
        public int PrimaryValue
        {
            get { return _PrimaryValue; }
            set { _PrimaryValue = value; }
        }
        public void BeginTransaction()
        {
            db.BeginTransaction();
        }
        public void CommitTransaction()
        {
            db.CommitTransaction();
        }
        public void RollbackTransaction()
        {
            db.RollBackTransaction();
        }
        public void OpenConnection()
        {
            db.OpenConnection();
        }
        public void CloseConnection()
        {
            db.CloseConnection();
        }
        /// <summary>
        /// Returns the identity value that SqlDb.InsertRecord reads back; an empty Columns makes
        /// InsertRecord throw while trimming its lists.
        /// </summary>
        public int AddNew()
        {
            int Id = -1;
            OpenConnection();
            Dictionary<string, SqlParameter> Parameters = new Dictionary<string, SqlParameter>();
            foreach (string item in Columns.Keys)
            {
                Parameters.Add(item, new SqlParameter("@" + item, Columns[item]));
            }
            Id = db.InsertRecord(TableName, Parameters);
            // The connection is closed only outside a transaction; inside one it must stay open
            // until commit or rollback.
            if (db.currentTransaction == null)
                CloseConnection();
            return Id;
        }
        public bool Update()
        {
            bool retval = false;
            OpenConnection();
            Dictionary<string, SqlParameter> Parameters = new Dictionary<string, SqlParameter>();
            foreach (string item in Columns.Keys)
            {
                Parameters.Add(item, new SqlParameter("@" + item, Columns[item]));
            }
            // True whenever the statement runs, even if no row has PrimaryKey equal to
            // PrimaryValue.
            retval = db.UpdateRecord(TableName, Parameters, PrimaryKey, PrimaryValue);
            if (db.currentTransaction == null)
                CloseConnection();
            return retval;
        }
        public void Delete()
        {
            Delete(PrimaryKey, PrimaryValue);
        }
        /// <summary>
        /// Only the value is passed as a parameter, and this SqlDb overload opens the connection
        /// but leaves it open afterwards.
        /// </summary>
        public void Delete(string fieldName, object fieldValue)
        {
            string SQL = "Delete from " + TableName + " Where " + fieldName + " = @param1";
            SqlParameter param1 = new SqlParameter("@param1", fieldValue);
            db.ExecuteNoneQuery(SQL, param1);
        }
        public void ExecuteCommand(string commandText)
        {
            db.ExecuteNoneQuery(commandText);
        }
        public void ExecuteCommand(string commandText, params SqlParameter[] parameters)
        {
            db.ExecuteNoneQuery(commandText, parameters);
        }
    }
}
