/*
 * Gives the program's version as text, taken from the version number of the assembly that holds
 * AppContext.
 */
namespace Gallefen.Apps.Management
{
    /// <summary>
    /// 程序信息
    /// </summary>
    internal static class AppContext
    {
        #region 版本
        /// <summary>
        /// 程序的版本
        /// </summary>
        public static string Version
        {
            get { return typeof(AppContext).Assembly.GetName().Version.ToString(); }
        }
        #endregion
    }
}
