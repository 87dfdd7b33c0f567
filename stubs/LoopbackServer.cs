// Shared by the loopback stand-ins in stubs/: an HTTP server on 127.0.0.1 and a free port that
// hands each request to its subclass.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Stubs
{
    public abstract class LoopbackServer : IDisposable
    {
        private readonly HttpListener Listener = new HttpListener();

        /// <summary>
        /// The server's address, without a trailing slash.
        /// </summary>
        public string Url { get; }

        protected LoopbackServer()
        {
            // Binding to port 0 lets the operating system choose a free port, which is read back
            // and released for the HttpListener to claim.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            Url = $"http://127.0.0.1:{port}";
            Listener.Prefixes.Add(Url + "/");
            Listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (Listener.IsListening)
            {
                var context = await Listener.GetContextAsync();
                try
                {
                    Answer(context.Request, context.Response);
                }
                catch (Exception e)
                {
                    context.Response.StatusCode = 500;
                    Console.Error.WriteLine(e);
                }
                context.Response.Close();
            }
        }

        protected abstract void Answer(HttpListenerRequest request, HttpListenerResponse response);

        protected static void Write(HttpListenerResponse response, byte[] body)
        {
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }

        public void Dispose()
        {
            Listener.Close();
        }
    }
}
