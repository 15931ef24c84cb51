/*
 * Extends the pattern-probability bet with a running win rate of its own picks. The rate starts as
 * one assumed win in one sample, is seeded once from the first notice's history by replay, and is
 * then updated for each recorded P or B result. When the rate is under half, the pick and the
 * reported probabilities swap sides. With RandomTarget, the pick instead flips whenever a random
 * draw exceeds the rate. Reset puts the rate back to its start; ClearLastResult and OnTableReset
 * do so only for their own rule types and under syncLock.
 */
using AutoPlex.Config.Rule;
using System.Security.Cryptography;

internal partial class DoubleProbabilityStrategy : ProbabilityStrategy
{
    /// <summary>
    /// Number of scored results, counting the assumed first win; it also sets how fine the random
    /// draw in CalculateBet is.
    /// </summary>
    private double sampleCount = 1d;
    /// <summary>
    /// Mean hit rate, from 0 to 1, of the side this strategy would have bet.
    /// </summary>
    private double winRate = 1d;
    private bool winRateInitialized = false;

    public override double GetPlayerProbability()
    {
        // When winRate is below half the bet is inverted, so the probabilities swap to stay with the
        // side actually bet.
        return winRate >= 0.5 ? base.GetPlayerProbability() : base.GetBankerProbability();
    }

    public override double GetBankerProbability()
    {
        return winRate < 0.5 ? base.GetPlayerProbability() : base.GetBankerProbability();
    }

    public override bool IsBetAllowed(PlayerEntry player)
    {
        return true;
    }

    public override int CalculateBet(TableState tableInfo, Progression progression, bool recalculate, bool simulate, ref string detail)
    {
        // The base returns a side as a char code, 'P' or 'B', or 0 for no bet; only a side is
        // adjusted.
        int target = base.CalculateBet(tableInfo, progression, recalculate, simulate, ref detail);
        if (target != 0)
        {
            detail += $" 승률: {winRate * 100d:0.##}%";
            if (GetRule() is DoublePatternProbabilityRule rule && rule.RandomTarget)
            {
                // Draws k/steps with k from 0 to sampleCount, so a rate of 1 never flips. E.g.
                // sampleCount 4 gives draws 0, 0.2, 0.4, 0.6 or 0.8; with winRate 0.75 only 0.8
                // flips the side.
                int steps = (int)sampleCount + 1;
                double draw = 0d;
                int draws = Math.Max(1, progression.GetLevel() + 1);
                for (int j = 0; j < draws; j++)
                    draw = (double)RandomNumberGenerator.GetInt32(steps) / steps;

                detail += $" 랜덤: {draw * 100d:0.##}%";
                if (draw > winRate)
                {
                    target = target == 'B' ? 'P' : 'B';
                    detail += " 랜덤역";
                }
            }
            else if (winRate < 0.5)
            {
                target = target == 'B' ? 'P' : 'B';
            }
        }

        return target;
    }

    public override void Reset()
    {
        base.Reset();
        winRate = 1d;
        sampleCount = 1d;
    }

    public override void RecordResult(int hand, int level, string key, uint result, int outcome, bool multiplay)
    {
        // The result is scored before the base records it, against the base probabilities held at
        // this moment.
        UpdateWinRate(TableState.GetLowWord(result));
        base.RecordResult(hand, level, key, result, outcome, multiplay);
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
        var (rate, samples, _) = ComputeWinRate(text);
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
            // counts grows as the loop goes, so each pick uses only the results before it.
            ComputeProbabilities(history[..i], counts, out double[] probabilities);
            // Player is bet when the pick is not inverted and P is at least as likely as B, or
            // when it is inverted and P is less likely.
            bool betPlayer = (rate < 0.5) == (probabilities[0] < probabilities[1]);
            // Running mean; e.g. rate 1 over 1 sample followed by a miss gives (1*1+0)/2 = 0.5.
            rate = (rate * samples + (betPlayer == (history[i] == 'P') ? 1d : 0d)) / (samples + 1d);
            samples++;
            CountNext(counts, history, i);
        }

        return (rate, samples, counts);
    }

    private void UpdateWinRate(int result)
    {
        // A tie leaves the rate unchanged.
        if (result == 'T')
            return;

        lock (syncLock)
        {
            double previousProbability = winRate;
            // The mean is kept in place: multiply back to a hit total, add one for a hit, and
            // divide by the new count. E.g. 0.5 over 2 samples plus a hit gives (1+1)/3, about
            // 0.667.
            winRate *= sampleCount;
            sampleCount++;
            // The chain reads ((inverted) == (Player less likely)) == (Player won). It is true
            // when the side bet, after any inversion, is the side that won.
            if ((previousProbability < 0.5) == (base.GetPlayerProbability() < base.GetBankerProbability()) == (result == 'P'))
                winRate++;

            winRate /= sampleCount;
        }
    }
}
