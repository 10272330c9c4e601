/*
 * Main window. Start copies the entered values into the shared Args.Instance, creates a scanning
 * or a timed business, wires its events to the controls and starts it. Clicking the same button
 * while the business runs stops it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Gallefen.Apps.FastBuy
{
    /// <summary>
    /// 主窗口：填写帐号、商品和抢购方式，开始或停止抢购并显示输出
    /// </summary>
    internal class frmMain : Form
    {
        #region 控件
        private TextBox txtUsername;
        private TextBox txtPassword;
        private TextBox txtGoodsId;
        private RadioButton rdoScanning;
        private NumericUpDown nudInterval;
        private RadioButton rdoTiming;
        private DateTimePicker dtpTime;
        private Button btnStart;
        private ListBox lstOutput;
        #endregion
        #region 当前的业务
        /// <summary>
        /// 当前的业务
        /// </summary>
        private IBusiness business;
        #endregion
        #region 构造
        /// <summary>
        /// 构造
        /// </summary>
        public frmMain()
        {
            InitializeComponent();
        }
        #endregion
        #region 开始或停止
        /// <summary>
        /// 运行中时停止；否则填写运行参数，创建所选的业务并开始
        /// </summary>
        private void btnStart_Click(object sender, EventArgs e)
        {
            // A click while the business runs only stops it; the Stopped handler then puts the
            // button text back.
            if (business != null && business.IsStarted)
            {
                business.Stop();
                return;
            }
            Args.Instance.Username = txtUsername.Text.Trim();
            Args.Instance.Password = txtPassword.Text;
            Args.Instance.GoodsId = txtGoodsId.Text.Trim();
            Args.Instance.ScanIntervalSeconds = (int)nudInterval.Value;
            // Only the time of day is kept, in seconds from midnight; 14:30:05 gives 52205.
            Args.Instance.TimeOfSeconds = (int)dtpTime.Value.TimeOfDay.TotalSeconds;
            // Each start creates a new business, so handlers attached to an earlier one stay on
            // that object.
            business = rdoScanning.Checked ? (IBusiness)new ScanningBuyBusiness() : new TimingBuyBusiness();
            // The handlers below update controls directly, and this form is handed to the business
            // as its Dispatcher.
            business.Dispatcher = this;
            // Items.Add returns the new index, and setting TopIndex to it scrolls the newest line
            // into view.
            business.Output += (s, args) => lstOutput.TopIndex = lstOutput.Items.Add(args.Value);
            business.Started += (s, args) => btnStart.Text = "停止";
            business.Stopped += (s, args) => btnStart.Text = "开始";
            business.Start();
        }
        #endregion
        #region 初始化控件
        /// <summary>
        /// 初始化控件
        /// </summary>
        private void InitializeComponent()
        {
            txtUsername = new TextBox { Name = "txtUsername", Location = new Point(90, 12), Size = new Size(200, 20) };
            txtPassword = new TextBox { Name = "txtPassword", Location = new Point(90, 38), Size = new Size(200, 20), PasswordChar = '*' };
            txtGoodsId = new TextBox { Name = "txtGoodsId", Location = new Point(90, 64), Size = new Size(200, 20) };
            rdoScanning = new RadioButton { Name = "rdoScanning", Text = "扫描，间隔（秒）", Location = new Point(20, 92), Size = new Size(130, 20), Checked = true };
            nudInterval = new NumericUpDown { Name = "nudInterval", Location = new Point(160, 92), Size = new Size(130, 20), Minimum = 0, Maximum = 3600, Value = 3 };
            rdoTiming = new RadioButton { Name = "rdoTiming", Text = "定时，时间", Location = new Point(20, 120), Size = new Size(130, 20) };
            dtpTime = new DateTimePicker { Name = "dtpTime", Location = new Point(160, 120), Size = new Size(130, 20), Format = DateTimePickerFormat.Time, ShowUpDown = true };
            btnStart = new Button { Name = "btnStart", Text = "开始", Location = new Point(90, 150), Size = new Size(200, 25) };
            lstOutput = new ListBox { Name = "lstOutput", Location = new Point(12, 185), Size = new Size(360, 200), IntegralHeight = false };
            btnStart.Click += btnStart_Click;
            Controls.Add(new Label { Text = "帐号", Location = new Point(20, 15), AutoSize = true });
            Controls.Add(new Label { Text = "密码", Location = new Point(20, 41), AutoSize = true });
            Controls.Add(new Label { Text = "商品编号", Location = new Point(20, 67), AutoSize = true });
            Controls.AddRange(new Control[] { txtUsername, txtPassword, txtGoodsId, rdoScanning, nudInterval, rdoTiming, dtpTime, btnStart, lstOutput });
            AcceptButton = btnStart;
            ClientSize = new Size(384, 397);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = Application.ProductName;
        }
        #endregion
    }
}
