// Stand-in WordPress site: serves just the WordPress 3.5 admin protocol that the publishing
// plug-in speaks (log in, post-new.php, autosave, post.php), on http://127.0.0.1:<port>/.
//   WordPress <port> <user> <password>
// Each published post is printed as one line to standard output.
namespace WordPress
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Web;

    public static class Site
    {
        private class Draft
        {
            public string Title = "";
            public Dictionary<string, string> Nonces = new Dictionary<string, string>();
        }

        private static readonly string[] NonceNames = { "autosavenonce", "_wpnonce", "samplepermalinknonce", "_ajax_nonce-add-category", "meta-box-order-nonce", "closedpostboxesnonce", "_ajax_nonce-add-meta" };
        private static readonly Random random = new Random();
        private static readonly HashSet<string> sessions = new HashSet<string>();
        private static readonly Dictionary<int, Draft> drafts = new Dictionary<int, Draft>();
        private static int lastId;
        private static string user;
        private static string password;

        public static void Main(string[] args)
        {
            user = args[1];
            password = args[2];
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("listening on http://127.0.0.1:" + args[0] + "/");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Handle(context.Request, context.Response);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e.Message);
                    context.Response.StatusCode = 500;
                }
                try { context.Response.Close(); } catch { }
            }
        }

        private static string NewToken()
        {
            byte[] b = new byte[5];
            random.NextBytes(b);
            return BitConverter.ToString(b).Replace("-", "").ToLower();
        }

        private static void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            NameValueCollection form = HttpUtility.ParseQueryString(body, Encoding.UTF8);
            // Real WordPress names this cookie wordpress_logged_in_ followed by a per-site hash
            // and checks its signed contents; here the bare name and a random token held in memory
            // are enough.
            Cookie auth = request.Cookies["wordpress_logged_in"];
            bool loggedIn = auth != null && sessions.Contains(auth.Value);
            string path = request.Url.AbsolutePath;
            Draft draft;

            if (path == "/wp-login.php" && request.HttpMethod == "POST" && form["log"] == user && form["pwd"] == password)
            {
                string token = NewToken();
                sessions.Add(token);
                response.AppendHeader("Set-Cookie", "wordpress_logged_in=" + token + "; path=/");
                response.Redirect("/wp-admin/");
            }
            else if (path == "/wp-login.php")
            {
                Answer(response, "<form method='post' action='/wp-login.php'>" + (request.HttpMethod == "POST" ? "<p>ERROR: wrong user name or password.</p>" : "") + "<input name='log' /><input type='password' name='pwd' /><input type='submit' name='wp-submit' /></form>");
            }
            else if (path.StartsWith("/wp-admin/") && !loggedIn)
            {
                response.Redirect("/wp-login.php");
            }
            else if (path == "/wp-admin/post-new.php")
            {
                int id = ++lastId;
                draft = new Draft();
                drafts[id] = draft;
                StringBuilder page = new StringBuilder("<form name='post' method='post' action='post.php'>\n<input type='hidden' id='post_ID' name='post_ID' value='" + id + "' />\n");
                foreach (string name in NonceNames)
                {
                    // Real WordPress nonces come from a hash of the user, the action and a time
                    // tick and stay valid for about a day; here each is a random token tied to one
                    // draft, so it stops working once that draft is published.
                    draft.Nonces[name] = NewToken();
                    page.Append("<input type=\"hidden\" id=\"" + name + "\" name=\"" + name + "\" value=\"" + draft.Nonces[name] + "\" />\n");
                }
                response.AppendHeader("Set-Cookie", "wp-settings-time-1=" + (DateTime.UtcNow - new DateTime(1970, 1, 1)).Ticks / TimeSpan.TicksPerSecond + "; path=/wp-admin");
                Answer(response, page.Append("</form>").ToString());
            }
            else if (path == "/wp-admin/admin-ajax.php" && form["action"] == "autosave" && (draft = Find(form, "autosavenonce")) != null)
            {
                draft.Title = form["post_title"];
                Answer(response, "<p>Draft saved: " + HttpUtility.HtmlEncode(draft.Title) + "</p>");
            }
            else if (path == "/wp-admin/post.php" && form["action"] == "editpost" && (draft = Find(form, "_wpnonce")) != null)
            {
                drafts.Remove(int.Parse(form["post_ID"]));
                DateTime date = new DateTime(int.Parse(form["aa"]), int.Parse(form["mm"]), int.Parse(form["jj"]), int.Parse(form["hh"]), int.Parse(form["mn"]), int.Parse(form["ss"]));
                string categories = string.Join(",", (form.GetValues("post_category[]") ?? new string[0]).Where(c => c != "0"));
                string tags = string.Join(",", (form["tax_input[post_tag]"] ?? "").Split(',').Select(t => t.Trim()).Where(t => t != ""));
                Console.WriteLine("published post " + form["post_ID"] + ": title=" + form["post_title"] + "; content=" + form["content"] + "; date=" + date.ToString("yyyy-MM-dd HH:mm:ss") + "; categories=" + categories + "; tags=" + tags);
                Answer(response, "<p>Post published.</p>");
            }
            else if (path == "/" || path == "/wp-admin/")
            {
                Answer(response, "<p>" + (loggedIn ? "Dashboard" : "A WordPress stand-in") + "</p>");
            }
            else
            {
                // Real WordPress serves many more pages and actions; here everything else,
                // including a wrong nonce or action, gets 403 with the body -1.
                response.StatusCode = 403;
                Answer(response, "-1");
            }
        }

        // The draft named by post_ID, if the form carries its nonce of that name.
        private static Draft Find(NameValueCollection form, string nonceName)
        {
            int id;
            Draft draft;
            if (int.TryParse(form["post_ID"], out id) && drafts.TryGetValue(id, out draft) && draft.Nonces[nonceName] == form[nonceName])
                return draft;
            return null;
        }

        private static void Answer(HttpListenerResponse response, string html)
        {
            byte[] bytes = Encoding.UTF8.GetBytes("<html><head><meta charset=\"UTF-8\" /></head><body>" + html + "</body></html>");
            response.ContentType = "text/html; charset=UTF-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
