/*
 * Writes the same records to a MySQL server with one table per day instead of one file per day.
 * CreateFile connects without a database, makes sure aoidb exists and creates the t_Cell_ and
 * t_XYT_ tables for the date in the passed file name if they are missing. The Insert methods then
 * connect to aoidb and write into the tables for the current TableDate, so CreateFile must have
 * run for that date first. Columns and insert parameters both come from the item classes'
 * properties by reflection.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;

namespace Database
{
    public class AccessMySql : AOIDatabase
    {

        //单列模式
        private static AccessMySql _instance = null;
        public static AccessMySql Instance { get { return GetInstance(); } }

        #region constructor

        public AccessMySql()
        {
            _object = new object();
            IsEnabled = false;
        }
        
        ~AccessMySql()
        {
        }
        #endregion

        #region private methods

        static private AccessMySql GetInstance()
        {
            if (_instance == null)
            {
                _instance = new AccessMySql();
            }
            return _instance;
        }

        public override void CreateFile(string tabledate)
        {
            MySqlConnection conn = null;
            // Stripping .accdb leaves only the date text, which becomes the table suffix for this
            // call and every later Insert.
            TableDate = tabledate.Replace(".accdb", "");
            try
            {
                // Insert later appends DATABASE=aoidb; to whatever is stored here, so the value
                // must keep its trailing semicolon.
                connMysqlStr = "Data Source=localhost;Persist Security Info=yes;UserId=root; PWD=YOUR_PASSWORD;Charset=utf8;";
                conn = new MySqlConnection(connMysqlStr);
                conn.Open();

                // USE switches this connection to aoidb, which the DATABASE() lookup in
                // IsTableExists and the unqualified CREATE TABLE statements rely on.
                string sqlcmd = "CREATE DATABASE IF NOT EXISTS {0}; use {1}";
                sqlcmd = string.Format(sqlcmd, DbName, DbName);
                MySqlCommand command = new MySqlCommand(sqlcmd, conn);
                command.ExecuteNonQuery();

                CreateTableCell(conn);
                CreateTableXYT(conn);
                conn.Close();
            }
            catch (MySqlException e)
            {
                MessageBox.Show(e.Message);
            }
            finally
            {
                if (conn != null && conn.State == System.Data.ConnectionState.Open)
                    conn.Close();

            }
        }

        /// <summary>
        /// Returns false both when the table is missing and when the query fails, so a failed check
        /// leads the caller to try CREATE TABLE.
        /// </summary>
        static bool IsTableExists(MySqlConnection conn, string name)
        {
            try
            {
                string query = "select table_name from information_schema.TABLES where table_schema = DATABASE() and table_name = @name;";
                MySqlCommand command = new MySqlCommand(query, conn);
                command.Parameters.AddWithValue("@name", name);
                MySqlDataReader reader = command.ExecuteReader();
                if (!reader.HasRows)
                {
                    // Closed before returning because a MySQL connection allows only one open
                    // reader, and the caller runs its next command on this connection.
                    reader.Close();
                    return false;
                }
                reader.Close();
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Creates the day's cell table unless it exists: an auto-increment ID primary key plus one
        /// nvarchar(300) column per CellItem property, with upper-cased names. MySQL column names
        /// are case-insensitive, so inserts that use the original property names still match.
        /// </summary>
        void CreateTableCell(MySqlConnection conn)
        {
            try
            {
                // Dashes become underscores so the table name stays a plain identifier.
                string tblName = "t_Cell_" + TableDate.Replace('-', '_');
                if (IsTableExists(conn, tblName))
                {
                    return;
                }
                string sqlcmd = "CREATE TABLE {0} (ID Integer Auto_increment PRIMARY KEY, ";
                string[] props = CellItem.GetPropertyNames();
                for (int i = 0; i < props.Length; ++i)
                {
                    sqlcmd += props[i].ToUpper() + " ";
                    sqlcmd += "nvarchar(300)";
                    if (i < props.Length - 1)
                        sqlcmd += " , ";
                }

                sqlcmd += ")";

                sqlcmd = string.Format(sqlcmd, tblName);
                MySqlCommand command = new MySqlCommand(sqlcmd, conn);
                command.ExecuteNonQuery();

            }
            catch (MySqlException e)
            {
                MessageBox.Show(e.Message);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Same as CreateTableCell for XYTItem, except the column names keep their original case.
        /// </summary>
        void CreateTableXYT(MySqlConnection conn)
        {
            try
            {
                string tblName = "t_XYT_" + TableDate.Replace('-', '_');
                if (IsTableExists(conn, tblName))
                {
                    return;
                }
                string sqlcmd = "CREATE TABLE {0} (Id Integer Auto_increment PRIMARY KEY, ";
                string[] props = XYTItem.GetPropertyNames();

                for (int i = 0; i < props.Length; ++i)
                {
                    sqlcmd += props[i] + " ";
                    sqlcmd += "nvarchar(300)";
                    if (i < props.Length - 1)
                        sqlcmd += " , ";
                }

                sqlcmd += ")";

                sqlcmd = string.Format(sqlcmd, tblName);
                MySqlCommand command = new MySqlCommand(sqlcmd, conn);
                command.ExecuteNonQuery();

            }
            catch (MySqlException e)
            {
                MessageBox.Show(e.Message);
            }
            finally
            {
            }
        }

        #endregion
        /// <summary>
        /// Opens a fresh connection to aoidb for each call; every exception, including a missing
        /// table, is shown and not rethrown.
        /// </summary>
        public override void Insert(CellItem item)
        {
            string connstr = connMysqlStr;
            string dbstr = string.Format("DATABASE={0};", DbName);
            connstr += dbstr;

            MySqlConnection conn = null;
            try
            {
                conn = new MySqlConnection(connstr);
                conn.Open();

                string tblName = "t_Cell_" + TableDate.Replace('-', '_');
                _InsertImpl(conn, item, tblName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (conn != null && conn.State == System.Data.ConnectionState.Open)
                {
                    conn.Close();
                }

            }
        }

        public override void Insert(XYTItem item)
        {
            string connstr = this.connMysqlStr + string.Format("DATABASE={0};", DbName);
            MySqlConnection conn = null;
            try
            {
                conn = new MySqlConnection(connstr);
                conn.Open();

                string tblName = "t_XYT_" + TableDate.Replace('-', '_');
                _InsertImpl(conn, item, tblName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (conn != null && conn.State == System.Data.ConnectionState.Open)
                {
                    conn.Close();
                }

            }
        }

        public void Insert(List<CellItem> items)
        {
            string connstr = this.connMysqlStr + string.Format("DATABASE={0};", DbName);
            MySqlConnection conn = null;
            try
            {
                conn = new MySqlConnection(connstr);
                conn.Open();
                _InsertImpl(conn, items);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (conn != null && conn.State == System.Data.ConnectionState.Open)
                {
                    conn.Close();
                }
            }
        }

        static string GetInsertCmdText(Type t, string tblName)
        {
            var props = t.GetProperties();
            string field_names = ""; //属性名
            string sql_paras = ""; // 参数化的 sql 语句
            for (int i = 0; i < props.Length; ++i)
            {
                var pro = props[i];
                field_names += pro.Name;
                field_names += ",";
                sql_paras += "@" + pro.Name.ToUpper();
                sql_paras += ",";
            }
            field_names = field_names.Remove(field_names.Length - 1, 1);
            sql_paras = sql_paras.Remove(sql_paras.Length - 1, 1);
            string cmdText;
            cmdText = @"INSERT INTO ";
            cmdText += tblName + "(" + field_names + ") ";
            cmdText += @"VALUES(" + sql_paras + ")";
            return cmdText;
        }

        /// <summary>
        /// Builds its own insert text, with upper-cased column names and matching @ placeholders,
        /// and binds every value as a string. MySQL binds by name, so placeholder and parameter
        /// names must match exactly. Errors are caught here, so the calling Insert never sees a
        /// failed insert.
        /// </summary>
        private void _InsertImpl(MySqlConnection conn, object item, string tblName)
        {
            var props = item.GetType().GetProperties();
            var paras = new List<MySqlParameter>();
            string sqlcmd = "insert into {0}(";
            for (int i = 0; i < props.Length; ++i)
            {
                string paraName = props[i].Name.ToUpper();
                sqlcmd += paraName;
                if (i < props.Length - 1)
                    sqlcmd += ",";
            }
            sqlcmd += ")";
            sqlcmd += " ";
            sqlcmd += "values(";
            for (int i = 0; i < props.Length; ++i)
            {
                string paraName = "@" + props[i].Name.ToUpper();
                var paraValue = props[i].GetValue(item, null);
                sqlcmd += paraName;
                // Convert.ToString turns the char Class 'A' into the text A, and a null property
                // into an empty string.
                paras.Add(new MySqlParameter(paraName, Convert.ToString(paraValue)));
                if (i < props.Length - 1)
                    sqlcmd += ",";
            }
            sqlcmd += ");";

            // C# property names cannot contain braces, so {0} is the only format item and receives
            // the table name.
            sqlcmd = string.Format(sqlcmd, tblName);

            try
            {
                MySqlCommand mysqlcommand = new MySqlCommand(sqlcmd);
                mysqlcommand.Connection = conn;
                mysqlcommand.Parameters.AddRange(paras.ToArray());
                mysqlcommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Prepares one command with VarChar(255) parameters and reuses it for every item. A
        /// MySqlException stops the loop and leaves earlier rows stored; other exceptions reach
        /// Insert's catch.
        /// </summary>
        private void _InsertImpl(MySqlConnection conn, List<CellItem> items)
        {
            // The table name is fixed into the text once, so the whole batch goes to one day's
            // table even if TableDate changes mid-loop.
            string cmdText = GetInsertCmdText(typeof(CellItem), "t_Cell_" + TableDate.Replace('-', '_'));
            MySqlCommand cmd = new MySqlCommand(cmdText);
            cmd.Connection = conn;
            Type t = typeof(CellItem);
            var props = t.GetProperties();
            for (int i = 0; i < props.Length; ++i)
            {
                string paraName = "@" + props[i].Name.ToUpper();
                cmd.Parameters.Add(paraName, MySqlDbType.VarChar, 255);
            }
            try
            {
                for (int i = 0; i < items.Count; ++i)
                {
                    CellItem item = items[i];
                    for (int j = 0; j < props.Length; ++j)
                    {
                        var paraName = "@" + props[j].Name.ToUpper();
                        cmd.Parameters[paraName].Value = props[j].GetValue(item, null);
                    }
                    cmd.ExecuteNonQuery();
                }
            }
            catch (MySqlException ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
    }
}
