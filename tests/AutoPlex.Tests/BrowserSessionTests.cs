using System.Net;
using System.Net.WebSockets;
using System.Text;
using AutoPlex;
using MasterDevs.ChromeDevTools;
using Xunit;
using Evo = Support.Evo;

/// <summary>
/// Jobs 9 and 10: a whole session through the installed Chromium, as the window and App join it.
/// A loopback site opens the game in a second tab; the game page's socket carries Evolution
/// frames from this test's server.
/// </summary>
public class BrowserSessionTests
{
    /// <summary>Serves /site, /game and the game's socket /ws; hands the accepted socket on.</summary>
    private static HttpListener Serve(int port, TaskCompletionSource<WebSocket> socket) => Support.Listen(port, async context =>
    {
        // TrySetResult keeps only the first socket; a second upgrade, say from a reload, is
        // accepted without throwing.
        if (context.Request.IsWebSocketRequest)
        {
            socket.TrySetResult((await context.AcceptWebSocketAsync(null)).WebSocket);
            return;
        }
        // The game page opens its socket 1500 ms after loading, which gives the session time to
        // attach to the new tab before frames can arrive. Every other path gets the plain site
        // page.
        string page = context.Request.Url!.AbsolutePath == "/game"
            ? $"<html><body>game<script>setTimeout(() => new WebSocket('ws://127.0.0.1:{port}/ws'), 1500);</script></body></html>"
            : "<html><body>site</body></html>";
        context.Response.ContentType = "text/html";
        await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(page));
        context.Response.Close();
    });

    /// <summary>
    /// Each frame is sent as one complete text message and awaited before the next, so the frames
    /// arrive in the order given.
    /// </summary>
    private static void Send(WebSocket socket, params string[] frames)
    {
        foreach (string frame in frames)
            socket.SendAsync(Encoding.UTF8.GetBytes(frame), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
    }

    [Fact]
    public void A_session_started_in_the_browser_bets_on_the_game_socket_frames_and_settles_the_profit()
    {
        // Fails with a readable message when no install path is found, instead of failing later at
        // launch.
        Assert.True(Browser.Chrome.GetChromeInstallPath() != "", "Chromium is not installed");
        Support.UseSettings(Support.NewFolder());
        int port = Support.FreePort();
        var gameSocket = new TaskCompletionSource<WebSocket>();
        using HttpListener site = Serve(port, gameSocket);
        AppConfig.Instance.GameSite.Url = $"http://127.0.0.1:{port}/site";
        // The DevTools port needs its own free port, apart from the site's.
        ChromeMagnager.DebugPort = Support.FreePort();
        var controller = AutoBetController.Instance();
        var urls = new List<string>();
        controller.UrlDetected += (_, url) => urls.Add(url);

        // App.OnStartup, then the Start button.
        Tls13Proxy.Setup.SetupProxy();
        // CheckTab runs on its own task and is not awaited, as on startup.
        _ = Task.Run(() => ChromeMagnager.CheckTab());
        ChromeMagnager.siteUrl = AppConfig.Instance.GameSite.Url;
        ChromeMagnager.ClearTab();
        ChromeMagnager.KillProcess();
        Assert.False(ChromeMagnager.CrhomeExcute());
        Task<bool> started = controller.StartAsync();
        try
        {
            // StartAsync must still be pending here, because the game tab only exists after the
            // PUT below.
            Assert.False(started.Wait(1500));
            // The user's click on the site opens the game in a second tab.
            using var http = new HttpClient();
            // The DevTools /json/new endpoint opens a tab at the URL after the "?". It is called
            // with PUT.
            http.PutAsync($"http://127.0.0.1:{ChromeMagnager.DebugPort}/json/new?http://127.0.0.1:{port}/game", null).Result.EnsureSuccessStatusCode();
            Assert.True(started.Wait(15000) && started.Result, "the session did not connect");
            // Exactly one URL is reported, and it is the site's URL, not the game's.
            Assert.Equal(new[] { AppConfig.Instance.GameSite.Url }, urls);
            AppConfig.Instance.MainConfig.BettingEnable = true;
            controller.SetBettingEnabled(true);

            Assert.True(gameSocket.Task.Wait(15000), "the game page opened no socket");
            Thread.Sleep(500);
            // The count is taken first so that only bets from this point are read.
            int sent = Support.BetCount();
            Send(gameSocket.Task.Result, Evo.Tables(), Evo.Balance(1000000), Evo.Shoe("BP"), Evo.BetsOpen("g1"));
            Support.WaitFor(() => Support.LastBetSince(sent) != "", "the bet", 15000);
            Assert.Equal("bet tbl1 g1 Banker 10000", Support.LastBetSince(sent));
            Assert.Equal(1, Support.BetCount() - sent);
            // Accepted is sent only once the bet shows Bet. Otherwise the acceptance may arrive
            // before there is a bet to match.
            Support.WaitFor(() => controller.GetProgression().CurrentBet.Status == DisplayMode.Bet, "the bet's confirmation");
            Send(gameSocket.Task.Result, Evo.Accepted("g1", 10000), Evo.Resolved("g1", "Banker"));
            // A 10000 Banker win pays 19500, so the profit is 19500 - 10000 = 9500.
            Support.WaitFor(() => controller.GetProfit() == 9500, "the settled profit");
        }
        finally
        {
            // The statics are cleared before the process is disposed, so none of them still refers
            // to it. A null process casts to null, hence the "?.".
            var chrome = (LocalChromeProcess)ChromeMagnager.ChromeProcess;
            ChromeMagnager.ChromeProcess = null;
            ChromeMagnager.ActiveSession = null;
            chrome?.Dispose();
            Support.Stop(controller);
        }
    }
}

/// <summary>The page methods on pages of the installed Chromium.</summary>
public class PageTests
{
    private static async Task<Microsoft.Playwright.IPage> Page(Microsoft.Playwright.IBrowser browser, string html)
    {
        var page = await browser.NewPageAsync();
        await page.SetContentAsync(html);
        return page;
    }

    [Fact]
    public async Task The_lobby_is_entered_on_its_own_page_and_a_framed_game_is_told_by_its_frame_title()
    {
        using var playwright = await Microsoft.Playwright.Playwright.CreateAsync();
        // --no-sandbox lets Chromium start where its sandbox cannot be set up.
        await using var browser = await playwright.Chromium.LaunchAsync(new() { ExecutablePath = Browser.Chrome.GetChromeInstallPath(), Args = new[] { "--no-sandbox" } });

        var lobby = new EvolutionGameAdapter();
        var page = await Page(browser, "<button id='category-navigator-baccarat'>B</button>");
        lobby.HookWebSocket(page, PageKind.Lobby);
        // The lobby hook enters the game through the button with id category-navigator-baccarat.
        Assert.True(await lobby.TryEnterGame(page));

        // The top page's title is "Site", so the kind has to come from the iframe's own title.
        page = await Page(browser, "<title>Site</title><iframe srcdoc='<title>Pragmatic Play</title>'></iframe>");
        Assert.Equal(PageKind.MultiVideo, await PragmaticBaccaratProvider.DetectPageKindAsync(page));
    }
}
