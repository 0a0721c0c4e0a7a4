/*
 * Deletes old dated log folders on a background thread. ClearOldLog starts the thread, which
 * cleans once straight away, then keeps waking and cleans again only during the early-morning
 * hours.
 */
using System;
using System.Threading;
using System.IO;
using NLog;

namespace TeachMidDll
{
    public class LogClear
    {
        /// <summary>
        /// Thread.Sleep takes milliseconds, so this 604,800 ms pause is about ten minutes between
        /// checks.
        /// </summary>
        private const int c_log_delete_sleep = 7 * 24 * 60 * 60;
        private static Logger g_log = NLog.LogManager.GetLogger("A001"); 
        public void ClearOldLog()
        {
            Thread th = new Thread(new ThreadStart(ClearOldLogInternal));
            th.IsBackground = true;
            th.Start();
        }

        private void ClearOldLogInternal()
        {
            ClearOldLogKernel();
            while (true)
            {
                Thread.Sleep(c_log_delete_sleep);
                // Hour <= 4 holds from 00:00 to 04:59 local time, so several cleanups can run in
                // that window, one per wake-up.
                if (DateTime.Now.Hour <= 4) // 每天的四点前做删除动作
                    ClearOldLogKernel();
            }
        }         
         
        /// <summary>
        /// Deletes subfolders of LOG under the current directory whose names parse as dates more
        /// than 31 days old. A folder whose name does not parse as a date is left as it is.
        /// </summary>
        private void ClearOldLogKernel()
        {
            string curFolder = Directory.GetCurrentDirectory();

            int iDays = 31;
            try
            {
                g_log.Info("开始删除历史日志,时间跨度," + iDays + "天前。。。。。。");

                // A missing LOG folder makes GetDirectories throw; the outer catch logs it, and
                // that pass deletes nothing.
                string[] dAllsubDir = Directory.GetDirectories(Path.Combine(curFolder, "LOG"));
                for (int i = 0; i < dAllsubDir.Length; i++)
                {
                    string logFullPath = dAllsubDir[i];
                    if (DateTime.TryParse(Path.GetFileName(logFullPath), out DateTime dt) && DateTime.Now.Subtract(dt).TotalDays > iDays)
                    {
                        // A folder that fails to delete is logged, and the loop moves on to the
                        // next.
                        try
                        {
                            Directory.Delete(dAllsubDir[i], true);
                            g_log.Info("删除目录:" + dAllsubDir[i] + "所有内容");
                        }
                        catch (Exception ex)
                        {
                            g_log.Info("删除目录:" + ex.Message);

                        }
                    }
                }
                g_log.Info("删除完毕");
            }
            catch (Exception e)
            {
                g_log.Error("日志删除出现故障");
                g_log.Error("ex:" + e.Message + "," + e.StackTrace);
            }
        }
    }

}
