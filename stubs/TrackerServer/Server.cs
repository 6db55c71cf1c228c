// Stand-in for the issue trackers (Bugzilla, FogBugz, Jira, HPQC, Rally, VersionOne, TFS): one small
// HTTP server on 127.0.0.1 that answers the calls the publishers make, from its own in-memory data.
// Each tracker lives in its own file as an ITracker; its seed data is data/<name>.json beside it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace TrackerServer
{
  /// <summary>One tracker's routes; the server offers each request to every tracker in turn.</summary>
  public interface ITracker
  {
    /// <summary>Answers the request and returns true when the path is this tracker's.</summary>
    bool Handle(HttpListenerContext context, Request request);
  }

  /// <summary>A request with its body read, and helpers to answer it.</summary>
  public class Request
  {
    public HttpListenerContext Context;
    public string Path;
    public string Method;
    public byte[] Body;

    public string BodyText { get { return Encoding.UTF8.GetString(Body); } }

    public string Query(string name) { return Context.Request.QueryString[name]; }

    /// <summary>The user and password of a basic-authentication header, or nulls.</summary>
    public string[] BasicCredentials()
    {
      var header = Context.Request.Headers["Authorization"];
      if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
        return new string[2];
      var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(new[] { ':' }, 2);
      return new[] { pair[0], pair.Length > 1 ? pair[1] : null };
    }

    public void Reply(int status, string contentType, string body)
    {
      var bytes = Encoding.UTF8.GetBytes(body ?? "");
      Context.Response.StatusCode = status;
      Context.Response.ContentType = contentType;
      Context.Response.ContentLength64 = bytes.Length;
      Context.Response.OutputStream.Write(bytes, 0, bytes.Length);
      Context.Response.OutputStream.Close();
    }

    public void Json(object value, int status = 200)
    {
      Reply(status, "application/json", value is string ? (string)value : Newtonsoft.Json.JsonConvert.SerializeObject(value));
    }

    public void Xml(string xml, int status = 200) { Reply(status, "text/xml; charset=utf-8", xml); }
  }

  public class Server : IDisposable
  {
    private readonly HttpListener _listener = new HttpListener();
    private readonly List<ITracker> _trackers;
    private Thread _thread;

    public int Port { get; private set; }
    public string BaseUrl { get { return "http://127.0.0.1:" + Port; } }

    public Server(int port)
    {
      Port = port;
      _listener.Prefixes.Add(BaseUrl + "/");
      _trackers = typeof(Server).Assembly.GetTypes()
        .Where(t => typeof(ITracker).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface)
        .Select(t => (ITracker)Activator.CreateInstance(t)).ToList();
    }

    /// <summary>Reads the seed data file data/{name}.json beside the server.</summary>
    public static JObject Seed(string name)
    {
      var folder = Path.GetDirectoryName(typeof(Server).Assembly.Location);
      return JObject.Parse(File.ReadAllText(Path.Combine(folder, "data", name + ".json")));
    }

    /// <summary>Starts on the given port, or on a free one when it is 0.</summary>
    public static Server Start(int port = 0)
    {
      if (port == 0)
      {
        var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
      }
      var server = new Server(port);
      server._listener.Start();
      server._thread = new Thread(server.Loop) { IsBackground = true };
      server._thread.Start();
      return server;
    }

    private void Loop()
    {
      while (_listener.IsListening)
      {
        HttpListenerContext context;
        try { context = _listener.GetContext(); }
        catch (Exception) { return; }
        ThreadPool.QueueUserWorkItem(_ => Serve(context));
      }
    }

    private void Serve(HttpListenerContext context)
    {
      var request = new Request { Context = context, Path = context.Request.Url.AbsolutePath, Method = context.Request.HttpMethod };
      try
      {
        using (var body = new MemoryStream())
        {
          context.Request.InputStream.CopyTo(body);
          request.Body = body.ToArray();
        }
        lock (_trackers)
        {
          if (_trackers.Any(t => t.Handle(context, request)))
            return;
        }
        request.Reply(404, "text/plain", "No route for " + request.Path);
      }
      catch (Exception e)
      {
        try { request.Reply(500, "text/plain", e.ToString()); } catch (Exception) { }
      }
    }

    public void Dispose()
    {
      _listener.Stop();
      _listener.Close();
    }

    public static void Main(string[] args)
    {
      var server = Start(args.Length > 0 ? int.Parse(args[0]) : 8085);
      Console.WriteLine("Tracker stand-in listening on " + server.BaseUrl);
      Thread.Sleep(Timeout.Infinite);
    }
  }
}
