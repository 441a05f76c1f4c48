// Stand-in for the Jet engine behind System.Data.OleDb, which is not to be had here (Mono's
// OleDb is not implemented). It hands on to SQLite through Mono.Data.Sqlite: the Data Source of
// the Jet connection string is the SQLite file. It behaves as Jet does where the program relies
// on it: parameters bind by position and their names are ignored, COUNT(*) comes back as Int32,
// date/time values come back as DateTime, NULL as DBNull.
// Only the members that the program calls are here.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        internal readonly SqliteConnection sqlite;

        public OleDbConnection(string connectionString)
        {
            Match m = Regex.Match(connectionString, @"Data Source=([^;]+)", RegexOptions.IgnoreCase);
            sqlite = new SqliteConnection(string.Format("Data Source={0};Version=3;FailIfMissing=True", m.Groups[1].Value));
        }

        public void Open()
        {
            sqlite.Open();
        }

        public void Close()
        {
            sqlite.Close();
        }

        public OleDbCommand CreateCommand()
        {
            return new OleDbCommand(this);
        }

        /// <summary>
        /// Only the "Columns" collection, with restrictions[2] naming the table.
        /// </summary>
        public DataTable GetSchema(string collectionName, string[] restrictions)
        {
            DataTable table = new DataTable(collectionName);
            table.Columns.Add("TABLE_NAME");
            table.Columns.Add("COLUMN_NAME");
            table.Columns.Add("DATA_TYPE");
            using (SqliteCommand cmd = sqlite.CreateCommand())
            {
                cmd.CommandText = "PRAGMA table_info(\"" + restrictions[2].Replace("\"", "\"\"") + "\")";
                using (SqliteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        table.Rows.Add(restrictions[2], reader["name"], reader["type"]);
                    }
                }
            }
            return table;
        }
    }

    public class OleDbParameter
    {
        public string ParameterName;
        public object Value;

        public OleDbParameter(string name, object value)
        {
            ParameterName = name;
            Value = value;
        }
    }

    public class OleDbParameterCollection : List<OleDbParameter>
    {
    }

    public class OleDbCommand : IDisposable
    {
        // Jet keeps date/time values to the second; they are stored in this form.
        internal const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        private readonly OleDbConnection m_connection;

        public string CommandText;

        public OleDbParameterCollection Parameters = new OleDbParameterCollection();

        internal OleDbCommand(OleDbConnection connection)
        {
            m_connection = connection;
        }

        private SqliteCommand Prepare()
        {
            SqliteCommand cmd = m_connection.sqlite.CreateCommand();
            // named parameters bind by position, as in Jet
            cmd.CommandText = Regex.Replace(CommandText, @"@\w+", "?");
            foreach (OleDbParameter p in Parameters)
            {
                SqliteParameter sp = cmd.CreateParameter();
                sp.Value = p.Value is DateTime ? ((DateTime)p.Value).ToString(DateFormat, CultureInfo.InvariantCulture) : p.Value;
                cmd.Parameters.Add(sp);
            }
            return cmd;
        }

        internal static object FromSqlite(object value)
        {
            DateTime time;
            if (value == null)
            {
                return DBNull.Value;
            }
            if (value is long && (long)value >= int.MinValue && (long)value <= int.MaxValue)
            {
                return (int)(long)value;
            }
            if (value is string && DateTime.TryParseExact((string)value, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
            {
                return time;
            }
            return value;
        }

        public object ExecuteScalar()
        {
            using (SqliteCommand cmd = Prepare())
            {
                return FromSqlite(cmd.ExecuteScalar());
            }
        }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand cmd = Prepare())
            {
                return cmd.ExecuteNonQuery();
            }
        }

        public OleDbDataReader ExecuteReader()
        {
            return new OleDbDataReader(Prepare());
        }

        public void Dispose()
        {
        }
    }

    public class OleDbDataReader
    {
        private readonly SqliteCommand m_command;
        private readonly SqliteDataReader m_reader;

        internal OleDbDataReader(SqliteCommand command)
        {
            m_command = command;
            m_reader = command.ExecuteReader();
        }

        public bool Read()
        {
            return m_reader.Read();
        }

        public string GetString(int ordinal)
        {
            return Convert.ToString(m_reader.GetValue(ordinal));
        }

        public void Close()
        {
            m_reader.Close();
            m_command.Dispose();
        }
    }
}
