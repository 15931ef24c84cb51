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

    private double primaryFactor = 1.0;
    private double secondaryFactor = 1.0;
    private BaseRule rule;

    public static Strategy Create(BaseRule baseRule)
    {
        // A null or unmapped rule gives null, which callers handle with ?. on Strategy.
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

    public virtual double GetPrimaryFactor()
    {
        return primaryFactor;
    }

    public virtual void SetPrimaryFactor(double value)
    {
        primaryFactor = value;
    }

    public virtual double GetSecondaryFactor()
    {
        return secondaryFactor;
    }

    public virtual void SetSecondaryFactor(double value)
    {
        secondaryFactor = value;
    }

    public virtual void Reset()
    {
        LastHand = 0;
        LastLevel = 0;
        LastOutcome = 0;
    }

    public virtual bool IsBetAllowed(PlayerEntry player)
    {
        return true;
    }

    /// <summary>
    /// The base returns 0 and an empty message.
    /// </summary>
    public virtual int CalculateBet(TableState tableInfo, Progression progression, bool primaryFlag, bool secondaryFlag, ref string message)
    {
        message = "";
        return 0;
    }

    public virtual void RecordResult(int hand, int level, string tableId, uint result, int outcome, bool isMirrored)
    {
        // An unsettled bet (outcome 0) leaves the last result as it was.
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
