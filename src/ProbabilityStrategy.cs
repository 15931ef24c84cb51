/*
 * Bets on the side favoured by a weighted blend of pattern statistics. For each run of up to
 * MaxPatternLength tie-free results, counts record how often P or B came next.
 * ComputeProbabilities averages these shares over the suffixes of the current history, weighting
 * longer suffixes more. The counts are built from the first notice's history and then grown per
 * recorded result through a rolling recentHistory; each notice recomputes the stored
 * probabilities. With recalculate, CalculateBet instead rebuilds counts from the table's road
 * alone. syncLock guards the counts and is shared with subclasses.
 */
using AutoPlex.Config.Rule;
using System.Security.Cryptography;

internal partial class ProbabilityStrategy : Strategy
{
    /// <summary>
    /// Maps a pattern string to [times P followed, times B followed].
    /// </summary>
    protected Dictionary<string, int[]> patternCounts = new Dictionary<string, int[]>();
    protected object syncLock = new object();
    /// <summary>
    /// The last P/B results, at most MaxPatternLength long; the context for the next counted
    /// result.
    /// </summary>
    protected string recentHistory = "";
    /// <summary>
    /// [Player, Banker] from the latest notice or non-simulated recalculation.
    /// </summary>
    private double[] probabilities = new double[2];
    /// <summary>
    /// Until counts are built from a notice, recorded results are not counted.
    /// </summary>
    private bool initialized = false;

    public override double GetPlayerProbability()
    {
        return probabilities[0];
    }

    public override double GetBankerProbability()
    {
        return probabilities[1];
    }

    public override int CalculateBet(TableState tableInfo, Progression progression, bool recalculate, bool simulate, ref string detail)
    {
        if (GetRule() is not PatternProbabilityRule && GetRule() is not SheetProbabilityRule)
            return 0;

        if (tableInfo == null || tableInfo.Road.Length < 1)
            return 0;

        double[] doubleArray;
        if (recalculate)
        {
            // A recalculation uses only the road's own transitions; a simulated one leaves the
            // stored probabilities alone.
            Dictionary<string, int[]> dictionary = new Dictionary<string, int[]>();
            string history = tableInfo.Road.Replace("T", "");
            BuildPatternCounts(history, ref dictionary);
            ComputeProbabilities(history, dictionary, out doubleArray);
            if (!simulate)
                probabilities = doubleArray;
        }
        else
        {
            doubleArray = probabilities;
        }

        int minPercent = 0;
        bool randomTarget = false;
        if (GetRule() is PatternProbabilityRule patternRule)
        {
            minPercent = patternRule.MinPercent;
            randomTarget = patternRule.RandomTarget;
        }
        else if (GetRule() is SheetProbabilityRule sheetRule)
        {
            minPercent = sheetRule.MinPercent;
        }

        // Equal shares, including both zero when nothing matched, give no bet. E.g. P 0.62, B 0.38
        // and MinPercent 60 bet P.
        if (doubleArray[0] != doubleArray[1] && minPercent <= Math.Max(doubleArray[0] * 100d, doubleArray[1] * 100d))
        {
            detail = $"P: {doubleArray[0] * 100d:0.##}%, B: {doubleArray[1] * 100d:0.##}%";
            // With RandomTarget, P is chosen with chance about its share: a draw in [0, 1) at or
            // below doubleArray[0].
            return randomTarget ? (RandomNumberGenerator.GetInt32(100000) / 100000d <= doubleArray[0] ? 'P' : 'B') : (doubleArray[0] >= doubleArray[1] ? 'P' : 'B');
        }

        return 0;
    }

    public override void Reset()
    {
        base.Reset();
        lock (syncLock)
        {
            for (int i = 0; i < probabilities.Length; i++)
                probabilities[i] = 0d;

            patternCounts.Clear();
            initialized = false;
            recentHistory = "";
        }
    }

    public override void RecordResult(int hand, int level, string key, uint result, int outcome, bool multiplay)
    {
        base.RecordResult(hand, level, key, result, outcome, multiplay);
        // Results in multiplay mode never change the learned counts.
        if (multiplay)
            return;

        UpdatePatternCounts(TableState.GetLowWord(result));
    }

    public override void ClearLastResult()
    {
        base.ClearLastResult();
        if (GetRule() is not PatternProbabilityRule && GetRule() is not SheetProbabilityRule)
            return;

        lock (syncLock)
        {
            for (int i = 0; i < probabilities.Length; i++)
                probabilities[i] = 0d;

            patternCounts.Clear();
            initialized = false;
            recentHistory = "";
        }
    }

    public override void OnNotice(string text)
    {
        base.OnNotice(text);
        // Counts are built from the first notice only; later notices only refresh the
        // probabilities.
        if (!initialized)
        {
            InitializePatterns(text);
            initialized = true;
        }

        // Every notice, including the first, recomputes probabilities from its own history against
        // the counts.
        UpdateProbabilities(text);
    }

    public override void OnTableReset()
    {
        base.OnTableReset();
        // Only a PatternProbabilityRule clears the counts on a table reset; the probabilities stay
        // until the next notice.
        if (GetRule() is not PatternProbabilityRule)
            return;

        lock (syncLock)
        {
            patternCounts.Clear();
            initialized = false;
            recentHistory = "";
        }
    }

    private void InitializePatterns(string text)
    {
        string history = text.Replace("T", "");
        lock (syncLock)
        {
            BuildPatternCounts(history, ref patternCounts);
            // recentHistory keeps at most MaxPatternLength results, the longest context CountNext
            // reads.
            if (history.Length >= PatternProbabilityRule.MaxPatternLength)
            {
                recentHistory = history[^PatternProbabilityRule.MaxPatternLength..];
            }
            else
            {
                recentHistory = history;
            }
        }
    }

    private void UpdateProbabilities(string text)
    {
        double[] doubleArray;
        lock (syncLock)
            ComputeProbabilities(text.Replace("T", ""), patternCounts, out doubleArray);
        for (int i = 0; i < 2; i++)
            probabilities[i] = doubleArray[i];
    }

    /// <summary>
    /// Counts, for each suffix of up to six results that ends before index, the side at index:
    /// [0] for P, [1] for B.
    /// </summary>
    protected static void CountNext(Dictionary<string, int[]> counts, string history, int index)
    {
        // Lengths stop at index so that a key never starts before the string; e.g. index 2 of
        // "PPB" counts B after "P" and after "PP".
        for (int length = 1; length <= Math.Min(PatternProbabilityRule.MaxPatternLength, index); length++)
        {
            string key = history.Substring(index - length, length);
            if (!counts.TryGetValue(key, out int[]? value))
                counts[key] = value = new int[2];
            // Any character other than P counts as B, so callers pass tie-free text.
            value[history[index] == 'P' ? 0 : 1]++;
        }
    }

    /// <summary>
    /// Adds every transition of a tie-free history to counts: "PPB" counts P after "P", B after
    /// "P" and B after "PP".
    /// </summary>
    protected static void BuildPatternCounts(string history, ref Dictionary<string, int[]> counts)
    {
        // Starts at 1 because the first result has no preceding context.
        counts ??= new Dictionary<string, int[]>();
        for (int index = 1; index < history.Length; index++)
            CountNext(counts, history, index);
    }

    /// <summary>
    /// Counts a settled P or B after the last six results and appends it to them. Before the
    /// counts are built from a history, the result is left to that history.
    /// </summary>
    private void UpdatePatternCounts(int result)
    {
        if ((result != 'P' && result != 'B') || !initialized)
            return;

        lock (syncLock)
        {
            string history = recentHistory + (char)result;
            // The new result sits at index recentHistory.Length, so its contexts are the trailing
            // slices of the old recentHistory.
            CountNext(patternCounts, history, recentHistory.Length);
            // Trims back to the limit; e.g. with a limit of 6, "PBBPBP" plus B keeps "BBPBPB".
            recentHistory = history.Length > PatternProbabilityRule.MaxPatternLength ? history[^PatternProbabilityRule.MaxPatternLength..] : history;
        }
    }

    public static void ComputeProbabilities(string history, Dictionary<string, int[]> counts, out double[] result)
    {
        int[] array = [0, 0];
        result = [0d, 0d];
        // Each suffix of length 1 up to MaxPatternLength that has any count adds its P and B
        // shares, weighted by its length.
        for (int i = 1; i <= Math.Min(PatternProbabilityRule.MaxPatternLength, history.Length); i++)
        {
            string subs = history[^i..];
            if (counts.TryGetValue(subs, out int[]? value) && (value[0] != 0 || value[1] != 0))
            {
                double num = value[0] + value[1];
                for (int j = 0; j < 2; j++)
                {
                    array[j] += subs.Length;
                    result[j] += (double)subs.Length * value[j] / num;
                }
            }
        }

        // Dividing by the summed weights makes the two values add to 1 when any suffix matched,
        // and leaves both 0 otherwise. E.g. suffix "B" seen 3 P/1 B and "PB" seen 1 P/1 B give P =
        // (1*0.75 + 2*0.5)/3, about 0.583.
        for (int k = 0; k < 2; k++)
            result[k] = array[k] == 0 ? 0.0 : result[k] / array[k];
    }
}
