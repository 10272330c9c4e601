/*
 * Three dialog forms share this file. frmAbout fills read-only fields from app and license state
 * in its constructor. frmArea is a four-level cascading region picker: choosing an entry posts to
 * the store's site for the next level, parses the returned option markup into AreaItem entries,
 * and exposes the chosen path through AreaId and AreaName after OK checks the first three levels.
 * frmStore queries the JDWeb instance it is given for stores and then for pickup times per store.
 * Background loads hand results back to the UI thread through Invoke.
 */
using Gallefen.Apps.FastBuy;
using Gallefen.Apps.JD;
using Gallefen.Apps.Management;
using Gallefen.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using AppContext = Gallefen.Apps.Management.AppContext;
using LicenseContext = Gallefen.Apps.Management.LicenseContext;

internal class frmAbout : Form
{
	private IContainer components;

	private TextBox txtVersion;

	private Label label2;

	private TextBox txtLicense;

	private Label label3;

	private TextBox txtCopyright;

	private Label label5;

	private Button btnClose;

	private TextBox txtName;

	private Label label1;

	public frmAbout()
	{
		InitializeComponent();
		txtName.Text = Class25.sAaleLnfe2;
		txtVersion.Text = AppContext.Version;
		// When not authorized, only the username is shown; otherwise the license is followed by
		// its expiry in full-width parentheses as yyyy-MM-dd HH:mm, or by a permanent-validity
		// label when ExpireTime has no value.
		txtLicense.Text = ((!LicenseContext.IsAuthorized) ? UserContext.Username : (LicenseContext.License + "（" + ((!LicenseContext.ExpireTime.HasValue) ? "永久有效" : LicenseContext.ExpireTime.Value.ToString("yyyy-MM-dd HH:mm")) + "）"));
	}

	private void btnClose_Click(object sender, EventArgs e)
	{
		Close();
	}

	[DebuggerNonUserCode]
	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	[DebuggerStepThrough]
	private void InitializeComponent()
	{
		txtVersion = new TextBox();
		label2 = new Label();
		txtLicense = new TextBox();
		label3 = new Label();
		txtCopyright = new TextBox();
		label5 = new Label();
		btnClose = new Button();
		txtName = new TextBox();
		label1 = new Label();
		SuspendLayout();
		txtVersion.Location = new Point(78, 41);
		txtVersion.Name = "txtVersion";
		txtVersion.ReadOnly = true;
		txtVersion.Size = new Size(293, 20);
		txtVersion.TabIndex = 3;
		label2.AutoSize = true;
		label2.Location = new Point(19, 45);
		label2.Name = "label2";
		label2.Size = new Size(55, 13);
		label2.TabIndex = 2;
		label2.Text = "软件版本";
		txtLicense.Location = new Point(78, 67);
		txtLicense.Name = "txtLicense";
		txtLicense.ReadOnly = true;
		txtLicense.Size = new Size(293, 20);
		txtLicense.TabIndex = 5;
		label3.AutoSize = true;
		label3.Location = new Point(19, 70);
		label3.Name = "label3";
		label3.Size = new Size(55, 13);
		label3.TabIndex = 4;
		label3.Text = "软件授权";
		txtCopyright.Location = new Point(78, 93);
		txtCopyright.Name = "txtCopyright";
		txtCopyright.ReadOnly = true;
		txtCopyright.Size = new Size(293, 20);
		txtCopyright.TabIndex = 9;
		txtCopyright.Text = "作者工作室（www.author.example）";
		label5.AutoSize = true;
		label5.Location = new Point(19, 96);
		label5.Name = "label5";
		label5.Size = new Size(55, 13);
		label5.TabIndex = 8;
		label5.Text = "软件作者";
		btnClose.Location = new Point(291, 127);
		btnClose.Name = "btnClose";
		btnClose.Size = new Size(80, 23);
		btnClose.TabIndex = 10;
		btnClose.Text = "关闭";
		btnClose.UseVisualStyleBackColor = true;
		btnClose.Click += new EventHandler(btnClose_Click);
		txtName.Location = new Point(78, 15);
		txtName.Name = "txtName";
		txtName.ReadOnly = true;
		txtName.Size = new Size(293, 20);
		txtName.TabIndex = 1;
		label1.AutoSize = true;
		label1.Location = new Point(19, 18);
		label1.Name = "label1";
		label1.Size = new Size(55, 13);
		label1.TabIndex = 0;
		label1.Text = "软件名称";
		AcceptButton = btnClose;
		base.AutoScaleDimensions = new SizeF(6f, 13f);
		base.AutoScaleMode = AutoScaleMode.Font;
		base.ClientSize = new Size(394, 159);
		base.Controls.Add(btnClose);
		base.Controls.Add(txtCopyright);
		base.Controls.Add(label5);
		base.Controls.Add(txtLicense);
		base.Controls.Add(label3);
		base.Controls.Add(txtVersion);
		base.Controls.Add(label2);
		base.Controls.Add(txtName);
		base.Controls.Add(label1);
		base.Location = new Point(410, 260);
		MaximizeBox = false;
		base.MaximumSize = new Size(410, 198);
		MinimizeBox = false;
		base.MinimumSize = new Size(410, 198);
		base.Name = "frmAbout";
		ShowIcon = false;
		StartPosition = FormStartPosition.CenterParent;
		Text = "关于软件";
		ResumeLayout(false);
		PerformLayout();
	}
}
internal class frmArea : Form
{
	/// <summary>
	/// ToString returns Name, so the combo boxes display the name while the Id stays available to
	/// AreaId.
	/// </summary>
	public class AreaItem
	{
		private string id;

		private string name;

		public string Id
		{
			get
			{
				return id;
			}
			set
			{
				id = value;
			}
		}

		public string Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}

		public override string ToString()
		{
			return Name;
		}
	}

	private IContainer components;

	private ComboBox cbxRArea4;

	private ComboBox cbxRArea3;

	private ComboBox cbxRArea2;

	private ComboBox cbxRArea1;

	private Label label1;

	private Label label2;

	private Label label3;

	private Label label4;

	private Button btnOK;

	private Button btnCancel;

	public frmArea()
	{
		InitializeComponent();
	}

	/// <summary>
	/// Joins the four Ids with hyphens; with the street left at the placeholder the last part is
	/// "0", as in "5-142-143-0".
	/// </summary>
	public string AreaId
	{
		get
		{
			return (cbxRArea1.SelectedItem as AreaItem).Id + "-" + (cbxRArea2.SelectedItem as AreaItem).Id + "-" + (cbxRArea3.SelectedItem as AreaItem).Id + "-" + (cbxRArea4.SelectedItem as AreaItem).Id;
		}
	}

	/// <summary>
	/// Names are concatenated without separators, and only the street is dropped when it sits at
	/// the placeholder, so this should be read after OK has validated the first three levels.
	/// </summary>
	public string AreaName
	{
		get
		{
			return (cbxRArea1.SelectedItem as AreaItem).Name + (cbxRArea2.SelectedItem as AreaItem).Name + (cbxRArea3.SelectedItem as AreaItem).Name + ((cbxRArea4.SelectedIndex != 0) ? (cbxRArea4.SelectedItem as AreaItem).Name : "");
		}
	}

	protected override void OnLoad(EventArgs e)
	{
		base.OnLoad(e);
		// One shared placeholder instance sits at index 0 of every box, and ClearItems never
		// removes it, so index 0 always means nothing chosen.
		AreaItem empty = new AreaItem();
		empty.Id = "0";
		empty.Name = "请选择...";
		cbxRArea1.Items.Add(empty);
		cbxRArea2.Items.Add(empty);
		cbxRArea3.Items.Add(empty);
		cbxRArea4.Items.Add(empty);
		cbxRArea1.SelectedIndex = 0;
		cbxRArea2.SelectedIndex = 0;
		cbxRArea3.SelectedIndex = 0;
		cbxRArea4.SelectedIndex = 0;
		// Handlers are attached only after the initial SelectedIndex assignments, so those
		// assignments start no loads; the street box has no handler because no level lies below
		// it.
		cbxRArea1.SelectedIndexChanged += cbxArea_SelectedIndexChanged;
		cbxRArea2.SelectedIndexChanged += cbxArea_SelectedIndexChanged;
		cbxRArea3.SelectedIndexChanged += cbxArea_SelectedIndexChanged;
		// Provinces load on a thread-pool thread so the form appears without waiting for the
		// request.
		new Action<ComboBox>(LoadAreas).BeginInvoke(cbxRArea1, null, null);
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		if (cbxRArea1.SelectedIndex == 0)
		{
			Common.ShowMessage("请选择省！");
		}
		else if (cbxRArea2.SelectedIndex == 0)
		{
			Common.ShowMessage("请选择市！");
		}
		else if (cbxRArea3.SelectedIndex == 0)
		{
			Common.ShowMessage("请选择区县！");
		}
		else
		{
			base.DialogResult = DialogResult.OK;
		}
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		Close();
	}

	/// <summary>
	/// The URL and parent-id input are set inside Invoke because they read combo selections, which
	/// belong to the UI thread; when called from the selection handler this already runs on the UI
	/// thread and blocks it for the request.
	/// </summary>
	private void LoadAreas(ComboBox cbx)
	{
		try
		{
			HtmlBrowser html = new HtmlBrowser();
			HtmlBrowser.Option parm = html.CreateOption();
			parm.IsPost = true;
			Invoke(new Action(delegate
			{
				if (cbx == cbxRArea1)
				{
					parm.Url = "http://trade.jd.com/dynamic/consignee/getProvinces.action";
				}
				else if (cbx == cbxRArea2)
				{
					parm.Url = "http://trade.jd.com/dynamic/consignee/getCitys.action";
					parm.AddInput("consigneeParam.provinceId", (cbxRArea1.SelectedItem as AreaItem).Id);
				}
				else if (cbx == cbxRArea3)
				{
					parm.Url = "http://trade.jd.com/dynamic/consignee/getCountys.action";
					parm.AddInput("consigneeParam.cityId", (cbxRArea2.SelectedItem as AreaItem).Id);
				}
				else
				{
					parm.Url = "http://trade.jd.com/dynamic/consignee/getTowns.action";
					parm.AddInput("consigneeParam.countyId", (cbxRArea3.SelectedItem as AreaItem).Id);
				}
			}));
			string result = new HtmlBrowser().Request(parm).Content;
			List<AreaItem> list = new List<AreaItem>();
			int i = 0;
			int end = 0;
			// Each value="..." attribute yields one item: the Id runs to the next quote, the Name
			// is the text between the following '>' and '<', trimmed with asterisks removed; for
			// example value="5">Hebei< gives Id "5", Name "Hebei". Malformed markup makes
			// Substring throw, which the catch below handles.
			while ((i = result.IndexOf("value=\"", i)) != -1)
			{
				AreaItem item = new AreaItem();
				i += 7;
				end = result.IndexOf("\"", i);
				item.Id = result.Substring(i, end - i);
				i = result.IndexOf(">", end) + 1;
				end = result.IndexOf("<", i);
				item.Name = result.Substring(i, end - i).Trim().Replace("*", "");
				list.Add(item);
			}
			// Rebuilds the list behind the placeholder and returns the selection to it, so the
			// user must choose again.
			Invoke(new Action(delegate
			{
				ClearItems(cbx);
				foreach (AreaItem item in list)
				{
					cbx.Items.Add(item);
				}
				cbx.SelectedIndex = 0;
			}));
		}
		catch (Exception ex)
		{
			// On any failure the box keeps only the placeholder.
			Logger.Instance.Write(ex);
		}
	}

	private void ClearItems(ComboBox cbx)
	{
		while (cbx.Items.Count > 1)
		{
			cbx.Items.RemoveAt(1);
		}
		cbx.SelectedIndex = 0;
	}

	private void cbxArea_SelectedIndexChanged(object sender, EventArgs e)
	{
		if (sender == cbxRArea1)
		{
			// Resetting a lower box raises its own SelectedIndexChanged when its index actually
			// changes, so clearing ripples down toward the street level.
			ClearItems(cbxRArea2);
			LoadAreas(cbxRArea2);
		}
		else if (sender == cbxRArea2)
		{
			ClearItems(cbxRArea3);
			LoadAreas(cbxRArea3);
		}
		else
		{
			ClearItems(cbxRArea4);
			LoadAreas(cbxRArea4);
		}
	}

	[DebuggerNonUserCode]
	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	[DebuggerStepThrough]
	private void InitializeComponent()
	{
		cbxRArea4 = new ComboBox();
		cbxRArea3 = new ComboBox();
		cbxRArea2 = new ComboBox();
		cbxRArea1 = new ComboBox();
		label1 = new Label();
		label2 = new Label();
		label3 = new Label();
		label4 = new Label();
		btnOK = new Button();
		btnCancel = new Button();
		SuspendLayout();
		cbxRArea4.DropDownStyle = ComboBoxStyle.DropDownList;
		cbxRArea4.FormattingEnabled = true;
		cbxRArea4.Location = new Point(66, 98);
		cbxRArea4.Name = "cbxRArea4";
		cbxRArea4.Size = new Size(248, 21);
		cbxRArea4.TabIndex = 17;
		cbxRArea3.DropDownStyle = ComboBoxStyle.DropDownList;
		cbxRArea3.FormattingEnabled = true;
		cbxRArea3.Location = new Point(66, 71);
		cbxRArea3.Name = "cbxRArea3";
		cbxRArea3.Size = new Size(248, 21);
		cbxRArea3.TabIndex = 16;
		cbxRArea2.DropDownStyle = ComboBoxStyle.DropDownList;
		cbxRArea2.FormattingEnabled = true;
		cbxRArea2.Location = new Point(66, 44);
		cbxRArea2.Name = "cbxRArea2";
		cbxRArea2.Size = new Size(248, 21);
		cbxRArea2.TabIndex = 15;
		cbxRArea1.DropDownStyle = ComboBoxStyle.DropDownList;
		cbxRArea1.FormattingEnabled = true;
		cbxRArea1.Location = new Point(66, 16);
		cbxRArea1.Name = "cbxRArea1";
		cbxRArea1.Size = new Size(248, 21);
		cbxRArea1.TabIndex = 14;
		label1.AutoSize = true;
		label1.Location = new Point(41, 19);
		label1.Name = "label1";
		label1.Size = new Size(19, 13);
		label1.TabIndex = 18;
		label1.Text = "省";
		label2.AutoSize = true;
		label2.Location = new Point(41, 44);
		label2.Name = "label2";
		label2.Size = new Size(19, 13);
		label2.TabIndex = 19;
		label2.Text = "市";
		label3.AutoSize = true;
		label3.Location = new Point(29, 71);
		label3.Name = "label3";
		label3.Size = new Size(31, 13);
		label3.TabIndex = 20;
		label3.Text = "区县";
		label4.AutoSize = true;
		label4.Location = new Point(29, 98);
		label4.Name = "label4";
		label4.Size = new Size(31, 13);
		label4.TabIndex = 21;
		label4.Text = "街道";
		btnOK.Location = new Point(102, 130);
		btnOK.Name = "btnOK";
		btnOK.Size = new Size(75, 23);
		btnOK.TabIndex = 22;
		btnOK.Text = "确定";
		btnOK.UseVisualStyleBackColor = true;
		btnOK.Click += new EventHandler(btnOK_Click);
		btnCancel.Location = new Point(183, 130);
		btnCancel.Name = "btnCancel";
		btnCancel.Size = new Size(75, 23);
		btnCancel.TabIndex = 23;
		btnCancel.Text = "取消";
		btnCancel.UseVisualStyleBackColor = true;
		btnCancel.Click += new EventHandler(btnCancel_Click);
		AcceptButton = btnOK;
		base.AutoScaleDimensions = new SizeF(6f, 13f);
		base.AutoScaleMode = AutoScaleMode.Font;
		base.ClientSize = new Size(356, 165);
		base.Controls.Add(btnCancel);
		base.Controls.Add(btnOK);
		base.Controls.Add(label4);
		base.Controls.Add(label3);
		base.Controls.Add(label2);
		base.Controls.Add(label1);
		base.Controls.Add(cbxRArea4);
		base.Controls.Add(cbxRArea3);
		base.Controls.Add(cbxRArea2);
		base.Controls.Add(cbxRArea1);
		MaximizeBox = false;
		base.MaximumSize = new Size(372, 204);
		MinimizeBox = false;
		base.MinimumSize = new Size(372, 204);
		base.Name = "frmArea";
		ShowIcon = false;
		StartPosition = FormStartPosition.CenterParent;
		Text = "选择收货地区";
		ResumeLayout(false);
		PerformLayout();
	}
}
internal class frmStore : Form
{
	/// <summary>
	/// Supplied by the caller and used for both the store and the time queries.
	/// </summary>
	private JDWeb client;

	private IContainer components;

	private Label label1;

	private Label label2;

	private ComboBox cbxStore;

	private ComboBox cbxTime;

	private Button btnOK;

	private Button btnCancel;

	public frmStore(JDWeb client)
	{
		InitializeComponent();
		this.client = client;
	}

	public string StoreId
	{
		get
		{
			// Valid only once OK has confirmed a store is selected; otherwise the cast yields null
			// and the call throws.
			return (cbxStore.SelectedItem as JDWeb.PickupStore).GetId();
		}
	}

	public string PickTime
	{
		get
		{
			return (cbxTime.SelectedItem as JDWeb.PickupTime).GetTime();
		}
	}

	protected override void OnLoad(EventArgs e)
	{
		base.OnLoad(e);
		new Action(LoadStores).BeginInvoke(null, null);
	}

	private void btnOK_Click(object sender, EventArgs e)
	{
		if (cbxStore.SelectedItem == null)
		{
			Common.ShowMessage("请选择自提地址！");
		}
		else if (cbxTime.SelectedItem == null)
		{
			Common.ShowMessage("请选择自提时间！");
		}
		else
		{
			base.DialogResult = DialogResult.OK;
		}
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		Close();
	}

	private void cbxStore_SelectedIndexChanged(object sender, EventArgs e)
	{
		// Times are cleared at once so a time from the previous store can't be submitted with the
		// new one.
		cbxTime.Items.Clear();
		if (cbxStore.SelectedItem != null)
		{
			new Action<JDWeb.PickupStore>(LoadTimes).BeginInvoke((JDWeb.PickupStore)cbxStore.SelectedItem, null, null);
		}
	}

	private void LoadStores()
	{
		JDWeb.PickupStore[] stores = null;
		try
		{
			stores = client.GetPickupStores();
		}
		catch
		{
		}
		Invoke(new Action(delegate
		{
			if (stores == null)
			{
				// stores stays null only when the query threw; an empty array means the query
				// succeeded with nothing available, and both cases close the dialog.
				Common.ShowMessage("加载数据失败！");
				Close();
			}
			else if (stores.Length == 0)
			{
				Common.ShowMessage("当前商品或所在地区不支持上门自提，请选用其它支付方式！");
				Close();
			}
			else
			{
				foreach (JDWeb.PickupStore item in stores)
				{
					cbxStore.Items.Add(item);
				}
			}
		}));
	}

	private void LoadTimes(JDWeb.PickupStore store)
	{
		try
		{
			JDWeb.PickupTime[] list = client.GetPickupTimes(store);
			Invoke(new Action(delegate
			{
				if (cbxStore.SelectedItem != store)
				{
					return;
				}
				foreach (JDWeb.PickupTime item in list)
				{
					cbxTime.Items.Add(item);
				}
			}));
		}
		catch
		{
			Invoke(new Action(delegate
			{
				Common.ShowMessage("加载数据失败！");
			}));
		}
	}

	[DebuggerNonUserCode]
	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	[DebuggerStepThrough]
	private void InitializeComponent()
	{
		label1 = new Label();
		label2 = new Label();
		cbxStore = new ComboBox();
		cbxTime = new ComboBox();
		btnOK = new Button();
		btnCancel = new Button();
		SuspendLayout();
		label1.AutoSize = true;
		label1.Location = new Point(19, 22);
		label1.Name = "label1";
		label1.Size = new Size(67, 13);
		label1.TabIndex = 0;
		label1.Text = "提贷地址：";
		label2.AutoSize = true;
		label2.Location = new Point(19, 55);
		label2.Name = "label2";
		label2.Size = new Size(67, 13);
		label2.TabIndex = 1;
		label2.Text = "提贷时间：";
		cbxStore.DropDownStyle = ComboBoxStyle.DropDownList;
		cbxStore.FormattingEnabled = true;
		cbxStore.Location = new Point(92, 19);
		cbxStore.Name = "cbxStore";
		cbxStore.Size = new Size(230, 21);
		cbxStore.TabIndex = 2;
		cbxStore.SelectedIndexChanged += new EventHandler(cbxStore_SelectedIndexChanged);
		cbxTime.DropDownStyle = ComboBoxStyle.DropDownList;
		cbxTime.FormattingEnabled = true;
		cbxTime.Location = new Point(92, 52);
		cbxTime.Name = "cbxTime";
		cbxTime.Size = new Size(230, 21);
		cbxTime.TabIndex = 3;
		btnOK.Location = new Point(92, 94);
		btnOK.Name = "btnOK";
		btnOK.Size = new Size(80, 25);
		btnOK.TabIndex = 4;
		btnOK.Text = "确定";
		btnOK.UseVisualStyleBackColor = true;
		btnOK.Click += new EventHandler(btnOK_Click);
		btnCancel.Location = new Point(178, 94);
		btnCancel.Name = "btnCancel";
		btnCancel.Size = new Size(80, 25);
		btnCancel.TabIndex = 5;
		btnCancel.Text = "取消";
		btnCancel.UseVisualStyleBackColor = true;
		btnCancel.Click += new EventHandler(btnCancel_Click);
		AcceptButton = btnOK;
		base.AutoScaleDimensions = new SizeF(6f, 13f);
		base.AutoScaleMode = AutoScaleMode.Font;
		base.ClientSize = new Size(344, 141);
		base.Controls.Add(btnCancel);
		base.Controls.Add(btnOK);
		base.Controls.Add(cbxTime);
		base.Controls.Add(cbxStore);
		base.Controls.Add(label2);
		base.Controls.Add(label1);
		MaximizeBox = false;
		base.MaximumSize = new Size(360, 180);
		MinimizeBox = false;
		base.MinimumSize = new Size(360, 180);
		base.Name = "frmStore";
		ShowIcon = false;
		StartPosition = FormStartPosition.CenterParent;
		Text = "上门自提";
		ResumeLayout(false);
		PerformLayout();
	}
}
