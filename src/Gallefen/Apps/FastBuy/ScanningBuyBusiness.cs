/*
 * Runs a background thread that signs in, empties the cart and then polls stock at a fixed
 * interval until the product is found in stock and an order is placed. Progress, start and stop
 * are raised as events through BeginInvoke on the Dispatcher control, so Dispatcher must be set
 * before Start whenever handlers are attached. The thread field doubles as the running flag: Start
 * creates a thread only when it is null, and the worker clears it in its finally block. Stop
 * aborts the thread, which then passes through the same cleanup and raises Stopped.
 */
using System;
using Gallefen.Apps.JD;
using System.Threading;
using System.Windows.Forms;

namespace Gallefen.Apps.FastBuy
{
    /// <summary>
    /// 扫描式购买的业务逻辑
    /// </summary>
    internal sealed class ScanningBuyBusiness : IBusiness
    {
        #region 工作线程
        /// <summary>
        /// 工作线程
        /// </summary>
        private Thread ted;
        #endregion
        #region 是否已经开始运行了
        /// <summary>
        /// 是否已经开始运行了
        /// </summary>
        public bool IsStarted
        {
            // True from Start until the worker's finally block clears ted, so it can still read
            // true for a moment after Stop while the aborted thread unwinds.
            get { return ted != null; }
        }
        #endregion
        #region 输出内容改了
        /// <summary>
        /// 输出内容改了
        /// </summary>
        public event EventHandler<EventArgs<string>> Output;
        #endregion
        #region 状态发生了改变
        /// <summary>
        /// 状态发生了改变
        /// </summary>
        public event EventHandler Changed;
        #endregion
        #region 已停止
        /// <summary>
        /// 已停止
        /// </summary>
        public event EventHandler Stopped;
        #endregion
        #region 已启动
        /// <summary>
        /// 已启动
        /// </summary>
        public event EventHandler Started;
        #endregion
        #region 调度器
        /// <summary>
        /// 调度器
        /// </summary>
        public Control Dispatcher
        {
            get;
            set;
        }
        #endregion
        #region 输出内容
        /// <summary>
        /// 输出内容
        /// </summary>
        /// <param name="text">输出内容</param>
        private void OnOutput(string text)
        {
            if (Output != null)
            {
                // BeginInvoke queues the handler on the Dispatcher's thread without blocking the
                // worker, and the text travels as an argument so each queued call keeps its own
                // message; a null Dispatcher throws here.
                Dispatcher.BeginInvoke(new Action<string>(arg => Output(this, new EventArgs<string>(arg))), text);
            }
        }
        #endregion
        #region 触发已停止
        /// <summary>
        /// 触发已停止
        /// </summary>
        private void OnStopped()
        {
            if (Stopped != null)
            {
                Dispatcher.BeginInvoke(new Action(() => Stopped(this, EventArgs.Empty)));
            }
        }
        #endregion
        #region 触发已启动
        /// <summary>
        /// 触发已启动
        /// </summary>
        private void OnStarted()
        {
            if (Started != null)
            {
                Dispatcher.BeginInvoke(new Action(() => Started(this, EventArgs.Empty)));
            }
        }
        #endregion
        #region 开始
        /// <summary>
        /// 开始
        /// </summary>
        public void Start()
        {
            if (ted == null)
            {
                // A second Start while a run is active does nothing, because ted is still set.
                ted = new Thread(Proc);
                ted.Start();
            }
        }
        #endregion
        #region 停止
        /// <summary>
        /// 停止
        /// </summary>
        public void Stop()
        {
            Thread thread = ted;
            if (thread != null)
            {
                // Abort raises ThreadAbortException inside Proc; ted is reset by the worker, not
                // here.
                thread.Abort();
            }
        }
        #endregion
        #region 线程过程
        /// <summary>
        /// 线程过程
        /// </summary>
        private void Proc()
        {
            JDWeb web;
            // Records that the product is already in the cart, so later in-stock passes skip
            // adding it again and only retry the order submission.
            bool isAdded = false;
            // Scan counter printed zero-padded to six digits, so the 12th scan shows as 000012.
            int count = 0;
            try
            {
                bool hasStock;
                OnStarted();

                web = new JDWeb() { Username = Args.Instance.Username, Password = Args.Instance.Password };
                web.Browser.Timeout = 10000;
                web.Captcha += Common.OnCaptcha;

                OnOutput("准备登录...");
                web.Login();

                OnOutput("清空商品...");
                web.ClearShopCart();

                OnOutput("获取参数...");
                // Derived once from GoodsId and reused by every stock check in the loop.
                var skuidKey = JDWeb.GetSkuidKey(Args.Instance.GoodsId);
                string orderid;

                for (; ; )
                {
                    // The sleep comes before each check, so with ScanIntervalSeconds of 3 the
                    // first scan runs 3 seconds after setup; a value of 0 polls with no pause.
                    Thread.Sleep(Args.Instance.ScanIntervalSeconds * 1000);
                    count++;
                    try
                    {
                        hasStock = JDWeb.IsHasStock(skuidKey);
                        OnOutput("第 " + count.ToString("D6") + " 次扫描，" + (hasStock ? "有货" : "无货"));
                        if (!hasStock)
                        {
                            continue;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed stock check is reported with its count, and scanning continues
                        // instead of ending the thread.
                        OnOutput("第 " + count.ToString("D6") + " 次扫描，" + ex.Message);
                        continue;
                    }
                    try
                    {
                        if (!isAdded)
                        {
                            OnOutput("添加商品...");
                            // Reached only when stock was found.
                            isAdded = web.AddToShopCart(Args.Instance.GoodsId);
                        }
                        if (!isAdded)
                        {
                            // Caught by the catch just below, so a failed add is reported as a
                            // failed purchase and scanning resumes.
                            throw new Exception("添加不了商品");
                        }
                        // No captcha is entered in advance in this mode, so null is passed.
                        orderid = web.SubmitOrder(null);
                        OnOutput("抢购成功（订单号：" + orderid + ")");
                        // The only normal way out of the loop; otherwise it runs until Stop or an
                        // error outside the two inner try blocks.
                        break;
                    }
                    catch (Exception ex)
                    {
                        OnOutput("抢购失败（" + ex.Message + ")");
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // Failures during sign-in, cart clearing or key lookup end up here and end the
                // run.
                OnOutput(ex.Message);
                Logger.Instance.Write(ex);
            }
            finally
            {
                // Runs on every exit, including abort, so Start works again once Stopped has
                // fired.
                ted = null;
                OnStopped();
            }
        }
        #endregion
    }
}
