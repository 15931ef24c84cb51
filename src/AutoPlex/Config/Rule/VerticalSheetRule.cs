/*
 * Adds an interval, 1 by default, and a one-win shoe stop flag to the shared sheet settings, saved
 * as an XML vertical_sheet element.
 */
using System;
using System.Xml.Serialization;

namespace AutoPlex.Config.Rule
{
    [XmlType("vertical_sheet")]
    [Serializable]
    public class VerticalSheetRule : SheetRule
    {
        [XmlAttribute("interval")]
        public int Interval { get; set; } = 1;

        [XmlAttribute("one_win_shoe")]
        public bool OneWinShoeStop { get; set; }

        [XmlIgnore]
        public override RuleType Type
        {
            get { return RuleType.VerticalSheet; }
        }

        /// <summary>
        /// Calls base.Default first so that the sheet, tie and keep-betting settings reset as well.
        /// </summary>
        public override void Default()
        {
            base.Default();
            Interval = 1;
            OneWinShoeStop = false;
        }
    }
}
