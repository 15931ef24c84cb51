/*
 * Base for the sheet-based rules. It holds a sheet number, with the constants MinSheet 3 and
 * MaxSheet 9, plus a tie flag and a keep-betting flag, and it keeps the fixed SheetCount of 6 out
 * of the XML.
 */
using System;
using System.Xml.Serialization;

namespace AutoPlex.Config.Rule
{
    [XmlType("SheetRule")]
    [Serializable]
    public abstract class SheetRule : BaseRule
    {
        [XmlIgnore]
        public readonly int SheetCount = 6;

        [XmlIgnore]
        public const int MinSheet = 3;

        [XmlIgnore]
        public const int MaxSheet = 9;

        [XmlAttribute("sheet")]
        public int Sheet { get; set; } = 3;

        [XmlAttribute("use_tie")]
        public bool UseTie { get; set; }

        [XmlAttribute("keep_bet")]
        public bool KeepBetting { get; set; }

        public override void Default()
        {
            Sheet = 3;
            UseTie = false;
            KeepBetting = false;
        }

        /// <summary>
        /// Ties are needed exactly when UseTie is set, and every derived rule that does not
        /// override this method reports the same.
        /// </summary>
        public override bool IsTieNeeded()
        {
            return UseTie;
        }
    }
}
