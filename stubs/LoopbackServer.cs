// Common part of the stand-in servers below (invoicing services, payment gateways, SIGE meals): an HttpListener on
// 127.0.0.1 on a free port that hands each request to the server's Handle.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Stubs
{
    public abstract class LoopbackServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();

        /// <summary>Base address, e.g. http://127.0.0.1:50123/ followed by the path the server was given.</summary>
        public string Url { get; }

        protected LoopbackServer(string path = "")
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/" + path;
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(Loop);
        }

        /// <summary>Answers one request; an exception it throws goes to Fail.</summary>
        protected abstract void Handle(HttpListenerContext ctx);

        protected virtual void Fail(HttpListenerContext ctx, Exception e) => Write(ctx, 500, "text/plain", System.Text.Encoding.UTF8.GetBytes(e.Message));

        protected static void Write(HttpListenerContext ctx, int status, string contentType, byte[] body)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = contentType;
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }

        async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() =>
                {
                    try { Handle(ctx); }
                    catch (Exception e) { try { Fail(ctx, e); } catch (Exception) { } }
                });
            }
        }

        public void Dispose()
        {
            try { listener.Stop(); listener.Close(); } catch (ObjectDisposedException) { }
        }
    }
}
