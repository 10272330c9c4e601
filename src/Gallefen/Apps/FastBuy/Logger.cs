/*
 * Appends each exception, with a timestamp, to error.log in the program's base directory through
 * one shared instance. The text of an exception includes its stack trace, so one entry can span
 * several lines.
 */
using System;
using System.IO;

namespace Gallefen.Apps.FastBuy
{
    /// <summary>
    /// 错误日志，写到程序目录下的 error.log
    /// </summary>
    internal sealed class Logger
    {
        #region 实例
        /// <summary>
        /// 实例
        /// </summary>
        public static readonly Logger Instance = new Logger();
        #endregion
        #region 日志文件
        /// <summary>
        /// 日志文件
        /// </summary>
        private readonly string fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "error.log");
        #endregion
        #region 写入异常
        /// <summary>
        /// 写入异常
        /// </summary>
        /// <param name="ex">异常</param>
        public void Write(Exception ex)
        {
            // Locking the single instance stops writes from several threads to the same file from
            // overlapping.
            lock (this)
            {
                File.AppendAllText(fileName, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + ex + Environment.NewLine);
            }
        }
        #endregion
    }
}
