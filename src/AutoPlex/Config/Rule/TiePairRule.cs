/*
 * Holds the tie and pair choices as XML attributes. Tie is on by default and player pair and
 * banker pair are off, which matches what Default restores.
 */
using System;
using System.Xml.Serialization;

namespace AutoPlex.Config.Rule
{
    public class TiePairRule : BaseRule
    {
        public override RuleType Type
        {
            get { return RuleType.TiePairCombination; }
        }

        public override void Default()
        {
            TieEnable = true;
            PlayerPairEnable = false;
            BankerPairEnable = false;
        }

        [XmlAttribute("tie")]
        public bool TieEnable { get; set; } = true;

        [XmlAttribute("playerPair")]
        public bool PlayerPairEnable { get; set; }

        [XmlAttribute("bankerPair")]
        public bool BankerPairEnable { get; set; }
    }
}
