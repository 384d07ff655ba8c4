/*
 * Picks a free port with a throwaway TcpListener, starts an HttpListener on it, and answers
 * requests in a background loop that ends when Dispose closes the listener.
 */
using System.Net;
using System.Net.Sockets;

namespace OCRNotesTray.Tests;

/// <summary>
/// Servidor HTTP de teste em 127.0.0.1 que serve os arquivos de uma pasta (404 para o resto).
/// </summary>
public sealed class LoopbackFileServer : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly string _folder;

    public string Url { get; }

    public LoopbackFileServer(string folder)
    {
        _folder = folder;
        // Port 0 lets the system choose a free port; the probe is stopped so that HttpListener can
        // bind the same port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Url = $"http://127.0.0.1:{port}";
        _listener.Prefixes.Add(Url + "/");
        _listener.Start();
        _ = Task.Run(ServeAsync);
    }

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch { return; }
            // Only the file name is kept, so a request for /a/b/feed.json is served feed.json from
            // the folder.
            var path = Path.Combine(_folder, Path.GetFileName(context.Request.Url.AbsolutePath));
            if (File.Exists(path))
            {
                var data = File.ReadAllBytes(path);
                context.Response.ContentLength64 = data.Length;
                await context.Response.OutputStream.WriteAsync(data, 0, data.Length);
            }
            else
            {
                context.Response.StatusCode = 404;
            }
            context.Response.Close();
        }
    }

    public void Dispose() => _listener.Close();
}
