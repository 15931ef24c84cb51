/*
 * Reuses every PatternProbabilityRule setting under its own XML type and reports a different
 * RuleType.
 */
using System;
using System.Xml.Serialization;

namespace AutoPlex.Config.Rule
{
    [XmlType("DoublePatternProbabilityRule")]
    public class DoublePatternProbabilityRule : PatternProbabilityRule
    {
        public override RuleType Type { get { return RuleType.DoublePatternProbability; } }
    }
}
