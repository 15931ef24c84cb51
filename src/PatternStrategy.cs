using AutoPlex.Config.Rule;

internal class PatternStrategy : Strategy
{
    public override int CalculateBet(TableState tableInfo, Progression progression, bool recalculate, bool simulate, ref string detail)
    {
        PatternRule rule = GetRule() as PatternRule;
        if (rule == null || rule.Elements == null)
            return 0;

        string tableString = tableInfo?.GetRoadWithoutTies();
        if (tableString == null)
            return 0;

        PatternElement equalElement = null;
        // The longest pattern that ends the road without ties wins. Among equal lengths the first
        // listed is kept, and patterns longer than the history are skipped.
        foreach (PatternElement element in rule.Elements)
        {
            if (element == null || element.Pattern == null || element.Pattern.Length > tableString.Length)
                continue;

            if (equalElement == null || equalElement.Pattern == null || equalElement.Pattern.Length < element.Pattern.Length)
            {
                if (tableString[^element.Pattern.Length..] == element.Pattern)
                    equalElement = element;
            }
        }

        if (equalElement != null)
            detail = $"{equalElement?.Pattern ?? ""}-{equalElement?.Target ?? 'X'}";

        // No match returns 0, meaning no bet.
        return equalElement?.Target ?? 0;
    }
}
