/*
 * The base strategy keeps the hand, level and outcome of the last settled result. RecordResult
 * fills them in, and Reset, ClearLastResult and OnTableReset zero them. Progression calls these as
 * hands settle, sessions end and tables change. Player and banker probabilities start at 1.0 and
 * can be overridden by subclasses. The rule can only be attached through Create, because SetRule
 * is private.
 */
using AutoPlex;
using AutoPlex.Config.Rule;
using System;

/// <summary>
/// Base strategy that keeps the last settled hand and offers no-op hooks for subclasses. Create
/// maps each RuleType to its own subclass.
/// </summary>
public class Strategy
{
    public int LastHand;
    public int LastLevel;
    public int LastOutcome;

    private double playerProbability = 1.0;
    private double bankerProbability = 1.0;
    private BaseRule rule;

    public static Strategy Create(BaseRule baseRule)
    {
        Strategy strategy = baseRule?.Type switch
        {
            RuleType.Pattern => new PatternStrategy(),
            RuleType.Impulse => new ImpulseStrategy(),
            RuleType.VerticalSheet => new VerticalSheetStrategy(),
            RuleType.StepPattern => new StepPatternStrategy(),
            RuleType.TiePairCombination => new TiePairStrategy(),
            RuleType.PatternProbability => new ProbabilityStrategy(),
            RuleType.DoublePatternProbability => new DoubleProbabilityStrategy(),
            RuleType.SheetProbability => new SheetStrategy(),
            _ => null,
        };
        // Create returns null for a null rule or an unmapped type. In that case no rule is stored.
        strategy?.SetRule(baseRule);
        return strategy;
    }

    private void SetRule(BaseRule baseRule)
    {
        rule = baseRule;
    }

    public BaseRule GetRule()
    {
        return rule;
    }

    public virtual double GetPlayerProbability()
    {
        return playerProbability;
    }

    public virtual void SetPlayerProbability(double value)
    {
        playerProbability = value;
    }

    public virtual double GetBankerProbability()
    {
        return bankerProbability;
    }

    public virtual void SetBankerProbability(double value)
    {
        bankerProbability = value;
    }

    public virtual void Reset()
    {
        LastHand = 0;
        LastLevel = 0;
        LastOutcome = 0;
    }

    /// <summary>
    /// The base allows every bet.
    /// </summary>
    public virtual bool IsBetAllowed(PlayerEntry player)
    {
        return true;
    }

    /// <summary>
    /// The base returns 0 and an empty detail.
    /// </summary>
    public virtual int CalculateBet(TableState tableInfo, Progression progression, bool recalculate, bool simulate, ref string detail)
    {
        detail = "";
        return 0;
    }

    public virtual void RecordResult(int hand, int level, string key, uint result, int outcome, bool multiplay)
    {
        // An outcome of 0 means the bet was not settled, so the last result is kept. Ties ('T')
        // are recorded like wins and losses.
        if (outcome == 0)
        {
            return;
        }

        LastHand = hand;
        LastLevel = level;
        LastOutcome = outcome;
    }

    public virtual void ClearLastResult()
    {
        LastHand = 0;
        LastLevel = 0;
        LastOutcome = 0;
    }

    public virtual void OnNotice(string message)
    {
    }

    public virtual void OnTableReset()
    {
        LastHand = 0;
        LastLevel = 0;
        LastOutcome = 0;
    }

    public virtual void OnSessionReset()
    {
    }
}
