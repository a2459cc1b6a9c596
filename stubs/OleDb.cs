// Stand-in for System.Data.OleDb with Microsoft Access's ACE provider, which only Windows has
// (Mono's own OleDb throws NotImplementedException). Each .accdb file is an SQLite file, read and
// written through Mono.Data.Sqlite. Only the members that Access.cs calls are here.
using Mono.Data.Sqlite;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Data.OleDb
{
    public enum OleDbType
    {
        Integer = 3,
        VarChar = 200
    }

    public sealed class OleDbException : DbException
    {
        public OleDbException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    public sealed class OleDbConnection : IDisposable
    {
        internal readonly SqliteConnection Inner;
        internal readonly string DataSource;

        public OleDbConnection(string connectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            // A backslash in an Access path is a folder separator.
            DataSource = ((string)builder["Data Source"]).Replace('\\', '/');
            Inner = new SqliteConnection("Data Source=" + DataSource);
        }

        public ConnectionState State { get { return Inner.State; } }

        public void Open()
        {
            // Access opens only a file that exists; SQLite would make an empty one.
            if (!File.Exists(DataSource))
            {
                throw new OleDbException("Could not find file '" + Path.GetFullPath(DataSource) + "'.", null);
            }
            OleDbCommand.Run(() => { Inner.Open(); return 0; });
        }

        public void Close()
        {
            Inner.Close();
        }

        public void Dispose()
        {
            Inner.Dispose();
        }

        public OleDbCommand CreateCommand()
        {
            return new OleDbCommand(null, this);
        }
    }

    public sealed class OleDbParameter
    {
        public string ParameterName { get; set; }
        public object Value { get; set; }
    }

    public sealed class OleDbParameterCollection : List<OleDbParameter>
    {
        public OleDbParameter this[string parameterName]
        {
            get { return Find(p => p.ParameterName == parameterName); }
        }

        public OleDbParameter AddWithValue(string parameterName, object value)
        {
            var parameter = new OleDbParameter { ParameterName = parameterName, Value = value };
            Add(parameter);
            return parameter;
        }

        public OleDbParameter Add(string parameterName, OleDbType oleDbType)
        {
            return AddWithValue(parameterName, null);
        }

        public OleDbParameter Add(string parameterName, OleDbType oleDbType, int size)
        {
            return AddWithValue(parameterName, null);
        }
    }

    public sealed class OleDbCommand
    {
        readonly OleDbConnection _connection;

        public string CommandText { get; set; }
        public OleDbParameterCollection Parameters { get; private set; }

        public OleDbCommand() : this(null, null)
        {
        }

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            CommandText = cmdText;
            _connection = connection;
            Parameters = new OleDbParameterCollection();
        }

        public int ExecuteNonQuery()
        {
            return Run(() => { using (var cmd = Prepare()) return cmd.ExecuteNonQuery(); });
        }

        public object ExecuteScalar()
        {
            // Access answers a count as a 32-bit integer, SQLite as a 64-bit one.
            object value = Run(() => { using (var cmd = Prepare()) return cmd.ExecuteScalar(); });
            return value is long ? (object)Convert.ToInt32(value) : value;
        }

        public OleDbDataReader ExecuteReader()
        {
            return new OleDbDataReader(Run(() => Prepare().ExecuteReader()));
        }

        // OLE DB binds parameters by position, whatever their names: each @NAME in the text
        // becomes a positional '?' and takes the parameter at its place in the collection.
        SqliteCommand Prepare()
        {
            var cmd = new SqliteCommand(Regex.Replace(CommandText, @"@\w+", "?"), _connection.Inner);
            foreach (var parameter in Parameters)
            {
                object value = parameter.Value is char ? parameter.Value.ToString() : parameter.Value;
                cmd.Parameters.Add(new SqliteParameter { Value = value ?? DBNull.Value });
            }
            return cmd;
        }

        internal static T Run<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (SqliteException ex)
            {
                throw new OleDbException(ex.Message, ex);
            }
        }
    }

    public sealed class OleDbDataReader
    {
        readonly SqliteDataReader _reader;

        internal OleDbDataReader(SqliteDataReader reader)
        {
            _reader = reader;
        }

        public object this[string name] { get { return _reader[name]; } }

        public bool Read()
        {
            return _reader.Read();
        }

        public string GetString(int ordinal)
        {
            return _reader.GetString(ordinal);
        }

        public void Close()
        {
            _reader.Close();
        }
    }
}
