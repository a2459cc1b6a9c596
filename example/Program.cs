/*
 * Stores one cell and one XYT item in each of three stores in turn: the day's Access file, MySQL,
 * then PostgreSQL. It creates each store's file or tables before inserting, then prints counts and
 * rows read back. DateWatcher is started on the Access store before any file is made and is
 * stopped once all three stores are done.
 */
using Common.Extension;
using Database;
using System;

namespace Example
{
    /// <summary>
    /// Stores one cell and one XYT item in each store, as the inspection program does, and shows
    /// what each store counts and reads back.
    /// </summary>
    static class Program
    {
        static void Main()
        {
            string today = DateTime.Now.ToYMD();
            var cell = new CellItem { CheckDate = today, CheckTime = DateTime.Now.ToString("HH:mm:ss"), WaferId = "W001", Class = 'B', NG = "scratch" };
            // Unlike the cell, which keeps date and time apart, the XYT item holds date and time
            // together in CheckDate, and its third constructor argument is later read back as
            // PrintT.
            var xyt = new XYTItem("10.5", "20.25", "0.5") { CheckDate = today + DateTime.Now.ToString(" HH:mm:ss"), WaferId = "W001", D1 = "1.2" };

            Access access = Access.Instance;
            DateWatcher.Instance.Start(access);
            // The file must exist before Insert, because an insert into a file never created only
            // reports an error and adds no row.
            access.CreateFile(access.ActiveFile);
            access.Insert(cell);
            access.Insert(xyt);
            Console.WriteLine("Access {0}\\{1}: {2} cells, {3} XYT rows", access.Dir, access.ActiveFile,
                access.GetRowsCount(AOIDatabase.TableCell), access.GetRowsCount(AOIDatabase.TableXYT));
            foreach (CellItem item in Access.GetDataFromAccdb(access.Dir + "\\" + access.ActiveFile, "SELECT * FROM Cell"))
            {
                Console.WriteLine("  cell {0} {1}: class {2}, NG '{3}'", item.WaferId, item.CheckTime, item.Class, item.NG);
            }
            Console.WriteLine("  password of user type 0: {0}", access.GetUserPWD(0));

            AccessMySql mysql = AccessMySql.Instance;
            // MySQL and PostgreSQL take the same file name as Access, and their table names carry
            // the day as a suffix.
            mysql.CreateFile(access.ActiveFile);
            mysql.Insert(cell);
            mysql.Insert(xyt);
            // Dashes become underscores, so a TableDate of 2026-12-13 names the tables
            // t_Cell_2026_12_13 and t_XYT_2026_12_13.
            Console.WriteLine("MySQL: a cell into t_Cell_{0}, an XYT item into t_XYT_{0}", mysql.TableDate.Replace('-', '_'));

            var pgsql = new AccessPgSql();
            pgsql.CreateFile(access.ActiveFile);
            pgsql.Insert(cell);
            pgsql.Insert(xyt);
            Console.WriteLine("PostgreSQL: {0} cells, {1} XYT rows today", pgsql.GetRowsCount(cell), pgsql.GetRowsCount(xyt));
            // Indexing [0] needs at least one row, and the insert just above provides it.
            XYTItem newest = pgsql.GetDataFromAccss(xyt)[0];
            Console.WriteLine("  newest XYT: wafer {0}, T={1}, D1={2}", newest.WaferId, newest.PrintT, newest.D1);

            DateWatcher.Instance.Stop();
        }
    }
}
