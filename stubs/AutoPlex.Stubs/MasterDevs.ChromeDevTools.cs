// Working replacement, own code, for the parts of MasterDevs.ChromeDevTools the program calls: it
// starts Chrome or Chromium with the DevTools port open, lists its targets over /json/list, and
// speaks the DevTools protocol over a WebSocket (commands {id, method, params}; events handed to
// Subscribe<T> by method name). A command or event type's name gives its method: class
// Network.EnableCommand is "Network.enable", Network.WebSocketFrameReceivedEvent is
// "Network.webSocketFrameReceived".
using System.IO;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MasterDevs.ChromeDevTools
{
    public static class Browser
    {
        public static class Chrome
        {
            /// <summary>The first installed Chrome or Chromium found, or "" when there is none.</summary>
            public static string GetChromeInstallPath()
            {
                string programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                string programFilesX86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                string[] candidates =
                {
                    Path.Combine(programFiles, @"Google\Chrome\Application\chrome.exe"),
                    Path.Combine(programFilesX86, @"Google\Chrome\Application\chrome.exe"),
                    Path.Combine(localAppData, @"Google\Chrome\Application\chrome.exe"),
                    "/usr/bin/chromium", "/usr/bin/chromium-browser", "/usr/bin/google-chrome",
                };
                return candidates.FirstOrDefault(File.Exists) ?? "";
            }
        }
    }

    public class StubbornDirectoryCleaner { }

    public class ChromeSessionInfo
    {
        [JsonPropertyName("id")] public string Id { get; set; } = "";
        [JsonPropertyName("type")] public string Type { get; set; } = "";
        [JsonPropertyName("url")] public string Url { get; set; } = "";
        [JsonPropertyName("webSocketDebuggerUrl")] public string WebSocketDebuggerUrl { get; set; } = "";
    }

    public interface IChromeProcess : IDisposable
    {
        Task<ChromeSessionInfo[]> GetSessionInfo();
    }

    public class LocalChromeProcess : IChromeProcess
    {
        private static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
        private readonly int port;

        public LocalChromeProcess(Process process, int port)
        {
            Process = process;
            this.port = port;
        }

        public Process Process { get; }

        public async Task<ChromeSessionInfo[]> GetSessionInfo()
        {
            string json = await http.GetStringAsync($"http://127.0.0.1:{port}/json/list");
            return JsonSerializer.Deserialize<ChromeSessionInfo[]>(json) ?? [];
        }

        public void Dispose()
        {
            try { Process.Kill(true); }
            catch (InvalidOperationException) { }
        }
    }

    public class ChromeProcessFactory
    {
        private readonly string chromePath;

        public ChromeProcessFactory(StubbornDirectoryCleaner cleaner, string chromePath)
        {
            this.chromePath = chromePath;
        }

        /// <summary>
        /// Starts the browser on url with the DevTools port open, and returns once the port lists
        /// targets. proxy is host:port; userDir, pos "x,y" and size "w,h" go to the matching flags.
        /// </summary>
        public IChromeProcess Create(string url, int port, bool headless, string proxy, string userDir, string pos, string size)
        {
            var args = new StringBuilder($"--remote-debugging-port={port} --no-first-run --no-default-browser-check --disable-background-networking");
            if (headless) args.Append(" --headless");
            if (!string.IsNullOrEmpty(proxy)) args.Append(" --proxy-server=").Append(proxy);
            if (!string.IsNullOrEmpty(userDir)) args.Append(" --user-data-dir=").Append(userDir);
            if (!string.IsNullOrEmpty(pos)) args.Append(" --window-position=").Append(pos);
            if (!string.IsNullOrEmpty(size)) args.Append(" --window-size=").Append(size);
            // Chromium refuses to start as root on Linux unless its sandbox is off.
            if (OperatingSystem.IsLinux() && Environment.UserName == "root") args.Append(" --no-sandbox");
            args.Append(' ').Append(url);
            var process = Process.Start(new ProcessStartInfo(chromePath, args.ToString()) { UseShellExecute = false });
            var chrome = new LocalChromeProcess(process, port);
            for (int i = 0; i < 150; i++)
            {
                try
                {
                    if (chrome.GetSessionInfo().Result.Length > 0) break;
                }
                catch (AggregateException) { }
                Thread.Sleep(100);
            }
            return chrome;
        }
    }

    public interface IChromeSession
    {
        Task<JsonElement> SendAsync<T>() where T : new();
        Task<JsonElement> SendAsync(object command);
        void Subscribe<T>(Action<T> handler);
    }

    public class ChromeSessionFactory
    {
        public IChromeSession Create(string webSocketUrl)
        {
            var session = new ChromeSession();
            session.ConnectAsync(new Uri(webSocketUrl)).Wait();
            return session;
        }
    }

    internal class ChromeSession : IChromeSession
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = true,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        };
        private readonly ClientWebSocket socket = new ClientWebSocket();
        private readonly SemaphoreSlim sendGate = new SemaphoreSlim(1, 1);
        private readonly ConcurrentDictionary<int, TaskCompletionSource<JsonElement>> pending = new();
        private readonly ConcurrentDictionary<string, List<Action<JsonElement>>> handlers = new();
        private int lastId;

        public async Task ConnectAsync(Uri uri)
        {
            await socket.ConnectAsync(uri, CancellationToken.None);
            _ = Task.Run(ReceiveLoop);
        }

        /// <summary>"Network.EnableCommand" gives "Network.enable".</summary>
        private static string MethodName(Type type, string suffix)
        {
            string domain = type.Namespace![(type.Namespace!.LastIndexOf('.') + 1)..];
            string name = type.Name[..^suffix.Length];
            return domain + "." + char.ToLowerInvariant(name[0]) + name[1..];
        }

        public Task<JsonElement> SendAsync<T>() where T : new() => SendAsync(new T());

        public async Task<JsonElement> SendAsync(object command)
        {
            int id = Interlocked.Increment(ref lastId);
            var done = new TaskCompletionSource<JsonElement>(TaskCreationOptions.RunContinuationsAsynchronously);
            pending[id] = done;
            var message = new Dictionary<string, object>
            {
                ["id"] = id,
                ["method"] = MethodName(command.GetType(), "Command"),
                ["params"] = command,
            };
            byte[] bytes = JsonSerializer.SerializeToUtf8Bytes(message, options);
            await sendGate.WaitAsync();
            try { await socket.SendAsync(bytes, WebSocketMessageType.Text, true, CancellationToken.None); }
            finally { sendGate.Release(); }
            return await done.Task;
        }

        public void Subscribe<T>(Action<T> handler)
        {
            handlers.GetOrAdd(MethodName(typeof(T), "Event"), _ => new List<Action<JsonElement>>())
                .Add(e => handler(e.Deserialize<T>(options)!));
        }

        private async Task ReceiveLoop()
        {
            var buffer = new byte[64 * 1024];
            var message = new MemoryStream();
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    WebSocketReceiveResult result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close) break;
                    message.Write(buffer, 0, result.Count);
                    if (!result.EndOfMessage) continue;
                    using (JsonDocument document = JsonDocument.Parse(message.ToArray()))
                        Dispatch(document.RootElement.Clone());
                    message.SetLength(0);
                }
            }
            catch (WebSocketException)
            {
            }
            foreach (var waiting in pending.Values)
                waiting.TrySetException(new WebSocketException("DevTools session closed"));
        }

        private void Dispatch(JsonElement root)
        {
            if (root.TryGetProperty("id", out JsonElement id))
            {
                if (pending.TryRemove(id.GetInt32(), out var done)) done.TrySetResult(root);
            }
            else if (root.TryGetProperty("method", out JsonElement method) && handlers.TryGetValue(method.GetString()!, out var list))
            {
                JsonElement parameters = root.TryGetProperty("params", out JsonElement p) ? p : default;
                foreach (var handler in list.ToArray())
                    handler(parameters);
            }
        }
    }
}

namespace MasterDevs.ChromeDevTools.Protocol.Chrome.DOM
{
    public class EnableCommand { }
}

namespace MasterDevs.ChromeDevTools.Protocol.Chrome.Runtime
{
    public class EnableCommand { }
}

namespace MasterDevs.ChromeDevTools.Protocol.Chrome.Page
{
    public class EnableCommand { }

    public class ReloadCommand { }

    public class NavigateCommand
    {
        public string Url { get; set; } = "";
    }
}

namespace MasterDevs.ChromeDevTools.Protocol.Chrome.Network
{
    public class EnableCommand { }

    public class ResponseReceivedEvent { }

    public class WebSocketFrameReceivedEvent
    {
        public WebSocketFrame Response { get; set; } = new WebSocketFrame();
    }

    public class WebSocketFrame
    {
        public string PayloadData { get; set; } = "";
    }
}
