using System;
using System.Windows.Forms;

namespace Gallefen.Apps.FastBuy
{
    /// <summary>
    /// 购买业务的接口
    /// </summary>
    internal interface IBusiness
    {
        #region 是否已经开始运行了
        /// <summary>
        /// 是否已经开始运行了
        /// </summary>
        bool IsStarted { get; }
        #endregion
        #region 事件
        /// <summary>
        /// 输出内容改了
        /// </summary>
        event EventHandler<EventArgs<string>> Output;
        /// <summary>
        /// 状态发生了改变
        /// </summary>
        event EventHandler Changed;
        /// <summary>
        /// 已停止
        /// </summary>
        event EventHandler Stopped;
        /// <summary>
        /// 已启动
        /// </summary>
        event EventHandler Started;
        #endregion
        #region 调度器
        /// <summary>
        /// 调度器
        /// </summary>
        Control Dispatcher { get; set; }
        #endregion
        #region 开始与停止
        /// <summary>
        /// 开始
        /// </summary>
        void Start();
        /// <summary>
        /// 停止
        /// </summary>
        void Stop();
        #endregion
    }
}
