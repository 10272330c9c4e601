/*
 * Sends GET or form POST requests that share one cookie container, so cookies set by one response
 * go with the later requests from the same HtmlBrowser. A caller gets an Option from CreateOption,
 * sets Url, IsPost and form inputs, and passes it to Request. The response body comes back as
 * bytes, or as UTF-8 text through Content.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace Gallefen.Helper
{
    /// <summary>
    /// 带 Cookie 的网页请求客户端
    /// </summary>
    internal class HtmlBrowser
    {
        #region 请求选项
        /// <summary>
        /// 请求选项
        /// </summary>
        public class Option
        {
            /// <summary>
            /// 表单内容
            /// </summary>
            private readonly List<string> inputs = new List<string>();
            /// <summary>
            /// 网址
            /// </summary>
            public string Url { get; set; }
            /// <summary>
            /// 是否以 POST 提交
            /// </summary>
            public bool IsPost { get; set; }
            /// <summary>
            /// 添加表单内容
            /// </summary>
            /// <param name="name">名称</param>
            /// <param name="value">值</param>
            public void AddInput(string name, string value)
            {
                // Name and value are escaped separately, so an '&' or '=' inside them can't split
                // a pair, and a null value becomes empty; e.g. AddInput("a b", null) adds
                // "a%20b=".
                inputs.Add(Uri.EscapeDataString(name) + "=" + Uri.EscapeDataString(value ?? ""));
            }
            /// <summary>
            /// 编码后的表单内容
            /// </summary>
            public string Query
            {
                // Pairs are joined in the order they were added; with no inputs this is an empty
                // string, and a POST then sends an empty body.
                get { return string.Join("&", inputs); }
            }
        }
        #endregion
        #region 请求结果
        /// <summary>
        /// 请求结果
        /// </summary>
        public class Result
        {
            /// <summary>
            /// 返回的数据
            /// </summary>
            public byte[] Data { get; set; }
            /// <summary>
            /// 返回的文字（UTF-8）
            /// </summary>
            public string Content
            {
                // Always decodes as UTF-8; the charset the response declares is not consulted.
                get { return Encoding.UTF8.GetString(Data); }
            }
        }
        #endregion
        #region 属性
        /// <summary>
        /// Cookie
        /// </summary>
        private readonly CookieContainer cookies = new CookieContainer();
        /// <summary>
        /// 超时（毫秒）
        /// </summary>
        public int Timeout { get; set; } = 30000;
        #endregion
        #region 创建请求选项
        /// <summary>
        /// 创建请求选项
        /// </summary>
        public Option CreateOption()
        {
            return new Option();
        }
        #endregion
        #region 请求
        /// <summary>
        /// 请求：IsPost 时提交表单内容；失败时抛出 WebException
        /// </summary>
        /// <param name="option">请求选项</param>
        public Result Request(Option option)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(option.Url);
            // Giving every request the same container is what lets a sign-in's cookies reach the
            // calls that follow it.
            request.CookieContainer = cookies;
            // The timeout is in milliseconds, so the default of 30000 is 30 seconds.
            request.Timeout = Timeout;
            if (option.IsPost)
            {
                byte[] body = Encoding.UTF8.GetBytes(option.Query);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                // The body must be written and this stream closed before GetResponse sends the
                // request.
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }
            using (WebResponse response = request.GetResponse())
            using (MemoryStream data = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(data);
                return new Result { Data = data.ToArray() };
            }
        }
        #endregion
    }
}
