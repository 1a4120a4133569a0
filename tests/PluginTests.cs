using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using SoukeyPlugins;
using WordpressPublishPlugin;
using Xunit;

public class PluginTests : IDisposable
{
    /// <summary>
    /// The path is relative, so it resolves against the working directory, like the path frmConfig
    /// opens.
    /// </summary>
    private static readonly string AccountFile = Path.Combine("plugins", "wordpress", "account.xml");
    private Process site;
    private readonly List<string> printed = new List<string>();

    public void Dispose()
    {
        if (site != null) { site.Kill(); site.Dispose(); }
    }

    private static int FreePort()
    {
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    private static void WriteAccount(string user, string password, string webAddress)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(AccountFile));
        File.WriteAllText(AccountFile, "<?xml version=\"1.0\" encoding=\"utf-8\"?><Config><user>" + user + "</user><password>" + password + "</password><webAddress>" + webAddress + "</webAddress></Config>");
    }

    // Starts the WordPress stand-in on a free port, with the account it accepts, and names it in account.xml.
    private string StartSite(string accountPassword)
    {
        int port = FreePort();
        site = Process.Start(new ProcessStartInfo("mono", "WordPress.exe " + port + " admin secret")
        {
            WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
            UseShellExecute = false,
            RedirectStandardOutput = true,
        });
        site.OutputDataReceived += (s, e) => { if (e.Data != null) lock (printed) printed.Add(e.Data); };
        site.BeginOutputReadLine();
        // Waits for the listening line, so the plug-in cannot connect before the listener has
        // started.
        Printed(1);
        WriteAccount("admin", accountPassword, "http://127.0.0.1:" + port);
        return "http://127.0.0.1:" + port + "/";
    }

    private List<string> Printed(int atLeast)
    {
        // Polls up to 200 times, 50 ms apart (about ten seconds), until atLeast lines have
        // arrived; on timeout it returns what it has, so the caller's count assertion reports the
        // shortfall. The lock is needed because lines are added on another thread.
        for (int i = 0; i < 200; i++)
        {
            lock (printed) if (printed.Count >= atLeast) break;
            Thread.Sleep(50);
        }
        lock (printed) return printed.ToList();
    }

    /// <summary>
    /// The first array gives the column names and the others the rows; the first publish test thus
    /// makes five string columns and one row.
    /// </summary>
    private static DataTable Articles(params string[][] rows)
    {
        DataTable d = new DataTable();
        foreach (string column in rows[0]) d.Columns.Add(column);
        foreach (string[] row in rows.Skip(1)) d.Rows.Add(row);
        return d;
    }

    [Fact]
    public void Publish_ArticlesArriveWithTheirFields()
    {
        StartSite("secret");
        IPlugins plugin = new RunPlugin();
        plugin.PublishData(Articles(new[] { "标题", "正文", "发布时间", "分类", "标签" }, new[] { "第一篇", "Hello & 你好", "2026-12-01 08:30:00", "3,5", "news,演示" }));
        plugin.PublishData(Articles(new[] { "标题", "正文", "发布时间" }, new[] { "Second", "No date", "" }));
        List<string> lines = Printed(3);
        Assert.Equal(3, lines.Count);
        Assert.Matches("^published post \\d+: title=第一篇; content=Hello & 你好; date=2026-12-01 08:30:00; categories=3,5; tags=news,演示$", lines[1]);
        Assert.Matches("^published post \\d+: title=Second; content=No date; date=.*; categories=; tags=$", lines[2]);
        // The second article's empty publish time still gets a date: the 19 characters after date=
        // must parse to a time within the last two minutes.
        DateTime date = DateTime.Parse(lines[2].Substring(lines[2].IndexOf("date=") + 5, 19));
        Assert.InRange(date, DateTime.Now.AddMinutes(-2), DateTime.Now);
    }

    [Fact]
    public void Publish_WithWrongPassword_PublishesNothing()
    {
        StartSite("wrong");
        new RunPlugin().PublishData(Articles(new[] { "标题", "正文" }, new[] { "Title", "Text" }));
        // Only the listening line appears, so Printed waits its full ten seconds for a second line
        // that never comes.
        Assert.Single(Printed(2));
    }

    // Runs Config() as the host does, and acts on the dialog once it is shown.
    private static void OnConfigDialog(Action<Form> act)
    {
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
        // This Windows Forms timer ticks on the test thread's message loop, so it fires while
        // Config is running; the first tick that finds an open frmConfig stops the timer, so act
        // runs once.
        timer.Tick += (s, e) =>
        {
            Form f = Application.OpenForms.OfType<frmConfig>().FirstOrDefault();
            if (f == null) return;
            timer.Stop();
            act(f);
        };
        timer.Start();
        new RunPlugin().Config();
        timer.Dispose();
    }

    [Fact]
    public void Config_ShowsSavedValues_OkSavesEdits_CancelKeepsThem()
    {
        WriteAccount("admin", "secret", "http://127.0.0.1:1");
        string shown = null;
        OnConfigDialog(f =>
        {
            shown = f.Controls["txtUser"].Text + " " + f.Controls["txtPassword"].Text + " " + f.Controls["txtWebAddress"].Text;
            f.Controls["txtUser"].Text = "editor";
            f.Controls["txtPassword"].Text = "p@ss";
            f.Controls["txtWebAddress"].Text = "http://127.0.0.1:2";
            ((Button)f.Controls["cmdOK"]).PerformClick();
        });
        Assert.Equal("admin secret http://127.0.0.1:1", shown);
        cXmlIO x = new cXmlIO(AccountFile);
        Assert.Equal("editor p@ss http://127.0.0.1:2", x.GetNodeValue("Config/user") + " " + x.GetNodeValue("Config/password") + " " + x.GetNodeValue("Config/webAddress"));
        // Keeps the file as OK left it, so the Cancel pass can show that its edit never reached
        // the file.
        string saved = File.ReadAllText(AccountFile);
        OnConfigDialog(f =>
        {
            f.Controls["txtUser"].Text = "someone else";
            ((Button)f.Controls["cmdCancel"]).PerformClick();
        });
        Assert.Equal(saved, File.ReadAllText(AccountFile));
    }

    // Answers one request on a free local port with the given Content-Type, Content-Encoding and body.
    private static string Serve(string contentType, string contentEncoding, byte[] body)
    {
        string url = "http://127.0.0.1:" + FreePort() + "/";
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        // The thread answers exactly one request and then stops the listener; KeepAlive false and
        // an exact ContentLength let the client read the body to its end.
        new Thread(() =>
        {
            HttpListenerContext c = listener.GetContext();
            c.Response.ContentType = contentType;
            if (contentEncoding != null) c.Response.AddHeader("Content-Encoding", contentEncoding);
            c.Response.KeepAlive = false;
            c.Response.ContentLength64 = body.Length;
            c.Response.OutputStream.Write(body, 0, body.Length);
            c.Response.Close();
            listener.Stop();
        }) { IsBackground = true }.Start();
        return url;
    }

    private static byte[] Compress(byte[] data, bool gzip)
    {
        MemoryStream ms = new MemoryStream();
        // Disposing the compression stream writes its final block, and MemoryStream.ToArray still
        // works after the stream is closed.
        using (Stream z = gzip ? (Stream)new GZipStream(ms, CompressionMode.Compress) : new DeflateStream(ms, CompressionMode.Compress))
            z.Write(data, 0, data.Length);
        return ms.ToArray();
    }

    private static string Get(string url)
    {
        string cookie = "";
        return new RunPlugin().GetHtml(url, ref cookie, "");
    }

    /// <summary>
    /// The charset is also declared in the meta tag, so the tests that send no usable charset
    /// header need the client to find it inside the page.
    /// </summary>
    private const string Page = "<html><head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=gb2312\" /></head><body>中文页面</body></html>";

    [Fact]
    public void GetHtml_DecompressesGzipAndDeflate()
    {
        byte[] utf8 = Encoding.UTF8.GetBytes("<p>压缩的页面</p>");
        Assert.Equal("<p>压缩的页面</p>", Get(Serve("text/html; charset=utf-8", "gzip", Compress(utf8, true))));
        Assert.Equal("<p>压缩的页面</p>", Get(Serve("text/html; charset=utf-8", "deflate", Compress(utf8, false))));
    }

    [Fact]
    public void GetHtml_TakesCharsetFromHeader_OrFromPageWhenHeaderSaysIsoOrNothing()
    {
        byte[] gb = Encoding.GetEncoding("gb2312").GetBytes(Page);
        Assert.Equal(Page, Get(Serve("text/html; charset=gb2312", null, gb)));
        // The header names iso-8859-1, but the bytes are gb2312; the expected page shows that the
        // meta tag must win here.
        Assert.Equal(Page, Get(Serve("text/html; charset=iso-8859-1", null, gb)));
        Assert.Equal(Page, Get(Serve("text/html", "gzip", Compress(gb, true))));
        Assert.Equal(Page, Get(Serve("text/html", "deflate", Compress(gb, false))));
    }

    [Fact]
    public void GetHtml_UrlThatUriCannotParse_GivesEmpty()
    {
        Assert.Equal("", Get("not a url"));
    }

    [Fact]
    public void MyWebRequestCreate_ReusesLiveRequestToSameHostOnly()
    {
        string url = StartSite("secret");
        MyWebRequest request = MyWebRequest.Create(new Uri(url), null, true);
        request.Method = "GET";
        // SendRequest appends Header after the request line and Headers, so a lone CRLF ends the
        // request with no extra header lines and no body.
        request.Header = "\r\n";
        Assert.StartsWith("HTTP/1.1 200", request.GetResponse().Header);
        Assert.Same(request, MyWebRequest.Create(new Uri(url + "other"), request, true));
        Assert.Equal(url + "other", request.RequestUri.ToString());
        Assert.NotSame(request, MyWebRequest.Create(new Uri(url.Replace("127.0.0.1", "localhost")), request, true));
        Assert.NotSame(request, MyWebRequest.Create(new Uri(url), request, false));
        request.response.Close();
    }
}
