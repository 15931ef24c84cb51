/*
 * Bets the result found one interval of sheet-sized blocks earlier at the same position. The round
 * count is split into blocks of Sheet, and position matchIndex of block loopIndex copies road
 * entry (loopIndex - Interval) * Sheet + matchIndex. Ties count only when the rule needs them, and
 * a tie at that entry means no bet.
 */
using AutoPlex.Config.Rule;

internal class VerticalSheetStrategy : SheetIntervalStrategyBase
{
    public override int CalculateBet(TableState tableInfo, Progression progression, bool recalculate, bool simulate, ref string detail)
    {
        if (GetRule() == null || tableInfo == null)
            return 0;

        int totalMatchCount = GetRule().IsTieNeeded() ? tableInfo.RoundNumber : tableInfo.RoundNumberWithoutTies;
        if (totalMatchCount <= 0 || GetRule() is not VerticalSheetRule Rule || Rule.Sheet <= 0 || Rule.Interval <= 0 || Rule.OneWinShoeStop && LastOutcome == 'W')
            return 0;

        int loopIndex = (totalMatchCount - 1) / Rule.Sheet;
        if (loopIndex < Rule.Interval || !Rule.KeepBetting && IsIntervalHit(loopIndex, Rule.Sheet))
            return 0;

        int matchIndex = (totalMatchCount - 1) % Rule.Sheet;
        if (!IsOffsetAllowed(matchIndex))
            return 0;

        // E.g. Sheet 3, Interval 1 and round 8 give loopIndex 2, matchIndex 1 and offset 4, which
        // is the fifth entry.
        int offset = (loopIndex - Rule.Interval) * Rule.Sheet + matchIndex;
        string targetString = Rule.IsTieNeeded() ? tableInfo.Road : tableInfo.GetRoadWithoutTies();
        if (offset < 0 || offset >= targetString.Length)
            return 0;

        int nextTarget = targetString[offset];
        if (nextTarget != 'T')
            detail = $"기준:{offset + 1}회차";
        else
            nextTarget = 0;

        return nextTarget;
    }
}
