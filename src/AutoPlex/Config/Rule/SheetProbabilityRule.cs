/*
 * Holds a sheet probability rule with a sheet number and a minimum percent, which start at 1 and
 * 50 and which Default restores to those values. MaxSheet gives callers the value 9.
 */
using System;
using System.Xml.Serialization;

namespace AutoPlex.Config.Rule
{
    public class SheetProbabilityRule : BaseRule
    {

        [XmlIgnore]
        public const int MaxSheet = 9;

        [XmlAttribute("sheet")]
        public int Sheet { get; set; } = 1;

        [XmlAttribute("minPercent")]
        public int MinPercent { get; set; } = 50;

        public override RuleType Type
        {
            get { return RuleType.SheetProbability; }
        }

        public override void Default()
        {
            Sheet = 1;
            MinPercent = 50;
        }
    }
}
