/*
 * Publishes the rows of a DataTable as WordPress posts by driving the site's own login and editor
 * forms over HTTP. PublishData hands the table to PublishWordPress, which reads the account from
 * an XML file and logs in through the socket-level MyWebRequest. It then builds a cookie string
 * from the login response's cookie header lines and calls PublishArticle once per row.
 * PublishArticle makes three GetHtml calls: a GET of the new-post page to scrape the post ID and
 * nonces, an autosave POST, and the final post.php form POST. GetHtml stores each response's
 * cookies in the shared _cc field, and PublishArticle reads that field after its first call, so
 * that call must come first.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Data;
using SoukeyPlugins;
using System.Reflection;
using System.Net;
using System.IO;
using System.Web;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.IO.Compression;

namespace WordpressPublishPlugin
{
    /// <summary>
    /// 模块实现接口IPlugins
    /// </summary>
    public class RunPlugin : IPlugins
    {
        /// <summary>
        /// Replaced by GetHtml only when a response carries at least one cookie, so it holds the
        /// most recent non-empty set. It stays null until some response has set cookies.
        /// </summary>
        private System.Net.CookieCollection _cc;
        //插件类构造函数
        public RunPlugin()
        {
        }
        ~RunPlugin()
        {
        }
        /// <summary>
        /// WordPress发布插件实现功能方法
        /// </summary>
        /// <param name="d">文章数据集</param>
        public void PublishData(DataTable d)
        {
            // The whole publish run (login, then one post per row) happens synchronously inside
            // this call.
            PublishWordPress(d);            
        }
        public string GetCookie(string str)
        {
            // Returns an empty string for any input; the cookies this plugin needs come from the
            // login inside PublishWordPress.
            return "";
        }
        /// <summary>
        /// 接口IPlugins中的TransData方法，该方法作用在通用采集模块中
        /// </summary>
        public DataTable TransData(DataTable d)
        {
            // No transformation is offered, so callers get null rather than a table.
            return null;
        }
        /// <summary>
        /// 接口IPlugins中的Config方法，打开模块的配置窗口
        /// </summary>
        public void Config()
        {
            // The dialog is modal, so the next line only runs after the user closes it.
            frmConfig f = new frmConfig();
            f.ShowDialog();
            // A form shown with ShowDialog is not disposed when it closes, so it is released here.
            f.Dispose();
        }
        /// <summary>
        /// 发布文章到WordPress，该方法从文章数据集中取出一条文章发布，循环完成指定的多条文章
        /// </summary>
        /// <param name="d">文章数据集</param>
        private void PublishWordPress(DataTable d)
        {
            // The path is relative, so it resolves against the process's current working
            // directory.
            cXmlIO x = new cXmlIO("plugins\\wordpress\\account.xml");
            string userName = x.GetNodeValue("Config/user");
            string password = x.GetNodeValue("Config/password");
            string webUrl = x.GetNodeValue("Config/webAddress");
            x = null;

            //登录WordPress网站
            string loginUrl = webUrl + "/wp-login.php";
            string postContent = "log=" + HttpUtility.UrlEncode(userName, Encoding.UTF8) + "&pwd=" + HttpUtility.UrlEncode(password, Encoding.UTF8) + "&wp-submit=%E7%99%BB%E5%BD%95&redirect_to=http%3A%2F%2F" + webUrl.Substring(7, webUrl.Length - 7) + "%2Fwp-admin%2F&testcookie=1";
            MyWebRequest request = null;

            // With a null previous request, Create always returns a fresh MyWebRequest.
            request = MyWebRequest.Create(new Uri(loginUrl), request, true);
            request.Method = "POST";
            request.Header = "User-Agent: Mozilla/5.0 (Windows NT 6.1; rv:20.0) Gecko/20100101 Firefox/20.0\r\n";
            request.Header += "Content-Type:application/x-www-form-urlencoded\r\n";
            request.Header += "Accept-Language:zh-cn\r\n";
            request.Header += "Accept-Encoding:gzip,deflate\r\n";
            request.Header += "Connection: Keep-Alive\r\n";
            // Length counts characters, which equals the byte count only while the body is ASCII.
            // The blank line ending the header block comes next, so the body can follow inside
            // Header.
            request.Header += "Content-length: " + postContent.Length + "\r\n\r\n";
            // The form body is kept in the same Header string, so the whole request text is held
            // in one field.
            request.Header += postContent + "\r\n";

            // Only the response header is read here; the login page body is never consumed.
            MyWebResponse response = request.GetResponse();
            string strCookie = "";
            // Splitting on '\r' leaves a leading '\n' on every line after the first. That is why
            // "cookie" is found at an index above 0 on a "Set-Cookie" line.
            string[] strhead = response.Header.Split('\r');

            for (int i = 0; i < strhead.Length; i++)
            {
                // Any header line containing "cookie" past its first character matches,
                // case-insensitively.
                if (strhead[i].IndexOf("cookie", StringComparison.CurrentCultureIgnoreCase) > 0)
                {
                    // The text taken runs from just after the first ':' through the first ';',
                    // inclusive. For "\nSet-Cookie: a=1; path=/" this takes " a=1;". A matching
                    // line without a ';' makes the length negative and Substring throws.
                    strCookie = strCookie + strhead[i].Substring(strhead[i].IndexOf(":") + 1, strhead[i].IndexOf(";") - strhead[i].IndexOf(":"));
                }
            }

            // Removing the last ';' keeps GetHtml's Split(';') from producing an empty entry with
            // no '='.
            if (strCookie.EndsWith(";"))
            {
                strCookie = strCookie.Substring(0, strCookie.Length - 1);
            }

            // The login connection is no longer needed; later requests go through GetHtml.
            response.Close();
            request = null;

            // Each row is published independently, and any exception for a row is swallowed so the
            // next row is still tried.
            for (int i = 0; i < d.Rows.Count; i++)
            {//将数据发布到网站
                try
                {
                    string title = "";
                    // Reading a column that is missing throws, and each field then falls back to
                    // its default, so partial tables still publish.
                    try
                    {
                        title = d.Rows[i]["标题"].ToString();
                    }
                    catch { title = ""; }

                    string content = "";
                    try
                    {
                        content = d.Rows[i]["正文"].ToString();
                    }
                    catch { content = ""; }

                    string pDate = "";
                    try
                    {
                        pDate = d.Rows[i]["发布时间"].ToString();
                        // A blank or missing time becomes the current time as text, which
                        // PublishArticle later parses back with DateTime.Parse in the same
                        // culture.
                        if (pDate == "") pDate = DateTime.Now.ToString();
                    }
                    catch { pDate = DateTime.Now.ToString(); }

                    string category = "";
                    try
                    {
                        category = d.Rows[i]["分类"].ToString();
                    }
                    catch { category = ""; }

                    string tag = "";
                    try
                    {
                        tag = d.Rows[i]["标签"].ToString();
                    }
                    catch { tag = ""; }

                    // strCookie is passed by value, so each article starts from the login cookies;
                    // the cookies PublishArticle appends do not carry over to the next row.
                    PublishArticle(webUrl, strCookie, title, content, pDate, category, tag);
                }
                catch
                {

                }
            }
        }
        /// <summary>
        /// 通过模拟登录，将文章数据发布到WordPress网站
        /// </summary>
        /// <param name="webUrl">网站Url</param>
        /// <param name="strCookie">从登录网站后获得的cookie</param>
        /// <param name="title">文章标题</param>
        /// <param name="content">文章内容</param>
        /// <param name="pDate">发布时间</param>
        /// <param name="category">文章分类</param>
        /// <param name="tag">文章tag</param>
        private void PublishArticle(string webUrl, string strCookie, string title, string content, string pDate, string category, string tag)
        {
            string strResult = string.Empty;

            // Opening the new-post page makes the server issue a fresh post ID and the nonces that
            // the two POSTs below must echo back.
            string url = webUrl + "/wp-admin/post-new.php";
            //获得修改记录等相关信息
            strResult = GetHtml(url, ref strCookie, "");

            Regex regex = null;

            // Lookbehind and lookahead keep only the value in Match.Value. Any field the page
            // lacks yields "", which is then sent as an empty value. GetHtml has already removed
            // line breaks, so each attribute run is on one line.
            regex = new Regex("(?<=id='post_ID' name='post_ID' value=')\\d*(?=')");
            string post_ID = regex.Match(strResult).Value;

            // These patterns expect double-quoted attributes in exactly this order, while post_ID
            // above expects single quotes.
            regex = new Regex("(?<=name=\"autosavenonce\" value=\").+?(?=\")");
            string autosavenonce = regex.Match(strResult).Value;

            regex = new Regex("(?<=name=\"_wpnonce\" value=\").+?(?=\")");
            string _wpnonce = regex.Match(strResult).Value;

            regex = new Regex("(?<=name=\"samplepermalinknonce\" value=\").+?(?=\")");
            string samplepermalinknonce = regex.Match(strResult).Value;

            regex = new Regex("(?<=name=\"_ajax_nonce-add-category\" value=\").+?(?=\")");
            string _ajax_nonce_add_category = regex.Match(strResult).Value;

            regex = new Regex("(?<=name=\"meta-box-order-nonce\" value=\").+?(?=\")");
            string meta_box_order_nonce = regex.Match(strResult).Value;

            regex = new Regex("(?<=name=\"closedpostboxesnonce\" value=\").+?(?=\")");
            string closedpostboxesnonce = regex.Match(strResult).Value;

            regex = new Regex("(?<=name=\"_ajax_nonce-add-meta\" value=\").+?(?=\")");
            string _ajax_nonce_add_meta = regex.Match(strResult).Value;

            // _cc holds the cookies from the latest GetHtml response that set any. For example, "
            // a=1; b=2" plus one cookie c=3 becomes " a=1; b=2;c=3".
            for (int i = 0; i < _cc.Count; i++)
            {//获得模拟登录之后的cookie修改记录的cookie
                strCookie = strCookie + ";" + _cc[i].Name + "=" + _cc[i].Value;
            }

            // Entries are joined with '\r' because GetHtml splits the header on that character,
            // and each entry must contain ':'. The final entry's value keeps its trailing ';'.
            string header = "User-Agent: Mozilla/5.0 (Windows NT 6.1; rv:20.0) Gecko/20100101 Firefox/20.0\r" + "Accept-Language: zh-cn,zh;q=0.8,en-us;q=0.5,en;q=0.3\r" + "Accept-Encoding: gzip, deflate\r" + "Content-Type: application/x-www-form-urlencoded; charset=UTF-8\r" + "X-Requested-With: XMLHttpRequest\r" + "Cache-Control: no-cache" + ";";
            url = webUrl + "/wp-admin/admin-ajax.php";
            // GetHtml treats the text between <POST> and </POST> as the request body and the part
            // before <POST> as the URL. This autosave sends only the title, with empty content.
            url = url + "<POST>action=autosave&post_ID=" + post_ID + "&autosavenonce=" + autosavenonce + "&post_type=post&autosave=1&post_title=" + HttpUtility.UrlEncode(title, Encoding.UTF8) + "&content=&catslist=&comment_status=open&ping_status=open&excerpt=&post_author=1&user_ID=1&auto_draft=1" + "</POST>";
            strResult = GetHtml(url, ref strCookie, header);

            // A time string that DateTime.Parse cannot read throws here, after the autosave was
            // sent. PublishWordPress's per-row catch then skips the rest of that article.
            if (pDate == "") pDate = DateTime.Now.ToString();
            DateTime pubdate = DateTime.Parse(pDate);

            url = webUrl + "/wp-admin/post.php";
            // The aa/mm/jj/hh/mn/ss fields carry the requested time, while the hidden_ and cur_
            // fields always carry the current time. A post_category value of 0 is already included
            // at the end of this string.
            url = url + "<POST>_wpnonce=" + _wpnonce + "&_wp_http_referer=%2Fwp-admin%2Fpost-new.php&user_ID=1&action=editpost&originalaction=editpost&post_author=1&post_type=post " + "&original_post_status=auto-draft&referredby=" + "http%3A%2F%2F" + webUrl.Substring(7, webUrl.Length - 7) + "%2Fwp-admin%2Fedit.php" + "&_wp_original_http_referer=" + "http%3A%2F%2F" + webUrl.Substring(7, webUrl.Length - 7) + "%2Fwp-admin%2Fedit.php" + "&auto_draft=0&post_ID=" + post_ID + "&autosavenonce=" + autosavenonce +
                       "&meta-box-order-nonce=" + meta_box_order_nonce + "&closedpostboxesnonce=" + closedpostboxesnonce + "&post_title=" + HttpUtility.UrlEncode(title, Encoding.UTF8) + "&samplepermalinknonce=" + samplepermalinknonce + "&content=" + HttpUtility.UrlEncode(content, Encoding.UTF8) + "&wp-preview=&hidden_post_status=draft&post_status=draft&hidden_post_password=&hidden_post_visibility=public&visibility=public&post_password=&aa=" + pubdate.Year.ToString() + "&mm=" + pubdate.Month.ToString() + "&jj=" + pubdate.Day.ToString() + "&hh=" + pubdate.Hour.ToString() + "&mn=" + pubdate.Minute.ToString() + "&ss=" + pubdate.Second.ToString() + "&hidden_mm=" + DateTime.Now.Month.ToString() + "&cur_mm=" + DateTime.Now.Month.ToString() + "&hidden_jj=" + DateTime.Now.Day.ToString() + "&cur_jj=" + DateTime.Now.Day.ToString() + "&hidden_aa=" + DateTime.Now.Year.ToString() + "&cur_aa=" + DateTime.Now.Year.ToString() + "&hidden_hh=" + DateTime.Now.Hour.ToString() + "&cur_hh=" + DateTime.Now.Hour.ToString() + "&hidden_mn=" + DateTime.Now.Minute.ToString() + "&cur_mn=" + DateTime.Now.Minute.ToString() + "&original_publish=%E5%8F%91%E5%B8%83&publish=%E5%8F%91%E5%B8%83&post_format=0&post_category%5B%5D=0";
            // Category values are appended without URL encoding, so they must already be URL-safe.
            // For example, "3,7" adds post_category%5B%5D=3 and post_category%5B%5D=7.
            if (category != "")
            {
                string[] ca = category.Split(',');
                for (int i = 0; i < ca.Length; i++)
                {
                    url = url + "&post_category%5B%5D=" + ca[i];
                }
            }
            else
            {
                // With no categories, a second post_category value of 0 is added after the one
                // already in the base string.
                url = url + "&post_category%5B%5D=0";
            }

            // The tag text is UTF-8 URL-encoded; the nonces scraped earlier are inserted as they
            // appear in the page.
            url = url + "&newcategory=%E6%96%B0%E5%88%86%E7%B1%BB%E7%9B%AE%E5%BD%95%E5%90%8D&newcategory_parent=-1&_ajax_nonce-add-category=" + _ajax_nonce_add_category + "&tax_input%5Bpost_tag%5D=" + HttpUtility.UrlEncode(tag, Encoding.UTF8) + "&newtag%5Bpost_tag%5D=&excerpt=&trackback_url=&metakeyinput=&metavalue=&_ajax_nonce-add-meta=" + _ajax_nonce_add_meta + "&advanced_view=1&comment_status=open&ping_status=open&post_name=&post_author_override=1" + "</POST>";
            // The returned HTML is not inspected, so a rejected post gives no signal here unless
            // GetHtml throws.
            strResult = GetHtml(url, ref strCookie, header);
        }
        /// <summary>
        /// 通过反射修复CookieContainer中以"."开头的域名
        /// </summary>
        private void BugFix_CookieDomain(System.Net.CookieContainer cookieContainer)
        {
            // Reads CookieContainer's non-public domain table by reflection. This depends on the
            // framework's private field name and on that field being a Hashtable.
            Hashtable table = (Hashtable)typeof(System.Net.CookieContainer).InvokeMember("m_domainTable", BindingFlags.NonPublic | BindingFlags.GetField | BindingFlags.Instance, null, cookieContainer, new object[] { });
            // The keys are copied first because adding entries to a Hashtable while enumerating
            // its Keys would throw.
            ArrayList keys = new ArrayList(table.Keys);
            foreach (string key in keys)
            {
                // Each key starting with '.' is also stored without the dot, so ".example.com"
                // entries become reachable under "example.com" as well.
                if (key[0] == '.')
                {
                    string newKey = key.Remove(0, 1);
                    table[newKey] = table[key];
                }
            }
        }
        /// <summary>
        /// 获取WordPress发布后返回的Html
        /// </summary>
        /// <param name="url">request时的Url</param>
        /// <param name="cookie">request时带上的cookie</param>
        /// <param name="header">request时的头信息</param>
        public string GetHtml(string url, ref string cookie, string header)
        {
            Encoding encoding;
            string strPostData = "";
            System.Net.CookieContainer cc = new System.Net.CookieContainer();
            //网址不符合URL方式时
            try
            {
                // The check runs on the full string, including any <POST>…</POST> part; a string
                // Uri rejects gives an empty result instead of an exception.
                Uri newUri = new Uri(url);
            }
            catch (Exception)
            {
                return "";
            }
            HttpWebRequest request;

            //”POST“请求方式时
            if (Regex.IsMatch(url, "<POST>[\\S\\s]*</POST>", RegexOptions.IgnoreCase))
            {
                // Only the address before "<POST>" becomes the request URI; the body is extracted
                // further down.
                request = (HttpWebRequest)WebRequest.Create(url.Substring(0, url.IndexOf("<POST>")));
            }
            else
            {
                request = (HttpWebRequest)WebRequest.Create(url);
            }

            //填充波request头
            if (header != "")
            {
                // The header text is split on '\r', and every entry must contain ':', otherwise
                // Substring gets length -1 and throws. Values keep the space after the colon.
                string[] headArr = header.Split('\r');
                for (int i = 0; i < headArr.Length; i++)
                {
                    // Headers that HttpWebRequest exposes as properties are set through them,
                    // because adding those names to Headers directly throws. Host is skipped
                    // because the request derives it from the URI.
                    switch (headArr[i].Substring(0, headArr[i].IndexOf(":")))
                    {
                        case "Host":
                            continue;
                        case "Accept":
                            request.Accept = headArr[i].Substring(headArr[i].IndexOf(":") + 1, headArr[i].Length - headArr[i].IndexOf(":") - 1);
                            continue;
                        case "User-Agent":
                            request.UserAgent = headArr[i].Substring(headArr[i].IndexOf(":") + 1, headArr[i].Length - headArr[i].IndexOf(":") - 1);
                            continue;
                        case "Connection":
                            // Any Connection entry turns keep-alive on, whatever its value.
                            request.KeepAlive = true;
                            continue;
                        case "Content-Type":
                            request.ContentType = headArr[i].Substring(headArr[i].IndexOf(":") + 1, headArr[i].Length - headArr[i].IndexOf(":") - 1);
                            continue;
                        case "Referer":
                            request.Referer = headArr[i].Substring(headArr[i].IndexOf(":") + 1, headArr[i].Length - headArr[i].IndexOf(":") - 1);
                            continue;
                        default:
                            // Any other name, such as Accept-Language or X-Requested-With, goes
                            // into the general header collection.
                            request.Headers.Add(headArr[i].Substring(0, headArr[i].IndexOf(":")),headArr[i].Substring(headArr[i].IndexOf(":") + 1, headArr[i].Length - headArr[i].IndexOf(":") - 1));
                            continue;
                    }
                }
            }
            else
            {
                // With no header text, a default browser-like set is used, including gzip/deflate,
                // which the decoding code below handles by hand.
                request.UserAgent = "Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 5.0; .NET CLR 1.1.4322; .NET CLR 2.0.50215;)";
                request.Headers.Add("Accept-Language", "zh-cn,en-us;");
                request.KeepAlive = true;
                request.Headers.Add("Accept-Encoding", "gzip, deflate");

            }

            //通过上次请求返回的cookie模拟登录
            if (cookie != "")
            {
                // The cookie string is rebuilt into Cookie objects with path "/" for the request's
                // host; a leading space on an entry is removed by Trim.
                System.Net.CookieCollection cookies = new System.Net.CookieCollection();
                string[] cookstr = cookie.Split(';');
                foreach (string str in cookstr)
                {
                    string cookieStr = str.Trim();
                    // Every entry must contain '=': an entry such as an empty one after a trailing
                    // ';' makes Substring throw.
                    string cookieName = cookieStr.Substring(0, cookieStr.IndexOf("="));
                    string cookieValue = cookieStr.Substring(cookieStr.IndexOf("=") + 1, cookieStr.Length - cookieStr.IndexOf("=") - 1);
                    // Commas in a value are escaped as %2c; a comma at index 0 is left as it is.
                    // Values cannot contain ';' here because the string was already split on it.
                    if (cookieValue.IndexOf(",") > 0 || cookieValue.IndexOf(";") > 0)
                    {
                        cookieValue = cookieValue.Replace(",", "%2c");
                        cookieValue = cookieValue.Replace(";", "%3b");
                    }
                    cookies.Add(new System.Net.Cookie(cookieName, cookieValue, "/"));
                }
                // Cookies with no domain take the host of this URI, so they are only sent to that
                // host.
                cc.Add(new Uri(url), cookies);
                request.CookieContainer = cc;
            }
            else
            {
                request.CookieContainer = cc;
            }

            //获取POST的数据
            if (Regex.IsMatch(url, "(?<=<POST>)[\\S\\s]*(?=</POST>)", RegexOptions.IgnoreCase))
            {
                // Group 0 is the text between the markers, because the markers are matched by
                // lookarounds.
                Match m = Regex.Match(url, "(?<=<POST>)[\\S\\s]*(?=</POST>)", RegexOptions.IgnoreCase);
                strPostData = m.Groups[0].Value;

                // ASCII encoding would replace non-ASCII characters, so every value placed in the
                // body must already be URL-encoded or ASCII.
                byte[] postdatabytes = Encoding.ASCII.GetBytes(strPostData);
                // This overrides any Content-Type taken from the header text above.
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = postdatabytes.Length;
                //指定请求方式为"POST"
                request.Method = "POST";
                // Writing the body here sends the request, before Timeout is assigned below.
                Stream sw = request.GetRequestStream();

                sw.Write(postdatabytes, 0, postdatabytes.Length);
                sw.Close();


            }
            else//请求方式为“GET”
            {
                request.Method = "GET";
            }

            // 30000 ms (30 s) applies to the GetResponse call that follows.
            request.Timeout = 30000;
            HttpWebResponse response;
            Stream stream;
            string html = "";
            // Error status codes make GetResponse throw a WebException, which propagates to the
            // caller.
            response = (HttpWebResponse)request.GetResponse();
            try
            {
                stream = response.GetResponseStream();

                html = "";

                // An empty cookie set leaves _cc as it was, so earlier session cookies are not
                // lost.
                if (response.Cookies.Count > 0)
                {
                    _cc = response.Cookies;
                }

               //根据相应头信息设置解码方式
                bool blIsRead = false;

                try
                {
                    // An empty charset, or ISO-8859-1, is treated as unknown, and the body is
                    // rescanned for a charset declaration.
                    String strCharSet = response.CharacterSet;
                    //指定采集网页的编码方式           
                    encoding = strCharSet == "" ? Encoding.UTF8 : Encoding.GetEncoding(strCharSet);//charset=iso-8859-1的时候
                    if (strCharSet.ToLower() == "iso-8859-1" || strCharSet == "")
                    {
                        encoding = Encoding.UTF8;
                        blIsRead = true;//GetEncoding判断的字符集问题，重新读取页面head部分
                    }
                }
                catch
                {
                    // An unknown charset name, or none at all (no Content-Type), makes GetEncoding
                    // throw. The system ANSI code page is used instead.
                    encoding = Encoding.Default;
                }
                // Decompression is done by hand because the request sends Accept-Encoding but does
                // not enable automatic decompression.
                if (response.ContentEncoding == "gzip")
                {//解压gzip 
                    // To rescan, the whole decompressed body is buffered so it can be read twice:
                    // once to find the charset and once to decode.
                    if (blIsRead)
                    {
                        GZipStream gzip = new GZipStream(stream, CompressionMode.Decompress);
                        byte[] byBuff = new byte[1024];
                        MemoryStream ms = new MemoryStream();
                        int r = gzip.Read(byBuff, 0, byBuff.Length);
                        while (r > 0)
                        {
                            ms.Write(byBuff, 0, r);
                            r = gzip.Read(byBuff, 0, byBuff.Length);
                        }
                        gzip.Close();
                        // Decoding as ASCII is enough to find the charset= text, which is itself
                        // ASCII.
                        string strchar = Encoding.ASCII.GetString(ms.ToArray());
                        //读取关键字确定页面编码方式
                        Match m1 = Regex.Match(strchar, "(?<=charset=)([^<]+?)(?=[\"|\']+?)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                        // The pattern takes the shortest run after "charset=" that is followed by
                        // a quote. For `<meta charset="utf-8">` it matches `"utf-8`, and the quote
                        // is removed next. For `content="text/html; charset=gb2312"` it matches
                        // `gb2312`.
                        string theEncoding = m1.ToString();
                        theEncoding = Regex.Replace(theEncoding, "[\"|\']", "");
                        if (theEncoding != "")
                        {
                            // An unrecognised charset name throws here; only the finally below
                            // runs before it propagates.
                            encoding = Encoding.GetEncoding(theEncoding);//根据关键字指定编码方式
                        }
                        else
                        {
                            encoding = Encoding.Default;
                        }

                        //重新格式化
                        ms.Seek(0, SeekOrigin.Begin);
                        // The buffer was rewound just before, so the reader decodes the body from
                        // its start.
                        StreamReader reader = new StreamReader(ms, encoding);
                        html = reader.ReadToEnd();
                        ms.Close();
                        ms.Dispose();
                        reader.Close();
                        reader.Dispose();
                    }
                    else
                    {
                        // When the header's charset is trusted, the gzip stream is decoded
                        // directly without buffering.
                        GZipStream gzip = new GZipStream(stream, CompressionMode.Decompress);
                        StreamReader reader = new StreamReader(gzip, encoding);
                        html = reader.ReadToEnd();
                        reader.Close();
                        reader.Dispose();
                        gzip.Close();
                    }
                }
                else if (response.ContentEncoding.StartsWith("deflate"))
                {//解压deflate
                    // Same two-pass rescan as the gzip branch, for deflate-encoded bodies.
                    if (blIsRead)
                    {
                        DeflateStream deflate = new DeflateStream(stream, CompressionMode.Decompress);
                        byte[] byBuff = new byte[1024];
                        MemoryStream ms = new MemoryStream();
                        int r = deflate.Read(byBuff, 0, byBuff.Length);
                        while (r > 0)
                        {
                            ms.Write(byBuff, 0, r);
                            r = deflate.Read(byBuff, 0, byBuff.Length);
                        }
                        deflate.Close();
                        string strchar = Encoding.ASCII.GetString(ms.ToArray());
                        Match m1 = Regex.Match(strchar, "(?<=charset=)([^<]+?)(?=[\"|\']+?)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                        string theEncoding = m1.ToString();
                        theEncoding = Regex.Replace(theEncoding, "[\"|\']", "");
                        if (theEncoding != "")
                        {
                            encoding = Encoding.GetEncoding(theEncoding);
                        }
                        else
                        {
                            encoding = Encoding.Default;
                        }

                        ms.Seek(0, SeekOrigin.Begin);
                        StreamReader reader = new StreamReader(ms, encoding);
                        html = reader.ReadToEnd();
                        ms.Close();
                        ms.Dispose();
                        reader.Close();
                        reader.Dispose();
                    }
                    else
                    {
                        // The deflate stream is decoded directly with the charset from the header.
                        DeflateStream deflate = new DeflateStream(stream, CompressionMode.Decompress);
                        StreamReader reader = new StreamReader(deflate, encoding);
                        html = reader.ReadToEnd();
                        reader.Close();
                        reader.Dispose();
                    }
                }
                else if (blIsRead)
                {//没有进行压缩，但是网页编码是UTF-8,大部分gb2312等都会指定编码方式
                    // An uncompressed body whose charset is unknown is buffered and rescanned in
                    // the same way.
                    byte[] byBuff = new byte[1024];
                    MemoryStream ms = new MemoryStream();
                    int r = stream.Read(byBuff, 0, byBuff.Length);
                    while (r > 0)
                    {
                        ms.Write(byBuff, 0, r);
                        r = stream.Read(byBuff, 0, byBuff.Length);
                    }

                    string strchar = Encoding.ASCII.GetString(ms.ToArray());
                    Match m1 = Regex.Match(strchar, "(?<=charset=)([^<]+?)(?=[\"|\']+?)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                    string theEncoding = m1.ToString();
                    theEncoding = Regex.Replace(theEncoding, "[\"|\']", "");
                    if (theEncoding != "")
                    {
                        encoding = Encoding.GetEncoding(theEncoding);
                    }
                    else
                    {
                        encoding = Encoding.Default;
                    }

                    ms.Seek(0, SeekOrigin.Begin);
                    StreamReader reader = new StreamReader(ms, encoding);
                    html = reader.ReadToEnd();
                    ms.Close();
                    ms.Dispose();
                    reader.Close();
                    reader.Dispose();

                }
                else//没有经过压缩
                {
                    // The common case is an uncompressed body with a known charset, read in one
                    // pass.
                    StreamReader reader = new StreamReader(stream, encoding);
                    html = reader.ReadToEnd();
                    reader.Close();
                    reader.Dispose();
                }

                stream.Close();
                stream.Dispose();
            }
            finally
            {
                // The response is closed even when decoding throws, which frees the connection for
                // later requests.
                response.Close();
            }

            //去掉html代码中的换行符和空格(把多个变一个)
            html = Regex.Replace(html, "([\\r\\n])[\\s]+", "", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            // The first pattern removes each line break followed by a run of whitespace, so "a\r\n
            // b" becomes "ab". This line then removes any remaining '\n', and the scraping regexes
            // in PublishArticle see single-line HTML.
            html = Regex.Replace(html, "\\n", "", RegexOptions.IgnoreCase | RegexOptions.Multiline);

            return html;
        }
        /// <summary>
        /// 获取登录时验证码
        /// </summary>
        public string GetVerifyCode(string s, string s1)
        {
            // No verification code is used, so the result is always empty.
            return string.Empty;
        }
    }

    /// <summary>
    /// 基于类System.Net.HttpWebRequest的自定义类
    /// </summary>
    public class MyWebRequest
    {
        /// <summary>
        /// Passed to the response's SetTimeout whenever GetResponse opens a new connection.
        /// </summary>
        public int Timeout;
        /// <summary>
        /// Holds Host, and Connection when keep-alive is on, set by the constructor;
        /// PublishWordPress writes its own header text into Header instead.
        /// </summary>
        public System.Net.WebHeaderCollection Headers;
        /// <summary>
        /// Raw header text, built by the caller, that includes the request body after the blank
        /// line.
        /// </summary>
        public string Header;
        public System.Uri RequestUri;
        public string Method;
        /// <summary>
        /// Connection state from the last GetResponse call; Create and GetResponse check it to
        /// decide whether the connection can be reused.
        /// </summary>
        public MyWebResponse response;
        public bool KeepAlive;

        public MyWebRequest(System.Uri uri, bool bKeepAlive)
        {
            Headers = new System.Net.WebHeaderCollection();
            RequestUri = uri;
            // Host comes from the URI, so a reused request must keep the same host, which Create
            // checks.
            Headers["Host"] = uri.Host;
            KeepAlive = bKeepAlive;
            if (KeepAlive)
                Headers["Connection"] = "Keep-Alive";
        }

        //新建或鏈接已有Request
        public static MyWebRequest Create(System.Uri uri, MyWebRequest AliveRequest, bool bKeepAlive)
        {

            // An earlier request is reused only if all of these hold: keep-alive was asked for, it
            // has a response, that response allows keep-alive, its socket is still connected, and
            // the host is unchanged.
            if (bKeepAlive && AliveRequest != null
                && AliveRequest.response != null
                && AliveRequest.response.KeepAlive
                && AliveRequest.response.socket.Connected
                && AliveRequest.RequestUri.Host == uri.Host
                )
            {
                // Only the URI changes on reuse; Method, Header and Timeout keep the values from
                // the earlier request.
                AliveRequest.RequestUri = uri;
                return AliveRequest;
            }
            else
            {
                return new MyWebRequest(uri, bKeepAlive);
            }
        }

        // Send Request and Receive Header
        public MyWebResponse GetResponse()
        {
            // A new connection is opened only when there is no response yet or its socket is
            // missing or disconnected; otherwise the open one is reused.
            if (response == null
                || response.socket == null
                || !response.socket.Connected
                )
            {
                response = new MyWebResponse();
                response.Connect(this);
                // The timeout is applied right after connecting and before anything is sent.
                response.SetTimeout(Timeout);
            }
            response.SendRequest(this);
            // Only the response header is read here; reading the body is left to the caller.
            response.ReceiveHeader();
            return response;
        }

    }

}
