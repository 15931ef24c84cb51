// Plain stand-in for Tls13Proxy. The real one intercepts the game's encrypted traffic and is not
// rebuilt: SetupProxy only opens a loopback tunnel (CONNECT, or a plain absolute-URI request) so
// that the browser still reaches sites, and EvoApi cannot reach the game server, so it keeps each
// request it was given.
using System.IO;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Tls13Proxy
{
    public static class LocalTunnelProxy
    {
        /// <summary>The loopback port of the tunnel, 0 until SetupProxy ran.</summary>
        public static int ProxyPort { get; internal set; }
    }

    public static class Setup
    {
        private static TcpListener listener;

        public static void SetupRuntime(string host)
        {
        }

        public static void SetupProxy()
        {
            if (listener != null)
                return;
            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            LocalTunnelProxy.ProxyPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            _ = Task.Run(async () =>
            {
                while (true)
                    _ = Serve(await listener.AcceptTcpClientAsync());
            });
        }

        private static async Task Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    var head = new List<byte>();
                    var one = new byte[1];
                    while (!EndsWithBlankLine(head) && await stream.ReadAsync(one) == 1)
                        head.Add(one[0]);
                    string[] requestLine = Encoding.ASCII.GetString(head.ToArray()).Split("\r\n")[0].Split(' ');
                    bool connect = requestLine[0] == "CONNECT";
                    var target = connect ? new Uri("tcp://" + requestLine[1]) : new Uri(requestLine[1]);
                    using var server = new TcpClient();
                    await server.ConnectAsync(target.Host, target.Port);
                    NetworkStream upstream = server.GetStream();
                    if (connect)
                        await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 200 Connection Established\r\n\r\n"));
                    else
                        await upstream.WriteAsync(head.ToArray());
                    await Task.WhenAny(stream.CopyToAsync(upstream), upstream.CopyToAsync(stream));
                }
                catch (Exception ex) when (ex is IOException || ex is SocketException || ex is UriFormatException || ex is IndexOutOfRangeException)
                {
                }
            }
        }

        private static bool EndsWithBlankLine(List<byte> head)
        {
            int n = head.Count;
            return n >= 4 && head[n - 4] == '\r' && head[n - 3] == '\n' && head[n - 2] == '\r' && head[n - 1] == '\n';
        }
    }
}

namespace Tls13Proxy.Api
{
    public static class EvoApi
    {
        private static readonly List<string> requests = new List<string>();

        /// <summary>Every request given to the stand-in, oldest first.</summary>
        public static IReadOnlyList<string> Requests
        {
            get { lock (requests) return requests.ToArray(); }
        }

        private static void Keep(string request)
        {
            lock (requests) requests.Add(request);
            Trace.WriteLine("EvoApi " + request);
        }

        public static void sendPlayerBetRequest(string gameId, string tableId, string betType, long amount)
        {
            Keep($"bet {tableId} {gameId} {betType} {amount}");
        }

        public static void CLIENT_BET_CHIP(long amount, JArray chipAmounts, string gameId, string betType, long chip)
        {
            Keep($"chip {gameId} {betType} {amount} [{string.Join(",", chipAmounts?.Select(x => x.ToString()) ?? [])}] {chip}");
        }
    }
}
