using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Microsoft.Playwright;

public abstract class GameAutomation
{
    private PageKind pageKind;
    /// <summary>
    /// 강종 명.
    /// </summary>
    public abstract string Name { get; }
    /// <summary>
    /// 베팅패널에서 칩전송.
    /// </summary>
    public abstract Task<bool> PlaceBet(int betSlot, uint chip, int count = 1);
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
    private void SetState(PageKind kind)
    {
        this.pageKind = kind;
    }

    /// <summary>
    /// 강종 환경 설정.
    /// </summary>
    public virtual bool HookWebSocket(IPage page, PageKind kind)
    {
        // The page kind is set before any socket is hooked, so State() is already valid when the
        // first frame arrives.
        this.SetState(kind);
        // One socket URL may match more than one check, and each match attaches its own handler.
        // Calling this twice on the same page attaches every handler twice.
        page.WebSocket += delegate (object _, IWebSocket webSocket)
        {
            string server;
            string lobbyEndpoint;
            if (TryParseLobbyUrl(webSocket.Url, out lobbyEndpoint))
            {
                // A lobby socket means the session is out of a game, so listeners hear that and
                // the chip refresh before any lobby frame is handled.
                RaiseConnectionChanged(isInGame: false);
                RaiseChipsRefreshed();
                webSocket.FrameReceived += OnLobbyFrame;
            }

            if (TryParseMultiUrl(webSocket.Url, out server))
            {
                RaiseServerFound(server);
                webSocket.FrameReceived += OnMultiFrame;
            }

            // A socket that is not the game socket stops here, after any lobby or multi handlers
            // have already been attached.
            if (!IsGameSocketUrl(webSocket.Url))
            {
                return;
            }

            webSocket.FrameReceived += OnGameFrame;
        };
        return true;
    }

    /// <summary>
    /// 배팅.
    /// </summary>
    public virtual async Task<uint> BetByChips(int betSlot, uint iAmount)
    {
        // Chips are taken greedily from the end of ChipDenominations(), so that list must be in
        // ascending order and hold no zero. For example, chips 1000, 5000 and 10000 with 27500
        // place two 10000s, one 5000 and two 1000s. The 500 left over is never bet and 27000 is
        // returned.
        uint iRemain = iAmount;
        uint betmoney = 0u;
        int i = 0;
        // ChipDenominations() is called again on every pass, so each call must return the same
        // list. If the list is empty, nothing is bet and 0 is returned.
        while (i < ChipDenominations().Count)
        {
            List<uint> list = ChipDenominations();
            uint iCurrentChip = list[list.Count - (i + 1)];
            uint iChipCount = iRemain / iCurrentChip;
            if (iChipCount > 0u)
            {
                // The remainder is cut before the bet is placed. A chip count the panel rejects is
                // therefore not made up with smaller chips, and only accepted chips count toward
                // the returned sum.
                iRemain %= iCurrentChip;
                if (await PlaceBet(betSlot, iCurrentChip, (int)iChipCount))
                {
                    betmoney += iCurrentChip * iChipCount;
                    // The 100 ms pause comes only after an accepted placement, so rejected chips
                    // are followed at once by the next denomination.
                    await Task.Delay(100);
                }
            }
            int num = i + 1;
            i = num;
        }
        return betmoney;
    }

    protected PageKind State()
    {
        return this.pageKind;
    }

    public event Action<object> ChipsRefreshed;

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
        // Strings are parsed with the current culture, trying an integer first and then a double.
        // A value that cannot be parsed, or any other JSON kind, gives 0.0, so 0.0 cannot be told
        // apart from a failure.
        switch (element.ValueKind)
        {
            case JsonValueKind.String:
                {
                    string getString = element.GetString();
                    if (int.TryParse(getString, out var result))
                    {
                        return result;
                    }

                    if (double.TryParse(getString, out var result2))
                    {
                        return result2;
                    }

                    break;
                }
            case JsonValueKind.Number:
                {
                    if (element.TryGetInt32(out var value))
                    {
                        return (double)value;
                    }

                    // Int64 values beyond 2^53 lose precision when returned as double.
                    if (element.TryGetInt64(out var value2))
                    {
                        return value2;
                    }

                    if (element.TryGetDouble(out var value3))
                    {
                        return value3;
                    }

                    break;
                }
        }

        return 0.0;
    }

    public static bool IsBettingCode(int code)
    {
        // Only the low byte is compared, so the flag bits 0x100 to 0x400 do not affect this test.
        return (code & 0xFF) == 67;
    }

    /// <summary>
    /// 뱅커/플레이어 모두에 티 표식.
    /// </summary>
    public static bool HasTieFlag(int code)
    {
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
    /// If the low byte is 67, the flags are listed in the order T, Pr, Br, separated by spaces. For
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
            // Outside the 67 case, only 66 maps to "B" and every other code, whatever it is, maps
            // to "P".
            text = ((code == 66) ? "B" : "P");
        }

        return text;
    }

    /// <summary>
    /// This is a public way to feed a lobby payload to the protected parser without a socket.
    /// </summary>
    public void callReciveLobby(string payload)
    {
        this.reciveLobby(payload);
    }

    /// <summary>
    /// This is a public way to feed a room payload to the protected parser without a socket.
    /// </summary>
    public void callReciveMulti(string payload)
    {
        this.reciveMutli(payload);
    }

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

    public void RaiseRoundDataReceived(string tableId, bool flag, string dealer, ColorScheme status, string betText, string resultText, List<uint>[] chips, uint chipInfo, uint deadline)
    {
        this.RoundDataReceived?.Invoke(this, tableId, flag, dealer, status, betText, resultText, chips, chipInfo, deadline);
    }

    public void RaiseNewGameStarted(string tableId, string betText, string resultText)
    {
        this.NewGameStarted?.Invoke(this, tableId, betText, resultText);
    }

    public void RaiseStatusChanged(string tableId, ColorScheme status, string betText, string resultText, uint deadline)
    {
        this.StatusChanged?.Invoke(this, tableId, status, betText, resultText, deadline);
    }

    public void RaiseResultReceived(string tableId, string rawCode)
    {
        this.ResultReceived?.Invoke(this, tableId, rawCode);
    }

    public void RaisePayoutReceived(string tableId, string info, string detail, uint chipInfo)
    {
        this.PayoutReceived?.Invoke(this, tableId, info, detail, chipInfo);
    }

    public void RaiseCardDealt(string tableId, string info, bool running, uint seconds)
    {
        this.CardDealt?.Invoke(this, tableId, info, running, seconds);
    }

    public void RaiseStatisticsReceived(string tableId, string info, BetTally tally)
    {
        this.StatisticsReceived?.Invoke(this, tableId, info, tally);
    }

    public void RaiseHistoryReceived(string tableId, string info, uint count, ulong[] values, ulong total)
    {
        this.HistoryReceived?.Invoke(this, tableId, info, count, values, total);
    }

    public void RaiseRoundEnded(string tableId, string dealer)
    {
        this.RoundEnded?.Invoke(this, tableId, dealer);
    }

    public void RaiseChipsRefreshed()
    {
        this.ChipsRefreshed?.Invoke(this);
    }

    public void RaisePlayerRegistered(string playerId, string nickname, string name, SortOrder order, uint amount, uint limit, bool firstFlag, bool secondFlag, int index)
    {
        this.PlayerRegistered?.Invoke(this, playerId, nickname, name, order, amount, limit, firstFlag, secondFlag, index);
    }

    public void RaisePlayerInfoChanged(string playerId, string text, bool append = false)
    {
        this.PlayerInfoChanged?.Invoke(this, playerId, text, append);
    }

    public void RaisePlayerStatusChanged(string playerId, RoomStatus level, string message)
    {
        this.PlayerStatusChanged?.Invoke(this, playerId, level, message);
    }
}

internal class MessageBoxHelper
{
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    private static extern nint SendMessage(nint hWnd, uint msg, nint wParam, nint lParam);

    public static MessageBoxResult ShowTimedMessageBox(Window owner, uint seconds, string text, string caption, MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None)
    {
        // A transparent, maximized, topmost window is used as the owner so the box shows above
        // everything. The timer later closes this owner window, not the box directly.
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
        window.Show();
        nint hWndOwner = new System.Windows.Interop.WindowInteropHelper(window).Handle;
        // The continuation runs on the caller's synchronization context, so this must be called on
        // the UI thread. MessageBox.Show blocks here, but its message loop still runs the close.
        Task.Delay(TimeSpan.FromSeconds(seconds)).ContinueWith(delegate (Task t)
        {
            return SendMessage(hWndOwner, 16u, nint.Zero, nint.Zero);
        }, TaskScheduler.FromCurrentSynchronizationContext());
        return MessageBox.Show(window, text, caption, button, icon);
    }
}

internal class PlayerRegistry
{
    public Dictionary<string, PlayerEntry> players = new Dictionary<string, PlayerEntry>();

    public void SubscribeGameEvents(GameAutomation game)
    {
        if (game != null)
        {
            game.PlayerRegistered += OnPlayerRegistered;
            game.PlayerInfoChanged += OnPlayerInfoChanged;
            game.PlayerStatusChanged += OnPlayerStatusChanged;
        }
    }

    public void Reset()
    {
        this.players.Clear();
    }

    public PlayerEntry GetPlayer(string playerId)
    {
        if (!this.players.TryGetValue(playerId, out PlayerEntry value))
        {
            return null;
        }

        return value;
    }

    public string GetPlayerNickname(string playerId)
    {
        // An unknown player gives an empty string, never null.
        PlayerEntry entry = this.GetPlayer(playerId);
        if (entry == null)
        {
            return "";
        }

        return entry.Name;
    }

    public void OnPlayerRegistered(object sender, string playerId, string nickname, string name, SortOrder order, uint amount, uint limit, bool firstFlag, bool secondFlag, int index)
    {
        PlayerEntry entry = new PlayerEntry
        {
            PlayerId = playerId,
            Nickname = nickname,
            Name = name,
            Order = order,
            Amount = amount,
            Limit = limit
        };
        // Registering again replaces the entry, dropping its pending text and status. The two
        // flags and the index are not stored.
        this.players[playerId] = entry;
    }

    public void OnPlayerInfoChanged(object sender, string playerId, string text, bool append)
    {
        // Info for a player that has not been registered is dropped.
        PlayerEntry entry = this.players.GetValueOrDefault(playerId);
        if (entry != null)
        {
            if (append)
            {
                entry.SetPendingText(entry.GetPendingText() + text);
            }
            else
            {
                entry.SetPendingText(text);
            }
        }
    }

    public void OnPlayerStatusChanged(object sender, string playerId, RoomStatus level, string message)
    {
        // Status for a player that has not been registered is dropped.
        PlayerEntry entry = this.players.GetValueOrDefault(playerId);
        if (entry != null)
        {
            entry.Status = level;
            entry.StatusMessage = message;
        }
    }
}
public class PlayerEntry
{
    public SortOrder Order;
    public uint Amount;
    public uint Limit;
    public RoomStatus Status;
    public string PlayerId = "";
    public string Nickname = "";
    private string pendingText = "";
    public string Name = "";
    public string StatusMessage = "";
    private ulong pendingChangedAt;

    public string GetPendingText()
    {
        return this.pendingText;
    }

    public void SetPendingText(string text)
    {
        // Every change to the text restarts the elapsed timer, including appends.
        this.pendingText = text;
        this.pendingChangedAt = (ulong)Environment.TickCount64;
    }

    public ulong GetElapsedMs()
    {
        // ulong.MaxValue means the text has never been set.
        if (this.pendingChangedAt != 0UL)
        {
            return (ulong)Environment.TickCount64 - this.pendingChangedAt;
        }

        return ulong.MaxValue;
    }
}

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

    private void OnTableClosed(object sender, string tableId)
    {
        // Unknown ids are ignored, and a closed table stays in the dictionary with IsActive false.
        TableState table = this.GetTable(tableId);
        if (table != null)
        {
            table.IsActive = false;
        }
    }

    private void OnTableOpened(object sender, string tableId, string tableName)
    {
        // An existing entry keeps its round state and is only marked active again and renamed.
        TableState table = this.GetTable(tableId) ?? new TableState();
        table.IsActive = true;
        table.TableId = tableId;
        table.TableName = tableName;
        this.tables[tableId] = table;
    }

    /// <summary>
    /// Any round event for an unseen id creates a bare entry with no name, so entries can exist
    /// before TableOpened.
    /// </summary>
    public void OnRoundDataReceived(object sender, string tableId, bool flag, string dealer, ColorScheme status, string betText, string resultText, List<uint>[] chips, uint chipInfo, uint deadline)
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

        table.ApplyRoundData(sender, tableId, flag, dealer, status, betText, resultText, chips, chipInfo, deadline);
    }

    public void OnNewGameStarted(object sender, string tableId, string betText, string resultText)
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
        table.ApplyNewGame(sender, tableId, betText, resultText);
    }

    public void OnStatusChanged(object sender, string tableId, ColorScheme status, string betText, string resultText, uint deadline)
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

        table.ApplyStatusChange(sender, tableId, status, betText, resultText, deadline);
    }

    public void OnResultReceived(object sender, string tableId, string rawCode)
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

        table.ApplyResult(sender, tableId, rawCode);
    }

    public void OnPayoutReceived(object sender, string tableId, string info, string detail, uint chipInfo)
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

        table.ApplyPayout(sender, tableId, info, detail, chipInfo);
    }

    public void OnCardDealt(object sender, string tableId, string info, bool running, uint seconds)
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

        table.ApplyCardDealt(sender, tableId, info, running, seconds);
    }

    public void OnStatisticsReceived(object sender, string tableId, string info, BetTally tally)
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

        table.ApplyStatistics(sender, tableId, info, tally);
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
        // A null tableId throws here, because Dictionary does not accept null keys.
        this.tables.TryGetValue(tableId, out var value);
        return value;
    }

    /// <summary>
    /// 룸아이디로 카지노 이름 반환
    /// </summary>
    public string GetTableName(string tableId)
    {
        // An unknown id falls back to the id itself as the display name.
        TableState table = this.GetTable(tableId);
        if (table == null)
        {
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
    public bool IsActive = true;
    public string TableName = "";
    public string Dealer = "";
    public string TableId = "";
    public string LastBetText = "";
    public string LastResultText = "";
    public uint[,] ChipGrid = new uint[2, 3];
    public string RawCode = "";
    public ColorScheme Status;
    private int filledCount = 0;
    public int ChipTotal;
    public int NameLength;
    public int DisplayLength;
    private long deadlineStartedAt;
    public BetTally Tally = new BetTally();
    /// <summary>
    /// 베팅 마감시간.
    /// </summary>
    private uint bettingDeadline;

    public static bool HasPlayerPair(uint value)
    {
        return (value & 0x10000) == 65536;
    }

    public static bool HasBankerPair(uint value)
    {
        return (value & 0x20000) == 131072;
    }

    /// <summary>
    /// This returns the low 16 bits, 0 to 65535. The flag bits 16 and 17 above them are removed.
    /// </summary>
    public static int GetLowWord(uint value)
    {
        return (int)(value & 0xFFFF);
    }

    /// <summary>
    /// 베팅 마감 시간.
    /// </summary>
    public uint GetRemainingTime()
    {
        if (this.Status == ColorScheme.Betting)
        {
            uint num = (uint)(Environment.TickCount64 - this.deadlineStartedAt);
            if (num <= this.bettingDeadline)
            {
                return this.bettingDeadline - num;
            }
        }
        return 0u;
    }

    /// <summary>
    /// The deadline is stored only while Status is Betting. Callers must assign Status before
    /// calling this, as ApplyRoundData and ApplyStatusChange do.
    /// </summary>
    private void SetBettingDeadline(uint deadline)
    {
        if (this.Status == ColorScheme.Betting)
        {
            this.bettingDeadline = deadline;
            this.deadlineStartedAt = Environment.TickCount64;
        }
    }

    public string GetCleanedName()
    {
        return this.RawCode.Replace("T", "");
    }

    public List<string> SplitBetCodes()
    {
        List<string> stringList = new List<string>();
        string body = "";
        foreach (char item in this.RawCode)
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
        this.TableName = "";
        this.Dealer = "";
        this.TableId = "";
        this.LastBetText = "";
        this.LastResultText = "";
        this.RawCode = "";
        this.Status = ColorScheme.None;
        this.ClearChipGrid();
        this.ChipTotal = 0;
        this.NameLength = 0;
        this.DisplayLength = 0;
    }

    /// <summary>
    /// 소켓 수신 이벤트 등록.
    /// </summary>
    public void SubscribeTableEvents(GameAutomation game)
    {
        // These handlers do not filter by tableId. An instance subscribed here takes on the data
        // of every table the game reports, and ApplyRoundData overwrites its TableId.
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

    private void ClearChipGrid()
    {
        this.filledCount = 0;
        for (int num = 0; num < this.ChipGrid.GetLength(0); num++)
        {
            for (int num2 = 0; num2 < this.ChipGrid.GetLength(1); num2++)
            {
                this.ChipGrid[num, num2] = 0u;
            }
        }
    }

    /// <summary>
    /// 게임방 페이로드.
    /// </summary>
    public void ApplyRoundData(object sender, string tableId, bool flag, string dealer, ColorScheme status, string betText, string resultText, List<uint>[] chips, uint chipInfo, uint deadline)
    {
        this.TableId = tableId;
        this.Dealer = dealer;
        this.Status = status;
        this.LastBetText = betText;
        this.LastResultText = resultText;
        // Only the low 16 bits are kept. For example, 0x10005 gives ChipTotal 5.
        this.ChipTotal = TableState.GetLowWord(chipInfo);
        // Cells that chips does not cover become 0, and entries past the 2×3 grid are dropped. The
        // chips array and each of its first two rows must be non-null.
        for (int i = 0; i < this.ChipGrid.GetLength(0); i++)
        {
            for (int j = 0; j < this.ChipGrid.GetLength(1); j++)
            {
                this.ChipGrid[i, j] = ((i >= chips.Count() || j >= chips[i].Count) ? 0u : chips[i][j]);
            }
        }
        this.SetBettingDeadline(deadline);
    }

    /// <summary>
    /// 게임방 페이로드에 딜링 리셋 패킷.
    /// </summary>
    public void ApplyNewGame(object sender, string tableId, string betText, string resultText)
    {
        if (this.TableId != tableId)
        {
            this.TableId = tableId;
        }

        this.LastBetText = betText;
        this.LastResultText = resultText;
        this.Status = ColorScheme.DealCardsWait;
        this.ClearChipGrid();
        this.Tally.Reset();
        // For example, RawCode "BPT" gives NameLength 4 and DisplayLength 3, because the cleaned
        // name drops every T.
        this.NameLength = this.RawCode.Length + 1;
        this.DisplayLength = this.GetCleanedName().Length + 1;
    }

    public void ApplyStatusChange(object sender, string tableId, ColorScheme status, string betText, string resultText, uint deadline)
    {
        this.Status = status;
        // Empty texts do not overwrite the previous ones, and the deadline restarts only on
        // entering Betting.
        if (status == ColorScheme.Betting)
        {
            if (betText != string.Empty)
            {
                this.LastBetText = betText;
            }

            if (resultText != string.Empty)
            {
                this.LastResultText = resultText;
            }

            this.SetBettingDeadline(deadline);
        }
    }

    public void ApplyResult(object sender, string tableId, string rawCode)
    {
        this.RawCode = rawCode;
        // An empty raw code also clears the chip grid. Any other code leaves the grid as it is.
        if (rawCode == string.Empty)
        {
            this.ClearChipGrid();
        }
    }

    public void ApplyPayout(object sender, string tableId, string info, string detail, uint chipInfo)
    {
        this.Status = ColorScheme.CardOpened;
        this.ChipTotal = TableState.GetLowWord(chipInfo);
    }

    public void ApplyStatistics(object sender, string tableId, string info, BetTally tally)
    {
        // Fields are copied into the existing tally rather than replacing it, so the caller's
        // object is not kept. Both tallies must hold at least three entries.
        this.Tally.RoundCount = tally.RoundCount;
        this.Tally.ShoeCount = tally.ShoeCount;
        for (int i = 0; i < 3; i++)
        {
            this.Tally.tallies[i].Amount = tally.tallies[i].Amount;
            this.Tally.tallies[i].WinCount = tally.tallies[i].WinCount;
            this.Tally.tallies[i].LossCount = tally.tallies[i].LossCount;
        }

    }

    /// <summary>
    /// A dealt card (1 to 52; 0 is face down) goes into the first free cell of its hand's row:
    /// row 1 when flag is set, else row 0. A full row drops it.
    /// </summary>
    public void ApplyCardDealt(object sender, string tableId, string gameId, bool flag, uint card)
    {
        int row = flag ? 1 : 0;
        for (int j = 0; card != 0 && j < this.ChipGrid.GetLength(1); j++)
        {
            if (this.ChipGrid[row, j] == 0u)
            {
                this.ChipGrid[row, j] = card;
                this.filledCount++;
                return;
            }
        }
    }

    public void ApplyRoundEnd(object sender, string tableId, string dealer)
    {
        this.Dealer = dealer;
    }
}
