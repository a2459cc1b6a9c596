/*
 * Stores CellItem and XYTItem records in PostgreSQL, one table per record type and day, named
 * t_<type>_<day> with dashes turned into underscores. CreateFile has to run first: it creates the
 * database if needed and one table per type, with an id column plus a column for each public
 * property. Insert and GetRowsCount then derive their table from ActiveFile, and Insert refreshes
 * ActiveFile from the clock on each call. Each operation opens and closes its own connection;
 * apart from the first step of CreateFile, the connection string is connPtsqlStr followed by
 * DATABASE=<DbName>;. CreateSlaveTableByType builds an alternative layout of child tables that
 * inherit from t_<type> and are fed by a trigger.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Data.Common;
using Npgsql;
using NpgsqlTypes;
using System.Reflection;
using System.Data;
using System.Linq;
using Common.Extension;

namespace Database
{
    public class AccessPgSql : AOIDatabase
    {
        /// <summary>
        /// Record types handled here, in this order; an item is matched against them by type Name,
        /// and each one's tables are named t_&lt;Name&gt; plus a day suffix.
        /// </summary>
        List<Type> _tableTypes;
        /// <summary>
        /// INSERT texts parallel to _tableTypes, so entry i is the statement for _tableTypes[i];
        /// Insert rebuilds the whole list on every call, while CreateFile appends to it.
        /// </summary>
        List<string> _tableInsertCmdTexts;
        public AccessPgSql() : base()
        {
            // ActiveFile starts as today's value from ToYMD, so GetRowsCount and GetDataFromAccss
            // address today's tables even before the first insert.
            ActiveFile = DateTime.Now.ToYMD();

            _tableInsertCmdTexts = new List<string>();
            _tableTypes = new List<Type>();
            _tableTypes.Add(typeof(CellItem));
            _tableTypes.Add(typeof(XYTItem));
            _object = new object();

            IsEnabled = false;
        }

        /// <summary>
        /// Writes one record: rebuilds the insert texts for the current day, picks the one whose
        /// type name equals the item's, binds every public property as a parameter and runs the
        /// INSERT. An item of any other type matches nothing and is not written; a missing table
        /// makes ExecuteNonQuery throw, which the catch below rethrows.
        /// </summary>
        void Insert(object item)
        {
            string connStr = connPtsqlStr;
            string strconn = string.Format("DATABASE={0};", DbName);
            connStr += strconn;
            try
            {
                using (NpgsqlConnection conn = new NpgsqlConnection(connStr))
                {
                    conn.Open();

                    // Refreshing ActiveFile here sends each insert to the table for the day of the
                    // call, so rows written after midnight go to a new day's table, which
                    // CreateFile has to have created.
                    ActiveFile = DateTime.Now.ToYMD();
                    _tableInsertCmdTexts = new List<string>();
                    for (int i = 0; i < _tableTypes.Count; i++)
                    {
                        // Replace acts on every occurrence of the type name, turning INSERT INTO
                        // t_XYTItem(...) into INSERT INTO t_XYTItem_<day>(...); dashes become
                        // underscores because an unquoted PostgreSQL identifier cannot contain
                        // '-'.
                        string txt = GetInsertCmdText(_tableTypes[i]).Replace(_tableTypes[i].Name, _tableTypes[i].Name + "_" + ActiveFile.Replace('-', '_'));
                        _tableInsertCmdTexts.Add(txt);
                    }

                    for (int i = 0; i < _tableTypes.Count; i++)
                        if (_tableTypes[i].Name == item.GetType().Name)
                        {
                            string cmdText = _tableInsertCmdTexts[i];
                            using (NpgsqlCommand cmd = new NpgsqlCommand(cmdText, conn))
                            {
                                PropertyInfo[] pis = item.GetType().GetProperties();
                                for (int j = 0; j < pis.Length; j++)
                                {
                                    // The parameter name is the upper-cased property name, which
                                    // matches the @NAME placeholders written by GetInsertCmdText;
                                    // values are bound as they are, so an XYTItem's unset fields
                                    // go in as empty strings.
                                    cmd.Parameters.AddWithValue(pis[j].Name.ToUpper(),
                                        pis[j].GetValue(item, null));
                                }
                                int _result = cmd.ExecuteNonQuery();
                                Debug.WriteLine(string.Format("Number of {0} inserted={1}", _tableTypes[i].Name, _result));
                            }
                            // Only the first matching type is used.
                            break;
                        }
                }
            }
            catch (Exception e)
            {
                // Any failure, including a missing table, is written to debug output and passed
                // on, so the caller knows that the record was not stored.
                Debug.WriteLine(string.Format("AccessPgSql(Insert)出现异常:{0}", e.Message));
                throw;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Counts rows in today's table for the item's type, t_&lt;Type&gt;_&lt;ActiveFile&gt;. It
        /// returns 0 when the type is not in _tableTypes and also when any step throws, for
        /// instance when the table does not exist, so 0 does not tell an empty table from a
        /// failure.
        /// </summary>
        public int GetRowsCount(object item)
        {
            int _result = 0;
            try
            {
                //建立连接
                string ConnectString = connPtsqlStr;
                string strconn = string.Format("DATABASE={0};", DbName);
                ConnectString += strconn;

                using (NpgsqlConnection conn = new NpgsqlConnection(ConnectString))
                {
                    conn.Open();

                    for (int i = 0; i < _tableTypes.Count; i++)
                    {
                        if (_tableTypes[i].Name == item.GetType().Name)
                        {
                            string tablename = "t_" + item.GetType().Name + "_" + ActiveFile.Replace('-', '_');
                            
                            string cmdText = "SELECT COUNT(*) FROM " + tablename;

                            using (NpgsqlCommand cmd = new NpgsqlCommand(cmdText, conn))
                            {
                                // COUNT(*) comes back as a 64-bit value; Convert.ToInt32 throws
                                // above int.MaxValue, and the catch turns that into 0.
                                _result = Convert.ToInt32(cmd.ExecuteScalar());
                            }
                            break;
                        }
                    }
                }
                return _result;
            }
            catch (Exception)
            {
                return _result;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Prepares storage: strips a .accdb suffix from the argument into TableDate, creates the
        /// database if it is missing, then creates one table per record type named from TableDate.
        /// Any exception is replaced by a plain Exception whose message is the full text of the
        /// original, stack trace included.
        /// </summary>
        public override void CreateFile(string tabledate)
        {
            NpgsqlConnection conn = null;
            TableDate = tabledate.Replace(".accdb", "");
            try
            {
                // These texts are appended to whatever the list already holds; Insert discards the
                // list and builds its own anyway.
                for (int i = 0; i < _tableTypes.Count; i++)
                {
                    //增加分表，这里加上分表的名称。
                    string txt = GetInsertCmdText(_tableTypes[i]).
                        Replace(_tableTypes[i].Name, _tableTypes[i].Name + "_" + ActiveFile.Replace('-', '_'));
                    _tableInsertCmdTexts.Add(txt);
                }

                string dbname = DbName;
                //创建数据库之前连接一定要不指定数据库的名称，因为在连接的过程中，如果连指定的数据库,
                //如果不存在就会报错
                string ConnectString = connPtsqlStr;
                conn = new NpgsqlConnection(ConnectString);
                try
                {
                    conn.Open();

                    // The database name is spliced in unquoted, so PostgreSQL folds it to lower
                    // case.
                    string sqlCreateDb = "CREATE DATABASE {0}";
                    sqlCreateDb = string.Format(sqlCreateDb, dbname);
                    ExecNonQuery(sqlCreateDb, conn);
                }
                catch (NpgsqlException sqle)
                {
                    // An existing database is tolerated: Npgsql puts its SQLSTATE, 42P04, in the
                    // message whatever the language the server uses for its messages.
                    if (!sqle.Message.Contains("42P04")) throw sqle;
                }

                conn.Close();

                //重建数据库的同时重建 表
                string strconn = string.Format("DATABASE={0};", dbname);
                // From here on the connection string also names the database, which now exists.
                ConnectString += strconn;
                for (int i = 0; i < _tableTypes.Count; i++)
                {
                    CreateMasterTableByType(_tableTypes[i], ConnectString);
                }

                GC.Collect();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.ToString());
            }
            finally
            {
                if (conn != null) conn.Close();
            }
        }

        /// <summary>
        /// Runs one statement on an already open connection that the caller owns and returns the
        /// count reported by ExecuteNonQuery.
        /// </summary>
        static int ExecNonQuery(string _SQLCommand, NpgsqlConnection _conn)
        {
            int _result = 0;
            NpgsqlCommand comm = new NpgsqlCommand(_SQLCommand, _conn);
            comm.CommandType = CommandType.Text;
            _result = comm.ExecuteNonQuery();
            comm.Dispose();
            return _result;
        }

        /// <summary>
        /// Sets up the inheritance layout for one type: the child table
        /// t_&lt;Type&gt;_&lt;filename&gt; inherits the columns of the parent t_&lt;Type&gt;, and a
        /// BEFORE INSERT trigger on the parent redirects matching rows into the child. Before that
        /// it drops every other table of that type except the parent, so only the current child
        /// remains.
        /// </summary>
        void CreateSlaveTableByType(Type tableType, string connStr, string filename)
        {
            try
            {
                string strTableName = "t_" + tableType.Name + "_" + filename;
                strTableName = strTableName.Replace('-', '_');

                //判断是否需要删除过期的表格
                List<string> tableNames = GetTablenames();
                List<string> overdueNames = new List<string>();
                foreach (var tn in tableNames)
                {
                    // pg_tables holds lower-case names, hence the ToLower on both sides; any table
                    // containing the type name counts except the new child and the parent.
                    // Example: with type XYTItem and filename 2_a, t_xytitem_1_a is dropped while
                    // t_xytitem and t_xytitem_2_a are kept.
                    if (tn.Contains(tableType.Name.ToLower()) && !tn.Equals(strTableName.ToLower()) && !tn.Equals("t_" + tableType.Name.ToLower()))
                        overdueNames.Add(tn);
                }
                using (NpgsqlConnection conn = new NpgsqlConnection(connStr))
                {
                    conn.Open();

                    //删除过期表格
                    if (!overdueNames.Count.Equals(0))
                    {
                        foreach (var tn in overdueNames)
                        {
                            if (IsTableExists(conn, tn))
                            {
                                string cmdText = "DROP TABLE " + tn;
                                using (NpgsqlCommand cmd = new NpgsqlCommand(cmdText, conn))
                                {
                                    cmd.ExecuteNonQuery();
                                }
                            }
                        }

                        //删除触发器
                        string _sqlcmdTrigger = "drop TRIGGER Master_{0}_trigger ON {0}";
                        _sqlcmdTrigger = string.Format(_sqlcmdTrigger, "t_" + tableType.Name);
                        try
                        {
                            using (NpgsqlCommand cmd = new NpgsqlCommand(_sqlcmdTrigger, conn))
                            {
                                cmd.ExecuteNonQuery();
                            }
                        }
                        catch (Exception err)
                        {
                            if (!err.Message.Contains("不存在")) {
                                throw err;
                            }
                        }
                    }

                    
                    //创建新表格
                    if (!IsTableExists(conn, strTableName))
                    {
                        // The child declares no columns of its own; INHERITS gives it all of the
                        // parent's, id included, which is why the trigger can insert NEW.* as it
                        // is.
                        string sqlcmdSlave = "CREATE TABLE IF NOT EXISTS " + strTableName + "()inherits (t_" + tableType.Name + ")";

                        using (NpgsqlCommand cmd = new NpgsqlCommand(sqlcmdSlave, conn))
                        {
                            cmd.ExecuteNonQuery();
                        }

                        PropertyInfo[] tbp = tableType.GetProperties();
                        // The trigger below tests tbp[1], the second property that reflection
                        // returns.
                        if (tbp.Length == 0) return;
                        try
                        {
                            // The BEFORE INSERT trigger copies a row into the child table when the
                            // chosen column starts with filename. Returning NULL then cancels the
                            // insert into the parent table, so the row is stored only in the child
                            // table; any other row is returned and stored in the parent table.
                            string psCreateTrigger = "CREATE OR REPLACE FUNCTION Master_{0}_trigger() RETURNS TRIGGER AS $$  ";
                            psCreateTrigger += "BEGIN IF NEW.{1} like '{2}' THEN INSERT INTO {3} VALUES (NEW.*);";
                            psCreateTrigger += "RETURN NULL;END IF;RETURN NEW;END;$$LANGUAGE plpgsql;";
                            psCreateTrigger += "CREATE TRIGGER Master_{0}_trigger BEFORE INSERT ON {0} FOR EACH ROW EXECUTE PROCEDURE Master_{0}_trigger();";

                            // Placeholders: {0} the parent t_<Type>, {1} the tested column, {2}
                            // the LIKE pattern filename followed by %, a prefix match, {3} the
                            // child table. CREATE TRIGGER fails if a trigger of that name still
                            // exists; that and any other error here lands in the empty catch,
                            // leaving the child without a trigger.
                            psCreateTrigger = string.Format(psCreateTrigger,
                                "t_" + tableType.Name, tbp[1].Name, filename + "%", strTableName);
                            using (NpgsqlCommand cmd = new NpgsqlCommand(psCreateTrigger, conn))
                            {
                                cmd.ExecuteNonQuery();
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }

                    conn.Close();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        ///从数据库获取数据表的名字集合（t_Table1_,t_Table2_）
        /// </summary>
        /// <returns></returns>
        List<string> GetTablenames()
        {
            string ConnectString = connPtsqlStr;
            string strconn = string.Format("DATABASE={0};", DbName);
            ConnectString += strconn;
            NpgsqlDataReader reader = null;
            List<string> tableNames = new List<string>();

            try
            {
                using (NpgsqlConnection conn = new NpgsqlConnection(ConnectString))
                {
                    conn.Open();
                    // pg_tables reports names as stored, so unquoted names created by this class
                    // appear in lower case; errors in this method are rethrown to the caller.
                    string sqlGetTable = "select tablename from pg_tables where schemaname='public'";
                    using (NpgsqlCommand command = new NpgsqlCommand(sqlGetTable, conn))
                    {
                        reader = command.ExecuteReader(CommandBehavior.Default);

                        while (reader.Read())
                        {
                            tableNames.Add(reader[0].ToString());
                        }

                        reader.Close();
                        conn.Close();
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            return tableNames;
        }

        /// <summary>
        /// Creates t_&lt;Type&gt;_&lt;TableDate&gt; with id plus one column per public property,
        /// unless the type has no properties or the table already exists. Insert and GetRowsCount
        /// name their table from ActiveFile instead, so they reach this table only when both values
        /// give the same name.
        /// </summary>
        void CreateMasterTableByType(Type tableType, string connStr)
        {
            string strTableName = "t_" + tableType.Name + "_" + TableDate.Replace('-', '_');
            PropertyInfo[] tbp = tableType.GetProperties();
            if (tbp.Length == 0) return;
            using (NpgsqlConnection conn = new NpgsqlConnection(connStr))
            {
                conn.Open();

                if (IsTableExists(conn, strTableName))
                {
                    return;
                }

                // to_regclass yields NULL rather than an error for an unknown relation; the NULL
                // arrives as DBNull, which 'as string' turns into null, so isMissing is true. This
                // also catches relations that are not base tables, which IsTableExists does not
                // see.
                string psCreateTable = "select to_regclass(@tablename)::VARCHAR(200)";
                bool isMissing = false;
                using (NpgsqlCommand cmd = new NpgsqlCommand(psCreateTable, conn))
                {
                    cmd.Parameters.AddWithValue("tablename", strTableName);
                    string _result = cmd.ExecuteScalar() as string;
                    isMissing = string.IsNullOrEmpty(_result);
                }

                if (isMissing)
                {
                    //表格字段的构造
                    psCreateTable = "CREATE TABLE IF NOT EXISTS " + strTableName + "(id bigserial primary key NOT NULL,";

                    for (int i = 0; i < tbp.Length; i++)
                    {
                        string psColumn = _CreateColumnDefinition(tbp[i]);
                        psCreateTable += psColumn;
                    }

                    // Each column definition ends in a comma, so the last comma is replaced by the
                    // closing bracket, e.g. (id bigserial primary key NOT NULL,WaferId
                    // varchar(500)); for a single string property.
                    psCreateTable = psCreateTable.Remove(psCreateTable.Length - 1, 1) + ");";
                    using (NpgsqlCommand cmd = new NpgsqlCommand(psCreateTable, conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// 按条件读数据
        /// </summary>
        /// <returns></returns>
        public List<XYTItem> GetDataFromAccss(object item)
        {
            // Reads the newest 800 rows, by CheckDate descending, from today's table for the
            // item's type and maps only WaferId, PrintT and D1 to D4 into new XYTItems; all other
            // properties keep the empty strings set by the XYTItem constructor.
            string connectStr = connPtsqlStr;
            string strconn = string.Format("DATABASE={0};", DbName);
            connectStr += strconn;

            NpgsqlDataReader reader = null;
            string tablename = "t_" + item.GetType().Name + "_" + ActiveFile.Replace('-', '_');
            List<XYTItem> xytItems = new List<XYTItem>();

            try
            {
                using (NpgsqlConnection conn = new NpgsqlConnection(connectStr))
                {
                    conn.Open();
                    string sqlGetData = "Select * from " + tablename + " ORDER BY CheckDate DESC limit 800";
                    using (NpgsqlCommand command = new NpgsqlCommand(sqlGetData, conn))
                    {
                        command.Parameters.AddWithValue("tablename", tablename);
                        reader = command.ExecuteReader(CommandBehavior.Default);

                        while (reader.Read())
                        {
                            XYTItem xyti = new XYTItem();
                            // Columns are looked up by name and turned into strings with ToString,
                            // so a NULL column gives an empty string.
                            xyti.WaferId = reader["WaferId"].ToString();
                            xyti.PrintT = reader["PrintT"].ToString();
                            xyti.D1 = reader["D1"].ToString();
                            xyti.D2 = reader["D2"].ToString();
                            xyti.D3 = reader["D3"].ToString();
                            xyti.D4 = reader["D4"].ToString();
                            xytItems.Add(xyti);
                        }
                    }

                    conn.Close();
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            return xytItems;
        }

        /// <summary>
        /// 判断表格是否存在
        /// </summary>
        /// <returns></returns>
        static bool IsTableExists(NpgsqlConnection conn, string name)
        {
            // Checks for a base table in the public schema on the caller's open connection. The
            // name is lower-cased to match how unquoted identifiers are stored; the result is true
            // only when the count is exactly 1, an NpgsqlException counts as not found, and other
            // exceptions propagate.
            try
            {
                string sqlGetTableStruct = "select count(*) from information_schema.tables where table_schema = 'public' and table_type = 'BASE TABLE' and table_name = @name";

                using (NpgsqlCommand cmd = new NpgsqlCommand(sqlGetTableStruct, conn))
                {
                    cmd.Parameters.AddWithValue("name", name.ToLower());
                    using (NpgsqlDataReader reader = cmd.ExecuteReader(CommandBehavior.Default))
                    {
                        if (reader.Read())
                        {
                            var result = reader.GetInt64(0);
                            if (result == 1)
                            {
                                reader.Close();
                                return true;
                            }
                        }
                        reader.Close();
                        return false;
                    }
                }
            }
            catch (NpgsqlException)
            {
                return false;
            }
        }

        public bool IsTableExists(object item, string filename)
        {
            // Same check as the static overload, but on a connection of its own to DbName and for
            // the name t_<Type>_<filename> with dashes made underscores, e.g. an XYTItem with 2-a
            // gives t_xytitem_2_a.
            try
            {
                //创建数据库之前连接一定要不指定数据库的名称，因为在连接的过程中，如果连指定的数据库,
                //如果不存在就会报错
                string ConnectString = connPtsqlStr;
                string strconn = string.Format("DATABASE={0};", DbName);
                ConnectString += strconn;
                //数据库表名
                string tablename = "t_" + item.GetType().Name + "_" + filename;
                tablename = tablename.Replace('-', '_').ToLower();

                using (NpgsqlConnection conn = new NpgsqlConnection(ConnectString))
                {
                    conn.Open();

                    string sqlGetTableStruct = "select count(*) from information_schema.tables where table_schema = 'public' and table_type = 'BASE TABLE' and table_name = @name";

                    using (NpgsqlCommand cmd = new NpgsqlCommand(sqlGetTableStruct, conn))
                    {
                        cmd.Parameters.AddWithValue("name", tablename);
                        using (NpgsqlDataReader reader = cmd.ExecuteReader(CommandBehavior.Default))
                        {
                            if (reader.Read())
                            {
                                var result = reader.GetInt64(0);
                                if (result == 1)
                                {
                                    reader.Close();
                                    return true;
                                }
                            }
                            reader.Close();
                            return false;
                        }
                    }
                }
            }
            catch (NpgsqlException)
            {
                return false;
            }
        }

        /// <summary>
        /// 构造数据列
        /// </summary>
        /// <param name="columnPropertyInfo"></param>
        /// <returns></returns>
        static string _CreateColumnDefinition(PropertyInfo columnPropertyInfo)
        {
            // Maps a property to 'Name type,' with a trailing comma for the caller to trim: every
            // integer type, signed or not and up to 64 bits, becomes integer; float and double
            // become decimal(14,4); DateTime becomes timestamp(6); anything else, string and char
            // included, becomes varchar(500).
            string strcolumnname = columnPropertyInfo.Name;
            string columnType = string.Empty;

            if (columnPropertyInfo.PropertyType == typeof(UInt16) ||
                columnPropertyInfo.PropertyType == typeof(UInt32) ||
                columnPropertyInfo.PropertyType == typeof(Int16) ||
                columnPropertyInfo.PropertyType == typeof(Int32) ||
                columnPropertyInfo.PropertyType == typeof(Int64) ||
                columnPropertyInfo.PropertyType == typeof(UInt64))
            {
                columnType = "integer";
            }
            else if (columnPropertyInfo.PropertyType == typeof(float) ||
                columnPropertyInfo.PropertyType == typeof(double))
            {
                columnType = "decimal(14,4)";
            }
            else if (columnPropertyInfo.PropertyType == typeof(DateTime))
            {
                columnType = "timestamp(6)";
            }
            else
            {
                columnType = "varchar(500)";
            }
            return strcolumnname + " " + columnType + ",";
        }

        string GetInsertCmdText(Type tableType)
        {
            // Builds INSERT INTO t_<Type>(A,B) VALUES(@A,@B) with one column and one upper-cased
            // parameter per public property, e.g. WaferId gives column WaferId and parameter
            // @WAFERID. With no properties the Remove calls get index -1 and throw
            // ArgumentOutOfRangeException.
            PropertyInfo[] pis = tableType.GetProperties();
            string columnName = "";
            string paraNames = "";
            for (int i = 0; i < pis.Length; i++)
            {
                PropertyInfo pi = pis[i];
                columnName += pi.Name;
                columnName += ",";
                paraNames += "@" + pi.Name.ToUpper();
                paraNames += ",";
            }
            columnName = columnName.Remove(columnName.Length - 1, 1);
            paraNames = paraNames.Remove(paraNames.Length - 1, 1);
            string cmdText = "INSERT INTO ";
            cmdText += "t_" + tableType.Name + "(" + columnName + ") ";
            cmdText += "VALUES(" + paraNames + ")";

            return cmdText;
        }

        public override void Insert(CellItem item)
        {
            // The cast selects the private Insert(object) overload; without it the call would
            // resolve back to this method.
            Insert((object)item);
        }

        public override void Insert(XYTItem item)
        {
            // Same routing through Insert(object) as the CellItem overload.
            Insert((object)item);
        }
    }
}
