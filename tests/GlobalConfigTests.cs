/*
 * Checks GlobalConfig's HTTP helpers, its uin-to-account lookup and its text helpers. RequestTests
 * sends requests to a local HttpListener that echoes the method, body and Cookie header. The
 * assertions can therefore check exactly what each call sent. Because /login sets a cookie, a
 * later request echoing sid=abc shows that GlobalConfig.cookies carries cookies between calls. The
 * lookup test points the default proxy at ChatService and restores the process-wide settings
 * afterwards. TextTests use no network and pin each helper's exact output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using QuavaVo.QQ.Stubs;
using Xunit;

namespace QuavaVo.QQ.Tests
{
    /// <summary>
    /// Tests that make requests. GlobalConfig's fields and WebRequest.DefaultWebProxy are
    /// process-wide, so they share one collection and never run in parallel.
    /// </summary>
    [Collection("requests")]
    public class RequestTests
    {
        /// <summary>
        /// Starts an HttpListener on a free port of 127.0.0.1 that answers every request with
        /// "method|body|Cookie header", and sets the cookie sid=abc on a request for /login.
        /// </summary>
        private static HttpListener Listen(out string url)
        {
            // Binding port 0 makes the OS pick a free port. The probe is stopped so that
            // HttpListener, whose prefix needs an explicit port, can take the same one.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            // Serves one request at a time until the listener is disposed. At that point
            // GetContext throws and the loop returns, ending the task.
            Task.Run(() =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; }
                    // Reading the body even for a GET yields "", so a bodiless request is echoed
                    // as "GET||".
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    if (context.Request.Url.AbsolutePath == "/login")
                        context.Response.Headers.Add("Set-Cookie", "sid=abc; Path=/");
                    byte[] reply = System.Text.Encoding.UTF8.GetBytes(
                        context.Request.HttpMethod + "|" + body + "|" + context.Request.Headers["Cookie"]);
                    context.Response.OutputStream.Write(reply, 0, reply.Length);
                    context.Response.Close();
                }
            });
            return listener;
        }

        [Fact]
        public void GetHtmlSendsBodyAndKeepsCookies()
        {
            // A fresh container keeps a cookie from an earlier test out of the first request.
            GlobalConfig.cookies = new CookieContainer();
            using (HttpListener listener = Listen(out string url))
            {
                Assert.Equal("GET||", GlobalConfig.getHtml(url + "login", "GET", null));
                // Receiving sid=abc here, after it was set on /login, shows that getHtml stored
                // the cookie and sent it again.
                Assert.Equal("POST|a=1&b=2|sid=abc", GlobalConfig.getHtml(url + "send", "POST", "a=1&b=2"));
            }
        }

        [Fact]
        public void GetStreamReadsTheBodyAndKeepsCookies()
        {
            GlobalConfig.cookies = new CookieContainer();
            using (HttpListener listener = Listen(out string url))
            {
                using (StreamReader reader = new StreamReader(GlobalConfig.getStream(url + "login", "GET")))
                    Assert.Equal("GET||", reader.ReadToEnd());
                using (StreamReader reader = new StreamReader(GlobalConfig.getStream(url + "send", "POST", "x=1")))
                    Assert.Equal("POST|x=1|sid=abc", reader.ReadToEnd());
            }
        }

        [Fact]
        public void QQConvertAsksTheServiceForAccounts()
        {
            // The proxy and vfwebqq are process-wide, so both are saved and restored in finally
            // even when an assertion fails.
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            string session = GlobalConfig.vfwebqq;
            Dictionary<string, string> contacts = new Dictionary<string, string> { { "1001", "123456" }, { "1002", "654321" } };
            using (ChatService service = new ChatService("token", contacts))
            {
                try
                {
                    WebRequest.DefaultWebProxy = new WebProxy(service.Address);
                    GlobalConfig.vfwebqq = "token";
                    Assert.Equal("123456", GlobalConfig.QQConvert("1001"));
                    Assert.Equal("654321", GlobalConfig.QQConvert("1002"));
                    Assert.Equal("", GlobalConfig.QQConvert("9999"));
                    GlobalConfig.vfwebqq = "wrong";
                    Assert.Equal("", GlobalConfig.QQConvert("1001"));
                }
                finally
                {
                    WebRequest.DefaultWebProxy = proxy;
                    GlobalConfig.vfwebqq = session;
                }
            }
        }
    }

    public class TextTests
    {
        [Fact]
        public void SubStrByStartStrAndEndStrCutsBetweenMarkers()
        {
            Assert.Equal("[x]", GlobalConfig.SubStrByStartStrAndEndStr("a=[x];b=1;", "=", ";"));
            // With only a start marker, everything after the first ";" is returned, end included.
            Assert.Equal("b=1;", GlobalConfig.SubStrByStartStrAndEndStr("a=[x];b=1;", ";"));
            // With the flag set, the brackets around x are absent from the result, in this
            // overload and the next.
            Assert.Equal("x", GlobalConfig.SubStrByStartStrAndEndStr("a=[x]", "=", true));
            Assert.Equal("x", GlobalConfig.SubStrByStartStrAndEndStr("a=[x];b=1;", "=", ";", true));
            // In this overload, the two flags choose whether the start marker and the end marker
            // stay in the result.
            Assert.Equal("<b>hi", GlobalConfig.SubStrByStartStrAndEndStr("<b>hi</b>", "<b>", "</b>", true, false));
            Assert.Equal("hi</b>", GlobalConfig.SubStrByStartStrAndEndStr("<b>hi</b>", "<b>", "</b>", false, true));
            // A missing end marker or start marker gives "".
            Assert.Equal("", GlobalConfig.SubStrByStartStrAndEndStr("a=[x]", "=", ";"));
            Assert.Equal("", GlobalConfig.SubStrByStartStrAndEndStr("a=[x]", "#"));
        }

        [Fact]
        public void UrlEncodeEscapesEveryUtf8Byte()
        {
            Assert.Equal("%61", GlobalConfig.UrlEncode("a"));
            // Every UTF-8 byte is escaped in lowercase hex, ASCII letters too, so "中" becomes
            // three escapes.
            Assert.Equal("%e4%b8%ad", GlobalConfig.UrlEncode("中"));
            Assert.Equal("%61%09%62", GlobalConfig.UrlEncode("a\tb"));
        }

        [Fact]
        public void UnicodeEscapesConvertBothWays()
        {
            Assert.Equal("你好", GlobalConfig.ConvertToGB(@"\u4f60\u597d"));
            // Text outside the escapes passes through unchanged.
            Assert.Equal("Abc", GlobalConfig.ConvertToGB(@"\u0041bc"));
            Assert.Equal("123你好", GlobalConfig.ConvertUnicodeStringToChinese(@"123\u4f60\u597d"));
            Assert.Equal(@"\u4f60\u597d", GlobalConfig.ConvertToUnicode("你好"));
            // A character outside the Basic Multilingual Plane is written as its two UTF-16
            // surrogates, and the next assertion checks that decoding joins them back into one
            // character.
            Assert.Equal(@"\ud83d\ude00", GlobalConfig.ConvertToUnicode("😀"));
            Assert.Equal("😀", GlobalConfig.ConvertToGB(@"\ud83d\ude00"));
        }
    }
}
