/*
 * Checks the PostgreSQL store: repeated CreateFile, IsTableExists for today and for a past day,
 * counting and reading back rows, and a refused over-long value. Unlike the other stores it is
 * made with new. GetRowsCount, IsTableExists and GetDataFromAccss choose their table by the kind
 * of item passed.
 */
using Common.Extension;
using System;
using System.Linq;
using Xunit;

namespace Database.Tests
{
    public class PgSqlTests
    {
        readonly AccessPgSql db = new AccessPgSql();

        public PgSqlTests()
        {
            db.CreateFile(DateTime.Now.ToYMD() + ".accdb");
        }

        [Fact]
        public void CreateFileMayRunAgainAndMakesBothTables()
        {
            db.CreateFile(DateTime.Now.ToYMD() + ".accdb");
            Assert.True(db.IsTableExists(new CellItem(), DateTime.Now.ToYMD()));
            Assert.True(db.IsTableExists(new XYTItem(), DateTime.Now.ToYMD()));
            // No table exists for a 1999 day, so the check is false.
            Assert.False(db.IsTableExists(new XYTItem(), "1999-01-01"));
        }

        [Fact]
        public void InsertedItemsAreCountedAndReadBack()
        {
            // Counts are taken first, since today's tables may hold rows from earlier runs.
            int cells = db.GetRowsCount(new CellItem()), xyts = db.GetRowsCount(new XYTItem());
            string wafer = Guid.NewGuid().ToString("N");
            db.Insert(new CellItem { WaferId = wafer, Class = 'B' });
            db.Insert(new XYTItem("1", "2", "3.5") { CheckDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), WaferId = wafer, D1 = "11", D2 = "12", D3 = "13", D4 = "14" });

            Assert.Equal(cells + 1, db.GetRowsCount(new CellItem()));
            Assert.Equal(xyts + 1, db.GetRowsCount(new XYTItem()));
            // Matching on the Guid wafer picks out this run's row among all of today's rows.
            XYTItem read = db.GetDataFromAccss(new XYTItem()).Single(i => i.WaferId == wafer);
            Assert.Equal(new[] { "3.5", "11", "12", "13", "14" }, new[] { read.PrintT, read.D1, read.D2, read.D3, read.D4 });

            // A value too long for its varchar(500) column is refused, and the caller hears of it.
            Assert.ThrowsAny<Npgsql.NpgsqlException>(() => db.Insert(new CellItem { WaferId = new string('x', 501) }));
            // The count is unchanged, so the refused insert left no partial row.
            Assert.Equal(cells + 1, db.GetRowsCount(new CellItem()));
        }
    }
}
