/*
 * Shows dialogs, including one that asks for a captcha, so worker threads can use them. OnUI runs
 * a function on the thread of the first open form when that form needs it, and otherwise on the
 * calling thread. ShowError and OnCaptcha go through OnUI. ShowMessage calls MessageBox directly
 * on whatever thread calls it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Gallefen.Apps.FastBuy
{
    /// <summary>
    /// 公共的界面操作
    /// </summary>
    internal static class Common
    {
        #region 在界面线程上执行
        /// <summary>
        /// 在界面线程上执行：由工作线程调用时交给第一个打开的窗口
        /// </summary>
        /// <param name="func">操作</param>
        private static T OnUI<T>(Func<T> func)
        {
            // With no open form, form stays null and func runs on the calling thread.
            Form form = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
            // Invoke blocks until the UI thread has run func and returns its result as object,
            // hence the cast to T.
            return form != null && form.InvokeRequired ? (T)form.Invoke(func) : func();
        }
        #endregion
        #region 显示提示
        /// <summary>
        /// 显示提示
        /// </summary>
        /// <param name="text">提示内容</param>
        public static void ShowMessage(string text)
        {
            MessageBox.Show(text, "提示", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
        #endregion
        #region 显示错误
        /// <summary>
        /// 显示错误
        /// </summary>
        /// <param name="text">错误内容</param>
        public static void ShowError(string text)
        {
            // OnUI needs a return value, so the DialogResult from MessageBox is returned and then
            // dropped.
            OnUI(() => MessageBox.Show(text, "错误", MessageBoxButtons.OK, MessageBoxIcon.Error));
        }
        #endregion
        #region 输入验证码
        /// <summary>
        /// 输入验证码：显示验证码图片，返回用户输入的文字
        /// </summary>
        /// <param name="image">验证码图片</param>
        public static string OnCaptcha(Image image)
        {
            return OnUI(() =>
            {
                using (Form form = new Form())
                {
                    PictureBox picture = new PictureBox { Image = image, SizeMode = PictureBoxSizeMode.AutoSize, Location = new Point(12, 12) };
                    // The text box sits 20 pixels below the image, so its position depends on the
                    // image height.
                    TextBox text = new TextBox { Location = new Point(12, image.Height + 20), Width = 120 };
                    Button ok = new Button { Text = "确定", DialogResult = DialogResult.OK, Location = new Point(140, image.Height + 19) };
                    form.Text = "请输入验证码";
                    form.FormBorderStyle = FormBorderStyle.FixedDialog;
                    form.StartPosition = FormStartPosition.CenterScreen;
                    // The width is at least 210 plus 24 of margin; a 100x40 image gives a client
                    // area of 234x96.
                    form.ClientSize = new Size(Math.Max(image.Width, 210) + 24, image.Height + 56);
                    form.AcceptButton = ok;
                    form.Controls.AddRange(new Control[] { picture, text, ok });
                    // Closing the dialog any way other than OK returns an empty string.
                    return form.ShowDialog() == DialogResult.OK ? text.Text.Trim() : "";
                }
            });
        }
        #endregion
    }
}
