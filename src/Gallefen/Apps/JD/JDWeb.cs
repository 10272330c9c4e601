/*
 * Client for the site's endpoints. Instance methods share one Browser, so cookies set by Login are
 * sent with the later cart, order and pickup calls. The static GetSkuidKey and IsHasStock use a
 * fresh browser each time and need no login. Post sends a form and parses the JSON reply, throwing
 * when the reply has an error key. The Captcha event lets the caller type in the text of a captcha
 * image.
 */
using Gallefen.Helper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;

namespace Gallefen.Apps.JD
{
    /// <summary>
    /// 京东网站的客户端
    /// </summary>
    internal class JDWeb
    {
        #region 订单验证码
        /// <summary>
        /// 提交订单用的验证码
        /// </summary>
        public class SubmitOrderCaptchaInfo
        {
            /// <summary>
            /// 验证码文字，网站不要求验证码时为空
            /// </summary>
            public string Captcha { get; set; }
        }
        #endregion
        #region 自提地址和时间
        /// <summary>
        /// 自提地址，显示为其名称
        /// </summary>
        public class PickupStore
        {
            private string id;
            private string name;
            public PickupStore(string id, string name)
            {
                this.id = id;
                this.name = name;
            }
            /// <summary>
            /// 自提地址的编号
            /// </summary>
            public string GetId()
            {
                return id;
            }
            /// <summary>
            /// Returning the name lets a combo box, such as the store box in frmStore, show the
            /// store by name.
            /// </summary>
            public override string ToString()
            {
                return name;
            }
        }
        /// <summary>
        /// 自提时间
        /// </summary>
        public class PickupTime
        {
            private string time;
            public PickupTime(string time)
            {
                this.time = time;
            }
            /// <summary>
            /// 自提时间的文字
            /// </summary>
            public string GetTime()
            {
                return time;
            }
            public override string ToString()
            {
                return time;
            }
        }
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
        #region 浏览器
        /// <summary>
        /// 浏览器，保存登录后的 Cookie
        /// </summary>
        public HtmlBrowser Browser { get; } = new HtmlBrowser();
        #endregion
        #region 需要输入验证码
        /// <summary>
        /// 需要输入验证码：参数为验证码图片，返回输入的文字
        /// </summary>
        public event Func<Image, string> Captcha;
        #endregion
        #region 请求
        /// <summary>
        /// 以 POST 请求网站的接口，返回其 JSON 内容；网站返回 error 时以其内容抛出异常
        /// </summary>
        /// <param name="browser">浏览器</param>
        /// <param name="url">网址</param>
        /// <param name="inputs">依次为表单的名称和值</param>
        protected static Dictionary<string, object> Post(HtmlBrowser browser, string url, params string[] inputs)
        {
            // The option comes from the browser passed in, so the request uses that browser's
            // cookies.
            HtmlBrowser.Option option = browser.CreateOption();
            option.Url = url;
            option.IsPost = true;
            // Inputs are read as name/value pairs, so ("pid", "100") adds one field; an odd count
            // makes inputs[i + 1] go out of range.
            for (int i = 0; i < inputs.Length; i += 2)
            {
                option.AddInput(inputs[i], inputs[i + 1]);
            }
            // JSON booleans come back as bool, which the (bool) casts in the callers depend on.
            // Numbers may come back as other numeric types, which is why SubmitOrder uses
            // Convert.ToString.
            var result = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(browser.Request(option).Content);
            // Any reply with an error key throws, even if it holds other keys; the key's value
            // must be a string for the cast to succeed.
            if (result.ContainsKey("error"))
            {
                throw new Exception((string)result["error"]);
            }
            return result;
        }
        /// <summary>
        /// 取一张验证码图片，交给 Captcha 事件输入
        /// </summary>
        /// <param name="type">login 或 order</param>
        private string InputCaptcha(string type)
        {
            HtmlBrowser.Option option = Browser.CreateOption();
            option.Url = "http://authcode.jd.com/verify/image?t=" + type;
            // The image is disposed once the handler returns, so a Captcha handler must finish
            // with it during the call.
            using (Image image = Image.FromStream(new MemoryStream(Browser.Request(option).Data)))
            {
                // With no subscriber, an empty captcha is sent.
                return Captcha != null ? Captcha(image) : "";
            }
        }
        #endregion
        #region 登录
        /// <summary>
        /// 登录，网站要求时先输入验证码
        /// </summary>
        public void Login()
        {
            // The first request asks whether this login name needs a captcha; the second sends the
            // credentials. Login counts as successful only when Post throws nothing.
            bool verify = (bool)Post(Browser, "http://passport.jd.com/uc/showAuthCode", "loginName", Username)["verifycode"];
            Post(Browser, "http://passport.jd.com/uc/loginService", "loginname", Username, "nloginpwd", Password, "authcode", verify ? InputCaptcha("login") : "");
        }
        #endregion
        #region 清空购物车
        /// <summary>
        /// 清空购物车
        /// </summary>
        public void ClearShopCart()
        {
            Post(Browser, "http://cart.jd.com/cart/clear");
        }
        #endregion
        #region 获取商品参数
        /// <summary>
        /// 从商品页取得查询库存用的 skuidkey
        /// </summary>
        /// <param name="goodsId">商品编号</param>
        public static string GetSkuidKey(string goodsId)
        {
            HtmlBrowser browser = new HtmlBrowser();
            HtmlBrowser.Option option = browser.CreateOption();
            option.Url = "http://item.jd.com/" + goodsId + ".html";
            // The pattern captures the text between quotes after skuidkey:, so skuidkey:'AB12'
            // yields AB12.
            Match match = Regex.Match(browser.Request(option).Content, "skuidkey:'([^']+)'");
            if (!match.Success)
            {
                throw new Exception("获取商品参数失败");
            }
            return match.Groups[1].Value;
        }
        #endregion
        #region 是否有货
        /// <summary>
        /// 是否有货
        /// </summary>
        /// <param name="skuidKey">商品的 skuidkey</param>
        public static bool IsHasStock(string skuidKey)
        {
            // A new browser with no cookies is used, so stock can be checked without logging in.
            return (bool)Post(new HtmlBrowser(), "http://stock.jd.com/stock", "skuidkey", skuidKey)["hasStock"];
        }
        #endregion
        #region 添加商品到购物车
        /// <summary>
        /// 添加商品到购物车，商品不存在时返回 false
        /// </summary>
        /// <param name="goodsId">商品编号</param>
        public bool AddToShopCart(string goodsId)
        {
            return (bool)Post(Browser, "http://cart.jd.com/cart/add", "pid", goodsId)["success"];
        }
        #endregion
        #region 是否设置了收货人信息
        /// <summary>
        /// 是否设置了收货人信息
        /// </summary>
        public bool IsHasSetAddress()
        {
            return (bool)Post(Browser, "http://trade.jd.com/dynamic/consignee/hasConsignee.action")["hasAddress"];
        }
        #endregion
        #region 订单验证码
        /// <summary>
        /// 取得提交订单用的验证码，网站不要求时 Captcha 为空
        /// </summary>
        public SubmitOrderCaptchaInfo SubmitOrderCaptcha()
        {
            bool need = (bool)Post(Browser, "http://trade.jd.com/shopping/order/needCheckcode.action")["needCheckcode"];
            // Captcha stays null when the site does not ask for one.
            return new SubmitOrderCaptchaInfo { Captcha = need ? InputCaptcha("order") : null };
        }
        #endregion
        #region 提交订单
        /// <summary>
        /// 提交订单，返回订单号；captchaInfo 为 null 时当场取验证码；网站拒绝时以其消息抛出异常
        /// </summary>
        /// <param name="captchaInfo">预先输入的验证码</param>
        public string SubmitOrder(SubmitOrderCaptchaInfo captchaInfo)
        {
            // Passing an instance made earlier by SubmitOrderCaptcha skips the captcha requests
            // here.
            if (captchaInfo == null)
            {
                captchaInfo = SubmitOrderCaptcha();
            }
            // Convert.ToString gives the same text whether orderId arrives as a number or a
            // string.
            return Convert.ToString(Post(Browser, "http://trade.jd.com/shopping/order/submitOrder.action", "checkcode", captchaInfo.Captcha)["orderId"]);
        }
        #endregion
        #region 自提
        /// <summary>
        /// 购物车中商品的自提地址
        /// </summary>
        public PickupStore[] GetPickupStores()
        {
            List<PickupStore> list = new List<PickupStore>();
            // Each entry of sites must be an object with string id and name, or the casts throw.
            foreach (Dictionary<string, object> item in (IEnumerable)Post(Browser, "http://trade.jd.com/dynamic/pickup/getPickSites.action")["sites"])
            {
                list.Add(new PickupStore((string)item["id"], (string)item["name"]));
            }
            return list.ToArray();
        }
        /// <summary>
        /// 自提地址的自提时间
        /// </summary>
        /// <param name="store">自提地址</param>
        public PickupTime[] GetPickupTimes(PickupStore store)
        {
            List<PickupTime> list = new List<PickupTime>();
            // Each entry of dates must be a string, or the foreach cast throws.
            foreach (string item in (IEnumerable)Post(Browser, "http://trade.jd.com/dynamic/pickup/getPickDates.action", "siteId", store.GetId())["dates"])
            {
                list.Add(new PickupTime(item));
            }
            return list.ToArray();
        }
        #endregion
    }
}
