/*
 * Stand-in: fronts the maker's licence server, which is not rebuilt. It always refuses: never
 * authorized, no licence, no expiry.
 */
using System;

namespace Gallefen.Apps.Management
{
    /// <summary>
    /// 授权信息（替身：总是未授权）
    /// </summary>
    internal static class LicenseContext
    {
        #region 授权
        /// <summary>
        /// 是否已授权
        /// </summary>
        public static bool IsAuthorized
        {
            get { return false; }
        }
        /// <summary>
        /// 授权内容
        /// </summary>
        public static string License
        {
            get { return null; }
        }
        /// <summary>
        /// 到期时间
        /// </summary>
        public static DateTime? ExpireTime
        {
            get { return null; }
        }
        #endregion
    }
}
