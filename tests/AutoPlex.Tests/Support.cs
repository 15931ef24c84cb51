using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using AutoPlex;
using MasterDevs.ChromeDevTools;
using Xunit;

// The controller, the settings and the licence client are singletons, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Settings, stake table and Evolution frames the tests share.</summary>
internal static class Support
{
    public const string Table = "tbl1";

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>A loopback HTTP server of the test that hands each request to handle.</summary>
    public static HttpListener Listen(int port, Func<HttpListenerContext, Task> handle)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
                await handle(await listener.GetContextAsync());
        });
        return listener;
    }

    public static string NewFolder() => Directory.CreateTempSubdirectory("autoplex-").FullName;

    /// <summary>
    /// Fresh settings from missing files (the program's defaults), the site address, a stake table
    /// "stakes" of 10000, 20000 and 40000 and real betting on a Pattern rule "P=B" with Martingale.
    /// </summary>
    public static AutoPlex.Config.MainConfig UseSettings(string folder)
    {
        AppConfig.Load(Path.Combine(folder, "AppConfig.xml"));
        AppSetting.Load(Path.Combine(folder, "AppSetting.xml"));
        AppConfig.Instance.GameSite.Url = "http://127.0.0.1/site";
        MoneySet.ReloadNames(folder + "/");
        MoneySet stakes = MoneySet.Create("stakes");
        stakes.SetValue(0, 0, 10000);
        stakes.SetValue(1, 0, 20000);
        stakes.SetValue(2, 0, 40000);
        MoneySet.Save(stakes);
        var main = AppConfig.Instance.MainConfig;
        main.MoneyFile = "stakes";
        main.MoneyType = MoneyType.Martine;
        main.IsReal = true;
        main.AutoTableChange = false;
        main.RuleType = RuleType.Pattern;
        Assert.True(main.PatternRule.SetElements("P=B", out _));
        return main;
    }

    private static ConcurrentDictionary<string, IChromeSession> BrowserSessions =>
        (ConcurrentDictionary<string, IChromeSession>)typeof(ChromeMagnager).GetField("sessions", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;

    /// <summary>
    /// StartAsync as the Start button runs it, with the popup wait satisfied by two attached
    /// targets; betting is then switched on as the window's switch does.
    /// </summary>
    public static AutoBetController Start(bool bettingEnabled = true)
    {
        BrowserSessions["site"] = null;
        BrowserSessions["popup"] = null;
        var controller = AutoBetController.Instance();
        Task<bool> started = controller.StartAsync();
        Assert.True(started.Wait(5000) && started.Result);
        AppConfig.Instance.MainConfig.BettingEnable = bettingEnabled;
        controller.SetBettingEnabled(bettingEnabled);
        return controller;
    }

    /// <summary>Stop as the Stop button asks for it; waits for the session to end.</summary>
    public static void Stop(AutoBetController controller)
    {
        var stopped = new TaskCompletionSource();
        Action<object, bool> onStop = (_, _) => stopped.TrySetResult();
        controller.AutoStopRequested += onStop;
        controller.RequestStop();
        Assert.True(stopped.Task.Wait(5000), "the session did not end");
        controller.AutoStopRequested -= onStop;
        ChromeMagnager.ClearTab();
    }

    /// <summary>Polls until the condition holds, failing after a few seconds.</summary>
    public static void WaitFor(Func<bool> condition, string what, int milliseconds = 8000)
    {
        var until = DateTime.Now.AddMilliseconds(milliseconds);
        while (!condition())
        {
            Assert.True(DateTime.Now < until, "timed out waiting for " + what);
            Thread.Sleep(50);
        }
    }

    /// <summary>The stand-in's last bet request, or "" when none came after count.</summary>
    public static string LastBetSince(int count)
    {
        var requests = Tls13Proxy.Api.EvoApi.Requests.Where(r => r.StartsWith("bet ")).ToList();
        return requests.Count > count ? requests[^1] : "";
    }

    public static int BetCount() => Tls13Proxy.Api.EvoApi.Requests.Count(r => r.StartsWith("bet "));

    /// <summary>Evolution's frames.</summary>
    public static class Evo
    {
        public static string Tables(string id = Table) =>
            $$$"""{"type":"widget.availableTables","args":{"availableTables":[{"tableId":"{{{id}}}","tableName":"Speed A","config":{"chipAmounts":"1000,5000,25000"}}]}}""";

        public static string Configs(string id = Table) =>
            $$$"""{"type":"lobby.configs","args":{"configs":{"{{{id}}}:sub1":{"gp":"evolution","gv":"live","gt":"baccarat","title":"스피드 A","descrKey":"speed","bl":{"min":1000,"max":"5000000"},"published":true} } } }""";

        public static string Balance(long balance) => $$$"""{"type":"balanceUpdated","args":{"balance":"{{{balance}}}"}}""";

        /// <summary>The encoded shoe of a road of P, B and T.</summary>
        public static string Shoe(string road, string id = Table) =>
            $$$"""{"type":"baccarat.encodedShoeState","args":{"tableId":"{{{id}}}","history":"{{{string.Concat(road.Select(c => c == 'P' ? "(X" : c == 'B' ? ")2" : ")8"))}}}"}}""";

        public static string BetsOpen(string gameId, uint ms = 15000, string id = Table) =>
            $$$"""{"type":"baccarat.gameState","args":{"tableId":"{{{id}}}","betting":"BetsOpen","dealing":"Idle","gameId":"{{{gameId}}}","gameNumber":"n-{{{gameId}}}","timeRemaining":{{{ms}}} }}""";

        public static string NewGame(string gameId, string id = Table) =>
            $$$"""{"type":"baccarat.newGame","args":{"tableId":"{{{id}}}","gameId":"{{{gameId}}}","gameNumber":"n-{{{gameId}}}"}}""";

        public static string Accepted(string gameId, long total, string id = Table) =>
            $$$"""{"type":"baccarat.playerBettingState","args":{"tableId":"{{{id}}}","gameId":"{{{gameId}}}","state":{"status":"Accepted","acceptedBets":{"Banker":{"amount":{{{total}}} }},"totalAmount":{{{total}}} ,"balance":990000} } }""";

        public static string Rejected(string gameId, string error, string id = Table) =>
            $$$"""{"type":"baccarat.playerBettingState","args":{"tableId":"{{{id}}}","gameId":"{{{gameId}}}","state":{"status":"Rejected","rejectedBets":{"Banker":{"amount":10000,"error":"{{{error}}}"}},"totalAmount":0} } }""";

        public static string Resolved(string gameId, string winner, string id = Table) =>
            $$$"""{"type":"baccarat.resolved","args":{"tableId":"{{{id}}}","gameId":"{{{gameId}}}","gameNumber":"n-{{{gameId}}}","result":{"winner":"{{{winner}}}","playerPair":false,"bankerPair":false} } }""";
    }
}
