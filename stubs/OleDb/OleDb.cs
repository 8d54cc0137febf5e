// Stand-in for the Jet (Access) OLE DB provider, which Mono does not have: the called members
// of System.Data.OleDb, handing the work to SQLite through Mono.Data.Sqlite.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbException : DbException
    {
        public OleDbException(Exception e) : base(e.Message, e)
        {
        }
    }

    public class OleDbConnection
    {
        internal SqliteConnection c;
        private string file;

        static OleDbConnection()
        {
            SqliteFunction.RegisterFunction(typeof(DatePart));
            SqliteFunction.RegisterFunction(typeof(StDev));
        }

        public OleDbConnection(string source)
        {
            // Only the Data Source value is read, with backslashes turned to slashes, and Provider
            // and every other key are ignored; the real OleDbConnection needs a Provider before it
            // can open.
            file = Regex.Match(source, "Data Source=([^;]*)").Groups[1].Value.Replace('\\', '/');
        }

        public ConnectionState State
        {
            get { return c == null ? ConnectionState.Closed : c.State; }
        }

        public void Open()
        {
            try
            {
                // A missing database file is created and filled from the .sql file of the same
                // name beside it; the real Jet provider fails to open a file that does not exist.
                bool create = !File.Exists(file);
                c = new SqliteConnection("Data Source=" + file + ";Synchronous=Off");
                c.Open();
                if (create)
                {
                    using (SqliteCommand cmd = new SqliteCommand(File.ReadAllText(Path.ChangeExtension(file, ".sql")), c))
                        cmd.ExecuteNonQuery();
                }
            }
            catch (SqliteException e)
            {
                Close();
                throw new OleDbException(e);
            }
        }

        public void Close()
        {
            if (c != null) c.Close();
        }
    }

    public class OleDbParameterCollection : List<object>
    {
        /// <summary>
        /// The name is dropped and values bind by their order, as OleDb does, but the real method
        /// returns the new OleDbParameter, and this one returns nothing.
        /// </summary>
        public void AddWithValue(string name, object value)
        {
            Add(value);
        }
    }

    public class OleDbCommand
    {
        public string CommandText { get; set; }
        public CommandType CommandType { get; set; }
        public OleDbConnection Connection { get; set; }
        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        public OleDbCommand()
        {
        }

        public OleDbCommand(string text, OleDbConnection conn)
        {
            CommandText = text;
            Connection = conn;
        }

        // Puts Jet SQL into SQLite's and binds the parameters, in order, to the ? marks.
        private SqliteCommand Make()
        {
            string sql = Regex.Replace(CommandText, @"#(\d+-\d+-\d+( \d+:\d+:\d+)?)#", m => DateTime.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture).ToString("\\'yyyy-MM-dd HH:mm:ss\\'", CultureInfo.InvariantCulture));
            SqliteCommand cmd = new SqliteCommand(Regex.Replace(sql, @"delete\s+\*\s+from", "delete from", RegexOptions.IgnoreCase), Connection.c);
            foreach (object v in Parameters)
            {
                cmd.Parameters.Add(new SqliteParameter { Value = v is DateTime ? ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) : v });
            }
            return cmd;
        }

        public OleDbDataReader ExecuteReader()
        {
            try
            {
                return new OleDbDataReader(Make());
            }
            catch (SqliteException e)
            {
                throw new OleDbException(e);
            }
        }

        public int ExecuteNonQuery()
        {
            try
            {
                using (SqliteCommand cmd = Make())
                    return cmd.ExecuteNonQuery();
            }
            catch (SqliteException e)
            {
                throw new OleDbException(e);
            }
        }
    }

    // Its SQLite command is disposed with it, so no statement is left to the finalizer.
    public class OleDbDataReader : DbDataReader
    {
        private SqliteCommand cmd;
        private SqliteDataReader r;

        internal OleDbDataReader(SqliteCommand command)
        {
            cmd = command;
            r = command.ExecuteReader();
        }

        public override int Depth => r.Depth;
        public override int FieldCount => r.FieldCount;
        public override bool HasRows => r.HasRows;
        public override bool IsClosed => r.IsClosed;
        public override int RecordsAffected => r.RecordsAffected;
        public override object this[int i] => r[i];
        public override object this[string name] => r[name];
        public override void Close()
        {
            r.Close();
            cmd.Dispose();
        }

        public override bool GetBoolean(int i) => r.GetBoolean(i);
        public override byte GetByte(int i) => r.GetByte(i);
        public override long GetBytes(int i, long o, byte[] b, int bo, int n) => r.GetBytes(i, o, b, bo, n);
        public override char GetChar(int i) => r.GetChar(i);
        public override long GetChars(int i, long o, char[] b, int bo, int n) => r.GetChars(i, o, b, bo, n);
        public override string GetDataTypeName(int i) => r.GetDataTypeName(i);
        public override DateTime GetDateTime(int i) => r.GetDateTime(i);
        public override decimal GetDecimal(int i) => r.GetDecimal(i);
        public override double GetDouble(int i) => r.GetDouble(i);
        public override IEnumerator GetEnumerator() => r.GetEnumerator();
        public override Type GetFieldType(int i) => r.GetFieldType(i);
        public override float GetFloat(int i) => r.GetFloat(i);
        public override Guid GetGuid(int i) => r.GetGuid(i);
        public override short GetInt16(int i) => r.GetInt16(i);
        public override int GetInt32(int i) => r.GetInt32(i);
        public override long GetInt64(int i) => r.GetInt64(i);
        public override string GetName(int i) => r.GetName(i);
        public override int GetOrdinal(string name) => r.GetOrdinal(name);
        public override DataTable GetSchemaTable() => r.GetSchemaTable();
        public override string GetString(int i) => r.GetString(i);
        public override object GetValue(int i) => r.GetValue(i);
        public override int GetValues(object[] values) => r.GetValues(values);
        public override bool IsDBNull(int i) => r.IsDBNull(i);
        public override bool NextResult() => r.NextResult();
        public override bool Read() => r.Read();
    }

    // Jet's datepart('h', x): the hour of a stored date.
    [SqliteFunction(Name = "datepart", Arguments = 2, FuncType = FunctionType.Scalar)]
    internal class DatePart : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            // The interval in args[0] is ignored, so any interval gives the hour, unlike Jet's
            // DatePart, which honours 'yyyy', 'm', 'd' and the rest; a value that is not text
            // gives null.
            string s = args[1] as string;
            return s == null ? null : (object)DateTime.Parse(s, CultureInfo.InvariantCulture).Hour;
        }
    }

    // Jet's stdev(x): the sample standard deviation, null for fewer than two values.
    [SqliteFunction(Name = "stdev", Arguments = 1, FuncType = FunctionType.Aggregate)]
    internal class StDev : SqliteFunction
    {
        public override void Step(object[] args, int step, ref object data)
        {
            double[] a = (double[])(data ?? (data = new double[3]));
            if (args[0] is DBNull) return;
            double v = Convert.ToDouble(args[0], CultureInfo.InvariantCulture);
            a[0]++;
            a[1] += v;
            a[2] += v * v;
        }

        public override object Final(object data)
        {
            double[] a = (double[])data;
            return a == null || a[0] < 2 ? null : (object)Math.Sqrt(Math.Max(0, (a[2] - a[1] * a[1] / a[0]) / (a[0] - 1)));
        }
    }
}
