using AutoPlex;
using Xunit;

/// <summary>Jobs 11 and 12: each Evolution and Pragmatic message kind gives its events.</summary>
public class AdapterTests
{
    /// <summary>Every event the game raises, as one line each.</summary>
    private static List<string> Record(GameAutomation game)
    {
        var seen = new List<string>();
        // Each handler writes one line with its arguments, so the events from one frame compare as
        // a single string in the order they were raised.
        game.PlayerRegistered += (_, id, sub, name, order, min, max, a, b, i) => seen.Add($"PlayerRegistered({id},{sub},{name},{order},{min},{max})");
        game.PlayerInfoChanged += (_, id, road, append) => seen.Add($"PlayerInfoChanged({id},{road},{append})");
        game.PlayerStatusChanged += (_, id, status, dealer) => seen.Add($"PlayerStatusChanged({id},{status},{dealer})");
        game.TableOpened += (_, id, name) => seen.Add($"TableOpened({id},{name})");
        game.TableClosed += (_, id) => seen.Add($"TableClosed({id})");
        game.RoundDataReceived += (_, id, active, dealer, status, gameId, number, cards, result, ms) =>
            seen.Add($"RoundDataReceived({id},{active},{dealer},{status},{gameId},{number},{string.Join(",", cards[0])}|{string.Join(",", cards[1])},0x{result:X},{ms})");
        game.StatusChanged += (_, id, status, gameId, number, ms) => seen.Add($"StatusChanged({id},{status},{gameId},{number},{ms})");
        game.NewGameStarted += (_, id, gameId, number) => seen.Add($"NewGameStarted({id},{gameId},{number})");
        game.ResultReceived += (_, id, road) => seen.Add($"ResultReceived({id},{road})");
        game.CardDealt += (_, id, gameId, side, card) => seen.Add($"CardDealt({id},{gameId},{side},{card})");
        game.StatisticsReceived += (_, id, gameId, tally) => seen.Add($"StatisticsReceived({id},{gameId},{tally.BettorCount},P={tally.Player.Amount}/{tally.Player.BettorCount}/{tally.Player.Percentage})");
        game.HistoryReceived += (_, id, gameId, code, amounts, total) => seen.Add($"HistoryReceived({id},{gameId},{code},{string.Join(",", amounts)},{total})");
        game.BalanceReported += (_, balance) => seen.Add($"BalanceReported({balance})");
        game.PayoutReceived += (_, id, gameId, number, result) => seen.Add($"PayoutReceived({id},{gameId},{number},0x{result:X})");
        return seen;
    }

    [Fact]
    public void Evolution_lobby_and_table_frames_give_their_events_and_a_malformed_one_is_dropped()
    {
        AutoBetController.Instance().SetMultiplayMode(true);
        var game = new EvolutionGameAdapter();
        var seen = Record(game);
        // Each frame is paired with the events it raises, joined by spaces, and "" means it must
        // raise none. The string max "5000000" is read as a number, and the balance "123456.7" is
        // reported as 123456. A newGame without a gameId, or a frame cut off mid-object, raises
        // nothing and throws nothing.
        var frames = new (string frame, string events)[]
        {
            ("""{"type":"lobby.configs","args":{"configs":{"tbl1:sub1":{"gp":"evolution","gv":"live","gt":"baccarat","title":"스피드 A","descrKey":"speed","bl":{"min":1000,"max":"5000000"},"published":true}}}}""",
                "PlayerRegistered(tbl1,sub1,스피드 A,Baccarat,1000,5000000)"),
            ("""{"type":"lobby.histories","args":{"histories":{"tbl1":{"results":[{"color":"R"},{"c":"B","ties":2}]}}}}""", "PlayerInfoChanged(tbl1,BPTT,False)"),
            ("""{"type":"lobby.infoUpdated","args":{"tbl1":{"dealer":{"name":"Lee"},"tableStatus":"Closed"}}}""", "PlayerStatusChanged(tbl1,Closed,Lee)"),
            ("""{"type":"widget.availableTables","args":{"availableTables":[{"tableId":"tbl1","tableName":"Speed A","config":{"chipAmounts":"1000,5000,25000"}}]}}""", "TableOpened(tbl1,Speed A)"),
            ("""{"type":"widget.removeTable","args":{"tableId":"tbl2"}}""", "TableClosed(tbl2)"),
            ("""{"type":"baccarat.tableState","args":{"tableId":"tbl1","active":true,"dealer":{"screenName":"Kim"},"currentGame":{"betting":"BetsOpen","dealing":"Idle","gameId":"g1","gameNumber":"n1","timeRemaining":15000,"gameData":{"playerHand":{"cards":[1,13]},"bankerHand":{"cards":[52]},"result":{"winner":"Banker","playerPair":false,"bankerPair":true}}}}}""",
                "RoundDataReceived(tbl1,True,Kim,Betting,g1,n1,1,13|52,0x20042,15000)"),
            ("""{"type":"baccarat.gameState","args":{"tableId":"tbl1","betting":"BetsClosed","dealing":"Revealing","gameId":"g1","gameNumber":"n1","timeRemaining":0}}""", "StatusChanged(tbl1,CardOpened,g1,n1,0)"),
            ("""{"type":"baccarat.newGame","args":{"tableId":"tbl1","gameId":"g2","gameNumber":"n2"}}""", "NewGameStarted(tbl1,g2,n2)"),
            ("""{"type":"baccarat.encodedShoeState","args":{"tableId":"tbl1","history":"%F$H$r"}}""", "ResultReceived(tbl1,BPT)"),
            ("""{"type":"baccarat.cardDealt","args":{"tableId":"tbl1","gameId":"g1","card":"KD","spot":"Banker"}}""", "CardDealt(tbl1,g1,True,52)"),
            ("""{"type":"baccarat.bettingStats","args":{"tableId":"tbl1","gameId":"g1","bettors":12,"watchers":40,"stats":{"Player":{"amount":1500.5,"players":5,"percentage":40}}}}""", "StatisticsReceived(tbl1,g1,12,P=1500.5/5/40)"),
            ("""{"type":"baccarat.playerBettingState","args":{"tableId":"tbl1","gameId":"g1","state":{"status":"Accepted","acceptedBets":{"Banker":{"amount":10000}},"totalAmount":10000,"balance":990000}}}""",
                "HistoryReceived(tbl1,g1,0,0,10000,0,0,0,0,10000) BalanceReported(990000)"),
            ("""{"type":"baccarat.playerBettingState","args":{"tableId":"tbl1","gameId":"g1","state":{"status":"Rejected","rejectedBets":{"Banker":{"amount":10000,"error":"InsufficientFunds"}},"totalAmount":0}}}""",
                "HistoryReceived(tbl1,g1,1,0,10000,0,0,0,0,0)"),
            ("""{"type":"baccarat.resolved","args":{"tableId":"tbl1","gameId":"g1","gameNumber":"n1","result":{"winner":"Player","playerPair":true,"bankerPair":false}}}""", "PayoutReceived(tbl1,g1,n1,0x10050)"),
            ("""{"type":"balanceUpdated","args":{"balance":"123456.7"}}""", "BalanceReported(123456)"),
            ("""{"type":"baccarat.newGame","args":{"tableId":"tbl1"}}""", ""),
            ("""{"type":"baccarat.resolved",""", ""),
        };
        foreach (var (frame, events) in frames)
        {
            seen.Clear();
            // Frames whose text contains "lobby." go to the lobby entry point, and all others go
            // to the table entry point.
            if (frame.Contains("lobby."))
                game.callReciveLobby(frame);
            else
                game.callReciveMulti(frame);
            // Comparing the joined string checks the events, how many there are, and their order.
            Assert.Equal(events, string.Join(" ", seen));
        }
    }

    /// <summary>Pragmatic's lobby tables come by HTTP, which the program reads from the page.</summary>
    private class PragmaticWithTables : PragmaticBaccaratProvider
    {
        /// <summary>
        /// Lets the test feed lobby JSON straight to ParseLobbyTables.
        /// </summary>
        public void ReadLobbyTables(string json) => ParseLobbyTables(json);
    }

    [Fact]
    public void Pragmatic_lobby_and_table_messages_give_their_events_and_a_malformed_one_is_dropped()
    {
        var game = new PragmaticWithTables();
        // The lobby maps operatorGameId op1 to the table id pt1, so later frames keyed op1 raise
        // their events under pt1.
        game.ReadLobbyTables("""{"tables":[{"game":"baccarat","operatorGameId":"op1","id":"pt1","title":{"key":"k1"}}]}""");
        // Recording starts after the lobby read, so only events from the frames below are seen.
        var seen = Record(game);
        var frames = new (string frame, string events)[]
        {
            ("""{"tableId":"op1","tableType":"BACCARAT","tableSubtype":"speedbaccarat","tableName":"Speed 1","tableOpen":true,"tableLimits":{"minBet":1000,"maxBet":5000000},"gameResult":[{"winner":"PLAYER_WIN"},{"winner":"BANKER_WIN"},{"winner":"TIE"}],"statistics":"[]"}""",
                "PlayerRegistered(pt1,,Speed 1,Baccarat,1000,5000000) PlayerInfoChanged(pt1,PBT,False) PlayerStatusChanged(pt1,ROOM_NORMAL,)"),
            ("""{"tableId":"op1","gameResult":[{"winner":"PLAYER_WIN"}]}""", "PlayerInfoChanged(pt1,P,True)"),
            ("""{"tableId":"op1","tableType":"BACCARAT","tableSubtype":"speedbaccarat","tableName":"Speed 1","tableOpen":true,"tableLimits":{"minBet":1000,"maxBet":5000000},"gameResult":[],"statistics":"[[\"B00\",\"B00\",\"P00\",\"\",\"\",\"\"],[\"B01\",\"\",\"\",\"\",\"\",\"\"]]"}""",
                "PlayerRegistered(pt1,,Speed 1,Baccarat,1000,5000000) PlayerInfoChanged(pt1,BBBT,False) PlayerStatusChanged(pt1,ROOM_NORMAL,)"),
            ("""<game id="G100" table="pt1">1001</game>""", "NewGameStarted(pt1,G100,1001)"),
            ("""<timer id="G100" table="pt1">15</timer>""", "StatusChanged(pt1,Betting,G100,,15000)"),
            ("""<betsclosed table="pt1"/>""", "StatusChanged(pt1,BettingClosed,,,0)"),
            ("""<bets table="pt1"><bet betcode="1" amount="10000"/></bets>""", "HistoryReceived(pt1,,0,0,10000,0,0,0,0,10000)"),
            ("""<card table="pt1" place="player" sc="KD"/>""", "CardDealt(pt1,,True,52)"),
            ("""<statistic table="pt1">{"beadPlate":[["B","R","G","-"],["R"]]}</statistic>""", "ResultReceived(pt1,PBTB)"),
            ("""<gameresult table="pt1" id="G100" time="12:00:05" result="banker" player_pair="true" banker_pair="true"/>""", "PayoutReceived(pt1,G100,12:00:05,0x30042)"),
            ("""<gameresult table="pt1" """, ""),
        };
        foreach (var (frame, events) in frames)
        {
            seen.Clear();
            // JSON messages and XML-like messages both go through this one entry point.
            game.callReciveMulti(frame);
            Assert.Equal(events, string.Join(" ", seen));
        }
    }
}
