// Stand-in for ADOX and ADODB, the COM libraries that make Microsoft Access files on Windows.
// A catalog makes an empty SQLite file, the form that the OleDb stand-in reads, and each table
// appended to it becomes an SQLite table. Only the members that Access.cs calls are here.
using Mono.Data.Sqlite;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using System.Runtime.InteropServices;

namespace ADODB
{
    public class Connection
    {
        internal OleDbConnection Inner;

        public void Close()
        {
            Inner.Close();
        }
    }
}

namespace ADOX
{
    public enum DataTypeEnum
    {
        adInteger = 3,
        adVarWChar = 202
    }

    public class CatalogClass
    {
        public object ActiveConnection { get; set; }
        public Tables Tables { get; private set; }

        public CatalogClass()
        {
            Tables = new Tables(this);
        }

        public object Create(string connectString)
        {
            var connection = new ADODB.Connection { Inner = new OleDbConnection(connectString) };
            if (File.Exists(connection.Inner.DataSource))
            {
                throw new COMException("Database already exists.");
            }
            SqliteConnection.CreateFile(connection.Inner.DataSource);
            connection.Inner.Open();
            ActiveConnection = connection;
            return connection;
        }
    }

    public class Tables
    {
        readonly CatalogClass _catalog;

        internal Tables(CatalogClass catalog)
        {
            _catalog = catalog;
        }

        public void Append(object item)
        {
            var table = (TableClass)item;
            var columns = table.Columns.ConvertAll(c => "[" + c.Name + "] " +
                (true.Equals(c.Properties["AutoIncrement"].Value) ? "INTEGER PRIMARY KEY AUTOINCREMENT"
                : c.Type == DataTypeEnum.adInteger ? "INTEGER" : "TEXT"));
            string cmdText = "CREATE TABLE [" + table.Name + "] (" + string.Join(", ", columns) + ")";
            new OleDbCommand(cmdText, ((ADODB.Connection)_catalog.ActiveConnection).Inner).ExecuteNonQuery();
        }
    }

    public class TableClass
    {
        public string Name { get; set; }
        public CatalogClass ParentCatalog { get; set; }
        public Columns Columns { get; private set; }

        public TableClass()
        {
            Columns = new Columns();
        }
    }

    public class Columns : List<ColumnClass>
    {
        /// <summary>
        /// definedSize is ignored in this stub, so every column that is not an integer becomes
        /// unbounded SQLite TEXT, whereas ADOX gives an Access text column of that declared size.
        /// </summary>
        public void Append(object item, DataTypeEnum type, int definedSize)
        {
            var column = (ColumnClass)item;
            column.Type = type;
            Add(column);
        }
    }

    public class ColumnClass
    {
        public string Name { get; set; }
        public DataTypeEnum Type { get; set; }
        public CatalogClass ParentCatalog { get; set; }
        public Properties Properties { get; private set; }

        public ColumnClass()
        {
            Properties = new Properties();
        }
    }

    public class Properties : Dictionary<string, Property>
    {
        public new Property this[string name]
        {
            get
            {
                Property property;
                if (!TryGetValue(name, out property))
                {
                    property = new Property();
                    Add(name, property);
                }
                return property;
            }
        }
    }

    public class Property
    {
        public object Value { get; set; }
    }
}
