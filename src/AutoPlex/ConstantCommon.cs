/*
 * Maps rule and money enum values to fixed (id, name) pairs held in two static dictionaries, and
 * offers lookups that return only the name. Both lookups return an empty string instead of
 * throwing when a value has no entry, so callers must treat empty as "not found".
 */
using System.Collections.Generic;

namespace AutoPlex
{
    public class ConstantCommon
    {
        public static string GetRuleTypeName(RuleType ruleType)
        {
            // TryGetValue avoids a KeyNotFoundException, so an enum value with no entry here, such
            // as one cast from an arbitrary int, yields string.Empty.
            if (false == RuleTypeList.TryGetValue(ruleType, out (int id, string name) tuple))
            {
                return string.Empty;
            }

            return tuple.name;
        }

        public static string GetMoneyTypeName(MoneyType moneyType)
        {
            if (false == MoneyTypeList.TryGetValue(moneyType, out (int id, string name) tuple))
            {
                return string.Empty;
            }

            return tuple.name;
        }

        /// <summary>
        /// Several rules share id 0 or id 9, so the id does not single out a rule and only the name
        /// tells entries apart. The field is public and not readonly, so any code can replace or
        /// edit the table that GetRuleTypeName reads.
        /// </summary>
        public static Dictionary<RuleType, (int id, string name)> RuleTypeList = new Dictionary<RuleType, (int id, string name)>
        {
            { RuleType.Pattern, (0, "PATTERN_BET") },
            { RuleType.Impulse, (9, "IMPULSE_BET") },
            { RuleType.VerticalSheet, (0, "VERTICAL_SHEET") },
            { RuleType.StepPattern, (0, "STEP_PATTERN") },
            { RuleType.TiePairCombination, (9, "TIE_PAIR") },
            { RuleType.PatternProbability, (9, "PATTERN_PROBABILITY") },
            { RuleType.DoublePatternProbability, (9, "PATTERN_PROBABILITY2") },
            { RuleType.SheetProbability, (9, "SHEET_PROBABILITY") },
        };

        /// <summary>
        /// Every money type here carries id 0, so only the name distinguishes the entries.
        /// </summary>
        public static Dictionary<MoneyType, (int id, string name)> MoneyTypeList = new Dictionary<MoneyType, (int id, string name)>
        {
            { MoneyType.Martine, (0, "MARTINGALE") },
            { MoneyType.Cruze, (0, "CRUISE") },
            { MoneyType.Custom, (0, "CUSTOM") },
            { MoneyType.MultiMartine, (0, "MULTIPLE_MARTINGALE") },
            { MoneyType.RevMartine, (0, "REVERSE_MARTINGALE") },
        };
    }
}
