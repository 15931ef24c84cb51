/*
 * Runs an automated betting session against a game page. StartAsync resets state from settings and
 * polls every 500 ms until a browser popup exists and ConnectGameAsync has created the adapter and
 * wired its events to an EventRelay. The relay handlers track which table is current, open betting
 * windows, bet answers and results. Betting windows lead to ExecuteBetAsync, which picks a side
 * from the pattern rules or the strategy, sizes the stake from the money table and sends it.
 * Results go to ApplyBetResult, which updates profit, applies the stop rules and may ask for
 * another table. The handlers share currentTableId, tableChangePending and sessionMode, and these
 * decide which table's events are acted on.
 */
using AutoPlex.Config;
using F4U;
using MasterDevs.ChromeDevTools;
using Microsoft.Playwright;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Media;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace AutoPlex;

internal partial class AutoBetController
{
  /// <summary>
  /// Reloaded from MoneyFile each time betting is switched on; while it is null, CalculateBetAmount
  /// yields ulong.MaxValue and no bet is placed.
  /// </summary>
  private MoneySet moneyTable;
  /// <summary>
  /// Set by RequestStop and polled every 500 ms by the StartAsync connect loop and
  /// RunUntilStoppedAsync, which clears it when the session ends.
  /// </summary>
  private bool stopRequested;
  /// <summary>
  /// Created by ConnectGameAsync and cleared by Reset; while it is null, PlaceBetAsync sends
  /// nothing and returns 0, and the Try methods return false.
  /// </summary>
  private GameAutomation gameClient;
  private bool isStarted;
  /// <summary>
  /// Last balance the game reported; it caps real stakes and gates the keep-alive bet, which needs
  /// more than 10,000.
  /// </summary>
  private ulong balance;
  /// <summary>
  /// Sum of the stakes of virtual bets that reached the opened status.
  /// </summary>
  private ulong virtualTotal;
  private long profit;
  /// <summary>
  /// High-water mark of profit: it only moves up to a new profit peak, and while Running only if a
  /// ProfitChangeRequested handler allows it.
  /// </summary>
  private long confirmedProfit;
  private bool bettingEnabled;
  private bool autoTableChange;
  /// <summary>
  /// Set to ask for another table and cleared when a table is entered or chosen; while it is set,
  /// GameStatus handling places no bet.
  /// </summary>
  private bool tableChangePending;
  private bool multiplayMode;
  /// <summary>
  /// None until the lobby is seen, Lobby after a chip refresh or after leaving a table, and Table
  /// after entering one.
  /// </summary>
  private SessionMode sessionMode;

  /// <summary>
  /// The same object as gameClient, typed so that updateRoom and tableNames can be reached.
  /// </summary>
  private EvolutionGameAdapter evolutionClient { get; set; }

  public event Action<object> SessionReset;

  public event Action<object, bool> AutoStopRequested;

  public event Action<object, string> UrlDetected;

  public event Action<object, ulong> BalanceChanged;

  public event Action<object, long> ProfitChanged;

  /// <summary>
  /// Handlers must set changable to true for confirmedProfit to change while Running; with no
  /// handler attached, the change is dropped.
  /// </summary>
  public event ProfitChangeValidator ProfitChangeRequested;

  public event Action<object, ulong> VirtualTotalChanged;

  public event Action<object, string, string> BetPlaced;

  public event Action<object, TableEvent> TableEvent;

  public event Action<object, bool> BettingStopped;

  public event Action<object, string, LogLevel> LogMessage;

  public bool Running => this.isStarted && this.bettingEnabled;

  /// <summary>
  /// Returns the shared instance held in the static field.
  /// </summary>
  public static AutoBetController Instance()
  {
    return AutoBetController.instance;
  }

  public delegate void ProfitChangeValidator(object sender, long oldVal, long newVal, ref bool changable);

  /// <summary>
  /// The handler runs before the flag is stored and only on a real change, so enabling twice does
  /// not reload the strategy or the money table.
  /// </summary>
  public void SetBettingEnabled(bool enabled)
  {
    if (this.bettingEnabled != enabled)
    {
      this.OnBettingEnabledChanged(enabled);
    }
    this.bettingEnabled = enabled;
  }

  /// <summary>
  /// Runs on enabling only, so edited rule and money settings take effect each time betting is
  /// switched back on; a missing config passes an empty path to MoneySet.Load.
  /// </summary>
  private void OnBettingEnabledChanged(bool enabled)
  {
    if (!enabled)
      return;
    this.GetProgression().SetStrategy(AppConfig.Instance?.MainConfig?.CurrentRule, false);
    this.moneyTable = MoneySet.Load(AppConfig.Instance?.MainConfig?.MoneyFile ?? "");
  }

  public string ResolveTableName(string tableId)
  {
    // Name lookup falls back to the lobby registry's name, then to the id itself.
    string str = this.IsMultiplayMode() ? this.tableHistories.GetTableName(tableId) : this.resultHistory.TableName;
    if (string.IsNullOrEmpty(str))
      str = this.roomRegistry.GetPlayerName(tableId);
    if (string.IsNullOrEmpty(str))
      str = tableId;
    return str;
  }

  /// <summary>
  /// Same order as SetBettingEnabled: the handler runs first, and only on a change.
  /// </summary>
  public void SetAutoTableChange(bool enabled)
  {
    if (this.autoTableChange != enabled)
    {
      this.OnAutoTableChangeChanged(enabled);
    }
    this.autoTableChange = enabled;
  }

  /// <summary>
  /// Moves the table-event subscription between the single-table state and the per-table registry,
  /// but only in a started session that is past None; before that, ConnectGameAsync subscribes
  /// according to the mode. Either way, the current table is cleared and a change is requested.
  /// </summary>
  private void OnMultiplayModeChanged(bool enabled)
  {
    if (this.isStarted && this.sessionMode >= SessionMode.Lobby)
    {
      if (enabled)
      {
        this.resultHistory.UnsubscribeTableEvents(this.gameClient);
        this.tableHistories.SubscribeTableEvents(this.gameClient);
      }
      else
      {
        this.tableHistories.UnsubscribeTableEvents(this.gameClient);
        this.resultHistory.SubscribeTableEvents(this.gameClient);
      }
    }
    this.currentTableId = "";
    this.tableChangePending = true;
  }

  /// <summary>
  /// Unlike the other two setters, this one stores the flag before calling the handler, so
  /// IsMultiplayMode already reports the new value inside it.
  /// </summary>
  public void SetMultiplayMode(bool enabled)
  {
      if (this.multiplayMode != enabled)
      {
          this.multiplayMode = enabled;
          this.OnMultiplayModeChanged(enabled);
      }
  }

  /// <summary>
  /// Ignored while seated at a table; otherwise the pending change mirrors the new flag and the
  /// current table is cleared.
  /// </summary>
  private void OnAutoTableChangeChanged(bool enabled)
  {
    if (this.sessionMode == SessionMode.Table)
      return;
    this.tableChangePending = enabled;
    this.currentTableId = "";
  }

  public bool IsMultiplayMode()
  {
    return this.multiplayMode;
  }

  /// <summary>
  /// Only raises a flag. The polling loops see it within 500 ms, and it does nothing before
  /// StartAsync.
  /// </summary>
  public void RequestStop()
  {
    if (!this.isStarted)
      return;
    this.stopRequested = true;
  }

  /// <summary>
  /// While Running, zeroing confirmedProfit goes through ProfitChangeRequested and can be refused.
  /// </summary>
  public void ResetStatistics()
  {
    this.progression.Reset(false);
    this.SetVirtualTotal(0UL);
    this.SetProfit(0L);
    this.SetConfirmedProfit(0L);
  }

  /// <summary>
  /// Does not touch the enabled, auto-change or multiplay flags; InitializeSession sets them again
  /// from config.
  /// </summary>
  private void Reset()
  {
    this.gameClient = null;
    this.balance = 0UL;
    this.resultHistory.Reset();
    this.tableHistories.Reset();
    this.roomRegistry.Reset();
    this.ResetStatistics();
  }

  /// <summary>
  /// Reset runs first. The setters then fire their handlers only where config differs from the
  /// previous values. This runs before StartAsync sets isStarted, so the multiplay handler does not
  /// move subscriptions here.
  /// </summary>
  private void InitializeSession()
  {
    this.Reset();
    this.startTime = DateTime.Now;
    MainConfig mainConfig = AppConfig.Instance?.MainConfig;
    this.SetBettingEnabled(mainConfig != null && mainConfig.BettingEnable);
    this.SetAutoTableChange(mainConfig != null && mainConfig.AutoTableChange);
    this.SetMultiplayMode(mainConfig != null && mainConfig.IsMultiplayMode);
    this.lastBetTime = DateTime.MinValue;
    this.sessionMode = SessionMode.None;
    this.SessionReset?.Invoke(this);
  }

  /// <summary>
  /// Starts both page checks together. If the first to finish says true, it returns true at once;
  /// otherwise it awaits the other, so the result is true when either check is true.
  /// </summary>
  private async Task<bool> DetectGameSiteAsync(IPage popup)
  {
    Task<bool> evolTask = EvolutionGameAdapter.IsGameFrameReadyAsync(popup);
    Task<bool> pragTask = PragmaticBaccaratProvider.IsLobbyTitleAsync(popup);
    Task<bool> firstDone = await Task.WhenAny(evolTask, pragTask);
    return firstDone.Result || (firstDone == evolTask ? await pragTask : await evolTask);
  }

  private void Log(string message, LogLevel level = LogLevel.Normal)
  {
    this.LogMessage?.Invoke(this, message, level);
  }

  public bool IsAutoTableChange()
  {
    return this.autoTableChange;
  }

  public bool IsBettingEnabled()
  {
    return this.bettingEnabled;
  }

  /// <summary>
  /// A pattern match wins outright. Otherwise the strategy judges either the single-table state or,
  /// in multiplay, that table's entry, which can be null. With no strategy the result is 0, meaning
  /// no bet; checkOnly is passed straight to the strategy.
  /// </summary>
  private int GetBetTarget(string tableId, bool checkOnly, ref string reason)
  {
    int num = this.GetPatternTarget(ref reason);
    if (num != 0)
      return num;
    TableState history = !this.IsMultiplayMode() ? this.resultHistory : this.tableHistories?.GetTable(tableId);
    Strategy strategy = this.GetProgression().Strategy;
    return strategy != null ? strategy.CalculateBet(history, this.progression, this.IsMultiplayMode(), checkOnly, ref reason) : 0;
  }

  /// <summary>
  /// Pattern rules read only the single-table road without ties, even in multiplay mode. The
  /// result is a character code taken from that string, and 0 means no pattern matched. Wire walk
  /// is tested first, so it wins when both rules match.
  /// </summary>
  private int GetPatternTarget(ref string reason)
  {
    BettingSet bettingSet = AppSetting.Instance?.BettingSet;
    if (bettingSet == null)
      return 0;
    string road = this.resultHistory.GetRoadWithoutTies();
    if (bettingSet.WireWalkEnable && bettingSet.WireWalkCount > 0 && road.Length >= bettingSet.WireWalkCount)
    {
      bool allEqual = true;
      // For index 1 to count−1, each pass compares two neighbouring characters at the end of the
      // road, so all of the last WireWalkCount must match; with "PBBB" and count 3 it returns 'B'.
      // A count of 1 matches any non-empty road.
      for (int index = 0; index < bettingSet.WireWalkCount; ++index)
      {
        if (index > 0 && road[road.Length - index] != road[road.Length - index - 1])
        {
          allEqual = false;
          break;
        }
      }
      if (allEqual)
      {
        reason = $"{bettingSet.WireWalkCount}회 줄타기";
        return road[road.Length - 1];
      }
    }
    // Plop matches when the last PlopCount characters alternate. It returns the other side of the
    // P/B pair from the last character, so a last P gives B and anything else gives P.
    if (bettingSet.PlopBetEnable && bettingSet.PlopCount > 0 && road.Length >= bettingSet.PlopCount)
    {
      bool alternating = true;
      // Example: with "BPBP" and count 3, the pairs P/B and B/P both differ, so the rule matches
      // and 'B' is returned to keep the alternation going.
      for (int index = 0; index < bettingSet.PlopCount; ++index)
      {
        if (index > 0 && road[road.Length - index] == road[road.Length - index - 1])
        {
          alternating = false;
          break;
        }
      }
      if (alternating)
      {
        reason = $"{bettingSet.PlopCount}회 퐁당";
        return road[road.Length - 1] == 'P' ? 'B' : 'P';
      }
    }
    return 0;
  }

  /// <summary>
  /// Only real bets of 1000 or more reach the game, and only those update lastBetTime. Virtual or
  /// smaller bets return their own amount unsent, as if fully accepted.
  /// </summary>
  private async Task<uint> PlaceBetAsync(
    string tableId,
    int target,
    uint amount,
    bool isReal,
    string gameId)
  {
    uint result = 0;
    if (isReal && amount >= 1000U)
    {
      if (this.gameClient != null)
      {
        result = await this.gameClient.SendBet(tableId, gameId, target, amount);
        this.lastBetTime = DateTime.Now;
      }
    }
    else
      result = amount;
    return result;
  }

  /// <summary>
  /// ulong.MaxValue means no amount and makes the caller skip the bet. Example: a table value of
  /// 20,000 at Percent 50 gives 10,000, and a real bet is then capped at the balance.
  /// </summary>
  private ulong CalculateBetAmount(int level, int unit, bool isReal)
  {
    if (this.moneyTable == null)
      return ulong.MaxValue;
    ulong num = this.moneyTable.GetValue(level, unit);
    if (num != ulong.MaxValue)
    {
      MainConfig mainConfig = AppConfig.Instance?.MainConfig;
      if (mainConfig != null)
        num = num * (ulong) mainConfig.Percent / 100UL;
      if (isReal)
        num = Math.Min(num, this.balance);
    }
    return num;
  }

  private async Task ExecuteBetAsync(string tableId, string gameId)
  {
    if (!this.isStarted)
      return;
    if (!this.IsBettingEnabled())
      return;
    BetRecord bet = this.progression.CurrentBet;
    // Clears the current record first, so a round that places no bet still leaves an empty record.
    bet.Reset();
    MainConfig mainConfig = AppConfig.Instance?.MainConfig;
    bool isReal = mainConfig != null && mainConfig.IsReal;
    string pattern = "";
    int target = this.GetBetTarget(tableId, false, ref pattern);
    // The keep-alive branch runs when no side was chosen or the mode is virtual.
    // GetTimeSinceLastBet measures from the last sent bet or from the connect time, so it fires
    // 150 s after either.
    if (target == 0 || !isReal)
    {
      TimeSpan sinceLastBet = this.GetTimeSinceLastBet();
      if (sinceLastBet.TotalSeconds >= 150.0)
      {
        AppSetting instance = AppSetting.Instance;
        if (instance != null && instance.BettingSet.IsPreventDCBetting && this.balance > 10000UL)
        {
          sinceLastBet = this.GetTimeSinceLastBet();
          int keepAliveTarget = sinceLastBet.TotalSeconds % 2.0 == 0.0 ? 'P' : 'B';
          this.Log($">>>> 팅김방지 배팅 - {(char) keepAliveTarget}: 10,000원", LogLevel.Bet);
          await this.PlaceBetAsync(tableId, keepAliveTarget, 10000U, true, gameId);
          // In multiplay mode the keep-alive bet replaces this round's bet; in single-table mode a
          // chosen virtual bet still follows.
          if (this.IsMultiplayMode())
            return;
        }
      }
      if (target == 0)
        return;
    }
    // Both flips swap B and P. With ReverseBetting and the NR reversal both on, 'B' becomes 'P'
    // and then 'B' again.
    if (!GameAutomation.IsBettingCode(target))
    {
      if (mainConfig != null && mainConfig.ReverseBetting)
      {
        pattern += "[역]";
        target = target == 'B' ? 'P' : 'B';
      }
      if (AppSetting.Instance?.BettingSet?.IsReversedByNR(this.progression.Hands) == true)
      {
        pattern += $"[정역({this.progression.Hands + 1})]";
        target = target == 'B' ? 'P' : 'B';
      }
    }
    // Level and unit come from the progression before BeginBet, and a missing amount stops here
    // before anything is recorded.
    ulong betAmount = this.CalculateBetAmount(this.progression.GetLevel(), this.progression.GetUnit(), isReal);
    if (betAmount == ulong.MaxValue)
      return;
    // The bet is recorded before it is sent, and the sent values are read back from that record.
    // BetPlaced fires once before sending and once after ConfirmBet stores the returned amount.
    this.progression.BeginBet(gameId, target, betAmount, isReal, pattern);
    this.BetPlaced?.Invoke(this, tableId, gameId);
    uint returnAmount = await this.PlaceBetAsync(tableId, bet.Target, (uint) bet.Stake, bet.IsReal, gameId);
    string tableName = this.ResolveTableName(tableId) ?? "";
    string mode = bet.IsReal ? "실제" : "가상";
    // Level and unit are shown counting from one.
    this.Log($">>>> {tableName} {GameAutomation.DescribeBetCode(bet.Target)} - {returnAmount:n0}/{bet.Stake:n0}원 ({this.progression.GetLevel() + 1}단계 {this.progression.GetUnit() + 1}차) 배팅 {mode} ( {bet.Tag} )", LogLevel.Bet);
    this.progression.ConfirmBet(gameId, returnAmount);
    this.BetPlaced?.Invoke(this, tableId, gameId);
  }

  /// <summary>
  /// Only multiplay mode enters tables this way. With auto change, the round limit checks Road
  /// length: StartRound is inclusive and EndRound exclusive. For example, Start 5 and End 30 admit
  /// lengths 5–29. A zero bound is ignored.
  /// </summary>
  private bool CanEnterTable(string tableId)
  {
    if (!this.IsMultiplayMode())
      return false;
    if (this.IsAutoTableChange())
    {
      MoveSet moveSet = AppSetting.Instance?.MoveSet;
      if (moveSet == null)
        return false;
      TableState history = this.tableHistories.GetTable(tableId);
      if (history == null || moveSet.RoundLimit && (moveSet.StartRound != 0 || moveSet.EndRound != 0) && (moveSet.StartRound != 0 && history.Road.Length < moveSet.StartRound || moveSet.EndRound != 0 && history.Road.Length >= moveSet.EndRound))
        return false;
    }
    // The table must also be in the room registry and pass the strategy's filter, and a check-only
    // target calculation must then choose a side.
    PlayerEntry table = this.roomRegistry.GetPlayer(tableId);
    if (table == null)
      return false;
    Strategy strategy = this.progression.Strategy;
    if (strategy == null || !strategy.IsBetAllowed(table))
      return false;
    string reason = "";
    return this.GetBetTarget(tableId, true, ref reason) != 0;
  }

  /// <summary>
  /// Always the single-table state, even in multiplay mode.
  /// </summary>
  public TableState GetHistory()
  {
    return this.resultHistory;
  }

  /// <summary>
  /// ApplyResult returns 0 when nothing settled. Otherwise the code is shown as L, W or, for
  /// anything else, a tie in the message, and profit moves by Payout minus GetPotentialPayout.
  /// </summary>
  private void ApplyBetResult(string tableId, string gameId, string gameNo, uint gameResult)
  {
    MainConfig mainConfig = AppConfig.Instance?.MainConfig;
    int result = this.progression.ApplyResult(this.GetHistory().RoundNumber, this.GetHistory().RoundNumberWithoutTies, gameId, gameResult, mainConfig?.MoneyType ?? MoneyType.None, this.moneyTable, this.IsMultiplayMode());
    if (result != 0)
    {
      this.BetPlaced?.Invoke(this, tableId, gameId);
      BetRecord bet = this.GetProgression().CurrentBet;
      long delta = (long) (bet.Payout - bet.GetPotentialPayout());
      this.SetProfit(this.GetProfit() + delta);
      string outcome;
      switch (result)
      {
        case 'L':
          outcome = "미당";
          break;
        case 'W':
          outcome = "당첨";
          break;
        default:
          outcome = "타이";
          break;
      }
      string message = $"<<<< {outcome} => 적중금액: {bet.Payout:n0}, 손익금액: {delta:n0}, 총 손익: {this.GetProfit():n0}";
      LogLevel level;
      switch (result)
      {
        case 'T':
          level = LogLevel.Normal;
          break;
        case 'W':
          level = LogLevel.Win;
          break;
        default:
          level = LogLevel.Lose;
          break;
      }
      this.Log(message, level);
      ulong stopEarn = mainConfig?.StopEarnMoney ?? 0UL;
      // Take-profit is checked before stop-loss and before the tie exit, so a tie can also trigger
      // it. Example: a limit of 50,000 and a profit of 52,000 stop with true; a limit of 0 turns
      // the check off.
      if (this.GetProfit() >= 0L && stopEarn != 0UL && this.GetProfit() >= (long) stopEarn)
      {
        this.GetProgression().Reset(false);
        this.BettingStopped?.Invoke(this, true);
        this.Log($"********* 익절 {this.GetProfit():n0} / {stopEarn:n0} - 배팅 정지", LogLevel.Notice);
        return;
      }
      ulong stopLoss = mainConfig?.StopLossMoney ?? 0UL;
      // Example: a limit of 30,000 and a profit of −30,000 stop with false. Stopping resets the
      // progression and raises BettingStopped, but bettingEnabled is not changed here.
      if (this.GetProfit() < 0L && stopLoss != 0UL && Math.Abs(this.GetProfit()) >= (long) stopLoss)
      {
        this.GetProgression().Reset(false);
        this.BettingStopped?.Invoke(this, false);
        this.Log($"********* 손절 {Math.Abs(this.GetProfit()):n0} / {stopLoss:n0} - 배팅 정지", LogLevel.Notice);
      }
      else
      {
        // A tie skips the step stop, NR advance, table moves and the alarm.
        if (result == 'T')
          return;
        BettingSet bettingSet = AppSetting.Instance?.BettingSet;
        if (bettingSet != null)
        {
          // Stops on a loss that leaves the level at 0.
          if (bettingSet.MaxStepStop && result == 'L' && this.progression.GetLevel() == 0)
          {
            this.GetProgression().Reset(false);
            this.BettingStopped?.Invoke(this, false);
            this.Log("********* 최고단계 미당 - 배팅 정지", LogLevel.Notice);
            return;
          }
          // The NR hand counter cycles through the pattern; with a length of 4, hand 3 wraps to 0.
          if (bettingSet.NrPattern.Length > 0)
            this.progression.Hands = (this.progression.Hands + 1) % bettingSet.NrPattern.Length;
        }
        // In multiplay mode, any settled result but a tie asks for another table.
        if (this.IsMultiplayMode())
          this.tableChangePending = true;
        else if (this.sessionMode == SessionMode.Table && this.IsAutoTableChange())
        {
          MoveSet moveSet = AppSetting.Instance?.MoveSet;
          if (moveSet != null && moveSet.WinLossMove)
          {
            if (moveSet.ContWinMove)
            {
              if (moveSet.MoveWins > 0 && this.progression.WinStreak >= moveSet.MoveWins)
              {
                this.Log($"{moveSet.MoveWins}회 연승  방이동", LogLevel.Notice);
                this.evolutionClient.updateRoom();
              }
            }
            else if (moveSet.MoveWins > 0 && this.progression.SessionWins >= moveSet.MoveWins)
            {
              this.Log($"{moveSet.MoveWins}회 당첨  방이동", LogLevel.Notice);
              this.evolutionClient.updateRoom();
            }
            if (moveSet.ContLossMove)
            {
              if (moveSet.MoveLosses > 0 && this.progression.LossStreak >= moveSet.MoveLosses)
              {
                this.Log($"{moveSet.MoveLosses}회 연패  방이동", LogLevel.Notice);
                this.evolutionClient.updateRoom();
              }
            }
            else if (moveSet.MoveLosses > 0 && this.progression.SessionLosses >= moveSet.MoveLosses)
            {
              this.Log($"{moveSet.MoveLosses}회 미당  방이동", LogLevel.Notice);
              this.evolutionClient.updateRoom();
            }
          }
          else
          {
            this.Log("방이동 합니다.", LogLevel.Notice);
            this.evolutionClient.updateRoom();
          }
        }
        OtherSet otherSet = AppSetting.Instance?.OtherSet;
        // Alarm fires when the one-based level reaches AlarmStep. It beeps ten times, a second
        // apart, on a task that is not awaited.
        if (otherSet == null || !otherSet.StepAlarmEnable || this.GetProgression().GetLevel() + 1 < otherSet.AlarmStep)
          return;
        Task.Run(async () =>
        {
          int beeps = 0;
          while (beeps < 10)
          {
            SystemSounds.Asterisk.Play();
            await Task.Delay(1000);
            ++beeps;
          }
        });
      }
    }
    else
    {
      // When nothing settled, only a total cancellation in multiplay with auto change drops the
      // table and asks for another.
      if (this.progression.CurrentBet.Status != DisplayMode.TOTAL_ALL_CANCEL || !this.IsMultiplayMode() || !this.IsAutoTableChange())
        return;
      this.tableChangePending = true;
      this.currentTableId = "";
    }
  }

  public ulong GetVirtualTotal()
  {
    return this.virtualTotal;
  }

  /// <summary>
  /// Raw payloads that contain "lobby." go to the lobby handler and all others to the multi
  /// handler; without a client they are dropped.
  /// </summary>
  public void callRecive(string payload)
  {
    if (this.gameClient == null)
      return;
    if (payload.Contains("lobby."))
      this.gameClient.callReciveLobby(payload);
    else
      this.gameClient.callReciveMulti(payload);
  }

  /// <summary>
  /// Each call builds a new adapter and relay. Setting lastBetTime here makes the keep-alive wait
  /// 150 s from connecting.
  /// </summary>
  private async Task<bool> ConnectGameAsync()
  {
    EventRelay relay = new EventRelay();
    relay.controller = this;
    this.gameClient = new EvolutionGameAdapter();
    this.evolutionClient = (EvolutionGameAdapter) this.gameClient;
    if (this.gameClient == null)
      return false;
    this.sessionMode = SessionMode.None;
    if (this.lastBetTime == DateTime.MinValue)
      this.lastBetTime = DateTime.Now;
    this.Log("에볼루션에 접속후 멀티플레이 버튼을 클릭해 주세요.");
    this.roomRegistry.SubscribeGameEvents(this.gameClient);
    if (this.IsMultiplayMode())
      this.tableHistories.SubscribeTableEvents(this.gameClient);
    else
      this.resultHistory.SubscribeTableEvents(this.gameClient);
    // This pairing decides which adapter event feeds each relay handler, so change both sides
    // together.
    this.gameClient.ChipsRefreshed += relay.HandleSessionReset;
    this.gameClient.ServerFound += relay.HandleTableEntered;
    this.gameClient.ConnectionChanged += relay.HandleTableLeft;
    this.gameClient.RoundDataReceived += relay.HandleBettingWindow;
    this.gameClient.BalanceReported += relay.HandleBalanceChanged;
    this.gameClient.StatusChanged += relay.HandleGameStatus;
    this.gameClient.PayoutReceived += relay.HandleGameResult;
    this.gameClient.ResultReceived += relay.HandleHistoryUpdate;
    this.gameClient.HistoryReceived += relay.HandleBetAccepted;
    this.gameClient.NewGameStarted += relay.HandleRoundChanged;
    return true;
  }

  /// <summary>
  /// Both Try wrappers return false when there is no client, without touching the page.
  /// </summary>
  private async Task<bool> TryStartRoundAsync(IPage popup)
  {
    return this.gameClient != null && await this.gameClient.TryStartRound(popup);
  }

  private async Task<bool> TryCollectWinAsync(IPage popup)
  {
    return this.gameClient != null && await this.gameClient.TryCollectWin(popup);
  }

  /// <summary>
  /// Picks a random normal TABLE room other than the current one. StartRound and EndRound are both
  /// inclusive on the road's length, so Start 5 and End 30 admit 5–30. The filtered sequence is
  /// enumerated twice, once by Count and once by ElementAt.
  /// </summary>
  private async Task<bool> TrySelectTableAsync(IPage popup)
  {
    if (this.gameClient == null)
      return false;
    MoveSet ms = AppSetting.Instance?.MoveSet;
    if (ms == null)
      return false;
    // The query is lazy, so currentTableId and the strategy are read when it is enumerated, not
    // here.
    IEnumerable<PlayerEntry> candidates = this.roomRegistry.players.Select(pr => pr.Value).Where(ts => ts != null && ts.Order == SortOrder.TABLE && ts.Status == RoomStatus.ROOM_NORMAL).Where(ts => ts?.TableId != this.currentTableId);
    if (ms.RoundLimit)
    {
      if (ms.StartRound != 0 || ms.EndRound != 0)
      {
        if (ms.StartRound != 0)
          candidates = candidates.Where(ts => ts?.GetRoad().Length >= ms.StartRound);
        if (ms.EndRound != 0)
          candidates = candidates.Where(ts => ts?.GetRoad().Length < ms.EndRound + 1);
      }
    }
    IEnumerable<PlayerEntry> allowed = candidates.Where(ts =>
    {
      Strategy strategy = this.progression.Strategy;
      return strategy != null && strategy.IsBetAllowed(ts);
    });
    int count = allowed.Count();
    if (count <= 0)
      return false;
    // Next's upper bound is exclusive, so the index ranges from 0 to count−1.
    PlayerEntry table = allowed.ElementAt(new Random().Next(0, count));
    if (table == null)
      return false;
    this.Log(table.Name + " 방 입장 중... " + table.TableId);
    return await this.gameClient.TrySelectTable(popup, table.TableId, table.SubId, SortOrder.TABLE);
  }

  /// <summary>
  /// The running session: once Stop has been asked for, it ends and AutoStopRequested fires.
  /// </summary>
  public async Task RunUntilStoppedAsync()
  {
    while (!this.stopRequested)
      await Task.Delay(500);
    // Clears both flags so a later StartAsync begins fresh, then raises AutoStopRequested with
    // false.
    this.isStarted = false;
    this.stopRequested = false;
    this.AutoStopped(false);
  }

  /// <summary>
  /// An empty site URL returns false. After that, it retries every 500 ms until the popup exists
  /// and connect succeeds, or until Stop; it returns whether it connected, and the session then
  /// runs on until Stop.
  /// </summary>
  public async Task<bool> StartAsync()
  {
    if ((AppConfig.Instance?.GameSite?.Url ?? "") == string.Empty)
      return false;
    this.InitializeSession();
    // isStarted is set before the connect loop so that RequestStop can break it.
    this.isStarted = true;
    this.stopRequested = false;
    while (!this.stopRequested && (!ChromeMagnager.checkPopup() || !(await this.ConnectGameAsync())))
      await Task.Delay(500);
    bool connected = !this.stopRequested;
    if (connected)
      this.UrlDetected?.Invoke(this, AppConfig.Instance.GameSite.Url);
    // Not awaited, so StartAsync returns right after connecting. If stop was asked for during
    // connecting, this ends at once and still raises AutoStopRequested.
    _ = this.RunUntilStoppedAsync();
    return connected;
  }

  public void AutoStopped(bool autoStopped)
  {
    this.AutoStopRequested?.Invoke(this, autoStopped);
  }

  public MoneySet CurrentMoneyTable => this.moneyTable;

  public Progression GetProgression() => this.progression;

  /// <summary>
  /// Zero before any session has started.
  /// </summary>
  public TimeSpan GetSessionDuration()
  {
    return this.startTime == DateTime.MinValue ? TimeSpan.Zero : DateTime.Now - this.startTime;
  }

  /// <summary>
  /// Zero until lastBetTime is first set, so the 150 s keep-alive cannot fire before that.
  /// </summary>
  private TimeSpan GetTimeSinceLastBet()
  {
    return this.lastBetTime == DateTime.MinValue ? TimeSpan.Zero : DateTime.Now - this.lastBetTime;
  }

  private void SetVirtualTotal(ulong value)
  {
    this.virtualTotal = value;
    this.VirtualTotalChanged?.Invoke(this, this.virtualTotal);
  }

  public long GetProfit() => this.profit;

  public long GetConfirmedProfit() => this.confirmedProfit;

  /// <summary>
  /// ProfitChanged always fires, but confirmedProfit is only asked to rise. Example: with a
  /// confirmed 10,000, a profit of 12,000 asks for 12,000, and a later 8,000 leaves it at 10,000.
  /// </summary>
  private void SetProfit(long value)
  {
    this.profit = value;
    this.ProfitChanged?.Invoke(this, this.profit);
    if (this.profit <= this.GetConfirmedProfit())
      return;
    this.SetConfirmedProfit(this.profit);
  }

  private void SetConfirmedProfit(long value)
  {
    // Defaults to refused while Running, so a handler must opt in; outside a running session the
    // value is taken directly.
    bool changable = false;
    if (this.Running)
    {
      this.ProfitChangeRequested?.Invoke(this, this.confirmedProfit, value, ref changable);
    }
    else
      changable = true;
    if (!changable)
      return;
    this.confirmedProfit = value;
  }

  private Progression progression = new Progression();
  /// <summary>
  /// Lobby room entries keyed by table id, reset on chip refresh and on every table entry.
  /// </summary>
  private PlayerRegistry roomRegistry = new PlayerRegistry();
  private TableState resultHistory = new TableState();
  /// <summary>
  /// Per-table histories used in multiplay mode; resultHistory serves single-table mode and the
  /// pattern rules.
  /// </summary>
  private TableRegistry tableHistories = new TableRegistry();
  private DateTime startTime = DateTime.MinValue;
  private DateTime lastBetTime = DateTime.MinValue;
  private string currentTableId = "";
  private static AutoBetController instance = new AutoBetController();

  private sealed partial class EventRelay
  {
    /// <summary>
    /// Set by ConnectGameAsync right after construction; the handlers use it without a null check.
    /// </summary>
    public AutoBetController controller;

    /// <summary>
    /// In multiplay mode, the first refresh after connecting moves the session to Lobby and asks
    /// for a table to be chosen.
    /// </summary>
    internal void HandleSessionReset(object e)
    {
      this.controller.roomRegistry.Reset();
      if (!this.controller.IsMultiplayMode() || this.controller.sessionMode != SessionMode.None)
        return;
      this.controller.sessionMode = SessionMode.Lobby;
      this.controller.tableChangePending = true;
    }

    /// <summary>
    /// Informs the progression of the new table before storing it as current. The name comes from
    /// the adapter's map only in single-table mode, yet the log always prints the single-table
    /// name.
    /// </summary>
    internal void HandleTableEntered(object sender, string tableId)
    {
      this.controller.sessionMode = SessionMode.Table;
      this.controller.progression.OnTableChanged(tableId);
      this.controller.currentTableId = tableId;
      if (!this.controller.IsMultiplayMode())
        this.controller.resultHistory.TableName = this.controller.evolutionClient.tableNames.ContainsKey(tableId) ? this.controller.evolutionClient.tableNames[tableId] : tableId;
      this.controller.roomRegistry.Reset();
      this.controller.TableEvent?.Invoke(this.controller, AutoPlex.TableEvent.ENTER);
      this.controller.Log(this.controller.resultHistory.TableName + " >> 방 입장 성공 (" + tableId + ")");
      this.controller.tableChangePending = false;
    }

    /// <summary>
    /// Ignored in multiplay mode. currentTableId stays set, and the progression's session resets
    /// only when a table was current.
    /// </summary>
    internal void HandleTableLeft(object sender, bool force)
    {
      if (this.controller.IsMultiplayMode())
        return;
      if (this.controller.IsAutoTableChange() && !this.controller.tableChangePending)
        this.controller.tableChangePending = true;
      this.controller.sessionMode = SessionMode.Lobby;
      if (this.controller.currentTableId == string.Empty)
        return;
      this.controller.progression.ResetSession();
      this.controller.TableEvent?.Invoke(this.controller, AutoPlex.TableEvent.EXIT);
      this.controller.Log(this.controller.resultHistory.TableName + " >> 방 퇴장 " + (force ? "강제" : "자동"));
    }

    /// <summary>
    /// Single-table mode only, and only for the current table with at least 10,000 ms left. It
    /// waits until about 8 s remain, so 15,000 ms left gives a 7,000 ms delay.
    /// </summary>
    internal async void HandleBettingWindow(object sender, string tableId, bool active, string _1, ColorScheme status, string gameId, string _2, List<uint>[] _3, uint _4, uint remainedTime)
    {
      if (this.controller.IsMultiplayMode() || !active || status != ColorScheme.BS_POSSIBLE || remainedTime < 10000U)
        return;
      if (!this.controller.IsMultiplayMode() && tableId != this.controller.currentTableId)
        return;
      try
      {
        await Task.Delay((int) remainedTime - 8000).ContinueWith(async task => await this.controller.ExecuteBetAsync(tableId, gameId)).Unwrap();
      }
      catch (Exception ex)
      {
        this.controller.Log($"  배팅 실패 ({ex.Message})", LogLevel.Lose);
      }
    }

    /// <summary>
    /// The balance is always stored, but BalanceChanged fires only in real mode or when config is
    /// missing.
    /// </summary>
    internal void HandleBalanceChanged(object sender, ulong balance)
    {
      this.controller.balance = balance;
      MainConfig mainConfig = AppConfig.Instance?.MainConfig;
      if (mainConfig != null && !mainConfig.IsReal)
        return;
      this.controller.BalanceChanged?.Invoke(sender, balance);
    }

    internal async void HandleGameStatus(object sender, string tableId, ColorScheme status, string gameId, string gameNo, uint remainedTime)
    {
      if (!this.controller.IsMultiplayMode() && tableId != this.controller.currentTableId)
        return;
      BetRecord bet = this.controller.progression.CurrentBet;
      const int minimumTimeLeft = 10000;
      const int betDelay = 1000;
      switch (status)
      {
        case ColorScheme.BS_POSSIBLE:
          // In multiplay mode an opening table becomes current when none is chosen, or when a
          // change is pending and it differs, provided CanEnterTable accepts it.
          if (this.controller.IsMultiplayMode() && (string.IsNullOrEmpty(this.controller.currentTableId) || this.controller.tableChangePending && this.controller.currentTableId != tableId) && this.controller.CanEnterTable(tableId))
          {
            this.controller.currentTableId = tableId;
            this.controller.tableChangePending = false;
          }
          // Bets after 1 s when at least 10 s remain, betting is on, no change is pending and, in
          // multiplay mode, this is the current table.
          if (remainedTime >= minimumTimeLeft && this.controller.IsBettingEnabled() && !this.controller.tableChangePending && (!this.controller.IsMultiplayMode() || this.controller.currentTableId == tableId))
          {
            this.controller.TableEvent?.Invoke(this.controller, AutoPlex.TableEvent.BETTING);
            try
            {
              await Task.Delay(betDelay).ContinueWith(async task => await this.controller.ExecuteBetAsync(tableId, gameId)).Unwrap();
            }
            catch (Exception ex)
            {
              this.controller.Log($"  배팅 실패 ({ex.Message})", LogLevel.Lose);
            }
            break;
          }
          break;
        case ColorScheme.BS_CANCELLED:
          // The 1000 threshold matches PlaceBetAsync, so only bets that were really sent can be
          // cancelled.
          if (tableId == this.controller.currentTableId && bet.IsReal && bet.Stake >= 1000UL)
          {
            this.controller.progression.SetBetStatus(gameId, DisplayMode.BS_CANCEL, 0UL);
            this.controller.BetPlaced?.Invoke(this.controller, tableId, gameId);
            this.controller.Log("  배팅 취소");
            break;
          }
          break;
        case ColorScheme.BS_OPENED:
          // Bets that were never sent are settled locally once betting closes, and virtual stakes
          // are added to the virtual total.
          if (tableId == this.controller.currentTableId && (!bet.IsReal || bet.Stake < 1000UL) && bet.Status == DisplayMode.BS_READY)
          {
            this.controller.progression.SetBetStatus(gameId, DisplayMode.BS_RESULT, 0UL);
            if (!bet.IsReal)
              this.controller.SetVirtualTotal(this.controller.GetVirtualTotal() + bet.Stake);
            this.controller.BetPlaced?.Invoke(this.controller, tableId, gameId);
            this.controller.Log("  배팅 성공");
            break;
          }
          break;
      }
    }

    /// <summary>
    /// The game's answer to a sent bet: code 0 accepted the total, any other code rejected it.
    /// Only a real bet still waiting for that answer takes it.
    /// </summary>
    internal void HandleBetAccepted(object sender, string tableId, string gameId, uint response, ulong[] amounts, ulong total)
    {
      // Together the two checks accept only the current table's answer, in either mode.
      if (this.controller.IsMultiplayMode() && this.controller.currentTableId != tableId)
        return;
      if (!this.controller.IsMultiplayMode() && tableId != this.controller.currentTableId)
        return;
      BetRecord bet = this.controller.progression.CurrentBet;
      if (!bet.IsReal || bet.Status != DisplayMode.Wait && bet.Status != DisplayMode.Bet)
        return;
      bool accepted = response == 0U;
      this.controller.progression.SetBetStatus(gameId, accepted ? DisplayMode.BetSuccess : DisplayMode.BetFail, total);
      this.controller.BetPlaced?.Invoke(this.controller, tableId, gameId);
      this.controller.Log(accepted ? $"  배팅 성공 {total:n0}원" : $"  배팅 실패 ({response})", accepted ? LogLevel.Normal : LogLevel.Lose);
    }

    internal void HandleGameResult(object sender, string tableId, string gameId, string gameNo, uint gameResult)
    {
      if (this.controller.IsMultiplayMode() && this.controller.currentTableId != tableId)
        return;
      if (!this.controller.IsMultiplayMode() && tableId != this.controller.currentTableId)
        return;
      // Applied only for the current table; the RESULT event follows whether or not anything
      // settled.
      this.controller.ApplyBetResult(tableId, gameId, gameNo, gameResult);
      this.controller.TableEvent?.Invoke(this.controller, AutoPlex.TableEvent.RESULT);
    }

    internal void HandleHistoryUpdate(object sender, string tableId, string history)
    {
      if (this.controller.IsMultiplayMode())
        return;
      if (!this.controller.IsMultiplayMode() && tableId != this.controller.currentTableId)
        return;
      // An empty history marks a new shoe. The step resets only without auto change and with
      // NewShoeResetStep; other histories go to OnNotice.
      if (history == string.Empty)
      {
        bool resetStep = !this.controller.IsAutoTableChange() && AppSetting.Instance?.BettingSet.NewShoeResetStep == true;
        this.controller.progression.OnSessionEnd(tableId, resetStep);
      }
      else
        this.controller.progression.OnNotice(tableId, history);
      this.controller.TableEvent?.Invoke(this.controller, AutoPlex.TableEvent.ROAD);
    }

    /// <summary>
    /// Single-table round limit uses RoundNumber with both bounds inclusive. The table moves once
    /// the count leaves the range. It is skipped while a change is already pending.
    /// </summary>
    internal void HandleRoundChanged(object sender, string tableId, string gameId, string gameNo)
    {
      if (this.controller.IsMultiplayMode() || !this.controller.IsAutoTableChange() || this.controller.tableChangePending || tableId != this.controller.currentTableId)
        return;
      MoveSet moveSet = AppSetting.Instance?.MoveSet;
      if (moveSet == null || !moveSet.RoundLimit)
        return;
      TableState history = !this.controller.IsMultiplayMode() ? this.controller.GetHistory() : this.controller.tableHistories.GetTable(tableId);
      // Example: with Start 5 and End 60, round 61 or round 4 moves the table, while rounds 5 to
      // 60 stay.
      if (history == null || (moveSet.StartRound == 0 || history.RoundNumber >= moveSet.StartRound) && (moveSet.EndRound == 0 || history.RoundNumber <= moveSet.EndRound))
        return;
      this.controller.Log($"{moveSet.StartRound} ~ {moveSet.EndRound}회차 제한  방이동 ({history.RoundNumber}회차)", LogLevel.Notice);
      this.controller.evolutionClient.updateRoom();
    }
  }

  /// <summary>
  /// OnMultiplayModeChanged compares with &gt;= Lobby, so Table counts as past the lobby and this
  /// value order matters.
  /// </summary>
  private enum SessionMode
  {
    None = 0,
    Lobby = 1,
    Table = 4,
  }
}
