using System;

namespace Gallefen.Apps.FastBuy
{
    /// <summary>
    /// 携带一个值的事件数据
    /// </summary>
    internal class EventArgs<T> : EventArgs
    {
        #region 构造
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="value">值</param>
        public EventArgs(T value)
        {
            Value = value;
        }
        #endregion
        #region 值
        /// <summary>
        /// 值
        /// </summary>
        public T Value
        {
            get;
            private set;
        }
        #endregion
    }
}
