using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;

namespace Report1.DataClass
{
    /// <summary>
    /// Runs SQL against the database named by source, each call on a connection of its own.
    /// </summary>
    public class dataQuery
    {
        public static string source;

        /// <summary>
        /// One table of the given name, or a DataSet with no tables when the query fails.
        /// </summary>
        public DataSet getDataSet(string name, string sql)
        {
            DataSet ds = new DataSet();
            OleDbConnection conn = new OleDbConnection(source);
            try
            {
                conn.Open();
                DataTable dt = new DataTable(name);
                dt.Load(new OleDbCommand(sql, conn).ExecuteReader());
                ds.Tables.Add(dt);
            }
            catch (Exception)
            {
            }
            finally
            {
                conn.Close();
            }
            return ds;
        }

        /// <summary>
        /// The first column of the first row as a string; "" when there is none or on failure.
        /// </summary>
        public string getOneRecord(string name, string sql)
        {
            DataSet ds = getDataSet(name, sql);
            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                return ds.Tables[0].Rows[0][0].ToString();
            return "";
        }

        public void InsertRecord(string sql)
        {
            InsertRecords(new List<string> { sql });
        }

        public void InsertRecords(List<string> sqls)
        {
            OleDbConnection conn = new OleDbConnection(source);
            try
            {
                conn.Open();
                OleDbCommand cmd = new OleDbCommand("", conn);
                foreach (string sql in sqls)
                {
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                conn.Close();
            }
        }

        public void updateSQL(string sql)
        {
            InsertRecords(new List<string> { sql });
        }
    }
}
