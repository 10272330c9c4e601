namespace Gallefen.Apps.FastBuy
{
    /// <summary>
    /// 运行参数，由主窗口填写
    /// </summary>
    internal sealed class Args
    {
        #region 实例
        /// <summary>
        /// 实例
        /// </summary>
        public static readonly Args Instance = new Args();
        #endregion
        #region 帐号
        /// <summary>
        /// 帐号
        /// </summary>
        public string Username { get; set; }
        /// <summary>
        /// 密码
        /// </summary>
        public string Password { get; set; }
        #endregion
        #region 商品编号
        /// <summary>
        /// 商品编号
        /// </summary>
        public string GoodsId { get; set; }
        #endregion
        #region 扫描间隔（秒）
        /// <summary>
        /// 扫描间隔（秒）
        /// </summary>
        public int ScanIntervalSeconds { get; set; }
        #endregion
        #region 抢购时间（当天零点起的秒数）
        /// <summary>
        /// 抢购时间（当天零点起的秒数）
        /// </summary>
        public int TimeOfSeconds { get; set; }
        #endregion
    }
}
