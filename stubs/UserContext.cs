/*
 * Stand-in: fronts the maker's sign-in service, which is not rebuilt. It gives the name of the user
 * signed in to this machine.
 */
using System;

namespace Gallefen.Apps.Management
{
    /// <summary>
    /// 用户信息（替身：本机登录的用户）
    /// </summary>
    internal static class UserContext
    {
        #region 用户名
        /// <summary>
        /// 用户名
        /// </summary>
        public static string Username
        {
            get { return Environment.UserName; }
        }
        #endregion
    }
}
