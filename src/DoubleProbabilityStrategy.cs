using AutoPlex.Config.Rule;
using System.Security.Cryptography;

internal partial class DoubleProbabilityStrategy : ProbabilityStrategy
{
    /// <summary>
    /// Running hit rate of the side actually bet and its sample count. Both start at 1, so the
    /// first hit keeps the rate at 1.
    /// </summary>
    private double sampleCount = 1d;
    private double winRate = 1d;
    private bool winRateInitialized = false;

    public override double GetPrimaryFactor()
    {
        // When winRate is below half the bet is inverted, so the factors swap to stay with the
        // side actually bet.
        return winRate >= 0.5 ? base.GetPrimaryFactor() : base.GetSecondaryFactor();
    }

    public override double GetSecondaryFactor()
    {
        return winRate < 0.5 ? base.GetPrimaryFactor() : base.GetSecondaryFactor();
    }

    public override bool IsBetAllowed(PlayerEntry player)
    {
        return true;
    }

    public override int CalculateBet(TableState tableInfo, Progression progression, bool recalculate, bool simulate, ref string detail)
    {
        int num = base.CalculateBet(tableInfo, progression, recalculate, simulate, ref detail);
        if (num != 0)
        {
            detail += $" 승률: {winRate * 100d:0.##}%";
            if (GetRule() is DoublePatternProbabilityRule Rule && Rule.RandomTarget)
            {
                // Draws a value in [0,1) in steps of 1/(sampleCount+1), keeping only the last of
                // level+1 draws. A draw above winRate flips the side, so a rate of 1 never flips.
                int num2 = (int)sampleCount + 1;
                double num3 = 0d;
                int num4 = Math.Max(1, progression.GetLevel() + 1);
                for (int j = 0; j < num4; j++)
                    num3 = (double)RandomNumberGenerator.GetInt32(num2) / (double)num2;

                detail += $" 랜덤: {num3 * 100d:0.##}%";
                if (num3 > winRate)
                {
                    num = ((num == 'B') ? 'P' : 'B');
                    detail += " 랜덤역";
                }
            }
            else if (winRate < 0.5)
            {
                num = ((num == 'B') ? 'P' : 'B');
            }
        }

        return num;
    }

    public override void Reset()
    {
        base.Reset();
        winRate = 1d;
        sampleCount = 1d;
    }

    public override void RecordResult(int hand, int level, string text, uint result, int outcome, bool simulated)
    {
        // The rate is updated before the base records the result, so it scores the prediction made
        // from the counts before this hand.
        UpdateWinRate(TableState.GetLowWord(result));
        base.RecordResult(hand, level, text, result, outcome, simulated);
    }

    public override void ClearLastResult()
    {
        base.ClearLastResult();
        if (GetRule() is not DoublePatternProbabilityRule)
            return;

        lock (syncLock)
        {
            winRate = 1d;
            sampleCount = 1d;
            winRateInitialized = false;
        }
    }

    public override void OnNotice(string text)
    {
        base.OnNotice(text);
        if (winRateInitialized)
            return;

        InitializeWinRate(text);
        winRateInitialized = true;
    }

    public override void OnTableReset()
    {
        base.OnTableReset();
        if (GetRule() is not PatternProbabilityRule)
            return;

        lock (syncLock)
        {
            winRate = 1d;
            sampleCount = 1d;
            winRateInitialized = false;
        }
    }

    private void InitializeWinRate(string text)
    {
        text = text.Replace("T", "");
        var (rate, samples, dictionary) = ComputeWinRate(text);
        winRate = rate;
        sampleCount = samples;
    }

    /// <summary>
    /// Replays UpdateWinRate over a tie-free history: before each result the side is picked from
    /// the counts of the results before it, then the result is scored and counted.
    /// </summary>
    private static (double rate, double samples, Dictionary<string, int[]> counts) ComputeWinRate(string history)
    {
        double rate = 1d;
        double samples = 1d;
        var counts = new Dictionary<string, int[]>();
        for (int i = 0; i < history.Length; i++)
        {
            ComputeProbabilities(history[..i], counts, out double[] probabilities);
            bool betPlayer = (rate < 0.5) == (probabilities[0] < probabilities[1]);
            rate = (rate * samples + (betPlayer == (history[i] == 'P') ? 1d : 0d)) / (samples + 1d);
            samples++;
            CountNext(counts, history, i);
        }

        return (rate, samples, counts);
    }

    private void UpdateWinRate(int result)
    {
        // A result of 84 leaves the rate unchanged.
        if (result == 84)
            return;

        lock (syncLock)
        {
            double previousProbability = winRate;
            // Running mean: rate 0.5 over 2 samples plus one hit gives (1+1)/3 ≈ 0.667.
            winRate *= sampleCount;
            sampleCount++;
            // The left comparison is true when the side bet after any inversion is P. It counts as
            // a hit when that agrees with whether the result is P.
            if ((previousProbability < 0.5) == (base.GetPrimaryFactor() < base.GetSecondaryFactor()) == (result == 'P'))
                winRate++;

            winRate /= sampleCount;
        }
    }
}
