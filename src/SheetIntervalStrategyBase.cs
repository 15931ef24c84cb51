/*
 * Block checks for sheet strategies. IsIntervalHit finds a recorded win whose count falls in block
 * loopIndex of sheet-sized blocks. IsOffsetAllowed admits a block's later positions only when
 * LastLevel is positive.
 */
using AutoPlex.Config.Rule;

internal class SheetIntervalStrategyBase : Strategy
{
    public virtual bool IsIntervalHit(int loopIndex, int sheet)
    {
        if (sheet <= 0 || GetRule() == null)
            return false;

        int count = GetRule().IsTieNeeded() ? LastHand : LastLevel;
        return count > 0 && ((count - 1) / sheet) == loopIndex && LastOutcome == 'W';
    }

    public virtual bool IsOffsetAllowed(int matchIndex)
    {
        return matchIndex == 0 || LastLevel > 0;
    }
}
