using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.Playwright;

internal class PragmaticBaccaratProvider : GameAutomation
{
    /// <summary>
    /// Six per-area stake totals; in this class only OnGame touches them, clearing them through
    /// Reset at each new game.
    /// </summary>
    private BetTotals betTotals = new BetTotals();
    /// <summary>
    /// ChipDenominations returns this list itself, not a copy, so callers share it.
    /// </summary>
    private readonly List<uint> chipDenominations = new List<uint> { 1000u, 5000u, 10000u, 25000u, 100000u, 500000u };

    /// <summary>
    /// BetSizes returns this list itself, not a copy.
    /// </summary>
    private readonly List<uint> betSizes = new List<uint> { 1000u, 5000u, 10000u, 25000u, 100000u, 500000u };

    /// <summary>
    ///     프라그마틱 게임 이름
    /// </summary>
    public override string Name => "프라그마틱";

    /// <summary>
    ///     프라그마틱 게임의 윈도우 타이틀이 "Pragmatic Play | Lobby"가 되면 됩니다.
    /// </summary>
    public static async Task<bool> IsLobbyTitleAsync(IPage popup)
    {
        try
        {
            // The assertion keeps retrying for up to 10 s until the title matches exactly; a
            // timeout or any other exception lands in the empty catch and yields false.
            await Assertions.Expect(popup).ToHaveTitleAsync("Pragmatic Play | Lobby", new PageAssertionsToHaveTitleOptions
            {
                Timeout = 10000f
            });
            return true;
        }
        catch
        {
        }

        return false;
    }

    /// <summary>
    ///     프라그마틱 게임 타입 감지
    /// </summary>
    public static async Task<PageKind> DetectPageKindAsync(IPage page)
    {
        string metaString = await page.Locator("title").TextContentAsync();
        if (metaString != null && metaString.Contains("Pragmatic Play"))
        {
            return PageKind.Normal; // 일반게임
        }

        // The frame's title is read only when an iframe exists, so a page without one goes
        // straight to Unknown instead of waiting on a missing frame.
        if ((await page.Locator("iframe").CountAsync()) > 0)
        {
            metaString = await page.FrameLocator("iframe").Locator("title").TextContentAsync();
            if (metaString != null && metaString.Contains("Pragmatic Play"))
            {
                return PageKind.MultiVideo; // 멀티비디오게임
            }
        }

        return PageKind.Unknown; // 모르는게임
    }

    /// <summary>
    ///     게임화면 열렸을 때 1회 실행
    /// </summary>
    public override bool HookWebSocket(IPage page, PageKind kind)
    {
        // The base hook must succeed first. Each successful call subscribes one more Response
        // handler to the page.
        if (!base.HookWebSocket(page, kind))
        {
            return false;
        }

        // Runs for every HTTP response. A substring of the URL picks the parser, and the body is
        // decoded as UTF-8 without a BOM. The catch keeps a failed body read or parse from
        // escaping this async event handler.
        page.Response += async (_, response) =>
        {
            try
            {
                if (response.Url.Contains("api/lobby/tables"))
                {
                    // Fills tablesByGameId, which the lobby frame handlers later need to translate
                    // ids.
                    ParseLobbyTables(new UTF8Encoding(false).GetString(await response.BodyAsync()));
                }
                else if (response.Url.Contains("ko/table_name.json"))
                {
                    // Fills tableNames, keyed by title key, for TryGetTableName.
                    ParseTableNames(new UTF8Encoding(false).GetString(await response.BodyAsync()));
                }
                else if (response.Url.Contains("cgibin/balance.jsp"))
                {
                    // This endpoint answers in XML, while the wallet endpoint below answers in
                    // JSON.
                    ParseBalance(new UTF8Encoding(false).GetString(await response.BodyAsync()), isJson: false);
                }
                else if (response.Url.Contains("api/wallet/balance"))
                {
                    ParseBalance(new UTF8Encoding(false).GetString(await response.BodyAsync()), isJson: true);
                }
            }
            catch
            {
            }
        };
        return true;
    }

    /// <summary>
    ///     배팅 버튼 클릭
    /// </summary>
    public override async Task<bool> PlaceBet(int betSlot, uint chip, int count = 1)
    {
        // Returns true without touching the page.
        return true;
    }

    /// <summary>
    ///     배팅: the stake goes out as chips on the bet panel; the placed sum is returned.
    /// </summary>
    public override async Task<uint> SendBet(string tableId, string gameId, int betSlot, uint amount)
    {
        // Only the slot and amount are used here; the table and game ids are ignored.
        return await BetByChips(betSlot, amount);
    }

    /// <summary>
    ///     Locator in the game document: the page itself, or its iframe on a MultiVideo page.
    /// </summary>
    private ILocator GameLocator(IPage popup, string selector)
    {
        // Any state other than Normal, Unknown included, resolves the selector inside the first
        // iframe.
        return State() == PageKind.Normal ? popup.Locator(selector) : popup.FrameLocator("iframe").Locator(selector);
    }

    /// <summary>
    ///     멀티플레이 열기
    /// </summary>
    public override async Task<bool> TryStartRound(IPage? popup)
    {
        try
        {
            // Only Normal and MultiVideo pages are handled; a null or closed page or any other
            // kind returns false before any click.
            if (popup is null || popup.IsClosed || (State() != PageKind.Normal && State() != PageKind.MultiVideo))
            {
                return false;
            }

            // The click waits up to 10 s for the button to become actionable; a timeout throws and
            // ends in false.
            await GameLocator(popup, "button[data-testid='multiplay-button']").ClickAsync(new LocatorClickOptions { Timeout = 10000f });
        }
        catch (Exception)
        {
            return false;
        }

        return true;
    }

    public override async Task<bool> TryCollectWin(IPage popup)
    {
        // Collecting a win is the same multiplay click as starting a round.
        return await TryStartRound(popup);
    }

    /// <summary>
    ///     게임 화면이 2초 안에 보이는지 확인
    /// </summary>
    public override async Task<bool> TryRefreshPage(IPage popup)
    {
        try
        {
            // Nothing is reloaded: the result only says whether the game body became visible
            // within 2 s.
            await Assertions.Expect(GameLocator(popup, "body")).ToBeVisibleAsync(new LocatorAssertionsToBeVisibleOptions { Timeout = 2000f });
        }
        catch
        {
            return false;
        }

        return true;
    }

    /// <summary>
    ///     게임내 (바카라 테이블이 있는) 로비 열기
    /// </summary>
    public override async Task<bool> TryEnterGame(IPage popup)
    {
        try
        {
            if (popup is null || popup.IsClosed)
            {
                return false;
            }

            ILocator categoryLocator;
            if (State() == PageKind.Normal)
            {
                categoryLocator = popup.Locator("a[data-testid='lobby-category-baccarat']");
            }
            else
            {
                if (State() != PageKind.MultiVideo)
                {
                    return false;
                }

                categoryLocator = popup.FrameLocator("iframe")
                    .Locator("a[data-testid='lobby-category-baccarat']");
            }

            // IsEnabledAsync also waits for the link to appear; if it doesn't appear within 10 s
            // it throws and the method returns false.
            if (!await categoryLocator.IsEnabledAsync(new LocatorIsEnabledOptions { Timeout = 10000f }))
            {
                return false;
            }

            // The button is held for 10 ms between press and release.
            await categoryLocator.ClickAsync(new LocatorClickOptions { Delay = 10f, Timeout = 10000f, ClickCount = 1 });
        }
        catch (Exception)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    ///     게임내 로비에서 탑-좌측 메뉴 열기
    /// </summary>
    public override async Task<bool> TryLeaveGame(IPage popup)
    {
        try
        {
            if (popup is null || popup.IsClosed)
            {
                return false;
            }

            ILocator? metaLocator = null;
            // The ^= test matches any class attribute that begins with this prefix, so whatever
            // follows the prefix doesn't matter.
            var selector = "div[class^='NavIconWrapper_navIconWrapper']";
            switch (State())
            {
                case PageKind.Normal:
                    // On a Normal page the URL decides the depth: a baccaratgame/ page holds the
                    // icon in the top document, a launcher/ page holds it one iframe down.
                    switch (GetPageLocation(popup))
                    {
                        case PageLocation.Baccarat:
                            metaLocator = popup.Locator(selector);
                            break;
                        case PageLocation.Launcher:
                            metaLocator = popup.FrameLocator("iframe")
                                .Locator(selector);
                            break;
                    }

                    break;
                case PageKind.MultiVideo:
                    // MultiVideo pages nest the icon two iframes deep.
                    metaLocator = popup.FrameLocator("iframe")
                        .FrameLocator("iframe")
                        .Locator(selector);
                    break;
            }

            // An unknown state or location leaves no locator, and that counts as success without
            // any click.
            if (metaLocator == null)
            {
                return true;
            }

            // Several icons can match; only the first is checked and clicked.
            if (!await metaLocator.Nth(0).IsEnabledAsync(new LocatorIsEnabledOptions { Timeout = 10000f }))
            {
                return false;
            }

            // The click gets 1 s because the 10 s enabled check above has already found the icon.
            await metaLocator.Nth(0).ClickAsync(
                new LocatorClickOptions { Delay = 10f, Timeout = 1000f, ClickCount = 1 });
        }
        catch (Exception)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    ///     로비에서 테이블 ID로 테이블을 찾아 클릭
    ///     테이블이 보이지 않으면 스크롤하여 찾음
    /// </summary>
    public override async Task<bool> TrySelectTable(IPage popup, string tableId, string tableName, SortOrder sortOrder)
    {
        try
        {
            if (popup is null || popup.IsClosed)
            {
                return false;
            }

            // Prefix match on the id, so tableId "ab12" also matches a div whose id is "ab12x".
            var selector = $"div[id^='{tableId}']";
            var metaLocator = State() == PageKind.Normal
                ? popup.Locator(selector)
                : popup.FrameLocator("iframe")
                    .Locator(selector);

            // When the table isn't rendered, the pointer is first hovered over the list container
            // so that the wheel events scroll it.
            if (await metaLocator.CountAsync() <= 0)
            {
                // 넓은 화면에서 해당 테이블이 없으면 스크롤 시도
                selector = "//div[@id='root']/div[2]";
                await (State() == PageKind.Normal
                        ? popup.Locator(selector)
                        : popup.FrameLocator("iframe")
                            .Locator(selector))
                    .HoverAsync();
                // At most five 1000 px wheel steps with a 1 s pause after each; the count is
                // checked before every step, so a table that shows up after the second step stops
                // the loop there.
                for (int i = 5; i > 0 && await metaLocator.CountAsync() <= 0; i--)
                {
                    await popup.Mouse.WheelAsync(0f, 1000f);
                    await Task.Delay(1000);
                }
            }

            // A table still missing makes this wait 5 s and throw, which ends in false.
            if (!await metaLocator.IsEnabledAsync(new LocatorIsEnabledOptions { Timeout = 5000f }))
            {
                return false;
            }

            // If more than one element matches, Playwright's strict locator throws and the method
            // returns false.
            await metaLocator.ClickAsync(new LocatorClickOptions { Delay = 10f, Timeout = 1000f, ClickCount = 1 });
        }
        catch (Exception)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    ///     로비 웹소켓 주소('/ws'로 끝남)인지 체크.
    /// </summary>
    protected override bool TryParseLobbyUrl(string url, out string tableId)
    {
        tableId = "";
        // Only the last three characters are compared, and the length must exceed 3, so "/ws"
        // alone fails. No table id is ever produced here.
        if (url.Length > 3 && url[^3..] == "/ws")
        {
            return true;
        }

        return false;
    }

    /// <summary>
    ///     멀티 게임 웹소켓 주소에서 테이블 ID 추출.
    /// </summary>
    protected override bool TryParseMultiUrl(string url, out string tableId)
    {
        tableId = "";
        // JSESSIONID must come directly before tableId. The capture runs to the next '&' or the
        // end, so "...JSESSIONID=x1&tableId=t9&lang=ko" gives "t9".
        var match = Regex.Match(url, "JSESSIONID=[^&]+&tableId=([^&]+)");
        if (match.Success)
        {
            tableId = match.Groups[1].Value;
        }

        return match.Success;
    }

    /// <summary>
    ///     공유 웹소켓 주소가 아닌 독립형 주소가 필요한 게임 체크
    /// </summary>
    protected override bool IsGameSocketUrl(string url)
    {
        // No URL is ever treated as a standalone game socket.
        return false;
    }

    /// <summary>
    ///     ws 전송용 메시지 핸들러
    /// </summary>
    protected override void OnMultiFrame(object? sender, IWebSocketFrame frame)
    {
        reciveMutli(frame.Text);
    }

    /// <summary>
    ///     게임방 페이로드 분석. The controller hands every payload without "lobby." here, so JSON
    ///     lobby payloads go on to the lobby handler.
    /// </summary>
    protected override void reciveMutli(string payload)
    {
        // A payload that starts with '{' after whitespace is JSON and goes to the lobby parser;
        // everything else is parsed as XML.
        if (payload != null && payload.TrimStart().StartsWith('{'))
        {
            reciveLobby(payload);
            return;
        }

        try
        {
            var xmlDocument = new XmlDocument();
            // A null payload becomes "", which LoadXml rejects; the catch drops it.
            xmlDocument.LoadXml(payload ?? "");
            var documentElement = xmlDocument.DocumentElement;
            if (documentElement == null)
            {
                return;
            }

            var name = documentElement.Name;
            // The root element name picks the handler. Unknown names are ignored, and "command"
            // reaches an empty handler.
            switch (name)
            {
                case "game":
                    OnGame(documentElement); // 게임 로드 성공
                    break;
                case "bets":
                    OnBets(documentElement); // 배팅 성공
                    break;
                case "command":
                    OnCommand(documentElement); // 핸드 히스토리 날아옴
                    break;
                case "timer":
                    OnTimer(documentElement); // 배팅 타이머
                    break;
                case "statistic":
                    OnStatistic(documentElement); // 결과 통계
                    break;
                case "betstats":
                    OnBetStats(documentElement); // 배팅 통계
                    break;
                case "gameresult":
                    OnGameResult(documentElement); // 게임 결과
                    break;
                case "card":
                    OnCard(documentElement); // 게임 카드
                    break;
                case "subscribe":
                    OnSubscribe(documentElement);
                    break;
                default:
                    return;
                case "betsopen":
                case "betsclosed":
                case "startDealing":
                    OnRoundState(documentElement);
                    break;
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    ///     일반 네트워크 메시지 핸들러
    /// </summary>
    protected override void OnLobbyFrame(object? sender, IWebSocketFrame frame)
    {
        reciveLobby(frame.Text);
    }

    protected override void reciveLobby(string payload)
    {
        try
        {
            // Payloads that aren't JSON throw here and are dropped. The document is disposed when
            // this method ends, so HandleLobbyMessage must finish with its elements before
            // returning.
            using var jsonDocument = JsonDocument.Parse(payload ?? "");
            HandleLobbyMessage(jsonDocument.RootElement);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Game socket frames are ignored.
    /// </summary>
    protected override void OnGameFrame(object? sender, IWebSocketFrame frame)
    {
    }

    protected void ParseLobbyTables(string json)
    {
        try
        {
            using JsonDocument jsonDocument = JsonDocument.Parse(json);
            // The root must have a "tables" array. A row without game, operatorGameId, id or
            // title.key throws and stops the rest of the rows, but entries already stored stay.
            foreach (var item in jsonDocument.RootElement.GetProperty("tables").EnumerateArray())
            {
                if (item.GetProperty("game").GetString() != "baccarat")
                {
                    continue;
                }

                var gameId = item.GetProperty("operatorGameId").GetString() ?? "";
                if (gameId == string.Empty)
                {
                    continue;
                }

                var tableId = item.GetProperty("id").GetString() ?? "";
                if (tableId == string.Empty)
                {
                    continue;
                }

                var titleKey = item.GetProperty("title").GetProperty("key").GetString() ?? "";
                if (titleKey != string.Empty)
                {
                    // A later row with the same game id overwrites the earlier one. Item1 is the
                    // table id and Item2 is the title key.
                    tablesByGameId[gameId] = new Tuple<string, string>(tableId, titleKey);
                }
            }
        }
        catch (Exception)
        {
        }
    }

    protected void ParseTableNames(string json)
    {
        try
        {
            using JsonDocument jsonDocument = JsonDocument.Parse(json);
            foreach (var property in jsonDocument.RootElement.GetProperty("game").EnumerateObject())
            {
                // Add throws on a duplicate key, so loading the same names file a second time
                // stops at its first entry and adds nothing.
                tableNames.Add(property.Name, property.Value.GetString() ?? "");
            }
        }
        catch (Exception)
        {
        }
    }

    protected void ParseBalance(string payload, bool isJson)
    {
        try
        {
            // -1 is the "not read" value; only non-negative balances are reported.
            var balance = -1.0;
            if (isJson)
            {
                using JsonDocument jsonDocument = JsonDocument.Parse(payload);
                balance = ParseNumber(jsonDocument.RootElement.GetProperty("balance"));
            }
            else
            {
                var xmlDocument = new XmlDocument();
                xmlDocument.LoadXml(payload);
                // A missing balance node gives double.Parse(""), which throws, so nothing is
                // reported. Parsing uses the current culture.
                balance = double.Parse(xmlDocument.DocumentElement?.SelectSingleNode("balance")?.InnerText ?? "");
            }

            if (balance >= 0.0)
            {
                // The cast drops any fraction: 1234.99 is reported as 1234.
                RaiseBalanceReported((ulong)balance);
            }
        }
        catch
        {
        }
    }

    private void HandleLobbyMessage(JsonElement element)
    {
        // Messages carrying tableType describe a table; all others are updates. Their tableId
        // holds the lobby key, which tablesByGameId maps to the page's table id.
        if (element.TryGetProperty("tableType", out _))
        {
            HandleTableInfo(element);
            return;
        }

        if ((element.GetProperty("tableId").GetString() ?? "") == string.Empty)
        {
            return;
        }

        if (!TryGetTableId(element.GetProperty("tableId").GetString() ?? "", out var tableId))
        {
            return;
        }

        if (element.TryGetProperty("gameResult", out var result))
        {
            // Recent results are reported as a road string with the flag set to true.
            RaisePlayerInfoChanged(tableId ?? "", ParseGameResults(result), true);
        }

        if (element.TryGetProperty("statistics", out result))
        {
            // statistics is a JSON string holding an array; an empty array clears the road (empty
            // string, flag false). GetArrayLength throws if that string holds anything other than
            // an array.
            using var statistics = JsonDocument.Parse(result.GetString() ?? "");
            if (statistics.RootElement.GetArrayLength() == 0)
            {
                RaisePlayerInfoChanged(tableId ?? "", "", false);
            }
        }
    }

    private void HandleTableInfo(JsonElement element)
    {
        // Only tables of type BACCARAT, subtype speedbaccarat, with no variant and a name without
        // "Korean" are registered.
        if ((element.GetProperty("tableType").GetString() ?? "") != "BACCARAT")
        {
            return;
        }

        if ((element.GetProperty("tableSubtype").GetString() ?? "") != "speedbaccarat")
        {
            return;
        }

        if (element.TryGetProperty("tableVariant", out _))
        {
            return;
        }

        var name = element.GetProperty("tableName").GetString() ?? "";
        if (name == string.Empty || name.Contains("Korean", StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        var key = element.GetProperty("tableId").GetString() ?? "";
        if (key == string.Empty)
        {
            return;
        }

        if (!TryGetTableId(key, out var tableId))
        {
            return;
        }

        // The localized name from tableNames wins; the message's own tableName is the fallback.
        if (!TryGetTableName(key, out var tableName))
        {
            tableName = name;
        }

        var open = element.GetProperty("tableOpen").GetBoolean();
        var limits = element.GetProperty("tableLimits");
        var minBet = ParseNumber(limits.GetProperty("minBet"));
        var maxBet = ParseNumber(limits.GetProperty("maxBet"));
        var road = ParseGameResults(element.GetProperty("gameResult"));
        // Bet limits are truncated to uint. The table is registered before its road and status are
        // sent.
        RaisePlayerRegistered(tableId ?? "", "", tableName ?? "", SortOrder.Ascending, (uint)minBet, (uint)maxBet, false, open, 0);
        // An empty road, which also covers 20 or more results, falls back to the big road built
        // from the statistics string.
        if (road == string.Empty)
        {
            road = ParseBigRoad(element.GetProperty("statistics").GetString() ?? "");
        }

        RaisePlayerInfoChanged(tableId ?? "", road, false);
        // An open table is reported as Info and a closed one as Warning.
        RaisePlayerStatusChanged(tableId ?? "", open ? RoomStatus.Info : RoomStatus.Warning, "");
    }

    /// <summary>
    /// Maps a lobby key to the stored table id; the out value is "" on failure.
    /// </summary>
    private bool TryGetTableId(string gameId, out string? tableId)
    {
        tableId = "";
        if (!tablesByGameId.TryGetValue(gameId, out var value))
        {
            return false;
        }

        tableId = value.Item1;
        return true;
    }

    /// <summary>
    /// Two lookups: lobby key to title key (Item2), then title key to localized name. A miss in
    /// either returns false.
    /// </summary>
    private bool TryGetTableName(string gameId, out string? tableName)
    {
        tableName = "";
        if (!tablesByGameId.TryGetValue(gameId, out var value) ||
            !tableNames.TryGetValue(value.Item2, out var name))
        {
            return false;
        }

        tableName = name;
        return true;
    }

    private static string ParseGameResults(JsonElement element)
    {
        var road = "";
        // Twenty or more entries give "", which makes HandleTableInfo use the big road. Otherwise
        // [PLAYER_WIN, TIE, BANKER_WIN] becomes "PTB", any other winner adds "X", and an empty
        // winner ends the string.
        if (element.EnumerateArray().Count() >= 20)
        {
            return road;
        }

        foreach (var item in element.EnumerateArray())
        {
            var winner = item.GetProperty("winner").GetString() ?? "";
            if (winner == string.Empty)
            {
                break;
            }

            road += winner switch { "PLAYER_WIN" => "P", "BANKER_WIN" => "B", "TIE" => "T", _ => "X" };
        }

        return road;
    }

    private static string ParseBigRoad(string json)
    {
        var list = new List<string[]>();
        // Escaped quotes are unescaped first. Each entry keeps at most its first six cells, and
        // slots it doesn't fill stay null.
        using (var jsonDocument = JsonDocument.Parse(json.Replace("\\\"", "\"")))
        {
            using var enumerator = jsonDocument.RootElement.EnumerateArray();
            while (enumerator.MoveNext())
            {
                var item = enumerator.Current;
                var array = new string[6];
                var num = 0;
                foreach (var item2 in item.EnumerateArray())
                {
                    array[num++] = item2.GetString() ?? "";
                    if (num >= 6)
                    {
                        break;
                    }
                }

                list.Add(array);
            }
        }

        var text = "";
        var strArray = "PB";
        // Adds the cell's first letter plus one 'T' for each unit of the digit at index 2: "B02"
        // adds "BTT" and "P00" adds "P". A non-digit there yields -1 and adds nothing.
        void AppendResult(string item)
        {
            text += item[0];
            var numericValue = (int)char.GetNumericValue(item[2]);
            if (numericValue > 0)
            {
                text += new string('T', numericValue);
            }
        }

        // Each entry is walked as a column, stopping at the first cell that isn't 3 characters
        // long or doesn't start with P or B.
        for (var i = 0; i < list.Count; i++)
        {
            var array2 = list[i];
            for (var j = 0; j < 6; j++)
            {
                if (array2[j]?.Length != 3 || !strArray.Contains(array2[j][0]))
                {
                    break;
                }

                // Cells that share the top cell's letter are appended. At the first cell that
                // differs, the run moves sideways along row j-1 of the following entries while
                // they keep the top letter, and then this entry ends. Example: entries
                // ["B00","B01","P00"] and ["P00","B00"] give "B", "BT", "B", then "P", so "BBTBP".
                if (j <= 0 || array2[0][0] == array2[j][0])
                {
                    AppendResult(array2[j]);
                    continue;
                }

                for (var k = i + 1; k < list.Count; k++)
                {
                    var array3 = list[k];
                    if (array3[j - 1]?.Length != 3 || !strArray.Contains(array3[j - 1][0]) || array2[0][0] != array3[j - 1][0])
                    {
                        break;
                    }

                    AppendResult(array3[j - 1]);
                }

                break;
            }
        }

        return text;
    }

    private void OnSubscribe(XmlElement element)
    {
        // The subscription status is computed and discarded; nothing acts on it.
        _ = (element.Attributes["status"]?.Value ?? "") == "success";
    }

    private void OnGame(XmlElement element)
    {
        var gameId = element.Attributes["id"]?.Value;
        var gameNumber = element.InnerText;
        var tableId = element.Attributes["table"]?.Value;
        // Stake totals are cleared before the new game is announced. The inner text is passed on
        // as the game number.
        betTotals.Reset();
        RaiseNewGameStarted(tableId ?? "", gameId ?? "", gameNumber ?? "");
    }

    private void OnTimer(XmlElement element)
    {
        var gameId = element.Attributes["id"]?.Value;
        var tableId = element.Attributes["table"]?.Value;
        if (!uint.TryParse(element?.InnerText, out var seconds))
        {
            return;
        }

        // A positive count means betting is open and zero means closed. The time is passed in
        // milliseconds, so 15 becomes 15000. A non-numeric body is ignored.
        RaiseStatusChanged(tableId ?? "", seconds > 0 ? ColorScheme.BettingOpen : ColorScheme.BettingClosed, gameId ?? "", "", seconds * 1000u);
    }

    private void OnBetStats(XmlElement element)
    {
        var tableId = element.Attributes["table"]?.Value;
        try
        {
            BetTally tallies = new BetTally();
            // player, banker and tie fill tally slots 0 to 2. A missing node leaves its slot at
            // its default, but a missing attribute throws and drops the whole message. Percentages
            // are truncated, so "33.7" becomes 33.
            var sides = new string[3] { "player", "banker", "tie" };
            for (var i = 0; i < sides.Length; i++)
            {
                var xmlNode = element.SelectSingleNode(sides[i]);
                if (xmlNode != null)
                {
                    ref BetTally.OutcomeTally tally = ref tallies.tallies[i];
                    tally.Amount = double.Parse(xmlNode.Attributes?["total"]?.Value ?? "");
                    tally.BettorCount = uint.Parse(xmlNode.Attributes?["count"]?.Value ?? "");
                    tally.Percentage = (uint)float.Parse(xmlNode.Attributes?["percentage"]?.Value ?? "");
                }
            }

            // The totalBets count is required; without it the message is dropped.
            tallies.BettorCount = uint.Parse(element.SelectSingleNode("totalBets")?.Attributes?["count"]?.Value ?? "");
            RaiseStatisticsReceived(tableId ?? "", "", tallies);
        }
        catch (Exception)
        {
        }
    }

    private void OnStatistic(XmlElement element)
    {
        try
        {
            var tableId = element.Attributes["table"]?.Value;
            using var jsonDocument = JsonDocument.Parse(element.InnerText ?? "");
            // beadPlate is an array of columns, and at most six cells of each are read. Empty
            // cells and '-' are skipped; B becomes P, G becomes T, R becomes B, and any other
            // first letter becomes X.
            var beadPlate = jsonDocument.RootElement.GetProperty("beadPlate");
            var road = "";
            foreach (var item in beadPlate.EnumerateArray())
            {
                for (var i = 0; i < 6 && i < item.EnumerateArray().Count(); i++)
                {
                    var cell = item[i].GetString();
                    if (cell == null || cell.Length <= 0)
                    {
                        continue;
                    }

                    switch (cell[0])
                    {
                        case '-':
                            continue;
                        case 'B':
                            road += "P";
                            continue;
                        case 'G':
                            road += "T";
                            continue;
                        case 'R':
                            road += "B";
                            continue;
                    }

                    road += "X";
                }
            }

            RaiseResultReceived(tableId ?? "", road);
        }
        catch (Exception)
        {
        }
    }

    private void OnCard(XmlElement element)
    {
        try
        {
            var tableId = element.Attributes["table"]?.Value;
            var place = element.Attributes["place"]?.Value;
            bool player = place == "player";
            // The first character is the rank (1–9, '0' for 10, J, Q, K = 11–13) and the second
            // the suit (S 0, H 1, C 2, D 3). The card value is suit * 13 + rank, so "KD" gives 52
            // and "1S" gives 1. Anything else gives 0.
            static int Decode(string cards)
            {
                if (cards.Length < 2)
                {
                    return 0;
                }

                int suit;
                switch (cards[1])
                {
                    case 'C':
                        suit = 2;
                        break;
                    case 'D':
                        suit = 3;
                        break;
                    case 'H':
                        suit = 1;
                        break;
                    case 'S':
                        suit = 0;
                        break;
                    default:
                        return 0;
                }

                int rank;
                if (cards[0] >= '1' && cards[0] <= '9')
                {
                    // The digit characters '1' to '9' give 1 to 9; a ten is written as '0'.
                    rank = cards[0] - '0';
                }
                else
                {
                    switch (cards[0])
                    {
                        case '0':
                            rank = 10;
                            break;
                        case 'J':
                            rank = 11;
                            break;
                        case 'K':
                            rank = 13;
                            break;
                        case 'Q':
                            rank = 12;
                            break;
                        default:
                            return 0;
                    }
                }

                return suit * 13 + rank;
            }
            // A missing sc attribute decodes to 0, and that 0 is still reported.
            var card = Decode(element.Attributes["sc"]?.Value ?? "");
            RaiseCardDealt(tableId ?? "", "", player, (uint)card);
        }
        catch
        {
        }
    }

    private void OnGameResult(XmlElement element)
    {
        try
        {
            var tableId = element.Attributes["table"]?.Value;
            var gameId = element.Attributes["id"]?.Value;
            var time = element.Attributes["time"]?.Value;
            // The outcome letter's character code fills the low bits and the pair flags take bits
            // 16 and 17. A banker win with a player pair is 66 | 65536 = 65602. An unknown result
            // sends 0 plus any pair bits.
            uint result = element.Attributes["result"]?.Value switch
            {
                "player" => 'P',
                "banker" => 'B',
                "tie" => 'T',
                _ => 0u,
            };

            if (element.Attributes["player_pair"]?.Value == "true")
            {
                result |= 1 << 16;
            }

            if (element.Attributes["banker_pair"]?.Value == "true")
            {
                result |= 1 << 17;
            }

            RaisePayoutReceived(tableId ?? "", gameId ?? "", time ?? "", result);
        }
        catch
        {
        }
    }

    private void OnCommand(XmlElement element)
    {
    }

    private void OnBets(XmlElement element)
    {
        try
        {
            var tableId = element.Attributes["table"]?.Value;
            // Six slots indexed by betcode. Codes outside 0–5 are ignored and left out of the
            // total. A repeated code keeps its last amount in the slot, but both amounts count
            // toward the total: 1000 then 2000 on code 0 gives slot 2000 and total 3000.
            var amounts = new ulong[6];
            var total = 0uL;
            var bets = element.SelectNodes("bet");
            for (var i = 0; i < (bets?.Count ?? 0); i++)
            {
                var xmlNode = bets![i];
                var betCode = int.Parse(xmlNode?.Attributes?["betcode"]?.Value ?? "");
                var amount = ulong.Parse(xmlNode?.Attributes?["amount"]?.Value ?? "");
                if (betCode >= 0 && betCode < 6)
                {
                    amounts[betCode] = amount;
                    total += amount;
                }
            }

            RaiseHistoryReceived(tableId ?? "", "", 0u, amounts, total);
        }
        catch
        {
        }
    }

    private void OnRoundState(XmlElement element)
    {
        try
        {
            var tableId = element.Attributes["table"]?.Value;
            ColorScheme status;
            // The element name alone decides the state; no countdown is sent, so the time is 0.
            switch (element.Name)
            {
                case "betsopen":
                    status = ColorScheme.BettingOpen;
                    break;
                case "betsclosed":
                    status = ColorScheme.BettingClosed;
                    break;
                case "startDealing":
                    status = ColorScheme.Dealing;
                    break;
                default:
                    return;
            }

            RaiseStatusChanged(tableId ?? "", status, "", "", 0u);
        }
        catch
        {
        }
    }

    protected override List<uint> ChipDenominations()
    {
        return chipDenominations;
    }

    protected override List<uint> BetSizes()
    {
        return betSizes;
    }

    protected static PageLocation GetPageLocation(IPage? page)
    {
        if (page == null)
        {
            return PageLocation.Unknown;
        }

        // The trailing slash is part of the check, so ".../launcher" without it is Unknown.
        if (page.Url.EndsWith("launcher/"))
        {
            return PageLocation.Launcher;
        }

        if (!page.Url.EndsWith("baccaratgame/"))
        {
            return PageLocation.Unknown;
        }

        return PageLocation.Baccarat;
    }

    /// <summary>
    /// A struct that wraps an array, so copies of it share the same six totals. Slot 5 is reachable
    /// only through GetExtraArea and SetExtraArea.
    /// </summary>
    private struct BetTotals
    {
        public ulong[] areaTotals;

        public ulong player
        {
            get => areaTotals[0];
            set => areaTotals[0] = value;
        }

        public ulong banker
        {
            get => areaTotals[1];
            set => areaTotals[1] = value;
        }

        public ulong tie
        {
            get => areaTotals[2];
            set => areaTotals[2] = value;
        }

        public ulong playerPair
        {
            get => areaTotals[3];
            set => areaTotals[3] = value;
        }

        public ulong bankerPair
        {
            get => areaTotals[4];
            set => areaTotals[4] = value;
        }

        /// <summary>
        /// Only this constructor allocates the array; default(BetTotals) leaves it null.
        /// </summary>
        public BetTotals()
        {
            areaTotals = new ulong[6];
        }

        public void Reset()
        {
            Array.Fill(areaTotals, 0uL);
        }

        public ulong GetExtraArea()
        {
            return areaTotals[5];
        }

        public void SetExtraArea(ulong amount)
        {
            areaTotals[5] = amount;
        }

        /// <summary>
        /// Sums all six slots, the extra area included.
        /// </summary>
        public ulong GetTotalAmount()
        {
            var num = 0uL;
            for (var i = 0; i < 6; i++)
            {
                num += areaTotals[i];
            }

            return num;
        }
    }

    protected enum PageLocation
    {
        Unknown,
        Baccarat,
        Launcher
    }

    /// <summary>
    /// Static, so every instance shares it. ParseLobbyTables fills it and TryGetTableId and
    /// TryGetTableName read it.
    /// </summary>
    private static Dictionary<string, Tuple<string, string>> tablesByGameId = new Dictionary<string, Tuple<string, string>>();

    /// <summary>
    /// Title key to localized name, shared by every instance and filled with Add.
    /// </summary>
    private static Dictionary<string, string> tableNames = new Dictionary<string, string>();
}
