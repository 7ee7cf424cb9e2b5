/*
 * Wraps one SqlConnection with open and close helpers, an optional transaction, non-query and
 * DataTable execution, insert and update statement builders, and reading and writing the
 * assembly's config file. Every command picks up currentTransaction when one is set. Only
 * ExecuteNoneQuery(string) and ExecuteDataTable(string) close the connection afterwards, and only
 * outside a transaction. The other execute overloads and the record builders leave it open, so
 * callers close it themselves.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;
using System.Globalization;
using System.Collections.Specialized;
using System.Configuration;

namespace KartIslemleri
{
    public class SqlDb
    {

        #region Declarations
        /// <summary>
        /// Static and shared by every instance; each constructor overwrites it, but each connection
        /// keeps the string it was built with.
        /// </summary>
        public static string connectionString = string.Empty;

        public static string Server = string.Empty;

        public SqlConnection connection = null;
        public SqlException LastException = null;
        public SqlTransaction currentTransaction = null;
        #endregion

        /// <summary>
        /// Copies Util.Server at construction, so a later change to Util.Server affects only SqlDb
        /// objects created afterwards; isRfyV10 selects catalog rfyV10, otherwise triaLog.
        /// </summary>
        public SqlDb(bool isRfyV10)
        {
            SqlDb.Server = Util.Server;
            SqlDb.connectionString = @"Data Source=" + SqlDb.Server + ";Initial Catalog=" + (isRfyV10 ? "rfyV10" : "triaLog") + ";Persist Security Info=True;User ID=<db-user>;Password=<db-password>;TrustServerCertificate=False;User Instance=False";

            connection = new SqlConnection(connectionString);
        }

        #region  connection trans
        public bool OpenConnection()
        {
            try
            {
                // Only a connection that is not open is opened, so callers may call this
                // repeatedly; the dmy date format is set once per opened session so day-first date
                // text is read as day, month, year.
                if (connection.State != ConnectionState.Open)
                {
                    connection.Open();
                    SqlCommand cmd = new SqlCommand("Set DateFormat dmy", this.connection);
                    cmd.Prepare();
                    cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }
                return true;
            }
            catch (SqlException e)
            {
                // Connection errors are kept in LastException and reported as false rather than
                // thrown.
                LastException = e;
                return false;
            }
        }
        public void CloseConnection()
        {
            if (connection.State != ConnectionState.Closed)
                connection.Close();
        }

        public SqlTransaction BeginTransaction()
        {
            // A transaction starts only on a connection that is not closed, so OpenConnection must
            // come first; otherwise this returns the field's current value.
            if (connection.State != ConnectionState.Closed)
                currentTransaction = connection.BeginTransaction(IsolationLevel.ReadCommitted);
            return currentTransaction;
        }

        public void CommitTransaction()
        {
            // Must follow a successful BeginTransaction; clearing the field lets later commands
            // run outside a transaction and lets the closing methods close again.
            currentTransaction.Commit();
            currentTransaction = null;
        }

        public void RollBackTransaction()
        {
            currentTransaction.Rollback();
            currentTransaction = null;
        }

        #endregion


        public int ExecuteNoneQuery(string commandText)
        {
            OpenConnection();
            SqlCommand cmd = new SqlCommand(commandText, connection);
            if (currentTransaction != null)
                cmd.Transaction = currentTransaction;
            int retval = cmd.ExecuteNonQuery();
            cmd.Dispose();
            if (currentTransaction == null)
                CloseConnection();
            return retval;
        }

        public int ExecuteNoneQuery(string commandText, CommandType commandType)
        {
            OpenConnection();
            SqlCommand cmd = new SqlCommand(commandText, connection);
            cmd.CommandType = commandType;
            if (currentTransaction != null)
                cmd.Transaction = currentTransaction;
            int retval = cmd.ExecuteNonQuery();
            cmd.Dispose();
            return retval;
        }

        public int ExecuteNoneQuery(string commandText, params SqlParameter[] parameters)
        {
            OpenConnection();
            SqlCommand cmd = new SqlCommand(commandText, connection);
            foreach (SqlParameter param in parameters)
            {
                cmd.Parameters.Add(param);
            }
            if (currentTransaction != null)
                cmd.Transaction = currentTransaction;
            int retval = cmd.ExecuteNonQuery();
            cmd.Dispose();
            return retval;
        }

        public int ExecuteNoneQuery(string commandText, CommandType commandType, params SqlParameter[] parameters)
        {
            OpenConnection();
            SqlCommand cmd = new SqlCommand(commandText, connection);
            cmd.CommandType = commandType;
            foreach (SqlParameter param in parameters)
            {
                cmd.Parameters.Add(param);
            }
            if (currentTransaction != null)
                cmd.Transaction = currentTransaction;
            int retval = cmd.ExecuteNonQuery();
            cmd.Dispose();
            return retval;
        }

        #region Insert, Update, Delete
        public int InsertRecord(string TableName, Dictionary<string, SqlParameter> parameters)
        {
            int newId = -1;
            SqlCommand sc = new SqlCommand();
            string SQL = "";
            string ValuesTXT = "";
            SQL = "Insert Into " + TableName + "(";
            foreach (string key in parameters.Keys)
            {
                SQL = SQL + key + ",";
                sc.Parameters.Add(parameters[key]);
                ValuesTXT = ValuesTXT + parameters[key].ParameterName + ",";
            }
            // Drops the trailing comma from both lists; with no parameters the values list is
            // empty and Substring throws.
            SQL = SQL.Substring(0, SQL.Length - 1);
            ValuesTXT = ValuesTXT.Substring(0, ValuesTXT.Length - 1);
            SQL = SQL + ") Values(" + ValuesTXT + ")";
            sc.CommandText = SQL + " SELECT SCOPE_IDENTITY() ";
            sc.Connection = connection;
            if (currentTransaction != null)
                sc.Transaction = currentTransaction;
            newId = Convert.ToInt32(sc.ExecuteScalar());
            sc.Dispose();
            return newId;
        }
        public bool UpdateRecord(string TableName, Dictionary<string, SqlParameter> parameters, string primaryKeyField, int primaryKeyValue)
        {
            int saved = -1;
            SqlCommand sc = new SqlCommand();
            string SQL = "";
            SQL = "Update " + TableName + " Set ";
            foreach (string key in parameters.Keys)
            {
                // Uses each parameter's own name, which InsertUpdateUtil sets to "@" plus the
                // column, e.g. Update T Set a = @a,b = @b Where Id = 5.
                SQL = SQL + key + " = " + parameters[key].ParameterName + ",";
                sc.Parameters.Add(parameters[key]);
            }
            SQL = SQL.Substring(0, SQL.Length - 1);
            SQL = SQL + " Where " + primaryKeyField + " = " + primaryKeyValue;
            OpenConnection();
            sc.CommandText = SQL;
            sc.Connection = connection;
            if (currentTransaction != null)
                sc.Transaction = currentTransaction;
            saved = sc.ExecuteNonQuery();
            sc.Dispose();
            // ExecuteNonQuery returns the affected row count, which is 0 or more here, so the
            // result is true even when no row matched; errors surface as exceptions.
            if (saved > -1)
                return true;
            return false;
        }


        #endregion
        #region Config Read Write
        public static string ReadSetting(string key)
        {
            return ConfigurationManager.AppSettings[key];
        }

        public static void WriteSetting(string key, string value, string section)
        {
            XmlDocument xmlConfig = loadConfigDocument();
            // The leading // finds the first element with the section's name anywhere in the file.
            XmlNode mainNode = xmlConfig.SelectSingleNode("//" + section);
            if (mainNode == null)
                throw new InvalidOperationException(section + " section bulunamadı.");

            // The key search also starts with //, so it runs from the document root, and a
            // matching add element in any section is the one updated.
            try
            {
                // select the 'add' element that contains the key
                XmlElement elem = (XmlElement)mainNode.SelectSingleNode(string.Format("//add[@key='{0}']", key));

                if (elem != null)
                {
                    // if it exists, update its value
                    elem.SetAttribute("value", value);
                }
                else
                {
                    elem = xmlConfig.CreateElement("add");
                    elem.SetAttribute("key", key);
                    elem.SetAttribute("value", value);
                    mainNode.AppendChild(elem);
                }

                xmlConfig.Save(getConfigFilePath());
             

            }
            catch
            {
                throw;
            }
        }

        private static XmlDocument loadConfigDocument()
        {
            XmlDocument doc = null;
            try
            {
                doc = new XmlDocument();
                doc.Load(getConfigFilePath());
                return doc;
            }
            catch (System.IO.FileNotFoundException e)
            {
                // Only a missing file is wrapped; other load errors, such as malformed XML,
                // propagate unchanged.
                throw new Exception("No configuration file found.", e);
            }
        }

        private static string getConfigFilePath()
        {

            // Appends .config to the assembly's file path, e.g. Lib.dll becomes Lib.dll.config.
            return Assembly.GetExecutingAssembly().Location + ".config";

        }

        private string ReadConfig()
        {
            // Reads the databases section as name/value pairs and keeps the first value of the
            // last key; with no keys it returns an empty string.
            NameValueCollection appSettings = (NameValueCollection)ConfigurationManager.GetSection("databases");
            string value = "";
            for (int i = 0; i < appSettings.Keys.Count; i++)
            {
                string Key = appSettings.Keys[i];
                value = appSettings.GetValues(Key)[0];
            }
            return value;
        }

        #endregion
        #region Select

        public DataTable ExecuteDataTable(string commandText)
        {
            DataTable list = new DataTable();
            // The table compares and sorts strings by the current culture.
            list.Locale = CultureInfo.CurrentCulture;
            OpenConnection();
            SqlCommand sc = new SqlCommand(commandText, this.connection);
            if (currentTransaction != null)
                sc.Transaction = currentTransaction;
            SqlDataAdapter da = new SqlDataAdapter(sc);
            da.Fill(list);
            da.Dispose();
            sc.Dispose();
            if (currentTransaction == null)
                CloseConnection();
            return list;
        }

        /// <summary>
        /// Leaves the connection open, which is why Queries.getRoomValues closes it.
        /// </summary>
        public DataTable ExecuteDataTable(string commandText, params SqlParameter[] parameters)
        {
            DataTable list = new DataTable();
            list.Locale = CultureInfo.CurrentCulture;
            OpenConnection();
            SqlCommand sc = new SqlCommand(commandText, this.connection);
            foreach (SqlParameter param in parameters)
            {
                sc.Parameters.Add(param);
            }
            if (currentTransaction != null)
                sc.Transaction = currentTransaction;

            SqlDataAdapter da = new SqlDataAdapter(sc);
            da.Fill(list);
            da.Dispose();
            sc.Dispose();
            return list;
        }
        #endregion
    }
}
