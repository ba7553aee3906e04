using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;

namespace QuavaVo.QQ
{
    /// <summary>
    /// Every member is static, so a change to any field, such as a token or a header value, is seen
    /// by every later request in the process.
    /// </summary>
    public static class GlobalConfig
    {
        /// <summary>
        /// 服务器地址
        /// </summary>
        public static string host = "http://d.web2.qq.com";

        /// <summary>
        /// 安全地址
        /// </summary>
        public static string shost = "https://ssl.web2.qq.com";

        /// <summary>
        /// 随机数生成器
        /// </summary>
        public static Random rd = new Random();

        /// <summary>
        /// 请求方式 get
        /// </summary>
        public static string get = "GET";

        /// <summary>
        /// httpwebRequest cookie容器
        /// </summary>
        public static CookieContainer cookies = new CookieContainer();

        /// <summary>
        /// 请求来源
        /// </summary>
        public static string refer = "http://d.web2.qq.com/proxy.html?v=20110331002";

        /// <summary>
        /// 请求标头
        /// </summary>
        public static string userAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64; rv:16.0) Gecko/20100101 Firefox/16.0";

        /// <summary>
        /// accept请求内容格式
        /// </summary>
        public static string accept = "image/png,image/*;q=0.8,*/*;q=0.5";

        /// <summary>
        /// 发送参数的格式
        /// </summary>
        public static string contentType = "application/x-www-form-urlencoded";

        /// <summary>
        /// 验证码
        /// </summary>
        public static string verifyCode = "";

        /// <summary>
        /// ptwebqq
        /// </summary>
        public static string ptwebqq = "";

        /// <summary>
        /// psessionid
        /// </summary>
        public static string psessionid = "";

        /// <summary>
        /// vfwebqq
        /// </summary>
        public static string vfwebqq = "";

        /// <summary>
        /// skey
        /// </summary>
        public static string skey = "";

        /// <summary>
        /// 客户登录id
        /// </summary>
        public static string clientid = new Random().Next(100000000) + "";

        /// <summary>
        /// 客户端QQ
        /// </summary>
        public static string qq = "";

        /// <summary>
        /// 客户端qq昵称
        /// </summary>
        public static string nick = "";

        /// <summary>
        /// 控制验证码弹出
        /// </summary>
        public static bool isVerify = false;

        /// <summary>
        /// 统一http访问接口
        /// </summary>
        /// <param name="url">url地址</param>
        /// <param name="method">访问方法</param>
        /// <param name="data">发送参数</param>
        /// <returns>服务器返回字符串</returns>
        public static string getHtml(string url, string method, string data)
        {
            // new Uri throws UriFormatException for a malformed or relative url; no base host is
            // applied here, so callers must pass a complete address.
            Uri oUrl = new Uri(url);
            HttpWebRequest oRequest =
                (HttpWebRequest)WebRequest.Create(oUrl);
            // Header values are read from the static fields on each call, so changing userAgent or
            // refer affects only requests built afterwards. ContentType is sent on GET requests as
            // well.
            oRequest.UserAgent = userAgent;
            oRequest.Accept = accept;
            oRequest.ContentType = contentType;
            oRequest.Method = method;
            oRequest.Referer = refer;
            // Attaching the shared container makes the request send the cookies that match this
            // URI, which is how session state travels between calls.
            oRequest.CookieContainer = cookies;
            oRequest.Credentials = CredentialCache.DefaultCredentials;
            // With KeepAlive off, the request asks the server to close the connection, so each
            // call opens a new one.
            oRequest.KeepAlive = false;
            oRequest.ProtocolVersion = HttpVersion.Version11;
            // Up to 4 redirects are followed; a longer chain makes GetResponse throw a
            // WebException.
            oRequest.MaximumAutomaticRedirections = 4;
            // MaximumResponseHeadersLength is counted in kilobytes, so responses with more than 4
            // KB of headers make GetResponse throw.
            oRequest.MaximumResponseHeadersLength = 4;
            // Both ServicePointManager settings are process-wide and affect every request in the
            // application, not just this one.
            ServicePointManager.DefaultConnectionLimit = 100;
            ServicePointManager.CheckCertificateRevocationList = true;
            byte[] myDataBuffer;
            Stream myStream;
            // The comparison is case-sensitive, so only "POST" writes a body. For any other method
            // data is ignored and may be null, as QQConvert passes. For POST, a null data makes
            // GetBytes throw ArgumentNullException.
            if (method.Equals("POST"))
            {
                // Encoding.Default depends on the platform and system settings, so non-ASCII
                // characters in data may be sent differently on different machines; output from
                // UrlEncode is plain ASCII and is unaffected.
                myDataBuffer = System.Text.Encoding.Default.GetBytes(data);
                // The body must be written and its stream closed before GetResponse, which is what
                // sends the completed request.
                myStream = oRequest.GetRequestStream();
                myStream.Write(myDataBuffer, 0, myDataBuffer.Length);
                myStream.Close();
            }
            // GetResponse throws WebException on network failures and on non-success status codes;
            // nothing here catches it, so callers get the exception.
            HttpWebResponse oResponse = (HttpWebResponse)oRequest.GetResponse();
         
            // Re-adds the response cookies to the shared container so later calls send them back.
            cookies.Add(oResponse.Cookies);
            Stream resStrean = oResponse.GetResponseStream();

            // The body is always decoded as UTF-8, whatever charset the response declares.
            StreamReader sr = new StreamReader(resStrean, System.Text.Encoding.UTF8);
            string str = sr.ReadToEnd();
            sr.Close();
            resStrean.Close();
            // Abort runs only after the body has been read to the end, so here it only releases
            // the request.
            oRequest.Abort();
            oResponse.Close();
            return str;
        }

        /// <summary>
        /// 统一http访问接口
        /// </summary>
        /// <param name="url">url地址</param>
        /// <param name="method">访问方式</param>
        /// <param name="data">发送参数</param>
        /// <returns>响应流对象</returns>
        public static Stream getStream(string url, string method, string data)
        {
            // Sets up the request exactly as getHtml does, but hands back the raw response stream
            // for binary content. The caller owns that stream and must close it, because the
            // response is not closed here.
            Uri oUrl = new Uri(url);
            HttpWebRequest oRequest =
                (HttpWebRequest)WebRequest.Create(oUrl);
            oRequest.UserAgent = userAgent;
            oRequest.Accept = accept;
            oRequest.ContentType = contentType;
            oRequest.Method = method;
            oRequest.Referer = refer;
            oRequest.CookieContainer = cookies;
            oRequest.Credentials = CredentialCache.DefaultCredentials;
            oRequest.KeepAlive = false;
            oRequest.ProtocolVersion = HttpVersion.Version11;
            oRequest.MaximumAutomaticRedirections = 4;
            oRequest.MaximumResponseHeadersLength = 4;
            ServicePointManager.DefaultConnectionLimit = 100;
            ServicePointManager.CheckCertificateRevocationList = true;
            byte[] myDataBuffer;
            Stream myStream;
            if (method.Equals("POST"))
            {
                myDataBuffer = System.Text.Encoding.Default.GetBytes(data);
                myStream = oRequest.GetRequestStream();
                myStream.Write(myDataBuffer, 0, myDataBuffer.Length);
                myStream.Close();
            }
            HttpWebResponse oResponse = (HttpWebResponse)oRequest.GetResponse();
           
            cookies.Add(oResponse.Cookies);
            // The cookies were already copied before returning, so they are saved even if the
            // caller reads the stream much later.
            return oResponse.GetResponseStream();
        }

        /// <summary>
        /// 统一http访问接口
        /// </summary>
        /// <param name="url">url地址</param>
        /// <param name="method">访问方式</param>
        /// <returns>响应流对象</returns>
        public static Stream getStream(string url, string method)
        {
            // This overload sets only the headers, method, referer and cookies. Credentials,
            // keep-alive, redirect and header-size limits keep their framework defaults, and no
            // body is written even for POST.
            Uri oUrl = new Uri(url);
            HttpWebRequest oRequest =
                (HttpWebRequest)WebRequest.Create(oUrl);
            oRequest.UserAgent = userAgent;
            oRequest.Accept = accept;
            oRequest.ContentType = contentType;
            oRequest.Method = method;
            oRequest.Referer = refer;
            oRequest.CookieContainer = cookies;
            HttpWebResponse oResponse = (HttpWebResponse)oRequest.GetResponse();
            // Copies the response cookies one at a time into the shared container, with the same
            // effect as the Add call in the other overloads.
            foreach (Cookie cookie in oResponse.Cookies)
            {
                cookies.Add(cookie);
            }
            return oResponse.GetResponseStream();
        }

        /// <summary>
        /// 通过开始和结束字符串得到相应的原始字符串
        /// </summary>
        /// <param name="allStr">字符串</param>
        /// <param name="startStr">开始字符串</param>
        /// <param name="endStr">结束字符串</param>
        /// <returns>原始字符串</returns>
        public static string SubStrByStartStrAndEndStr(string allStr, string startStr, string endStr)
        {
            // Returns "" rather than null when allStr is null or empty, is shorter than the two
            // markers together, or lacks either marker. A null startStr or endStr throws on
            // .Length.
            string str = "";
            if (!String.IsNullOrEmpty(allStr) && allStr.Length >= (startStr.Length + endStr.Length))
            {
                // IndexOf with a string argument compares by the current culture, and only the
                // first startStr and the first endStr after it are used.
                int fPos = allStr.IndexOf(startStr);
                if (fPos == -1) return "";
                fPos += startStr.Length;
                int ePos = allStr.IndexOf(endStr, fPos);
                if (ePos == -1) return "";
                // Example: allStr "a[xy]b", start "[", end "]": fPos 1 becomes 2, ePos is 4, so
                // Substring(2, 2) gives "xy".
                str = allStr.Substring(fPos, ePos - fPos);
            }
            return str;
        }

        /// <summary>
        /// 通过开始字符串得到相应的原始字符串
        /// </summary>
        /// <param name="allStr">字符串</param>
        /// <param name="startStr">开始字符串</param>
        /// <returns>原始字符串</returns>
        public static string SubStrByStartStrAndEndStr(string allStr, string startStr)
        {
            // Returns everything after the first startStr. For example, "key=val" cut by "key="
            // gives "val", and "" comes back when startStr ends the string.
            string str = "";
            if (!String.IsNullOrEmpty(allStr) && allStr.Length >= (startStr.Length))
            {
                int fPos = allStr.IndexOf(startStr);
                if (fPos == -1) return "";
                fPos += startStr.Length;
                str = allStr.Substring(fPos, allStr.Length - fPos);
            }
            return str;
        }

        /// <summary>
        /// 通过开始字符串得到相应的原始字符串
        /// </summary>
        /// <param name="allStr">字符串</param>
        /// <param name="startStr">开始字符串</param>
        /// <param name="IsTrue">截掉最前端的字符串</param>
        /// <returns>原始字符串</returns>
        public static string SubStrByStartStrAndEndStr(string allStr, string startStr, bool IsTrue)
        {
            string str = "";
            if (!String.IsNullOrEmpty(allStr) && allStr.Length >= (startStr.Length))
            {
                int fPos = allStr.IndexOf(startStr);
                if (fPos == -1) return "";
                fPos += startStr.Length;
                str = allStr.Substring(fPos, allStr.Length - fPos);
                if (IsTrue)
                {
                    // Drops one character from each end, so "\"abc\"" gives "abc". The remainder
                    // must be at least 2 characters long, or Substring throws
                    // ArgumentOutOfRangeException.
                    str = str.Substring(1, str.Length - 2);
                }
            }
            return str;
        }

        /// <summary>
        /// 通过开始和结束字符串得到相应的原始字符串
        /// </summary>
        /// <param name="allStr">字符串</param>
        /// <param name="startStr">开始字符串</param>
        /// <param name="endStr">结束字符串</param>
        /// <param name="IsTrue">截掉最前端和最尾端的字符串</param>
        /// <returns>原始字符串</returns>
        public static string SubStrByStartStrAndEndStr(string allStr, string startStr, string endStr, bool IsTrue)
        {
            string str = "";
            if (!String.IsNullOrEmpty(allStr) && allStr.Length >= (startStr.Length + endStr.Length))
            {
                int fPos = allStr.IndexOf(startStr);
                if (fPos == -1) return "";
                fPos += startStr.Length;
                int ePos = allStr.IndexOf(endStr, fPos);
                if (ePos == -1) return "";
                str = allStr.Substring(fPos, ePos - fPos);
                if (IsTrue)
                {
                    // Same trimming as the single-marker overload, here applied to the text
                    // between the markers. It throws when that text is shorter than 2 characters.
                    str = str.Substring(1, str.Length - 2);
                }
            }
            return str;
        }

        /// <summary>
        /// 通过开始和结束字符串得到相应的原始字符串
        /// </summary>
        /// <param name="allStr">字符串</param>
        /// <param name="startStr">开始字符串</param>
        /// <param name="endStr">结束字符串</param>
        /// <param name="IsHead">指示是否截断开始字符串</param>
        /// <param name="IsFoot">指示是否截断结束字符串</param>
        /// <returns>原始字符串</returns>
        public static string SubStrByStartStrAndEndStr(string allStr, string startStr, string endStr, bool IsHead, bool IsFoot)
        {
            // IsHead keeps startStr in the result and IsFoot keeps endStr. With both false this
            // matches the three-argument overload.
            string str = "";
            if (!String.IsNullOrEmpty(allStr) && allStr.Length >= (startStr.Length + endStr.Length))
            {
                int fPos = allStr.IndexOf(startStr);
                if (fPos == -1) return "";
                // endStr is searched for after startStr either way. With both flags, "<b>hi</b>"
                // cut by "<b>" and "</b>" is returned whole.
                if (!IsHead) fPos += startStr.Length;
                int ePos = allStr.IndexOf(endStr, IsHead ? fPos + startStr.Length : fPos);
                if (ePos == -1) return "";
                // Moving ePos past endStr includes it. For example, "<b>hi</b>" with only IsFoot
                // gives "hi</b>".
                if (IsFoot) ePos += endStr.Length;
                str = allStr.Substring(fPos, ePos - fPos);
            }
            return str;
        }

        /// <summary>
        /// 将字符串进行%转义
        /// </summary>
        /// <param name="str">要转换的字符串</param>
        /// <returns>转化完的字符串</returns>
        public static string UrlEncode(string str)
        {
            // Every UTF-8 byte is escaped, ASCII letters and digits included, with lowercase hex:
            // "A" becomes "%41", and "你" becomes its three bytes "%e4%bd%a0". A null str throws.
            StringBuilder sb = new StringBuilder();
            byte[] byStr = System.Text.Encoding.UTF8.GetBytes(str);
            for (int i = 0; i < byStr.Length; i++)
            {
                sb.Append(@"%" + byStr[i].ToString("x2"));
            }
            return (sb.ToString());
        }

        /// <summary>
        /// 将QQ转化为相应的值
        /// </summary>
        /// <param name="number">QQ</param>
        /// <returns>对应的真实qq</returns>
        public static string QQConvert(string number)
        {

            // number and vfwebqq are appended without encoding. vfwebqq must already hold the
            // session token, since it starts out empty.
            string url = "http://s.web2.qq.com/api/get_friend_uin2?tuin=" + number
                + "&type=1&vfwebqq=" + vfwebqq + "&t=0.1";
            string str = getHtml(url, "GET", null);
            // A position of 0 counts as failure, just like -1, and any other retcode leaves "" as
            // the result. On success, the value is the text after account": up to the next "}", so
            // it comes out clean only when it is the last field of its object.
            int pos = str.IndexOf("\"retcode\":0");
            string qq = "";
            if (pos > 0)
            {
                qq = SubStrByStartStrAndEndStr(str, "account\":", "}");
            }
            return qq;
        }

        /// <summary>
        /// unicode到中文
        /// </summary>
        /// <param name="unicodeString">带有\u表示的unicode</param>
        /// <returns>转化后的字符串</returns>
        public static string ConvertToGB(string unicodeString)
        {
            string[] strText = unicodeString.Split(new string[] { @"\u" }, StringSplitOptions.None);
            string _resultText = string.Empty;
            for (int i = 0; i < strText.Length; i++)
            {
                if (strText[i].Trim() == "")
                {
                    _resultText += (i == 0) ? strText[i] : @"\u" + strText[i];
                    continue;
                }

                if (strText[i].Length < 2 || strText.Length <= 1)
                {
                    _resultText += (i == 0) ? strText[i] : @"\u" + strText[i];
                    continue;
                }

                // Tries the longest hex prefix first, 4 digits down to 2, and appends the rest of
                // the piece as plain text, so "0041bc" gives "A" plus "bc". If no prefix of 2 to 4
                // digits parses, the piece is kept as it is, "\u" included.
                int K = (strText[i].Length > 4 ? 4 : strText[i].Length);
                while (K >= 2)
                {
                    try
                    {
                        // Convert.ToInt32 throws FormatException on non-hex text, and the catch
                        // turns that into a shorter K. Two to four hex digits never exceed 0xFFFF,
                        // so ToChar itself always fits.
                        _resultText = _resultText +
                        Convert.ToChar(Convert.ToInt32(strText[i].Substring(0, K), 16))
                        + strText[i].Substring(K);
                    }
                    catch
                    {
                        K--;
                        continue;
                    }
                    break;
                }
                // K drops below 2 only when every prefix length failed to parse.
                if (K < 2) _resultText += @"\u" + strText[i];
            }
            return _resultText;
        }

        /// <summary>
        /// 中文到unicode
        /// </summary>
        /// <param name="strGB">中文字符串</param>
        /// <returns>转化后的字符串</returns>
        public static string ConvertToUnicode(string strGB)
        {
            char[] charGB = strGB.ToCharArray();
            String unicode = string.Empty;
            foreach (char one in charGB)
            {
                unicode += @"\u" + ((int)one).ToString("x4");
            }
            return unicode;
        }

        /// <summary>
        /// 转换Unicode字符串为中文字符串，可处理混合字符串，如"123你好"
        /// </summary>
        /// <param name="unicodeString">Unicode字符串</param>
        /// <returns>中文字符串</returns>
        public static string ConvertUnicodeStringToChinese(string unicodeString)
        {
            // Null and empty input both yield "", never null.
            if (String.IsNullOrEmpty(unicodeString))
                return string.Empty;

            string resultString = unicodeString;
            //新建一个正则实例
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"(?i)\\u([0-9a-f]{4})");
            //查找匹配项
            System.Text.RegularExpressions.MatchCollection mactches = regex.Matches(unicodeString);

            foreach (System.Text.RegularExpressions.Match match in mactches)
            {
                // The matches come from the original string, and Replace swaps every copy of an
                // escape at once, so a repeated escape is fully replaced on its first match.
                resultString = resultString.Replace(match.Value, ConverUnicodeStringToChar(match.Value).ToString());
            }
            return resultString;
        }

        /// <summary>
        /// Unicode字符串转为正常字符串
        /// </summary>
        /// <param name="str">形如\u6211的字符串</param>
        /// <returns></returns>
        private static char ConverUnicodeStringToChar(string str)
        {
            return (char)int.Parse(str.Remove(0, 2), System.Globalization.NumberStyles.HexNumber);
        }
    }
}
