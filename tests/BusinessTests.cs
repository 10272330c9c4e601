/*
 * Runs the purchase flows end to end against the site at the http_proxy address: the main window's
 * start button, a scanning business that polls stock until it can order, and a timing business
 * that waits for a second of the day. Each test starts a business through Ui.Start, reads the
 * output lines it writes, and waits for it to stop.
 */
using Gallefen.Apps.FastBuy;
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace FastBuy.Tests
{
    public class BusinessTests
    {
        /// <summary>
        /// Gives seconds since midnight by this machine's clock, the unit TimeOfSeconds takes; e.g.
        /// 10:00:05 gives 36005.
        /// </summary>
        private static int Now => (int)DateTime.Now.TimeOfDay.TotalSeconds;

        [Fact]
        public void MainWindowStartsTheChosenPurchaseAndShowsItsOutput()
        {
            var main = Ui.Call(() => new frmMain());
            var start = Ui.Find<Button>(main, "btnStart");
            var output = Ui.Find<ListBox>(main, "lstOutput");
            Ui.Do(() =>
            {
                main.Show();
                Ui.Find<TextBox>(main, "txtUsername").Text = "alice";
                Ui.Find<TextBox>(main, "txtPassword").Text = "alice123";
                Ui.Find<TextBox>(main, "txtGoodsId").Text = "1001";
                Ui.Find<NumericUpDown>(main, "nudInterval").Value = 1;
                start.PerformClick();
            });
            // Waiting first for the stop label proves the run began, so the wait for the start
            // label can't pass before it.
            Ui.WaitFor(() => start.Text == "停止");
            Ui.WaitFor(() => start.Text == "开始");
            Assert.StartsWith("抢购成功（订单号：", Ui.Call(() => output.Items[output.Items.Count - 1].ToString()));
            Ui.Do(main.Close);
        }

        [Fact]
        public void ScanGoesFromOutOfStockToAnOrder()
        {
            var run = Ui.Start(new ScanningBuyBusiness(), "alice", "alice123", "1002");
            run.WaitFor("第 000001 次扫描，无货");
            // Raising the stock of 1002 through the site's admin path is what turns the next scan
            // from out of stock to in stock.
            Ui.Site("/admin/stock?goods=1002&count=1");
            string text = run.WaitStopped();
            Assert.Matches("次扫描，有货\n添加商品...\n抢购成功（订单号：\\d+\\)$", text);
            Assert.False(run.Business.IsStarted);
        }

        [Fact]
        public void FailedSignInEndsTheRunWithTheSiteMessageInTheLog()
        {
            string text = Ui.Start(new ScanningBuyBusiness(), "alice", "wrong", "1001").WaitStopped();
            Assert.Equal("准备登录...\n账户名与密码不匹配，请重新输入", text);
            Assert.Contains("账户名与密码不匹配", File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "error.log")));
        }

        [Fact]
        public void RefusedOrderKeepsScanningUntilStopAndStartWorksAgain()
        {
            var run = Ui.Start(new ScanningBuyBusiness(), "carol", "carol123", "1003");
            // Carol's order is refused, yet scanning goes on to a second scan; after Stop only one
            // add-to-cart line shows, and a second Start begins a fresh sign-in.
            run.WaitFor("抢购失败（请先填写收货人信息)\n第 000002 次扫描，有货");
            run.Business.Stop();
            run.WaitStopped();
            Assert.Single(Regex.Matches(run.Text, "添加商品"));
            run.Business.Start();
            Ui.WaitFor(() => Regex.Matches(run.Text, "准备登录").Count == 2);
            run.Business.Stop();
        }

        [Fact]
        public void TimedOrderIsPlacedFromTheTargetSecond()
        {
            // A target three seconds ahead makes the countdown start under ten seconds, so it
            // reads 00:0 followed by one more digit.
            var run = Ui.Start(new TimingBuyBusiness(), "alice", "alice123", "1001", Now + 3);
            string text = run.WaitStopped();
            Assert.Contains("检查环境...\n抢购倒计时 【00:0", text);
            Assert.Contains("预先输入验证码...", text);
            Assert.Matches("抢购成功（订单号：\\d+\\)$", text);
        }

        [Fact]
        public void CaptchaIsShownAndTheTypedTextGoesWithSignInAndOrder()
        {
            var run = Ui.Start(new TimingBuyBusiness(), "bob", "bob123", "1001", Now + 5);
            // The first answer goes with sign-in and the second, after the goods are added, goes
            // with the order; the 60-second wait covers both dialogs and the five-second lead.
            Ui.AnswerCaptcha();
            run.WaitFor("添加商品...");
            Ui.AnswerCaptcha();
            Assert.Matches("抢购成功（订单号：\\d+\\)$", run.WaitStopped(60));

            run = Ui.Start(new ScanningBuyBusiness(), "bob", "bob123", "1001");
            Ui.AnswerCaptcha("x");
            Assert.EndsWith("验证码不正确或验证码已过期", run.WaitStopped());
        }

        [Fact]
        public void TimingEndsWithoutAddressWithUnaddableGoodsAndAfterTheTarget()
        {
            var run = Ui.Start(new TimingBuyBusiness(), "carol", "carol123", "1001", Now + 60);
            Assert.Equal("帐号未设置收货人信息，请先设置收货人信息！", Ui.CloseBox("错误"));
            Assert.EndsWith("检查环境...\n未设置收货人信息", run.WaitStopped());

            Assert.EndsWith("添加商品...\n添加商品到购物车失败", Ui.Start(new TimingBuyBusiness(), "alice", "alice123", "9999", Now + 60).WaitStopped());

            // A target second already past ends the run right after the environment check.
            Assert.EndsWith("检查环境...", Ui.Start(new TimingBuyBusiness(), "alice", "alice123", "1001", Now - 60).WaitStopped());
        }
    }
}
