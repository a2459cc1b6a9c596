/*
 * Checks two pieces shared by all stores, the ID generator and the error log, and turns off
 * parallel runs for the whole test assembly.
 */
using Database;
using System;
using System.IO;
using Xunit;

// The tests share singletons and the aoidb databases.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Database.Tests
{
    public class SharedTests
    {
        [Fact]
        public void IdsCountUpAndRestartWhenSetBack()
        {
            IdGenerator gen = IdGeneratorMgr.Instance.Get(1);
            gen.Next = 0;
            // Each read of Next returns the next ID and advances it, so after setting 0 the reads
            // give 1, then 2.
            Assert.Equal(1, gen.Next);
            Assert.Equal(2, gen.Next);
            gen.Next = 0;
            Assert.Equal(1, gen.Next);
        }

        [Fact]
        public void LogWriteAppendsTheExceptionToTheDaysLog()
        {
            string marker = Guid.NewGuid().ToString();
            LogHelper.LogWrite(new Exception(marker));
            DateTime now = DateTime.Now;
            // The log is named by the day, for example DataBaseError20261213.log, and sits in a
            // Log folder relative to the working directory.
            string text = File.ReadAllText("Log/DataBaseError" + now.ToString("yyyyMMdd") + ".log");
            Assert.Contains(marker, text);
        }
    }
}
