/*
 * Entry point: it enables visual styles and runs frmMain as the main form, so the process ends
 * when that form closes.
 */
using System;
using System.Windows.Forms;

namespace Gallefen.Apps.FastBuy
{
    /// <summary>
    /// 程序入口
    /// </summary>
    internal static class Program
    {
        #region 入口
        /// <summary>
        /// 入口：打开主窗口
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new frmMain());
        }
        #endregion
    }
}
