/*
 * Checks the MySQL store against the aoidb database on localhost. It covers the day's t_Cell_ and
 * t_XYT_ tables, single inserts and a list insert. Counts are taken before and after each insert,
 * so rows left by earlier runs do not matter, and a Guid marks the rows each test looks for.
 */
using Common.Extension;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using Xunit;

namespace Database.Tests
{
    public class MySqlTests
    {
        readonly AccessMySql db = AccessMySql.Instance;
        /// <summary>
        /// For example, 2026-12-13 gives the suffix 2026_12_13, matching the store's table names.
        /// </summary>
        readonly string suffix = DateTime.Now.ToYMD().Replace('-', '_');

        public MySqlTests()
        {
            // Each test first ensures the day's tables exist, so Count never queries a missing
            // table.
            db.CreateFile(DateTime.Now.ToYMD() + ".accdb");
        }

        static object Scalar(string sql)
        {
            using (var conn = new MySqlConnection("Server=localhost;User Id=root;Password=YOUR_PASSWORD;Database=aoidb"))
            {
                conn.Open();
                return new MySqlCommand(sql, conn).ExecuteScalar();
            }
        }

        long Count(string table)
        {
            // COUNT(*) comes back as an object, so it is converted to long for comparison.
            return Convert.ToInt64(Scalar("SELECT COUNT(*) FROM t_" + table + "_" + suffix));
        }

        [Fact]
        public void CreateFileMakesTheDaysTablesAndMayRunAgain()
        {
            db.CreateFile(DateTime.Now.ToYMD() + ".accdb");
            // Finding both names shows the tables exist, and the repeated CreateFile above shows
            // it may run again without failing.
            Assert.Equal(2L, Convert.ToInt64(Scalar("SELECT COUNT(*) FROM information_schema.TABLES WHERE table_schema = 'aoidb' AND table_name IN ('t_Cell_" + suffix + "', 't_XYT_" + suffix + "')")));
        }

        [Fact]
        public void InsertStoresEveryPropertyOfACellAndAnXytItem()
        {
            string wafer = Guid.NewGuid().ToString("N");
            long cells = Count("Cell"), xyts = Count("XYT");
            // A pooled connection that once ran "use aoidb" would hide a connection string without it.
            MySqlConnection.ClearAllPools();
            db.Insert(new CellItem { CheckDate = "2026-12-13", WaferId = wafer, Class = 'C', Width = "9" });
            db.Insert(new XYTItem("1", "2", "3") { CheckDate = "2026-12-14", WaferId = wafer, Dist8 = "8" });

            Assert.Equal(cells + 1, Count("Cell"));
            Assert.Equal(xyts + 1, Count("XYT"));
            // CONCAT_WS joins the columns with '|'. The 'C' shows the char Class is stored as one
            // letter, and the Cell table's column names are upper case.
            Assert.Equal("2026-12-13|C|9", Scalar("SELECT CONCAT_WS('|', CHECKDATE, CLASS, WIDTH) FROM t_Cell_" + suffix + " WHERE WAFERID = '" + wafer + "'"));
            // A different CheckDate, 2026-12-14, tells the XYT row apart, and the constructor's
            // third argument, "3", is stored as PrintT.
            Assert.Equal("2026-12-14|3|8", Scalar("SELECT CONCAT_WS('|', CheckDate, PrintT, Dist8) FROM t_XYT_" + suffix + " WHERE WaferId = '" + wafer + "'"));
        }

        [Fact]
        public void InsertOfAListAddsEveryCell()
        {
            string marker = Guid.NewGuid().ToString("N");
            long before = Count("Cell");
            // Of three cells, two carry the marker, so the table grows by 3 while exactly 2 rows
            // match.
            db.Insert(new List<CellItem> { new CellItem { CheckDate = marker }, new CellItem(), new CellItem { CheckDate = marker } });
            Assert.Equal(before + 3, Count("Cell"));
            Assert.Equal(2L, Convert.ToInt64(Scalar("SELECT COUNT(*) FROM t_Cell_" + suffix + " WHERE CHECKDATE = '" + marker + "'")));
        }
    }
}
