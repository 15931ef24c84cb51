namespace AutoPlex
{
    /// <summary>
    /// XmlSerializer writes enum names. Renaming a member breaks saved files, while adding one at
    /// the end does not.
    /// </summary>
    public enum MoneyType : int
    {
        None = 0, Martine, Cruze, Custom, MultiMartine, RevMartine
    }

    /// <summary>
    /// None makes CurrentRule return null.
    /// </summary>
    public enum RuleType : int
    {
        None = 0,
        Pattern,
        Impulse,
        VerticalSheet,
        StepPattern,
        TiePairCombination,
        PatternProbability,
        DoublePatternProbability,
        SheetProbability,
    }
}
