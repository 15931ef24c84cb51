/*
 * Holds the main settings, serialised as an XML element named Main: the chosen rule and money
 * type, the stop limits and one instance of every rule kind. The constructor builds every rule
 * object, so each one exists whichever rule is selected, and CurrentRule picks the active one from
 * RuleType. Properties marked XmlIgnore (IsReal, Percent, BettingEnable, ReverseBetting) are
 * runtime state that is not saved with the file.
 */
using AutoPlex.Config.Rule;
using System;
using System.Xml.Serialization;

namespace AutoPlex.Config;

[XmlType("Main")]
[Serializable]
public class MainConfig
{
    [XmlIgnore]
    public bool IsReal { get; set; } = true;

    [XmlAttribute("tablechange")]
    public bool AutoTableChange { get; set; } = true;

    [XmlIgnore]
    public uint Percent { get; set; } = 100;

    [XmlAttribute("moneyfile")]
    public string MoneyFile { get; set; } = "";

    /// <summary>
    /// Building every rule here lets CurrentRule return an object for each listed RuleType on a new
    /// instance.
    /// </summary>
    public MainConfig()
    {
        PatternRule = new PatternRule();
        ImpulseRule = new ImpulseRule();
        VerticalSheetRule = new VerticalSheetRule();
        StepPatternRule = new StepPatternRule();
        TiePairRule = new TiePairRule();
        PatternProbabilityRule = new PatternProbabilityRule();
        DoublePatternProbabilityRule = new DoublePatternProbabilityRule();
        SheetProbabilityRule = new SheetProbabilityRule();
    }

    /// <summary>
    /// Resets only the top-level choices and limits. The rule objects keep their settings, and
    /// BettingEnable, ReverseBetting and Percent stay as they are. IsReal becomes false here,
    /// although its initializer sets it to true.
    /// </summary>
    public void Default()
    {
        IsReal = false;
        RuleType = RuleType.None;
        MoneyType = MoneyType.None;
        MoneyFile = "";
        StopEarnMoney = 0UL;
        StopLossMoney = 0UL;
    }

    [XmlIgnore]
    public bool BettingEnable { get; set; }

    [XmlIgnore]
    public bool ReverseBetting { get; set; }

    [XmlAttribute("multiplayMode")]
    public bool IsMultiplayMode { get; set; }

    [XmlAttribute("rule")]
    public RuleType RuleType { get; set; }

    [XmlAttribute("money")]
    public MoneyType MoneyType { get; set; }

    public PatternRule PatternRule { get; set; }

    public ImpulseRule ImpulseRule { get; set; }

    public VerticalSheetRule VerticalSheetRule { get; set; }

    public StepPatternRule StepPatternRule { get; set; }

    public TiePairRule TiePairRule { get; set; }

    public PatternProbabilityRule PatternProbabilityRule { get; set; }

    public DoublePatternProbabilityRule DoublePatternProbabilityRule { get; set; }

    public SheetProbabilityRule SheetProbabilityRule { get; set; }

    public ulong StopEarnMoney { get; set; }

    public ulong StopLossMoney { get; set; }

    /// <summary>
    /// Maps RuleType to the matching rule instance. None, or any value outside the eight listed,
    /// gives null, so callers must check the result before using it.
    /// </summary>
    [XmlIgnore]
    public BaseRule? CurrentRule
    {
        get
        {
            return RuleType switch
            {
                RuleType.Pattern => PatternRule,
                RuleType.Impulse => ImpulseRule,
                RuleType.VerticalSheet => VerticalSheetRule,
                RuleType.StepPattern => StepPatternRule,
                RuleType.TiePairCombination => TiePairRule,
                RuleType.PatternProbability => PatternProbabilityRule,
                RuleType.DoublePatternProbability => DoublePatternProbabilityRule,
                RuleType.SheetProbability => SheetProbabilityRule,
                _ => null,
            };
        }
    }
}
