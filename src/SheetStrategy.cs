using AutoPlex.Config.Rule;

internal partial class SheetStrategy : Strategy
{
    protected object syncLock = new();
    private double[] sheetProbabilities = new double[2];
    private int sheetCount = 1;
    private double winRate = 1d;
    private int lastTarget = 0;

    public override double GetPlayerProbability()
    {
        return GetProbability('P');
    }

    public override double GetBankerProbability()
    {
        return GetProbability('B');
    }

    public override bool IsBetAllowed(PlayerEntry player)
    {
        // Allowed only when the first value computed over the table's road is above 0.5. An empty
        // road or another rule type returns false.
        if (player != null && player.GetRoad() != string.Empty && GetRule() is SheetProbabilityRule Rule)
            return ComputeSheetProbabilities(player.GetRoad(), Rule.Sheet, out double[] doubleArray).Item1 > 0.5;

        return false;
    }

    public override int CalculateBet(TableState tableInfo, Progression progression, bool recalculate, bool simulate, ref string detail)
    {
        if(GetRule() is not SheetProbabilityRule Rule || tableInfo == null)
            return 0;

        string history = tableInfo.Road.Replace("T", "");
        // No bet until the history is at least sheetCount long, while the two values are equal, or
        // below MinPercent.
        if (history.Length < sheetCount || sheetProbabilities[0] == sheetProbabilities[1] || Rule.MinPercent > Math.Max(sheetProbabilities[0] * 100, sheetProbabilities[1] * 100))
            return 0;

        // The base bet repeats the result sheetCount places back.
        int result = history[^sheetCount];
        // The base bet is flipped when exactly one holds: "opposite" beats "same", or winRate is
        // below half.
        if ((sheetProbabilities[0] < sheetProbabilities[1]) != (winRate < 0.5))
            result = result == 'B' ? 'P' : 'B';

        detail = $"매수: {sheetCount}매, 동일: {sheetProbabilities[0] * 100:0.##}%, 반대: {sheetProbabilities[1] * 100:0.##}%, 승률: {winRate * 100:0.##}%";
        if (!simulate)
            lastTarget = result;

        return result;
    }

    public override void Reset()
    {
        base.Reset();
        lock (syncLock)
        {
            sheetProbabilities[0] = sheetProbabilities[1] = 0;
            winRate = 0;
            lastTarget = 0;
        }
    }

    public override void OnNotice(string text)
    {
        base.OnNotice(text);
        if (GetRule() is not SheetProbabilityRule Rule)
            return;

        // The sheet length passed on is capped at MaxSheet (9).
        UpdateProbabilities(text, Math.Min(Rule.Sheet, SheetProbabilityRule.MaxSheet));
    }

    public override void OnTableReset()
    {
        base.OnTableReset();
        lock (syncLock)
        {
            sheetProbabilities[0] = sheetProbabilities[1] = 0;
            winRate = 0;
            lastTarget = 0;
        }
    }

    private void UpdateProbabilities(string text, int sheet)
    {
        (winRate, _, sheetCount) = ComputeSheetProbabilities(text.Replace("T", ""), sheet, out double[] doubleArray);
        for (int i = 0; i < 2; i++)
            sheetProbabilities[i] = doubleArray[i];
    }

    /// <summary>
    /// Over a history (ties dropped) and each sheet count n from 1 to maxSheet, counts how often a
    /// result equals the one n places back. The n with the most one-sided split is chosen (the
    /// smaller on a draw); probabilities get its shares [same, opposite], and CalculateBet's rule
    /// for it is replayed over the history to give its running win rate and sample count.
    /// </summary>
    private static (double winRate, double samples, int sheetCount) ComputeSheetProbabilities(string history, int maxSheet, out double[] probabilities)
    {
        history = history.Replace("T", "");
        probabilities = new double[2];
        int sheetCount = 1;
        double bestSplit = -1d;
        for (int n = 1; n <= Math.Max(1, maxSheet); n++)
        {
            int same = 0, total = 0;
            for (int i = n; i < history.Length; i++, total++)
                same += history[i] == history[i - n] ? 1 : 0;
            if (total == 0 || Math.Abs(2 * same - total) / (double)total <= bestSplit)
                continue;
            bestSplit = Math.Abs(2 * same - total) / (double)total;
            sheetCount = n;
            probabilities[0] = same / (double)total;
            probabilities[1] = 1d - probabilities[0];
        }

        double rate = 1d, samples = 1d;
        int runningSame = 0, runningOpposite = 0;
        for (int i = sheetCount; i < history.Length; i++)
        {
            bool repeat = history[i] == history[i - sheetCount];
            if (runningSame != runningOpposite)
            {
                bool betRepeat = (runningSame < runningOpposite) == (rate < 0.5);
                rate = (rate * samples + (betRepeat == repeat ? 1d : 0d)) / (samples + 1d);
                samples++;
            }
            if (repeat) runningSame++; else runningOpposite++;
        }

        return (rate, samples, sheetCount);
    }

    /// <summary>
    /// Returns 0 before any real bet. Otherwise it gives the larger value for the side last bet and
    /// the smaller one for the other side.
    /// </summary>
    private double GetProbability(int side)
    {
        if (lastTarget == 0)
            return 0;

        if (lastTarget != side)
            return Math.Min(sheetProbabilities[0], sheetProbabilities[1]);

        return Math.Max(sheetProbabilities[0], sheetProbabilities[1]);
    }
}
