/*
 * Builds a LOG folder holding one date folder forty days old and one for today. It runs
 * ClearOldLog with that folder as the current directory and expects only the old one to be
 * removed.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace TeachMidDll.Tests
{
    public class LogClearTests
    {
        [Fact]
        public void ClearOldLogDeletesDateFoldersOlderThan31Days()
        {
            string home = Directory.GetCurrentDirectory();
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string old = Path.Combine(folder, "LOG", DateTime.Now.AddDays(-40).ToString("yyyy-MM-dd"));
            string today = Path.Combine(folder, "LOG", DateTime.Now.ToString("yyyy-MM-dd"));
            Directory.CreateDirectory(old);
            Directory.CreateDirectory(today);
            Directory.SetCurrentDirectory(folder);
            try
            {
                new LogClear().ClearOldLog();
                // Waits up to 100 times 50 ms, five seconds in all, since the deletion may finish
                // after ClearOldLog returns.
                for (int i = 0; i < 100 && Directory.Exists(old); i++)
                    Thread.Sleep(50);

                Assert.False(Directory.Exists(old));
                Assert.True(Directory.Exists(today));
            }
            finally
            {
                Directory.SetCurrentDirectory(home);
                Directory.Delete(folder, true);
            }
        }
    }
}
