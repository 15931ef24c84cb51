// Small working replacements for the generic F4U.Common helpers the program calls: an HTTP form
// client, an append-only log, setting paths, a wave player and the file version.
using System.IO;
using System.Diagnostics;
using System.Media;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;

namespace F4U.Common
{
    public enum RequestType { POST }

    public class HttpResponseEx
    {
        private readonly string body;

        public HttpResponseEx(HttpStatusCode statusCode, string body)
        {
            StatusCode = statusCode;
            this.body = body;
        }

        public HttpStatusCode StatusCode { get; }

        /// <summary>Null when the body is not JSON.</summary>
        public Task<JsonDocument> DeserializeToJsonAsync()
        {
            try { return Task.FromResult(JsonDocument.Parse(body)); }
            catch (JsonException) { return Task.FromResult<JsonDocument>(null); }
        }
    }

    public class HttpClientEx
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        public string MainUrl { get; set; } = "";

        /// <summary>
        /// Sends the form to MainUrl with path appended to its path (its query kept). Returns null
        /// when the server cannot be reached.
        /// </summary>
        public async Task<HttpResponseEx> SendRequestAsync(RequestType type, string path, Dictionary<string, string> form)
        {
            try
            {
                var builder = new UriBuilder(MainUrl);
                builder.Path = builder.Path.TrimEnd('/') + "/" + path.TrimStart('/');
                using var request = new HttpRequestMessage(HttpMethod.Post, builder.Uri);
                request.Content = new FormUrlEncodedContent(form ?? new Dictionary<string, string>());
                using var response = await client.SendAsync(request);
                return new HttpResponseEx(response.StatusCode, await response.Content.ReadAsStringAsync());
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException || ex is UriFormatException)
            {
                return null;
            }
        }
    }

    /// <summary>Appends text to one file; writes from many tasks are serialised.</summary>
    public class LogWriter
    {
        private readonly SemaphoreSlim gate = new SemaphoreSlim(1, 1);
        private string path = "";

        public static LogWriter Instance { get; } = new LogWriter();

        public void Initialize(string path)
        {
            this.path = path;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
        }

        public async Task LogAsync(string text)
        {
            if (path == "")
                return;
            await gate.WaitAsync();
            try { await File.AppendAllTextAsync(path, text); }
            finally { gate.Release(); }
        }
    }

    /// <summary>Paths of the setting, config and log files, beside the program.</summary>
    public static class F
    {
        private static string InFolder(string folder, string file)
        {
            string dir = Path.Combine(AppContext.BaseDirectory, folder);
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, file);
        }

        public static string smethod_1() => InFolder("Config", "AppSetting.xml");

        public static string smethod_7() => InFolder("Config", "AppConfig.xml");

        public static string smethod_9() => InFolder("Log", DateTime.Now.ToString("yyyyMMdd") + ".log");
    }

    /// <summary>Plays a wave file without blocking; a missing or bad file is ignored.</summary>
    public class WavePlayer
    {
        public string FilePath { get; set; } = "";

        public void Play()
        {
            try { new SoundPlayer(FilePath).Play(); }
            catch (Exception) { }
        }
    }

    public static class AssemblyInfoEx
    {
        public static string GetCurrentAssemblyFileVersion(Assembly assembly)
        {
            return FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion ?? "";
        }
    }
}
