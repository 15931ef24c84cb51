/*
 * Bets the target of the longest configured pattern that ends the tie-free road, taking the
 * patterns from the step the rule assigns to the current progression level. Patterns longer than
 * the road are skipped, and an earlier pattern keeps its place against a later one of equal
 * length. With no match it returns 0 and leaves detail unchanged.
 */
using AutoPlex.Config.Rule;

internal class StepPatternStrategy : Strategy
{
    public override int CalculateBet(TableState tableInfo, Progression progression, bool recalculate, bool simulate, ref string detail)
    {
        StepPatternRule rule = GetRule() as StepPatternRule;
        if (rule == null || rule.Elements == null)
            return 0;

        string tableString = tableInfo?.GetRoadWithoutTies();
        if (tableString == null)
            return 0;

        StepElement stepElement = rule.GetStepElement(progression.GetLevel());
        if (stepElement == null || stepElement.Elements == null)
            return 0;

        PatternElement equalElement = null;
        foreach (PatternElement element in stepElement.Elements)
        {
            if (element == null || element.Pattern == null || element.Pattern.Length > tableString.Length)
                continue;

            if (equalElement == null || equalElement.Pattern == null || equalElement.Pattern.Length < element.Pattern.Length)
                if (tableString[^element.Pattern.Length..] == element.Pattern)
                    equalElement = element;
        }

        // detail reads pattern-target, e.g. "PPB-P".
        if (equalElement != null)
            detail = $"{equalElement?.Pattern ?? ""}-{equalElement?.Target ?? 'X'}";

        return equalElement?.Target ?? 0;
    }
}
