/*
 * Stores an impulse rule as XML attributes: a pattern string, a base index and a step-mode flag.
 * The constructor calls Default, so a new instance starts with an empty pattern. SetPattern checks
 * the text before it replaces Pattern.
 */
using System;
using System.Xml.Serialization;

namespace AutoPlex.Config.Rule
{
    [XmlType("ImpulseRule")]
    [Serializable]
    public class ImpulseRule : BaseRule
    {
        public ImpulseRule()
        {
            Default();
        }

        public override void Default()
        {
            Pattern = "";
            BaseIndex = 0;
            IsStepMode = false;
        }

        [XmlIgnore]
        public override RuleType Type
        {
            get { return RuleType.Impulse; }
        }

        [XmlAttribute("pattern")]
        public string Pattern { get; set; }

        [XmlAttribute("base")]
        public int BaseIndex { get; set; }

        [XmlAttribute("stepMode")]
        public bool IsStepMode { get; set; }

        /// <summary>
        /// Accepts only digits and the upper-case letters B, P, R, X and Z; Char.IsDigit also
        /// passes other Unicode digits. On the first bad character, errorIndex is that character's
        /// position, so "BPa" gives 2. An empty string returns false with errorIndex -1, and
        /// Pattern changes only on success.
        /// </summary>
        public bool SetPattern(string patternStr, out int errorIndex)
        {
            errorIndex = -1;
            for (int i = 0; i < patternStr.Length; i++)
            {
                if (Char.IsDigit(patternStr[i]) == false)
                {
                    switch (patternStr[i])
                    {
                        case 'B':
                        case 'P':
                        case 'R':
                        case 'X':
                        case 'Z':
                            continue;
                        default:
                            break;
                    }
                    errorIndex = i;
                    return false;
                }
            }

            if (patternStr == string.Empty)
            {
                return false;
            }

            Pattern = patternStr;
            return true;
        }
    }
}
