/*
 * Watches the websockets a browser page opens, passes their frames to game-specific parsers, and
 * turns parsed data into events that registries subscribe to in order to keep per-table and
 * per-player state. HookWebSocket records the page kind and attaches lobby, room and game frame
 * handlers by URL; subclasses supply the URL tests, the parsers and the chip lists. The Raise
 * methods fire the events with the automation object as sender. PlayerRegistry and TableRegistry
 * key their entries by table id and create or update them as events arrive. A TableState can also
 * subscribe on its own. A separate helper shows a message box that closes itself after a delay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Microsoft.Playwright;

/// <summary>
/// Abstract base for one game type. Subclasses recognise socket URLs, parse payloads and place
/// chips; this class wires sockets to their handlers, splits an amount into chips and exposes the
/// resulting events.
/// </summary>
public abstract class GameAutomation
{
    /// <summary>
    /// Written only by SetState from HookWebSocket and read by subclasses through State().
    /// </summary>
    private PageKind pageKind;
    /// <summary>
    /// 강종 명.
    /// </summary>
    public abstract string Name { get; }
    /// <summary>
    /// 베팅패널에서 칩전송.
    /// </summary>
    public abstract Task<bool> PlaceBet(int betSlot, uint chip, int count = 1);
    /// <summary>
    /// Abstract hooks; each subclass decides how the page is driven and what counts as success.
    /// </summary>
    public abstract Task<uint> SendBet(string tableId, string gameId, int betSlot, uint amount);
    public abstract Task<bool> TryEnterGame(IPage popup);
    public abstract Task<bool> TryLeaveGame(IPage popup);
    public abstract Task<bool> TrySelectTable(IPage popup, string tableId, string tableName, SortOrder order);
    public abstract Task<bool> TryStartRound(IPage popup);
    public abstract Task<bool> TryCollectWin(IPage popup);
    public abstract Task<bool> TryRefreshPage(IPage popup);
    /// <summary>
    /// 강종별 로비웹소켓 판단.
    /// </summary>
    protected abstract bool TryParseLobbyUrl(string url, out string endpoint);
    /// <summary>
    /// 강종별 게임방 웹소켓 판단.
    /// </summary>
    protected abstract bool TryParseMultiUrl(string url, out string server);
    /// <summary>
    /// 강종별 메인 대행사 웹소켓 판단.
    /// </summary>
    protected abstract bool IsGameSocketUrl(string url);
    /// <summary>
    /// 게임방 웹소켓 수신 핸들러.
    /// </summary>
    protected abstract void OnMultiFrame(object sender, IWebSocketFrame frame);
    /// <summary>
    /// 로비 웹소켓 수신 핸들러.
    /// </summary>
    protected abstract void OnLobbyFrame(object sender, IWebSocketFrame frame);
    /// <summary>
    /// 게임 웹소켓 수신 핸들러.
    /// </summary>
    protected abstract void OnGameFrame(object sender, IWebSocketFrame frame);
    /// <summary>
    /// 로비(전체회원) 페이로드 분석.
    /// </summary>
    protected abstract void reciveLobby(string payload);
    /// <summary>
    /// 게임방 페이로드 분석.
    /// </summary>
    protected abstract void reciveMutli(string payload);
    /// <summary>
    /// 강종들마다 칩채우기.
    /// </summary>
    protected abstract List<uint> ChipDenominations();
    /// <summary>
    /// 우리사이트에서 사용하는 강종들마다 칩리스트.
    /// </summary>
    protected abstract List<uint> BetSizes();
    /// <summary>
    /// Private, so HookWebSocket is the only way the kind changes.
    /// </summary>
    private void SetState(PageKind kind)
    {
        this.pageKind = kind;
    }

    /// <summary>
    /// 강종 환경 설정.
    /// </summary>
    public virtual bool HookWebSocket(IPage page, PageKind kind)
    {
        // The kind is stored before the handler is attached, so any frame handler that reads
        // State() sees the kind passed here.
        this.SetState(kind);
        // Runs once for each websocket the page opens after this call; sockets opened earlier are
        // not seen. Calling HookWebSocket twice on one page attaches a second handler, so each
        // frame would be handled twice.
        page.WebSocket += delegate (object _, IWebSocket webSocket)
        {
            string server;
            string lobbyEndpoint;
            // The three URL tests are independent. A URL that passes more than one of them gets
            // more than one frame handler.
            if (TryParseLobbyUrl(webSocket.Url, out lobbyEndpoint))
            {
                // A lobby socket means the page is outside a game room, so listeners get
                // ConnectionChanged(false) and ChipsRefreshed before any lobby frame arrives.
                RaiseConnectionChanged(isInGame: false);
                RaiseChipsRefreshed();
                webSocket.FrameReceived += OnLobbyFrame;
            }

            if (TryParseMultiUrl(webSocket.Url, out server))
            {
                // The server parsed from the room socket URL is announced before that socket's
                // frames are handled.
                RaiseServerFound(server);
                webSocket.FrameReceived += OnMultiFrame;
            }

            if (!IsGameSocketUrl(webSocket.Url))
            {
                return;
            }

            webSocket.FrameReceived += OnGameFrame;
        };
        // The result is true on every path; the socket checks happen later, inside the handler.
        return true;
    }

    /// <summary>
    /// 배팅.
    /// </summary>
    public virtual async Task<uint> BetByChips(int betSlot, uint iAmount)
    {
        // iRemain is the part still to be split into chips. betmoney sums only the chips whose
        // PlaceBet call succeeded.
        uint iRemain = iAmount;
        uint betmoney = 0u;
        int i = 0;
        // Walks the denomination list from its last entry to its first, taking as many of each
        // chip as fit (greedy). With [1000, 5000, 25000] and 37000 it places 25000×1, then 5000×2,
        // then 1000×2, and returns 37000 if all succeed. Every denomination must be non-zero, or
        // the division throws.
        while (i < ChipDenominations().Count)
        {
            List<uint> list = ChipDenominations();
            // i = 0 selects the last entry, i = 1 the one before it, and so on.
            uint iCurrentChip = list[list.Count - (i + 1)];
            uint iChipCount = iRemain / iCurrentChip;
            if (iChipCount > 0u)
            {
                // The remainder shrinks before the call. If the call fails, that amount is neither
                // retried with smaller chips nor counted in the result.
                iRemain %= iCurrentChip;
                if (await PlaceBet(betSlot, iCurrentChip, (int)iChipCount))
                {
                    betmoney += iCurrentChip * iChipCount;
                    // Only a successful placement is followed by the 100 ms pause.
                    await Task.Delay(100);
                }
            }
            i++;
        }
        // Any leftover smaller than the smallest chip stays unbet, so the result can be below
        // iAmount.
        return betmoney;
    }

    protected PageKind State()
    {
        return this.pageKind;
    }

    public event Action<object> ChipsRefreshed;

    /// <summary>
    /// Argument order matches RaisePlayerRegistered: table id, sub id, name, order, min bet, max
    /// bet, two flags and index.
    /// </summary>
    public event Action<object, string, string, string, SortOrder, uint, uint, bool, bool, int> PlayerRegistered;

    public event Action<object, string, string, bool> PlayerInfoChanged;

    public event Action<object, string, RoomStatus, string> PlayerStatusChanged;

    public event Action<object, string, string> TableOpened;

    /// <summary>
    /// 게임방 소켓 끊김.
    /// </summary>
    public event Action<object, string> TableClosed;

    public event Action<object, string> ServerFound;

    /// <summary>
    /// 게임중인지 확인.
    /// </summary>
    public event Action<object, bool> ConnectionChanged;

    /// <summary>
    /// 보유금 갱신.
    /// </summary>
    public event Action<object, ulong> BalanceReported;

    /// <summary>
    /// Argument order matches RaiseRoundDataReceived. TableRegistry and TableState.ApplyRoundData
    /// use this signature.
    /// </summary>
    public event Action<object, string, bool, string, ColorScheme, string, string, List<uint>[], uint, uint> RoundDataReceived;
    public event Action<object, string, string, string> NewGameStarted;
    public event Action<object, string, ColorScheme, string, string, uint> StatusChanged;
    public event Action<object, string, string> ResultReceived;
    public event Action<object, string, string, string, uint> PayoutReceived;
    public event Action<object, string, string, bool, uint> CardDealt;
    public event Action<object, string, string, BetTally> StatisticsReceived;
    public event Action<object, string, string, uint, ulong[], ulong> HistoryReceived;
    public event Action<object, string, string> RoundEnded;

    /// <summary>
    /// 동적으로 숫자 변환.
    /// </summary>
    protected static double ParseNumber(JsonElement element)
    {
        // For a string it tries an int, then a double; double.TryParse uses the current culture.
        // For a number it tries Int32, then Int64, then Double. Null, booleans, objects, arrays
        // and unparsable strings all give 0.0. For example, "12" gives 12 and the number
        // 3000000000 goes through the Int64 branch.
        switch (element.ValueKind)
        {
            case JsonValueKind.String:
                {
                    string text = element.GetString();
                    if (int.TryParse(text, out var integer))
                    {
                        return integer;
                    }

                    if (double.TryParse(text, out var number))
                    {
                        return number;
                    }

                    break;
                }
            case JsonValueKind.Number:
                {
                    if (element.TryGetInt32(out var int32))
                    {
                        return int32;
                    }

                    if (element.TryGetInt64(out var int64))
                    {
                        return int64;
                    }

                    if (element.TryGetDouble(out var number))
                    {
                        return number;
                    }

                    break;
                }
        }

        return 0.0;
    }

    public static bool IsBettingCode(int code)
    {
        // Tests only the low byte. For example, 0x743 and 0x043 both have low byte 0x43, which
        // equals 'C', so both are betting codes.
        return (code & 0xFF) == 'C';
    }

    /// <summary>
    /// 뱅커/플레이어 모두에 티 표식.
    /// </summary>
    public static bool HasTieFlag(int code)
    {
        // The flag bits sit above the low byte, so they can be set together with 'C'. 0x743
        // carries all three flags.
        return (code & 0x100) != 0;
    }

    public static bool HasPlayerPairFlag(int code)
    {
        return (code & 0x200) != 0;
    }

    public static bool HasBankerPairFlag(int code)
    {
        return (code & 0x400) != 0;
    }

    /// <summary>
    /// If the low byte is 'C', the flags are listed in the order T, Pr, Br, separated by spaces. For
    /// example, 0x743 gives "T Pr Br", and 0x043 with no flags gives an empty string.
    /// </summary>
    public static string DescribeBetCode(int code)
    {
        string text = "";
        if (IsBettingCode(code))
        {
            if (HasTieFlag(code))
            {
                text += "T";
            }

            if (HasPlayerPairFlag(code))
            {
                // A space is added only when a flag is already present, so the text never starts
                // or ends with one.
                if (text != string.Empty)
                {
                    text += " ";
                }

                text += "Pr";
            }

            if (HasBankerPairFlag(code))
            {
                if (text != string.Empty)
                {
                    text += " ";
                }

                text += "Br";
            }
        }
        else
        {
            // Outside the 'C' case, only 'B' maps to "B" and every other code, whatever it is, maps
            // to "P".
            text = code == 'B' ? "B" : "P";
        }

        return text;
    }

    /// <summary>
    /// Public entry points that feed a payload straight to the protected parsers without going
    /// through a socket frame.
    /// </summary>
    public void callReciveLobby(string payload)
    {
        this.reciveLobby(payload);
    }

    public void callReciveMulti(string payload)
    {
        this.reciveMutli(payload);
    }

    /// <summary>
    /// Each Raise method passes this object as sender; with no subscribers it does nothing.
    /// </summary>
    public void RaiseTableOpened(string tableId, string tableName)
    {
        this.TableOpened?.Invoke(this, tableId, tableName);
    }

    /// <summary>
    /// 게임 방 웹소켓 끊김.
    /// </summary>
    public void RaiseTableClosed(string tableId)
    {
        this.TableClosed?.Invoke(this, tableId);
    }

    public void RaiseServerFound(string server)
    {
        this.ServerFound?.Invoke(this, server);
    }

    /// <summary>
    /// 게임중인지 확인.
    /// </summary>
    public void RaiseConnectionChanged(bool isInGame)
    {
        this.ConnectionChanged?.Invoke(this, isInGame);
    }

    /// <summary>
    /// 보유금 갱신.
    /// </summary>
    public void RaiseBalanceReported(ulong value)
    {
        this.BalanceReported?.Invoke(this, value);
    }

    public void RaiseRoundDataReceived(string tableId, bool active, string dealer, ColorScheme status, string gameId, string gameNumber, List<uint>[] cards, uint result, uint timeRemaining)
    {
        this.RoundDataReceived?.Invoke(this, tableId, active, dealer, status, gameId, gameNumber, cards, result, timeRemaining);
    }

    public void RaiseNewGameStarted(string tableId, string gameId, string gameNumber)
    {
        this.NewGameStarted?.Invoke(this, tableId, gameId, gameNumber);
    }

    public void RaiseStatusChanged(string tableId, ColorScheme status, string gameId, string gameNumber, uint timeRemaining)
    {
        this.StatusChanged?.Invoke(this, tableId, status, gameId, gameNumber, timeRemaining);
    }

    public void RaiseResultReceived(string tableId, string road)
    {
        this.ResultReceived?.Invoke(this, tableId, road);
    }

    public void RaisePayoutReceived(string tableId, string gameId, string gameNumber, uint result)
    {
        this.PayoutReceived?.Invoke(this, tableId, gameId, gameNumber, result);
    }

    public void RaiseCardDealt(string tableId, string gameId, bool side, uint card)
    {
        this.CardDealt?.Invoke(this, tableId, gameId, side, card);
    }

    public void RaiseStatisticsReceived(string tableId, string gameId, BetTally tally)
    {
        this.StatisticsReceived?.Invoke(this, tableId, gameId, tally);
    }

    public void RaiseHistoryReceived(string tableId, string gameId, uint response, ulong[] amounts, ulong total)
    {
        this.HistoryReceived?.Invoke(this, tableId, gameId, response, amounts, total);
    }

    public void RaiseRoundEnded(string tableId, string dealer)
    {
        this.RoundEnded?.Invoke(this, tableId, dealer);
    }

    public void RaiseChipsRefreshed()
    {
        this.ChipsRefreshed?.Invoke(this);
    }

    public void RaisePlayerRegistered(string tableId, string subId, string name, SortOrder order, uint minBet, uint maxBet, bool firstFlag, bool open, int index)
    {
        this.PlayerRegistered?.Invoke(this, tableId, subId, name, order, minBet, maxBet, firstFlag, open, index);
    }

    public void RaisePlayerInfoChanged(string tableId, string road, bool append = false)
    {
        this.PlayerInfoChanged?.Invoke(this, tableId, road, append);
    }

    public void RaisePlayerStatusChanged(string tableId, RoomStatus status, string dealer)
    {
        this.PlayerStatusChanged?.Invoke(this, tableId, status, dealer);
    }
}

internal class MessageBoxHelper
{
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    private static extern nint SendMessage(nint hWnd, uint msg, nint wParam, nint lParam);

    /// <summary>
    /// Creates a borderless, transparent, maximized, topmost window and uses it as the box's owner.
    /// Must be called on a thread that has a synchronization context, such as the WPF UI thread, or
    /// FromCurrentSynchronizationContext throws.
    /// </summary>
    public static MessageBoxResult ShowTimedMessageBox(Window owner, uint seconds, string text, string caption, MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None)
    {
        Window window = new Window
        {
            WindowStyle = WindowStyle.None,
            Background = Brushes.Transparent,
            AllowsTransparency = true,
            WindowState = WindowState.Maximized,
            ShowInTaskbar = false,
            ShowActivated = true,
            Topmost = true
        };
        // The window must be shown before WindowInteropHelper can return a handle for it.
        window.Show();
        nint hWndOwner = new System.Windows.Interop.WindowInteropHelper(window).Handle;
        // After the given number of seconds, the continuation runs back on the calling thread's
        // context and sends message 16 to the helper window.
        Task.Delay(TimeSpan.FromSeconds(seconds)).ContinueWith(delegate (Task t)
        {
            return SendMessage(hWndOwner, 16u, nint.Zero, nint.Zero);
        }, TaskScheduler.FromCurrentSynchronizationContext());
        // Blocks until the box is closed, by the user or by the delayed message, and returns its
        // result.
        return MessageBox.Show(window, text, caption, button, icon);
    }
}

/// <summary>
/// Holds one PlayerEntry per table id, built from the three player events of a GameAutomation.
/// </summary>
internal class PlayerRegistry
{
    public Dictionary<string, PlayerEntry> players = new Dictionary<string, PlayerEntry>();

    public void SubscribeGameEvents(GameAutomation game)
    {
        if (game != null)
        {
            // Only adds handlers. Subscribing the same game twice makes each event update the
            // registry twice.
            game.PlayerRegistered += OnPlayerRegistered;
            game.PlayerInfoChanged += OnPlayerInfoChanged;
            game.PlayerStatusChanged += OnPlayerStatusChanged;
        }
    }

    public void Reset()
    {
        this.players.Clear();
    }

    public PlayerEntry GetPlayer(string tableId)
    {
        // A null tableId throws from the dictionary; an unknown one gives null.
        if (!this.players.TryGetValue(tableId, out PlayerEntry value))
        {
            return null;
        }

        return value;
    }

    public string GetPlayerName(string tableId)
    {
        // An unknown table gives an empty string, never null.
        PlayerEntry entry = this.GetPlayer(tableId);
        if (entry == null)
        {
            return "";
        }

        return entry.Name;
    }

    public void OnPlayerRegistered(object sender, string tableId, string subId, string name, SortOrder order, uint minBet, uint maxBet, bool firstFlag, bool open, int index)
    {
        PlayerEntry entry = new PlayerEntry
        {
            TableId = tableId,
            SubId = subId,
            Name = name,
            Order = order,
            MinBet = minBet,
            MaxBet = maxBet
        };
        // Registering again replaces the entry, dropping its road and status. The two flags and
        // the index are not stored.
        this.players[tableId] = entry;
    }

    public void OnPlayerInfoChanged(object sender, string tableId, string road, bool append)
    {
        // A road for a table that has not been registered is dropped.
        PlayerEntry entry = this.players.GetValueOrDefault(tableId);
        if (entry != null)
        {
            if (append)
            {
                // Appending concatenates onto the stored road. For example, "BP" plus "T" gives
                // "BPT".
                entry.SetRoad(entry.GetRoad() + road);
            }
            else
            {
                entry.SetRoad(road);
            }
        }
    }

    public void OnPlayerStatusChanged(object sender, string tableId, RoomStatus status, string dealer)
    {
        // Status for a table that has not been registered is dropped.
        PlayerEntry entry = this.players.GetValueOrDefault(tableId);
        if (entry != null)
        {
            entry.Status = status;
            entry.Dealer = dealer;
        }
    }
}
/// <summary>
/// Per-table player data kept by PlayerRegistry. The road is reached through methods so that every
/// change can be timed.
/// </summary>
public class PlayerEntry
{
    public SortOrder Order;
    public uint MinBet;
    public uint MaxBet;
    public RoomStatus Status;
    public string TableId = "";
    public string SubId = "";
    private string road = "";
    public string Name = "";
    public string Dealer = "";
    /// <summary>
    /// Tick count in milliseconds at the last SetRoad; 0 until the first call.
    /// </summary>
    private ulong roadChangedAt;

    public string GetRoad()
    {
        return this.road;
    }

    public void SetRoad(string road)
    {
        // Every change to the road restarts the elapsed timer, including appends.
        this.road = road;
        this.roadChangedAt = (ulong)Environment.TickCount64;
    }

    public ulong GetElapsedMs()
    {
        // ulong.MaxValue means the road has never been set.
        if (this.roadChangedAt != 0UL)
        {
            // For example, a road set at tick 50000 and read at tick 53500 gives 3500 ms.
            return (ulong)Environment.TickCount64 - this.roadChangedAt;
        }

        return ulong.MaxValue;
    }
}

/// <summary>
/// Keeps one TableState per table id. Every round event creates the entry on first sight, so it
/// exists even before TableOpened names it.
/// </summary>
internal class TableRegistry
{
    public Dictionary<string, TableState> tables = new Dictionary<string, TableState>();

    /// <summary>
    /// 이벤트를 등록
    /// </summary>
    public void SubscribeTableEvents(GameAutomation game)
    {
        if (game != null)
        {
            // Covers every event except HistoryReceived and the player and connection events.
            game.TableOpened += OnTableOpened;
            game.TableClosed += OnTableClosed;
            game.RoundDataReceived += OnRoundDataReceived;
            game.NewGameStarted += OnNewGameStarted;
            game.StatusChanged += OnStatusChanged;
            game.ResultReceived += OnResultReceived;
            game.PayoutReceived += OnPayoutReceived;
            game.CardDealt += OnCardDealt;
            game.StatisticsReceived += OnStatisticsReceived;
            game.RoundEnded += OnRoundEnded;
        }
    }

    /// <summary>
    /// 이벤트를 해지
    /// </summary>
    public void UnsubscribeTableEvents(GameAutomation game)
    {
        if (game != null)
        {
            game.TableOpened -= OnTableOpened;
            game.TableClosed -= OnTableClosed;
            game.RoundDataReceived -= OnRoundDataReceived;
            game.NewGameStarted -= OnNewGameStarted;
            game.StatusChanged -= OnStatusChanged;
            game.ResultReceived -= OnResultReceived;
            game.PayoutReceived -= OnPayoutReceived;
            game.CardDealt -= OnCardDealt;
            game.StatisticsReceived -= OnStatisticsReceived;
            game.RoundEnded -= OnRoundEnded;
        }
    }

    /// <summary>
    /// Marks the table inactive but keeps its entry and data; an unknown id is ignored.
    /// </summary>
    private void OnTableClosed(object sender, string tableId)
    {
        TableState table = this.GetTable(tableId);
        if (table != null)
        {
            table.IsActive = false;
        }
    }

    private void OnTableOpened(object sender, string tableId, string tableName)
    {
        // Reopening an existing table keeps its road, cards and status and only renames and
        // reactivates it.
        TableState table = this.GetTable(tableId) ?? new TableState();
        table.IsActive = true;
        table.TableId = tableId;
        table.TableName = tableName;
        this.tables[tableId] = table;
    }

    public void OnRoundDataReceived(object sender, string tableId, bool active, string dealer, ColorScheme status, string gameId, string gameNumber, List<uint>[] cards, uint result, uint timeRemaining)
    {
        TableState table = this.GetTable(tableId);
        if (table == null)
        {
            // An entry created here has an empty TableName until TableOpened arrives, and IsActive
            // is true by default.
            table = new TableState
            {
                TableId = tableId
            };
            this.tables.Add(tableId, table);
        }

        // The same pattern repeats in each handler below: look up, create if missing, then
        // delegate to the matching Apply method on that table's state.
        table.ApplyRoundData(sender, tableId, active, dealer, status, gameId, gameNumber, cards, result, timeRemaining);
    }

    public void OnNewGameStarted(object sender, string tableId, string gameId, string gameNumber)
    {
        TableState table = this.GetTable(tableId);
        if (table == null)
        {
            table = new TableState
            {
                TableId = tableId
            };
            this.tables.Add(tableId, table);
        }
        table.ApplyNewGame(sender, tableId, gameId, gameNumber);
    }

    public void OnStatusChanged(object sender, string tableId, ColorScheme status, string gameId, string gameNumber, uint timeRemaining)
    {
        TableState table = this.GetTable(tableId);
        if (table == null)
        {
            table = new TableState
            {
                TableId = tableId
            };
            this.tables.Add(tableId, table);
        }

        table.ApplyStatusChange(sender, tableId, status, gameId, gameNumber, timeRemaining);
    }

    public void OnResultReceived(object sender, string tableId, string road)
    {
        TableState table = this.GetTable(tableId);
        if (table == null)
        {
            table = new TableState
            {
                TableId = tableId
            };
            this.tables.Add(tableId, table);
        }

        table.ApplyResult(sender, tableId, road);
    }

    public void OnPayoutReceived(object sender, string tableId, string gameId, string gameNumber, uint result)
    {
        TableState table = this.GetTable(tableId);
        if (table == null)
        {
            table = new TableState
            {
                TableId = tableId
            };
            this.tables.Add(tableId, table);
        }

        table.ApplyPayout(sender, tableId, gameId, gameNumber, result);
    }

    public void OnCardDealt(object sender, string tableId, string gameId, bool side, uint card)
    {
        TableState table = this.GetTable(tableId);
        if (table == null)
        {
            table = new TableState
            {
                TableId = tableId
            };
            this.tables.Add(tableId, table);
        }

        table.ApplyCardDealt(sender, tableId, gameId, side, card);
    }

    public void OnStatisticsReceived(object sender, string tableId, string gameId, BetTally tally)
    {
        TableState table = this.GetTable(tableId);
        if (table == null)
        {
            table = new TableState
            {
                TableId = tableId
            };
            this.tables.Add(tableId, table);
        }

        table.ApplyStatistics(sender, tableId, gameId, tally);
    }

    public void OnRoundEnded(object sender, string tableId, string dealer)
    {
        TableState table = this.GetTable(tableId);
        if (table == null)
        {
            table = new TableState
            {
                TableId = tableId
            };
            this.tables.Add(tableId, table);
        }

        table.ApplyRoundEnd(sender, tableId, dealer);
    }

    /// <summary>
    /// 룸아이디 유효성검사 및 반환
    /// </summary>
    public TableState GetTable(string tableId)
    {
        this.tables.TryGetValue(tableId, out var value);
        return value;
    }

    /// <summary>
    /// 룸아이디로 카지노 이름 반환
    /// </summary>
    public string GetTableName(string tableId)
    {
        TableState table = this.GetTable(tableId);
        if (table == null)
        {
            // An unknown id returns the id itself; a known table that was never opened returns an
            // empty name.
            return tableId;
        }

        return table.TableName;
    }

    public void Reset()
    {
        this.tables.Clear();
    }
}

public partial class TableState
{
    /// <summary>
    /// Defaults to true, so a table created from a round event counts as active until TableClosed
    /// arrives.
    /// </summary>
    public bool IsActive = true;
    public string TableName = "";
    public string Dealer = "";
    public string TableId = "";
    public string GameId = "";
    public string GameNumber = "";
    /// <summary>
    /// Row 0 holds the hand for side = false and row 1 the hand for side = true, up to three cards
    /// each. A 0 cell is empty.
    /// </summary>
    public uint[,] Cards = new uint[2, 3];
    public string Road = "";
    public ColorScheme Status;
    /// <summary>
    /// Counts cards placed by ApplyCardDealt since the last ClearCards.
    /// </summary>
    private int dealtCount = 0;
    public int ResultCode;
    public int RoundNumber;
    public int RoundNumberWithoutTies;
    /// <summary>
    /// Tick count in milliseconds when the current betting countdown started.
    /// </summary>
    private long deadlineStartedAt;
    public BetTally Tally = new BetTally();
    /// <summary>
    /// 베팅 마감시간.
    /// </summary>
    private uint bettingDeadline;

    public static bool HasPlayerPair(uint value)
    {
        // Bits 16 and 17 of a raw result value. ApplyRoundData and ApplyPayout keep only the low
        // word in ResultCode, so these bits are not stored.
        return (value & 0x10000) != 0;
    }

    public static bool HasBankerPair(uint value)
    {
        return (value & 0x20000) != 0;
    }

    public static int GetLowWord(uint value)
    {
        return (int)(value & 0xFFFF);
    }

    /// <summary>
    /// 베팅 마감 시간.
    /// </summary>
    public uint GetRemainingTime()
    {
        // Outside Betting it is always 0. For example, a deadline of 15000 that started 4000 ms
        // ago gives 11000; past the deadline it gives 0. The deadline is compared with elapsed
        // milliseconds.
        if (this.Status == ColorScheme.Betting)
        {
            uint elapsed = (uint)(Environment.TickCount64 - this.deadlineStartedAt);
            if (elapsed <= this.bettingDeadline)
            {
                return this.bettingDeadline - elapsed;
            }
        }
        return 0u;
    }

    private void SetBettingDeadline(uint deadline)
    {
        // Only takes effect when Status is already Betting, so callers must set Status first, as
        // ApplyRoundData and ApplyStatusChange do.
        if (this.Status == ColorScheme.Betting)
        {
            this.bettingDeadline = deadline;
            this.deadlineStartedAt = Environment.TickCount64;
        }
    }

    public string GetRoadWithoutTies()
    {
        return this.Road.Replace("T", "");
    }

    /// <summary>
    /// Groups consecutive B or P results into runs. Every other character, ties included, is
    /// skipped without breaking a run. For example, "BBPTPB" gives ["BB", "PP", "B"].
    /// </summary>
    public List<string> SplitRuns()
    {
        List<string> stringList = new List<string>();
        string body = "";
        foreach (char item in this.Road)
        {
            if (item == 'B' || item == 'P')
            {
                if (body != string.Empty && body[body.Length - 1] != item)
                {
                    stringList.Add(body);
                    body = "";
                }

                body += item;
            }
        }

        if (body != string.Empty)
        {
            stringList.Add(body);
        }

        return stringList;
    }

    /// <summary>
    /// 정보 초기화
    /// </summary>
    public void Reset()
    {
        // IsActive, Tally and the betting countdown are left as they are.
        this.TableName = "";
        this.Dealer = "";
        this.TableId = "";
        this.GameId = "";
        this.GameNumber = "";
        this.Road = "";
        this.Status = ColorScheme.None;
        this.ClearCards();
        this.ResultCode = 0;
        this.RoundNumber = 0;
        this.RoundNumberWithoutTies = 0;
    }

    /// <summary>
    /// 소켓 수신 이벤트 등록.
    /// </summary>
    public void SubscribeTableEvents(GameAutomation game)
    {
        // The Apply handlers, except ApplyNewGame's id update, do not filter by tableId. A state
        // subscribed here therefore takes events for every table the game reports.
        if (game != null)
        {
            game.RoundDataReceived += ApplyRoundData;
            game.NewGameStarted += ApplyNewGame;
            game.StatusChanged += ApplyStatusChange;
            game.ResultReceived += ApplyResult;
            game.PayoutReceived += ApplyPayout;
            game.CardDealt += ApplyCardDealt;
            game.StatisticsReceived += ApplyStatistics;
            game.RoundEnded += ApplyRoundEnd;
        }
    }

    /// <summary>
    /// 웹소켓 수신 이벤트 제거.
    /// </summary>
    public void UnsubscribeTableEvents(GameAutomation game)
    {
        if (game != null)
        {
            game.RoundDataReceived -= ApplyRoundData;
            game.NewGameStarted -= ApplyNewGame;
            game.StatusChanged -= ApplyStatusChange;
            game.ResultReceived -= ApplyResult;
            game.PayoutReceived -= ApplyPayout;
            game.CardDealt -= ApplyCardDealt;
            game.StatisticsReceived -= ApplyStatistics;
            game.RoundEnded -= ApplyRoundEnd;
        }
    }

    private void ClearCards()
    {
        this.dealtCount = 0;
        // Sets every cell to 0, the empty marker that ApplyCardDealt looks for.
        for (int row = 0; row < this.Cards.GetLength(0); row++)
        {
            for (int column = 0; column < this.Cards.GetLength(1); column++)
            {
                this.Cards[row, column] = 0u;
            }
        }
    }

    /// <summary>
    /// 게임방 페이로드.
    /// </summary>
    public void ApplyRoundData(object sender, string tableId, bool active, string dealer, ColorScheme status, string gameId, string gameNumber, List<uint>[] cards, uint result, uint timeRemaining)
    {
        this.TableId = tableId;
        this.Dealer = dealer;
        this.Status = status;
        this.GameId = gameId;
        this.GameNumber = gameNumber;
        // Only the low 16 bits are kept. For example, 0x10005 gives ResultCode 5.
        this.ResultCode = TableState.GetLowWord(result);
        // Cells that cards does not cover become 0, and entries past the 2×3 grid are dropped. The
        // cards array and each of its first two rows must be non-null.
        for (int i = 0; i < this.Cards.GetLength(0); i++)
        {
            for (int j = 0; j < this.Cards.GetLength(1); j++)
            {
                this.Cards[i, j] = ((i >= cards.Count() || j >= cards[i].Count) ? 0u : cards[i][j]);
            }
        }
        // Runs after Status is set, so a Betting status starts the countdown with timeRemaining.
        this.SetBettingDeadline(timeRemaining);
    }

    /// <summary>
    /// 게임방 페이로드에 딜링 리셋 패킷.
    /// </summary>
    public void ApplyNewGame(object sender, string tableId, string gameId, string gameNumber)
    {
        // Adopts the event's table id. A state subscribed directly to the game follows whichever
        // table last started a game.
        if (this.TableId != tableId)
        {
            this.TableId = tableId;
        }

        this.GameId = gameId;
        this.GameNumber = gameNumber;
        // A new game waits for cards: cards are cleared, the tally is reset and round numbers are
        // recomputed from the road so far.
        this.Status = ColorScheme.DealCardsWait;
        this.ClearCards();
        this.Tally.Reset();
        // For example, Road "BPT" gives RoundNumber 4 and RoundNumberWithoutTies 3, because the
        // road without ties drops every T.
        this.RoundNumber = this.Road.Length + 1;
        this.RoundNumberWithoutTies = this.GetRoadWithoutTies().Length + 1;
    }

    public void ApplyStatusChange(object sender, string tableId, ColorScheme status, string gameId, string gameNumber, uint timeRemaining)
    {
        // Any status replaces the current one. Only Betting also updates the ids and restarts the
        // countdown, and empty ids are not copied over stored ones.
        this.Status = status;
        if (status == ColorScheme.Betting)
        {
            if (gameId != string.Empty)
            {
                this.GameId = gameId;
            }

            if (gameNumber != string.Empty)
            {
                this.GameNumber = gameNumber;
            }

            this.SetBettingDeadline(timeRemaining);
        }
    }

    public void ApplyResult(object sender, string tableId, string road)
    {
        this.Road = road;
        // An empty road also clears the cards. Any other road leaves them as they are.
        if (road == string.Empty)
        {
            this.ClearCards();
        }
    }

    public void ApplyPayout(object sender, string tableId, string gameId, string gameNumber, uint result)
    {
        // A payout moves the table to CardOpened and stores the low 16 bits of the result, as
        // ApplyRoundData does.
        this.Status = ColorScheme.CardOpened;
        this.ResultCode = TableState.GetLowWord(result);
    }

    public void ApplyStatistics(object sender, string tableId, string gameId, BetTally tally)
    {
        // Copies values into the existing Tally instead of keeping the caller's object. Both
        // tallies need at least three entries in tallies.
        this.Tally.BettorCount = tally.BettorCount;
        this.Tally.WatcherCount = tally.WatcherCount;
        for (int i = 0; i < 3; i++)
        {
            this.Tally.tallies[i].Amount = tally.tallies[i].Amount;
            this.Tally.tallies[i].BettorCount = tally.tallies[i].BettorCount;
            this.Tally.tallies[i].Percentage = tally.tallies[i].Percentage;
        }

    }

    /// <summary>
    /// A dealt card (1 to 52; 0 is face down) goes into the first free cell of its hand's row:
    /// row 1 when side is set, else row 0. A full row drops it.
    /// </summary>
    public void ApplyCardDealt(object sender, string tableId, string gameId, bool side, uint card)
    {
        int row = side ? 1 : 0;
        // A card of 0 never enters the loop and is ignored. For example, with row 0 holding [12,
        // 0, 0], dealing 30 with side false fills column 1.
        for (int j = 0; card != 0 && j < this.Cards.GetLength(1); j++)
        {
            if (this.Cards[row, j] == 0u)
            {
                this.Cards[row, j] = card;
                this.dealtCount++;
                return;
            }
        }
    }

    public void ApplyRoundEnd(object sender, string tableId, string dealer)
    {
        // Only the dealer changes. Cards, road and status stay until the next game or result.
        this.Dealer = dealer;
    }
}
