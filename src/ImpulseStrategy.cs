
/// <summary>
/// Picks a bet from the entries SplitRuns returns, each read as a side (its first character) and a
/// length, together with a rule pattern string. The entry counted BaseIndex back from the last
/// fixes an index i. Step mode uses i, and other modes use the progression level, to select pattern
/// character j. A digit compares a target length with the last entry's length, betting on its side
/// or against it. Letters bet a fixed, random or count-weighted side. After a win at an index, that
/// index gives no further bet until Reset.
/// </summary>
internal class ImpulseStrategy : Strategy
{
    private int lastBaseIndex = -1;

    public override void Reset()
    {
        base.Reset();
        lastBaseIndex = -1;
    }

    public override int CalculateBet(TableState tableInfo, Progression progression, bool recalculate, bool simulate, ref string detail)
    {
        AutoPlex.Config.Rule.ImpulseRule rule = GetRule() as AutoPlex.Config.Rule.ImpulseRule;
        if (rule == null || rule.Pattern == null)
            return 0;

        List<string> listPattern = tableInfo?.SplitRuns();
        if (listPattern == null || rule.Pattern.Length <= 0 || rule.BaseIndex >= listPattern.Count)
            return 0;

        // i grows with the number of entries, so a new entry gives a new index; e.g. 5 entries and
        // BaseIndex 1 give i = 3.
        int i = listPattern.Count - 1 - rule.BaseIndex;
        // Once a bet at this base index has been won, the same index gives no further bet.
        if (i == lastBaseIndex && LastOutcome == 'W')
            return 0;

        // The index wraps around the pattern; e.g. a 3-character pattern and index 4 select j = 1.
        int j = rule.IsStepMode ? i % rule.Pattern.Length : progression.GetLevel() % rule.Pattern.Length;
        int t = 1;
        if (char.IsDigit(rule.Pattern[j]))
        {
            // '0' means the last entry's own length, so with more than one entry it always bets
            // against it. With a single entry t stays 0, below any nonempty length, so no bet
            // follows.
            t = rule.Pattern[j] - '0';
            if (t == 0 && listPattern.Count > 1)
                t = listPattern[listPattern.Count - 1].Length;
        }

        // Non-digit characters keep t = 1, so they bet only when the last entry has length 1 or
        // less.
        if (t >= listPattern[listPattern.Count - 1].Length)
        {
            int nextWinningSide = 0;
            if (char.IsDigit(rule.Pattern[j]))
            {
                nextWinningSide = listPattern[listPattern.Count - 1][0];
                // A digit bets the last entry's side while it is shorter than t, and the other
                // side once it reaches t. E.g. with pattern '3', a last entry "BB" bets B and
                // "BBB" bets P.
                if (t == listPattern[listPattern.Count - 1].Length)
                    nextWinningSide = nextWinningSide == 'B' ? 'P' : 'B';
            }
            else
            {
                Random random = new();
                switch (rule.Pattern[j])
                {
                    case 'B':
                    case 'P':
                        nextWinningSide = rule.Pattern[j];
                        break;

                    case 'R':
                        nextWinningSide = random.Next(100) >= 50 ? 'B' : 'P';
                        break;

                    case 'X':
                    case 'Z':
                        // X sets earlier entries longer than 1 (main) against those of exactly
                        // length 1 (sub); Z measures against the last entry's length instead. The
                        // last side is kept with chance main/(main+sub) and otherwise flipped;
                        // equal counts give no bet.
                        int main = 0, sub = 0, maxLength = 1;
                        if (rule.Pattern[j] == 'Z')
                            maxLength = listPattern[listPattern.Count - 1].Length;
                        for (int k = 0; k < listPattern.Count - 1; k++)
                        {
                            if (listPattern[k].Length >= maxLength)
                            {
                                if (listPattern[k].Length == maxLength)
                                    sub++;
                                else
                                    main++;
                            }
                        }

                        if (main != sub)
                        {
                            nextWinningSide = listPattern[listPattern.Count - 1][0];
                            if (random.Next(main + sub) >= main)
                                nextWinningSide = nextWinningSide == 'B' ? 'P' : 'B';
                        }
                        break;
                }
            }

            // Simulated calls leave the won-index guard untouched.
            if (!simulate)
                lastBaseIndex = i;

            // detail shows the 1-based entry index, the 1-based pattern position and the last
            // length, e.g. "4/2/1=>B".
            detail = $"{i + 1}/{j + 1}/{listPattern[listPattern.Count - 1].Length}=>{(char)nextWinningSide}";
            return nextWinningSide;
        }

        return 0;
    }
}
