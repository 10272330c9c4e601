using Gallefen.Apps.FastBuy;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FastBuy.Tests
{
    /// <summary>
    /// The tests' UI thread: one shown window, standing where the main window stands as the
    /// businesses' Dispatcher and as the owner of dialogs; and the stand-in of the store's site,
    /// reached at the http_proxy address that ./run.sh test sets.
    /// </summary>
    internal static class Ui
    {
        public static readonly Form Window = Start();

        private static Form Start()
        {
            var ready = new ManualResetEvent(false);
            var form = new Form();
            form.Shown += delegate { ready.Set(); };
            new Thread(() => Application.Run(form)) { IsBackground = true }.Start();
            ready.WaitOne();
            return form;
        }

        public static T Call<T>(Func<T> func) => (T)Window.Invoke(func);

        public static void Do(Action action) => Window.Invoke(action);

        /// <summary>Runs action on the UI thread without waiting, for clicks that open a modal box.</summary>
        public static void Post(Action action) => Window.BeginInvoke(action);

        public static T WaitFor<T>(Func<T> probe, int seconds = 20)
        {
            for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(100))
            {
                T value = Call(probe);
                if (!Equals(value, default(T)))
                    return value;
            }
            throw new TimeoutException("nothing came in " + seconds + " s");
        }

        /// <summary>Waits for the open form whose title is text.</summary>
        public static Form WaitForm(string text) => WaitFor(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == text));

        /// <summary>Closes the message box titled caption when it opens, and gives its text (Mono's MessageBoxForm keeps it in msgbox_text).</summary>
        public static string CloseBox(string caption)
        {
            Form box = WaitForm(caption);
            Do(box.Close);
            return (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
        }

        public static T Find<T>(Form form, string name) where T : Control => (T)form.Controls[name];

        /// <summary>Types text (null: the code the site drew) into the captcha dialog when it opens, and presses its OK.</summary>
        public static void AnswerCaptcha(string text = null)
        {
            Form dialog = WaitForm("请输入验证码");
            text = text ?? Site("/admin/captcha");
            Do(() =>
            {
                dialog.Controls.OfType<TextBox>().Single().Text = text;
                ((Button)dialog.AcceptButton).PerformClick();
            });
        }

        public static string Site(string path) => new WebClient().DownloadString(Environment.GetEnvironmentVariable("http_proxy").TrimEnd('/') + path);

        /// <summary>Fills the run's settings as the main window does, and starts the business on the UI window.</summary>
        public static Run Start(IBusiness business, string user, string password, string goods, int timeOfSeconds = 0)
        {
            Args.Instance.Username = user;
            Args.Instance.Password = password;
            Args.Instance.GoodsId = goods;
            Args.Instance.ScanIntervalSeconds = 1;
            Args.Instance.TimeOfSeconds = timeOfSeconds;
            return new Run(business);
        }
    }

    internal sealed class Run
    {
        private readonly List<string> lines = new List<string>();
        public readonly ManualResetEvent Stopped = new ManualResetEvent(false);
        public readonly IBusiness Business;

        public Run(IBusiness business)
        {
            Business = business;
            business.Dispatcher = Ui.Window;
            business.Output += (s, e) => lines.Add(e.Value);
            business.Stopped += (s, e) => Stopped.Set();
            business.Start();
        }

        /// <summary>The output so far, a line each.</summary>
        public string Text => Ui.Call(() => string.Join("\n", lines));

        public void WaitFor(string text) => Ui.WaitFor(() => Text.Contains(text));

        public string WaitStopped(int seconds = 20)
        {
            Assert.True(Stopped.WaitOne(seconds * 1000), "still running: " + Text);
            return Text;
        }
    }
}
