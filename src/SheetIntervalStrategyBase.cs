using AutoPlex.Config.Rule;

internal class SheetIntervalStrategyBase : Strategy
{
    public virtual bool IsIntervalHit(int loopIndex, int sheet)
    {
        if (sheet <= 0 || GetRule() == null)
            return false;

        // Counts hands when ties are needed, levels otherwise. A count of 7 with sheet 3 falls in
        // loop 2.
        int num = GetRule().IsTieNeeded() ? LastHand : LastLevel;
        return num > 0 && ((num - 1) / sheet) == loopIndex && LastOutcome == 87;
    }

    public virtual bool IsOffsetAllowed(int matchIndex)
    {
        // At level 0 only the first cell of a sheet may start a bet.
        return matchIndex == 0 || LastLevel > 0;
    }
}
