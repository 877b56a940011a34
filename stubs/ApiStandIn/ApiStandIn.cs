// Stand-in for the EPOS and NPOS APIs and the SharePoint status API with its token service, which can't
// be had here. A small HttpListener on 127.0.0.1 over a data folder; it computes nothing else:
// - GET /path answers the JSON document <folder>/<path>.json, 404 when there is none;
// - POST /path with grant_type=client_credentials answers a new access token;
// - any other POST /path stores what is posted in the folder <folder>/<path> (the files of a multipart
//   post by their names, else the body as <n>.json, and a bearer token it carries as <file>.auth),
//   404 when that folder does not exist.
// Start: mono ApiStandIn.exe PORT FOLDER
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

public class ApiStandIn : IDisposable
{
    private static readonly Encoding Bytes = Encoding.GetEncoding("ISO-8859-1");
    private readonly HttpListener _listener = new HttpListener();
    private readonly string _folder;

    public ApiStandIn(int port, string folder)
    {
        _folder = Path.GetFullPath(folder);
        _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        _listener.Start();
        Task.Run(Serve);
    }

    public List<string> IssuedTokens { get; } = new List<string>();

    public static void Main(string[] args)
    {
        using (new ApiStandIn(int.Parse(args[0]), args[1]))
        {
            Console.WriteLine("API stand-in on http://127.0.0.1:" + args[0] + "/ over " + Path.GetFullPath(args[1]));
            Thread.Sleep(Timeout.Infinite);
        }
    }

    public void Dispose() => _listener.Close();

    private async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; }
            try { Handle(context); }
            catch (Exception ex) { try { Answer(context, 500, ex.Message); } catch (Exception) { context.Response.Abort(); } }
        }
    }

    private void Handle(HttpListenerContext context)
    {
        var request = context.Request;
        var path = Path.Combine(_folder, Uri.UnescapeDataString(request.Url.AbsolutePath).Trim('/'));
        if (request.HttpMethod == "GET")
        {
            if (File.Exists(path + ".json"))
                Answer(context, 200, File.ReadAllText(path + ".json"));
            else
                Answer(context, 404, "Not found");
            return;
        }

        string body;
        using (var reader = new StreamReader(request.InputStream, Bytes))
            body = reader.ReadToEnd();
        if ((request.ContentType ?? "").StartsWith("application/x-www-form-urlencoded") && body.Split('&').Contains("grant_type=client_credentials"))
        {
            var token = Guid.NewGuid().ToString("N");
            lock (IssuedTokens)
                IssuedTokens.Add(token);
            Answer(context, 200, "{\"access_token\":\"" + token + "\",\"token_type\":\"Bearer\",\"expires_in\":3600}");
            return;
        }
        if (!Directory.Exists(path))
        {
            Answer(context, 404, "Not found");
            return;
        }

        var boundary = Regex.Match(request.ContentType ?? "", "boundary=\"?([^\";]+)");
        var files = boundary.Success ? Parts(body, boundary.Groups[1].Value) : new Dictionary<string, string>
        {
            { (Directory.GetFiles(path, "*.json").Length + 1) + ".json", body }
        };
        foreach (var file in files)
        {
            File.WriteAllBytes(Path.Combine(path, file.Key), Bytes.GetBytes(file.Value));
            if (request.Headers["Authorization"] != null)
                File.WriteAllText(Path.Combine(path, file.Key + ".auth"), request.Headers["Authorization"]);
        }
        Answer(context, 200, "Stored: " + string.Join(", ", files.Keys));
    }

    private static Dictionary<string, string> Parts(string body, string boundary)
    {
        var files = new Dictionary<string, string>();
        foreach (var part in body.Split(new[] { "--" + boundary }, StringSplitOptions.None))
        {
            var headerEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            var name = Regex.Match(part, "filename=\"?([^\";\r\n]+)");
            if (headerEnd < 0 || !name.Success || name.Index > headerEnd)
                continue;
            var content = part.Substring(headerEnd + 4);
            files[Path.GetFileName(name.Groups[1].Value)] = content.EndsWith("\r\n") ? content.Substring(0, content.Length - 2) : content;
        }
        return files;
    }

    private static void Answer(HttpListenerContext context, int status, string text)
    {
        Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + status);
        var bytes = Encoding.UTF8.GetBytes(text);
        context.Response.StatusCode = status;
        context.Response.ContentType = text.StartsWith("{") || text.StartsWith("[") ? "application/json" : "text/plain";
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }
}
