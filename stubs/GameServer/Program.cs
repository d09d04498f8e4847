// Stand-in for the game's web server (not the real server): answers api/setting.php and api/gameover.php.
using System;
using System.IO;
using System.Net;
using System.Text;

static class Program
{
    static int Main(string[] args)
    {
        int port;
        if (args.Length < 1 || !int.TryParse(args[0], out port) || port <= 0 || port > 65535)
        {
            Say("usage: GameServer PORT");
            return 2;
        }
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Say("GameServer listening on http://127.0.0.1:" + port);
        // One request at a time, until the process is killed.
        while (true)
        {
            HttpListenerContext ctx;
            try { ctx = listener.GetContext(); }
            catch (Exception e) { Console.Error.WriteLine("error: " + e.Message); continue; }
            // Errors go to stderr so stdout keeps only the ready line and the gameover lines.
            // (A POST without a body gets 411 from HttpListener itself, which closes the response.)
            try { Handle(ctx); }
            catch (ObjectDisposedException) { }
            catch (Exception e) { Console.Error.WriteLine("error: " + e.Message); }
            finally { try { ctx.Response.Close(); } catch (Exception) { } }
        }
    }

    static void Handle(HttpListenerContext ctx)
    {
        var req = ctx.Request;
        var res = ctx.Response;
        // The game posts to HOST/api/NAME.php; any prefix before "/api/" is accepted.
        string path = req.Url.AbsolutePath;
        bool post = req.HttpMethod == "POST";
        if (post && path.EndsWith("/api/setting.php", StringComparison.Ordinal))
        {
            // Read at each request, so the file can be edited while the server runs.
            string json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "settings.json"));
            Answer(res, 200, "application/json", json);
        }
        else if (post && path.EndsWith("/api/gameover.php", StringComparison.Ordinal))
        {
            string body;
            using (var reader = new StreamReader(req.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
            var line = new StringBuilder("gameover.php");
            foreach (string pair in body.Split('&'))
            {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                string name = eq < 0 ? pair : pair.Substring(0, eq);
                string value = eq < 0 ? string.Empty : pair.Substring(eq + 1);
                line.Append(' ').Append(Decode(name)).Append('=').Append(Decode(value));
            }
            Say(line.ToString());
            Answer(res, 200, "text/plain", "ok");
        }
        else
        {
            Answer(res, 404, null, string.Empty);
        }
    }

    // WebUtility.UrlDecode turns '+' into a space; line breaks become spaces to keep one line.
    static string Decode(string s)
    {
        return (WebUtility.UrlDecode(s) ?? string.Empty).Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ');
    }

    static void Answer(HttpListenerResponse res, int status, string type, string body)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(body);
        res.StatusCode = status;
        if (type != null) res.ContentType = type;
        res.ContentLength64 = bytes.Length;
        if (bytes.Length > 0) res.OutputStream.Write(bytes, 0, bytes.Length);
    }

    static void Say(string line)
    {
        Console.WriteLine(line);
        Console.Out.Flush();
    }
}
