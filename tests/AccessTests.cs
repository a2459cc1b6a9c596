/*
 * Checks the Access store against files in a temporary folder. It covers creating the day's file,
 * inserting and reading back cells and XYT rows, the test bed's ten cells, password checks against
 * login.accdb, an insert into a missing file, and DateWatcher's roll-over to a new day. Access is
 * a singleton, so each test's constructor repoints the one shared instance at a new folder through
 * Dir and ActiveFile, and the tests cannot run side by side.
 */
using Common.Extension;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;

namespace Database.Tests
{
    public class AccessTests
    {
        readonly Access db = Access.Instance;

        // Points the library at a fresh folder holding the shipped login.accdb.
        public AccessTests()
        {
            // A Guid in the folder name keeps each test's files apart from every other run.
            db.Dir = Path.Combine(Path.GetTempPath(), "aoi-" + Guid.NewGuid());
            Directory.CreateDirectory(db.Dir);
            // GetUserPWD and SetUserPWD read this copy, so the password test can delete it without
            // touching the shipped file.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "database", "login.accdb"),
                Path.Combine(db.Dir, "login.accdb"));
            // Only the name is set here, and no file is made. Tests that need the file call
            // CreateFile, and the insert-error test depends on it being absent.
            db.ActiveFile = DateTime.Now.ToYMD() + ".accdb";
        }

        string ActivePath { get { return Path.Combine(db.Dir, db.ActiveFile); } }

        [Fact]
        public void CreateFileMakesBothTablesAndLeavesAnExistingFileAlone()
        {
            db.CreateFile(db.ActiveFile);
            db.Insert(new CellItem());
            db.Insert(new XYTItem());
            // Counts of 1 afterwards show that a second CreateFile on an existing file neither
            // empties it nor fails.
            db.CreateFile(db.ActiveFile);

            Assert.Equal(1, db.GetRowsCount(AOIDatabase.TableCell));
            Assert.Equal(1, db.GetRowsCount(AOIDatabase.TableXYT));
        }

        [Fact]
        public void InsertedItemsAreCountedAndReadBack()
        {
            db.CreateFile(db.ActiveFile);
            db.Insert(new CellItem { CheckDate = "2026-12-13", CheckTime = "10:00:01", WaferId = "W7", Class = 'B', NG = "scratch", PrintX = "1.5", PrintY = "2.5" });
            var xyt = new XYTItem("1.1", "2.2", "3.3") { WaferId = "W8", D1 = "4", D2 = "5", D3 = "6", D4 = "7" };
            db.Insert(xyt);

            Assert.Equal(1, db.GetRowsCount(AOIDatabase.TableCell));
            // GetDataFromAccdb gives CellItems and GetDataFromAccss gives XYTItems; both are
            // static and take the file's full path.
            var cell = Access.GetDataFromAccdb(ActivePath, "SELECT * FROM Cell").Single();
            Assert.Equal(new[] { "2026-12-13", "10:00:01", "W7", "B", "scratch", "1.5", "2.5" },
                new[] { cell.CheckDate, cell.CheckTime, cell.WaferId, cell.Class.ToString(), cell.NG, cell.PrintX, cell.PrintY });
            // The constructor's third argument, "3.3", comes back as PrintT.
            var read = Access.GetDataFromAccss(ActivePath, "SELECT * FROM XYT").Single();
            Assert.Equal(new[] { "W8", "3.3", "4", "5", "6", "7" },
                new[] { read.WaferId, read.PrintT, read.D1, read.D2, read.D3, read.D4 });
        }

        [Fact]
        public void TestBedInsertsTenCellsWithClassesInTurn()
        {
            db.CreateFile(db.ActiveFile);
            TestBed.Insert();

            Assert.Equal(10, db.GetRowsCount(AOIDatabase.TableCell));
            List<CellItem> cells = Access.GetDataFromAccdb(ActivePath, "SELECT * FROM Cell ORDER BY Id");
            Assert.Equal("1,2,3,4,5,6,7,8,9,10", string.Join(",", cells.Select(c => c.WaferId)));
            // Classes cycle A, B, C by insertion order, so cells 1 to 10 read ABCABCABCA; ordering
            // by Id keeps that sequence.
            Assert.Equal("ABCABCABCA", string.Concat(cells.Select(c => c.Class)));
        }

        [Fact]
        public void SetUserPwdChangesOnlyWithTheRightOldPassword()
        {
            // The shipped login.accdb starts user 1 at 111111 and user 2 at 222222.
            Assert.Equal("111111", db.GetUserPWD(1));
            // SetUserPWD returns 1 when the old password does not match and 0 when it changes the
            // password.
            Assert.Equal(1, db.SetUserPWD(1, "wrong", "new"));
            Assert.Equal("111111", db.GetUserPWD(1));

            Assert.Equal(0, db.SetUserPWD(1, "111111", "new-one"));
            Assert.Equal("new-one", db.GetUserPWD(1));
            Assert.Equal("222222", db.GetUserPWD(2));

            // Without the password file no password is read, not even an empty one.
            File.Delete(Path.Combine(db.Dir, "login.accdb"));
            Assert.Null(db.GetUserPWD(1));
            // With no password file, even an empty old password fails, so an empty stored value is
            // never assumed.
            Assert.Equal(1, db.SetUserPWD(1, "", "other"));
        }

        [Fact]
        public void InsertIntoAFileNeverCreatedShowsTheErrorAndAddsNoRow()
        {
            // Errors are shown through MessageBox, which writes to standard error here, so
            // redirecting Console.Error captures the message.
            var errors = new StringWriter();
            TextWriter stderr = Console.Error;
            Console.SetError(errors);
            try
            {
                db.Insert(new CellItem());
            }
            finally
            {
                Console.SetError(stderr);
            }
            Assert.Contains("Could not find file", errors.ToString());
            // Opening a missing file is refused rather than creating an empty one, so no file
            // appears.
            Assert.False(File.Exists(ActivePath));
        }

        [Fact]
        public void DateWatcherRollsOverToTheNewDay()
        {
            // A past day's name and IDs moved to 5 make a roll-over visible when it happens.
            db.ActiveFile = "2020-01-01.accdb";
            IdGeneratorMgr.Instance.Get(0).Next = 5;
            IdGeneratorMgr.Instance.Get(1).Next = 5;
            DateWatcher.Instance.Start(db);
            // The private _timer is fetched by reflection so that its interval can be cut to 50
            // ms, letting the tick fire almost at once.
            var timer = (System.Timers.Timer)typeof(DateWatcher)
                .GetField("_timer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(DateWatcher.Instance);
            try
            {
                timer.Interval = 50;
                // The tick re-arms the timer for midnight last of all.
                for (int i = 0; i < 200 && timer.Interval == 50; i++)
                {
                    Thread.Sleep(50);
                }
                // An interval over a second means the tick finished and re-armed the timer for
                // midnight.
                Assert.True(timer.Interval > 1000 && timer.Enabled);
            }
            finally
            {
                DateWatcher.Instance.Stop();
            }
            // The roll-over switched to today's name and also created that file.
            Assert.Equal(DateTime.Now.ToYMD() + ".accdb", db.ActiveFile);
            Assert.True(File.Exists(ActivePath));
            // Reading Next advances it, so a 1 here means the roll-over set both generators back.
            Assert.Equal(1, IdGeneratorMgr.Instance.Get(0).Next);
            Assert.Equal(1, IdGeneratorMgr.Instance.Get(1).Next);
        }
    }
}
