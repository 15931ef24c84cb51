/*
 * Holds a probability rule with a minimum percent, 50 by default, and a random-target flag.
 * Pattern lengths run from MinPatternLength 1 to MaxPatternLength 6.
 */
using System;
using System.Xml.Serialization;

namespace AutoPlex.Config.Rule
{
    [XmlType("PatternProbabilityRule")]
    public class PatternProbabilityRule : BaseRule
    {
        [XmlIgnore]
        public const int MinPatternLength = 1;

        public const int MaxPatternLength = 6;

        [XmlAttribute("minPercent")]
        public int MinPercent { get; set; } = 50;

        [XmlAttribute("random")]
        public bool RandomTarget { get; set; }

        public override RuleType Type
        {
            get { return RuleType.PatternProbability; }
        }

        /// <summary>
        /// Restores only MinPercent; RandomTarget keeps its value.
        /// </summary>
        public override void Default()
        {
            MinPercent = 50;
        }
    }
}
