/*
 * Stores inspection records in Access .accdb files through the ACE OLE DB provider. CreateFile
 * uses ADOX to build a file under Dir with a Cell table and an XYT table, whose columns mirror the
 * item classes' public properties. The Insert methods open the file named by ActiveFile and add
 * rows with INSERT text built by reflection from those same properties, so tables and inserts
 * match only while the item classes keep the properties they had when the file was made. Reads go
 * through static methods that take an explicit file and query, a separate login.accdb holds user
 * passwords, and most errors end in a message box rather than being rethrown.
 */
using ADODB;
using ADOX;
using Common.Extension;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;

namespace Database
{
    public class Access : AOIDatabase
    {

        //单列模式
        private static Access _instance = null;
        /// <summary>
        /// Created on first read of Instance and reused after that; the constructor is public, so
        /// other instances can still exist.
        /// </summary>
        public static Access Instance { get { return GetInstance(); } }

        public Access()
        {
            // Uses the same ToYMD text plus .accdb that DateWatcher builds at midnight, so both
            // name a day's file the same way.
            ActiveFile = DateTime.Now.ToYMD() + ".accdb";
            _object = new object();
            IsEnabled = false;
        }

        static private Access GetInstance()
        {
            if (_instance == null)
            {
                _instance = new Access();
            }
            return _instance;
        }

        /// <summary>
        /// Creates Dir if needed, then builds the file only when it does not exist yet, so a second
        /// call on the same day keeps the rows already stored; any failure is shown, not rethrown.
        /// </summary>
        public override void CreateFile(string fileName)
        {
            try
            {
                CatalogClass cat = new CatalogClass();
                if (!Directory.Exists(Dir))
                {
                    Directory.CreateDirectory(Dir);
                }
                string path = Dir + @"\" + fileName;
                if (!File.Exists(path))
                {
                    cat.Create("Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + path + ";");

                    CreateTableCell(cat);
                    CreateTableXYT(cat);
                    // Closing the catalog's connection and releasing the COM object lets go of
                    // ADOX's hold on the new file before Insert opens it through OLE DB.
                    Connection tempCon = cat.ActiveConnection as Connection;
                    if (tempCon != null)
                    {
                        tempCon.Close();
                    }
                    cat.ActiveConnection = null;
                    if (Marshal.IsComObject(cat)) Marshal.ReleaseComObject(cat);
                    cat = null;
                    GC.Collect();
                }
            }
            catch (System.Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Cell gets an auto-increment integer Id followed by one 25-character adVarWChar column
        /// per CellItem property in GetPropertyNames order, so even the char Class is stored as
        /// text.
        /// </summary>
        public void CreateTableCell(CatalogClass cat)
        {
            TableClass table = new TableClass();
            table.ParentCatalog = cat;
            table.Name = TableCell;
            ColumnClass col0 = new ColumnClass();
            col0.ParentCatalog = cat;
            col0.Type = ADOX.DataTypeEnum.adInteger;
            col0.Name = "Id";
            // Id disallows zero-length values, while the data columns below allow them so the
            // empty strings CellItem's constructor sets can be written.
            col0.Properties["Jet OLEDB:Allow Zero Length"].Value = false;
            col0.Properties["AutoIncrement"].Value = true;     //自动增加  
            table.Columns.Append(col0, ADOX.DataTypeEnum.adInteger, 0);

            var pros = CellItem.GetPropertyNames();
            for (int i = 0; i < pros.Length; ++i)
            {
                ColumnClass col = new ColumnClass();
                col.ParentCatalog = cat;
                col.Name = pros[i];
                col.Properties["Jet OLEDB:Allow Zero Length"].Value = true;
                table.Columns.Append(col, ADOX.DataTypeEnum.adVarWChar, 25);
            }
            cat.Tables.Append(table);
            if (Marshal.IsComObject(table)) Marshal.ReleaseComObject(table);
            table = null;
        }

        /// <summary>
        /// Same layout as CreateTableCell, with columns taken from XYTItem's properties.
        /// </summary>
        public void CreateTableXYT(CatalogClass cat)
        {
            TableClass table = new TableClass();
            table.ParentCatalog = cat;
            table.Name = TableXYT;
            ColumnClass col0 = new ColumnClass();
            col0.ParentCatalog = cat;
            col0.Type = ADOX.DataTypeEnum.adInteger;
            col0.Name = "Id";
            col0.Properties["Jet OLEDB:Allow Zero Length"].Value = false;
            col0.Properties["AutoIncrement"].Value = true;     //自动增加  
            table.Columns.Append(col0, ADOX.DataTypeEnum.adInteger, 0);

            var pros = XYTItem.GetPropertyNames();
            for (int i = 0; i < pros.Length; ++i)
            {
                ColumnClass col = new ColumnClass();
                col.ParentCatalog = cat;
                col.Name = pros[i];
                col.Properties["Jet OLEDB:Allow Zero Length"].Value = true;
                table.Columns.Append(col, ADOX.DataTypeEnum.adVarWChar, 25);
            }
            cat.Tables.Append(table);
            if (Marshal.IsComObject(table)) Marshal.ReleaseComObject(table);
            table = null;
        }

        /// <summary>
        /// ActiveFile must name a file already built by CreateFile under Dir; the row goes into
        /// Cell.
        /// </summary>
        public override void Insert(CellItem item)
        {
            string path = Dir + "\\" + ActiveFile;
            string connOleDbStr = Provider + @"Data Source = " + path;
            OleDbConnection conn = new OleDbConnection(connOleDbStr);
            _InsertImpl(conn, item, TableCell);
        }

        public override void Insert(XYTItem item)
        {
            string path = Dir + "\\" + ActiveFile;
            string connOleDbStr = Provider + @"Data Source = " + path;
            OleDbConnection conn = new OleDbConnection(connOleDbStr);
            _InsertImpl(conn, item, TableXYT);
        }

        /// <summary>
        /// Writes every item into Cell over one connection; unlike the single-item overloads, this
        /// one is not part of the base class.
        /// </summary>
        public void Insert(List<CellItem> items)
        {
            string path = Dir + "\\" + ActiveFile;
            string connOleDbStr = Provider + @"Data Source = " + path;
            OleDbConnection conn = new OleDbConnection(connOleDbStr);
            _InsertImpl(conn, items);
        }

        /// <summary>
        /// The column list, the placeholders and the values all come from GetProperties on the
        /// item's own type, so they share one order. Only OleDbException is caught and shown; other
        /// exceptions reach the caller.
        /// </summary>
        private void _InsertImpl(OleDbConnection conn, object item, string tblName)
        {
            try
            {
                string cmdText = GetInsertCmdText(item.GetType(), tblName);
                if (conn.State != System.Data.ConnectionState.Closed)
                {
                    conn.Close();
                    conn.Dispose();
                }
                conn.Open();
                OleDbCommand cmd = new OleDbCommand(cmdText, conn);
                var pros = item.GetType().GetProperties();
                for (int i = 0; i < pros.Length; ++i)
                {
                    // OLE DB binds parameters by position rather than name, so values must be
                    // added in the same property order used for the placeholders.
                    cmd.Parameters.AddWithValue(pros[i].Name.ToUpper(), pros[i].GetValue(item, null));
                }
                cmd.ExecuteNonQuery();
                conn.Close();
            }
            catch (OleDbException ex)
            {
                conn.Close();
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Prepares the command and its VarChar(255) parameters once, then for each item swaps in
        /// new values and executes, so each row is its own insert. An OleDbException stops the
        /// loop: rows before the failing item stay stored and later ones are skipped. An empty list
        /// opens and closes the connection without writing.
        /// </summary>
        private void _InsertImpl(OleDbConnection conn, List<CellItem> items)
        {
            // Opened outside the try block, so a failure to open reaches the caller instead of a
            // message box.
            conn.Open();
            string cmdText = GetInsertCmdText(typeof(CellItem), TableCell);
            OleDbCommand cmd = new OleDbCommand(cmdText, conn);
            Type t = typeof(CellItem);
            var props = t.GetProperties();

            for (int i = 0; i < props.Length; ++i)
            {
                string paraName = "@" + props[i].Name.ToUpper();
                cmd.Parameters.Add(paraName, OleDbType.VarChar, 255);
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
                conn.Close();
            }
            catch (OleDbException ex)
            {
                conn.Close();
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// tblName is placed straight into the SQL text, so it must be an existing table in the
        /// active file, such as TableCell or TableXYT.
        /// </summary>
        public int GetRowsCount(string tblName)
        {
            string path = Dir + "\\" + ActiveFile;
            string connOleDbStr = Provider + @"Data Source = " + path;
            using (OleDbConnection conn = new OleDbConnection(connOleDbStr))
            {
                string cmdText = "SELECT COUNT(*) FROM " + tblName;
                conn.Open();
                OleDbCommand cmd = new OleDbCommand(cmdText, conn);
                int count = (int)cmd.ExecuteScalar();
                conn.Close();
                return count;
            }
        }

        //从密码表中获取单个密码
        public string GetUserPWD(int userType)
        {
            // Returns the second column of the first row whose username equals userType, an empty
            // string when no row matches, and null after any exception; the finally block closes
            // the reader and connection on every path, including the early return.
            OleDbConnection conn = null;
            OleDbDataReader dr = null;
            try
            {
                string path = Dir + "\\login.accdb";
                String connOleDbStr = Provider + ";" + "Data source=" + path;
                conn = new OleDbConnection(connOleDbStr);
                conn.Open();
                String cmd_text = "select username,userpassword from UserPwd where username=" + userType;
                OleDbCommand cmd = new OleDbCommand(cmd_text, conn);
                dr = cmd.ExecuteReader();
                if (dr.Read())
                {
                    string pwd = dr.GetString(1);
                    conn.Close();
                    return pwd;
                }
                conn.Close();
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
                return null;
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
                if (conn != null)
                {
                    conn.Close();
                }
            }
            return "";
        }

        /// <summary>
        /// Returns 0 when the password was changed and 1 otherwise: a wrong old password, no row
        /// updated, or any exception, which is swallowed without a message.
        /// </summary>
        public int SetUserPWD(int userType, string oldPwd, string newPwd)
        {
            try
            {
                string currentPwd = GetUserPWD(userType);
                if (oldPwd != currentPwd)     //旧密码错误 
                {
                    return 1;
                }
                else
                {
                    string path = Dir + "\\login.accdb";
                    String connOleDbStr = Provider + ";" + "Data source=" + path;
                    OleDbConnection conn = new OleDbConnection(connOleDbStr);
                    conn.Open();
                    // The WHERE clause checks the old password again, so if it changed after the
                    // read above, no row matches and the method returns 1.
                    String cmd_text = "update UserPwd set userpassword=@NEWPWD where username=@USERNAME and userpassword=@OLDPWD";
                    OleDbCommand cmd = new OleDbCommand(cmd_text, conn);
                    // Added in the order their placeholders appear in the SQL, as positional
                    // binding requires.
                    cmd.Parameters.AddWithValue("@NEWPWD", newPwd);
                    cmd.Parameters.AddWithValue("@USERNAME", userType);
                    cmd.Parameters.AddWithValue("@OLDPWD", oldPwd);
                    int ret = cmd.ExecuteNonQuery();
                    conn.Close();
                    if (ret > 0)
                    {
                        return 0;
                    }
                    else
                    {
                        return 1;
                    }

                }
            }
            catch (System.Exception ex)
            {
                return 1;
            }
        }

        /// <summary>
        /// Maps each row of any query on any .accdb file to a CellItem. The result must contain
        /// CheckDate, CheckTime, WaferId, Class, NG, PrintX and PrintY, and other properties keep
        /// the constructor's defaults. After an error the rows read so far are returned, so an
        /// empty list can mean no rows or an early failure.
        /// </summary>
        public static List<CellItem> GetDataFromAccdb(string filename, string commandtext)
        {
            List<CellItem> items = new List<CellItem>();
            string tempConnOleDbStr = @"Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + filename + ";";
            OleDbConnection conn = new OleDbConnection(tempConnOleDbStr);
            OleDbCommand tempCmd = new OleDbCommand();
            OleDbDataReader tempDataReader = null;
            try
            {
                conn.Open();
                tempCmd = conn.CreateCommand();
                tempCmd.CommandText = commandtext;
                tempDataReader = tempCmd.ExecuteReader();
                while (tempDataReader.Read())
                {
                    CellItem item = new CellItem();
                    item.CheckDate = tempDataReader["CheckDate"].ToString();
                    item.CheckTime = tempDataReader["CheckTime"].ToString();
                    item.WaferId = tempDataReader["WaferId"].ToString();
                    // Convert.ToChar needs exactly one character: a value like AB, or a null cell
                    // whose ToString gives an empty string, throws and ends the read at that row.
                    item.Class = Convert.ToChar(tempDataReader["Class"].ToString());
                    item.NG = tempDataReader["NG"].ToString();
                    item.PrintX = tempDataReader["PrintX"].ToString();
                    item.PrintY = tempDataReader["PrintY"].ToString();
                    items.Add(item);
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (tempDataReader != null)
                {
                    tempDataReader.Close();
                }
                conn.Close();
            }
            return items;
        }

        /// <summary>
        /// Same pattern for XYTItem, reading WaferId, PrintT and D1 to D4; PrintX and PrintY keep
        /// whatever the parameterless constructor sets.
        /// </summary>
        public static List<XYTItem> GetDataFromAccss(string filename, string commandtext)
        {
            List<XYTItem> items = new List<XYTItem>();
            string tempConnOleDbStr = @"Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + filename + ";";
            OleDbConnection conn = new OleDbConnection(tempConnOleDbStr);
            OleDbCommand tempCmd = new OleDbCommand();
            OleDbDataReader tempDataReader = null;
            try
            {
                conn.Open();
                tempCmd = conn.CreateCommand();
                tempCmd.CommandText = commandtext;
                tempDataReader = tempCmd.ExecuteReader();
                while (tempDataReader.Read())
                {
                    XYTItem item = new XYTItem();
                    item.WaferId = tempDataReader["WaferId"].ToString();
                    item.PrintT = tempDataReader["PrintT"].ToString();
                    item.D1 = tempDataReader["D1"].ToString();
                    item.D2 = tempDataReader["D2"].ToString();
                    item.D3 = tempDataReader["D3"].ToString();
                    item.D4 = tempDataReader["D4"].ToString();
                    items.Add(item);
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (tempDataReader != null)
                {
                    tempDataReader.Close();
                }
                conn.Close();
            }
            return items;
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
            // Drops the trailing comma; a type with no public properties leaves an empty string,
            // and Remove at index -1 throws.
            field_names = field_names.Remove(field_names.Length - 1, 1);
            sql_paras = sql_paras.Remove(sql_paras.Length - 1, 1);
            string cmdText;
            cmdText = @"INSERT INTO ";
            cmdText += tblName + "(" + field_names + ") ";
            cmdText += @"VALUES(" + sql_paras + ")";
            return cmdText;
        }

    }
}
