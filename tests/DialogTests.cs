/*
 * Checks three dialogs: frmAbout's name, version and licence fields, frmArea's cascading region
 * lists, and frmStore's pickup stores and times for a signed-in JDWeb's cart. Dialogs are opened
 * with Ui.Post, so the test thread can keep working their controls while ShowDialog blocks on the
 * UI thread.
 */
using Gallefen.Apps.JD;
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace FastBuy.Tests
{
    public class DialogTests
    {
        [Fact]
        public void AboutShowsNameVersionAndTheUserAsTheLicenceIsRefused()
        {
            var about = Ui.Call(() => new frmAbout());
            Assert.NotEmpty(Ui.Find<TextBox>(about, "txtName").Text);
            Assert.Equal("1.0.0.0", Ui.Find<TextBox>(about, "txtVersion").Text);
            // LicenseContext refuses every licence and UserContext gives Environment.UserName, so
            // the licence box is expected to hold the machine user's name.
            Assert.Equal(Environment.UserName, Ui.Find<TextBox>(about, "txtLicense").Text);
        }

        /// <summary>Chooses the item named name in the box, once its list has loaded.</summary>
        private static void Choose(Form form, string box, string name)
        {
            var cbx = Ui.Find<ComboBox>(form, box);
            // FindStringExact gives -1 until the item loads, and adding 1 turns that into 0, the
            // default WaitFor keeps polling past; subtracting 1 restores the index, e.g. 0 → 1 →
            // 0.
            int index = Ui.WaitFor(() => cbx.FindStringExact(name) + 1) - 1;
            Ui.Do(() => cbx.SelectedIndex = index);
        }

        [Fact]
        public void AreaLoadsEachLevelAndOkInsistsOnThreeOfThem()
        {
            var area = Ui.Call(() => new frmArea());
            Ui.Post(() => area.ShowDialog(Ui.Window));
            Choose(area, "cbxRArea1", "北京");
            Ui.Post(Ui.Find<Button>(area, "btnOK").PerformClick);
            // With only the province chosen, OK raises a prompt for the city and the dialog stays
            // open.
            Assert.Equal("请选择市！", Ui.CloseBox("提示"));
            Assert.True(Ui.Call(() => area.Visible));
            Choose(area, "cbxRArea2", "朝阳区");
            Choose(area, "cbxRArea3", "三环以内");
            // The fourth list must finish loading before OK; nothing is chosen in it.
            Ui.WaitFor(() => Ui.Find<ComboBox>(area, "cbxRArea4").Items.Count > 2);
            Ui.Do(Ui.Find<Button>(area, "btnOK").PerformClick);
            Ui.WaitFor(() => !area.Visible);
            Assert.Equal(DialogResult.OK, area.DialogResult);
            Assert.Equal("1-72-2799-0", Ui.Call(() => area.AreaId));
            Assert.Equal("北京朝阳区三环以内", Ui.Call(() => area.AreaName));
        }

        [Fact]
        public void StoreListsThePickupStoresOfTheCartAndTheirTimes()
        {
            var client = new JDWeb { Username = "alice", Password = "alice123" };
            client.Login();
            client.ClearShopCart();
            client.AddToShopCart("1001");
            var store = Ui.Call(() => new frmStore(client));
            Ui.Post(() => store.ShowDialog(Ui.Window));
            // A store chosen before the first one's times have come keeps only its own times.
            var stores = Ui.Find<ComboBox>(store, "cbxStore");
            Ui.WaitFor(() => stores.Items.Count == 2);
            Ui.Do(() => { stores.SelectedIndex = 0; stores.SelectedIndex = 1; });
            // The one-second pause lets the first store's times arrive late, so the assertion
            // below would catch them.
            Thread.Sleep(1000);
            Assert.Equal(new[] { "明天 10:00-20:00" }, Ui.Call(() => Ui.Find<ComboBox>(store, "cbxTime").Items.Cast<object>().Select(t => t.ToString()).ToArray()));
            Choose(store, "cbxTime", "明天 10:00-20:00");
            Ui.Do(Ui.Find<Button>(store, "btnOK").PerformClick);
            Ui.WaitFor(() => !store.Visible);
            Assert.Equal("12", Ui.Call(() => store.StoreId));
            Assert.Equal("明天 10:00-20:00", Ui.Call(() => store.PickTime));

            client.ClearShopCart();
            client.AddToShopCart("1003");
            var none = Ui.Call(() => new frmStore(client));
            Ui.Post(() => none.ShowDialog(Ui.Window));
            // Goods 1003 have no pickup store, so the dialog shows this prompt and then closes or
            // hides.
            Assert.Equal("当前商品或所在地区不支持上门自提，请选用其它支付方式！", Ui.CloseBox("提示"));
            Ui.WaitFor(() => none.IsDisposed || !none.Visible);
        }
    }
}
