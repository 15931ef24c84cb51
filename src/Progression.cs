/*
 * Tracks the state of the betting progression for one player. That state covers lifetime and
 * session win/loss counters, streaks, a current level and unit into a MoneySet, and a tally of
 * wins and losses per level. The player's BetRecord moves from BeginBet through ConfirmBet and
 * SetBetStatus to ApplyResult. ApplyResult settles the bet, updates the counters and moves the
 * level and unit according to the MoneyType. It then hands the result to the current Strategy.
 * Level and unit are rows and columns of the MoneySet. Both are kept in arrays of three slots and
 * read through levelTrack and unitTrack.
 */
using AutoPlex;
using AutoPlex.Config.Rule;
using System;
using System.Collections.Generic;

public class Progression
{
    public int Hands;
    public int Wins;
    public int Losses;
    public int Ties;
    /// <summary>
    /// There are three slots, indexed by levelTrack and unitTrack. Only the MultiMartine loss path
    /// and Reset change levelTrack.
    /// </summary>
    private int[] levels = new int[3];
    private int[] units = new int[3];
    public int SessionWins;
    public int SessionLosses;
    public int WinStreak;
    public int LossStreak;
    /// <summary>
    /// High-water mark of every level passed to SetLevel. Only a full Reset lowers it.
    /// </summary>
    public int MaxLevel;

    public BetRecord CurrentBet = new();

    private int levelTrack;

    private int unitTrack;

    public int GetLevel()
    {
        return levels[levelTrack];
    }

    public void SetLevel(int level)
    {
        if (MaxLevel < level)
        {
            MaxLevel = level;
        }

        levels[levelTrack] = level;
    }

    public int GetUnit()
    {
        return units[unitTrack];
    }

    public void SetUnit(int unit)
    {
        units[unitTrack] = unit;
    }

    /// <summary>
    /// Maps a level to a pair of counts: Item1 is wins and Item2 is losses. GetOutcome returns null
    /// for a level that was never tallied.
    /// </summary>
    private Dictionary<int, Tuple<int, int>> levelResults = new();

    public Tuple<int, int> GetOutcome(int level)
    {
        if (!levelResults.TryGetValue(level, out Tuple<int, int> value))
        {
            return null;
        }

        return value;
    }

    private void RecordLevelResult(int level, bool won)
    {
        levelResults.TryGetValue(level, out Tuple<int, int> value);
        // Tuples are immutable, so a new pair replaces the old one. For example, (2, 1) followed
        // by a loss becomes (2, 2).
        Tuple<int, int> updated = new((value?.Item1 ?? 0) + (won ? 1 : 0), (value?.Item2 ?? 0) + (!won ? 1 : 0));
        levelResults[level] = updated;
    }

    public Strategy Strategy
    {
        get;
        private set;
    }

    /// <summary>
    /// With tableOnly set, only the session counters and streaks are cleared. Otherwise the bet,
    /// all level and unit slots, the tallies, the lifetime counters and the strategy state are
    /// cleared as well.
    /// </summary>
    public void Reset(bool tableOnly = false)
    {
        if (!tableOnly)
        {
            CurrentBet.Reset();
            levelTrack = 0;
            unitTrack = 0;
            for (int i = 0; i < 3; i++)
            {
                levels[i] = 0;
                units[i] = 0;
            }

            levelResults.Clear();
            Hands = 0;
            Wins = 0;
            Losses = 0;
            Ties = 0;
            MaxLevel = 0;
            Strategy?.Reset();
        }

        SessionWins = 0;
        SessionLosses = 0;
        WinStreak = 0;
        LossStreak = 0;
    }

    public void SetStrategy(BaseRule rule, bool reset = false)
    {
        // A rule equal to the current one keeps the existing strategy and resets it only if asked.
        // Any other rule builds a new strategy, and that is null for a null or unmapped rule type.
        if (Strategy != null && Strategy.GetRule() != null && Strategy.GetRule() == rule)
        {
            if (reset)
            {
                Strategy.Reset();
            }

            return;
        }

        Strategy = Strategy.Create(rule);
    }

    /// <summary>
    /// Outcome codes come from BetRecord.Settle. 'T' and 0 change no counters and no level. Each
    /// result is tallied under the level it was played at, before the level moves.
    /// </summary>
    public int ApplyResult(int hand, int level, string key, uint result, MoneyType moneyType, MoneySet moneySet, bool multiplay)
    {
        int outcome = CurrentBet.Settle(key, result);
        switch (outcome)
        {
            case 'L':
                Losses++;
                SessionLosses++;
                LossStreak++;
                WinStreak = 0;
                RecordLevelResult(GetLevel(), won: false);
                switch (moneyType)
                {
                    case MoneyType.Martine:
                    case MoneyType.Cruze:
                        if (moneySet != null && moneySet.RowCount > 0)
                        {
                            // Martine and Cruze move one row down on a loss and wrap at the end.
                            // With 4 rows, level 3 goes to 0. With no MoneySet or no rows, the
                            // level stays where it is.
                            SetLevel((GetLevel() + 1) % moneySet.RowCount);
                        }

                        SetUnit(0);
                        break;
                    case MoneyType.Custom:
                        if (moneySet != null)
                        {
                            // For Custom, column 2 holds the 1-based row to play after a loss, and
                            // column 1 the row after a win. A value of 3 selects level 2. A
                            // missing cell, a 0 or a value above RowCount sends play back to level
                            // 0.
                            ulong nextLevel = moneySet.GetValue(GetLevel(), 2);
                            if (nextLevel != ulong.MaxValue && (int)nextLevel > 0 && (int)nextLevel <= moneySet.RowCount)
                            {
                                SetLevel((int)nextLevel - 1);
                            }
                            else
                            {
                                SetLevel(0);
                            }

                            SetUnit(0);
                        }
                        break;
                    case MoneyType.MultiMartine:
                        if (moneySet != null && moneySet.RowCount > 0)
                        {
                            // The level moves on the current track first. levelTrack then moves to
                            // the next of the three slots, and the unit cycles 0, 1, 2, 0.
                            SetLevel((GetLevel() + 1) % moneySet.RowCount);
                        }

                        levelTrack = (levelTrack + 1) % 3;
                        SetUnit((GetUnit() + 1) % 3);
                        break;
                    case MoneyType.RevMartine:
                        // RevMartine restarts at the first row after a loss.
                        SetLevel(0);
                        SetUnit(0);
                        break;
                }
                break;
            case 'W':
                Wins++;
                SessionWins++;
                WinStreak++;
                LossStreak = 0;
                RecordLevelResult(GetLevel(), won: true);
                switch (moneyType)
                {
                    case MoneyType.Martine:
                        SetLevel(0);
                        SetUnit(0);
                        break;
                    case MoneyType.Cruze:
                        if (moneySet != null)
                            if (moneySet.GetValue(GetLevel(), GetUnit() + 1) == ulong.MaxValue)
                            {
                                SetUnit(0);
                                SetLevel(0);
                            }
                            else
                            {
                                SetUnit(GetUnit() + 1);
                            }
                        break;
                    case MoneyType.Custom:
                        if (moneySet != null)
                        {
                            ulong nextLevel = moneySet.GetValue(GetLevel(), 1);
                            if (nextLevel != ulong.MaxValue && (int)nextLevel > 0 && (int)nextLevel <= moneySet.RowCount)
                            {
                                SetLevel((int)nextLevel - 1);
                            }
                            else
                            {
                                SetLevel(0);
                            }
                            SetUnit(0);
                        }
                        break;
                    case MoneyType.MultiMartine:
                        // Only the level on the current track resets. The unit and the other
                        // tracks keep their values.
                        SetLevel(0);
                        break;
                    case MoneyType.RevMartine:
                        if (moneySet != null && moneySet.RowCount > 0)
                        {
                            // RevMartine moves one row down after a win and wraps the same way
                            // Martine does after a loss.
                            SetLevel((GetLevel() + 1) % moneySet.RowCount);
                        }
                        SetUnit(0);
                        break;
                }
                break;
        }

        // The strategy receives every outcome, including 'T' and 0, together with the level it was
        // given.
        Strategy?.RecordResult(hand, level, key, result, outcome, multiplay);
        return outcome;
    }

    public bool DecrementLevel()
    {
        if (GetLevel() <= 0)
            return false;

        SetLevel(GetLevel() - 1);
        return true;
    }

    public bool IncrementLevel(MoneySet moneySet)
    {
        // Fails with no MoneySet or when the current level is already the last row.
        if (moneySet == null || GetLevel() + 1 >= moneySet.RowCount)
            return false;

        SetLevel(GetLevel() + 1);

        return true;
    }

    public bool DecrementUnit()
    {
        if (GetUnit() <= 0)
            return false;

        SetUnit(GetUnit() - 1);
        return true;
    }

    /// <summary>
    /// Only Cruze and MultiMartine have units to step through. The step happens only when the next
    /// column exists in the current row.
    /// </summary>
    public bool TryAdvanceUnit(MoneyType moneyType, MoneySet moneySet)
    {
        if ((moneyType == MoneyType.Cruze || moneyType == MoneyType.MultiMartine) &&
            moneySet != null && moneySet.GetValue(GetLevel(), GetUnit() + 1) != ulong.MaxValue)
        {
            SetUnit(GetUnit() + 1);
            return true;
        }
        return false;
    }

    public void BeginBet(string key, int target, ulong stake, bool isReal, string tag)
    {
        CurrentBet.Begin(key, target, stake, isReal, tag);
    }

    public void ConfirmBet(string key, uint stake)
    {
        CurrentBet.ConfirmStake(key, stake);
    }

    public void SetBetStatus(string key, DisplayMode status, ulong stake = 0uL)
    {
        CurrentBet.SetStatus(key, status, stake);
    }

    public void OnSessionEnd(string tableId, bool reset)
    {
        // The reset touches only the level and unit slots currently selected.
        if (reset)
        {
            SetLevel(0);
            SetUnit(0);
        }
        Strategy?.ClearLastResult();
    }

    public void OnNotice(string tableId, string message)
    {
        Strategy?.OnNotice(message);
    }

    /// <summary>
    /// A table change clears the session counters only, then lets the strategy clear its own table
    /// state.
    /// </summary>
    public void OnTableChanged(string tableId)
    {
        Reset(tableOnly: true);
        Strategy?.OnTableReset();
    }

    public void ResetSession()
    {
        SessionWins = 0;
        SessionLosses = 0;
        WinStreak = 0;
        LossStreak = 0;
        Strategy?.OnSessionReset();
    }
}
