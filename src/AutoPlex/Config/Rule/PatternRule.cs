using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace AutoPlex.Config.Rule
{
    /// <summary>
    /// One condition: the sequence to watch and the target result.
    /// </summary>
    [XmlType("Element")]
    [Serializable]
    public class PatternElement
    {
        [XmlAttribute("pattern")]
        public string Pattern { get; set; }

        [XmlAttribute("target")]
        public char Target { get; set; }
    }

    [XmlType("PatternRule")]
    [XmlInclude(typeof(PatternRule))]
    [Serializable]
    public class PatternRule : BaseRule
    {
        /// <summary>
        /// A public field, so XmlSerializer writes it as a list of child elements.
        /// </summary>
        public List<PatternElement> Elements;

        [XmlAttribute("file")]
        public string FileName { get; set; } = "";

        public PatternRule()
        {
            Default();
        }

        public override void Default()
        {
            Elements = new List<PatternElement>();
        }

        [XmlIgnore]
        public override RuleType Type
        {
            get { return RuleType.Pattern; }
        }

        /// <summary>
        /// Parses "pattern = target" or "pattern/target" elements, one per line or several joined
        /// by ',' on a line: "PB=P\r\nBBB = T" and "PB/P,BBB/T" both give two elements. Elements
        /// is cleared first, so on failure it holds only the elements before the bad one.
        /// errorLineIndex is the zero-based line of the bad element.
        /// </summary>
        public bool SetElements(string patternStr, out int errorLineIndex)
        {
            errorLineIndex = -1;
            Elements?.Clear();
            string[]? patternStrArray = patternStr.Split("\n");
            if (patternStrArray == null)
            {
                return false;
            }

            for (int i = 0; i < patternStrArray.Length; i++)
            {
                foreach (string element in patternStrArray[i].Split(','))
                {
                    string patternString = element.Trim();
                    // Blank lines and elements are skipped but still count toward errorLineIndex.
                    if (patternString == string.Empty || patternString == "\r")
                    {
                        continue;
                    }
                    // Pattern is 0 to 6 letters of P or B, so "=B" gives an empty pattern. Target is
                    // P, B or T. Lowercase and seven or more letters fail. Text after the target is
                    // ignored.
                    var match = Regex.Match(patternString, @"^([PB]{0,6})\s*[=/]\s*([PBT])");
                    if (match.Success)
                    {
                        Elements?.Add(new PatternElement()
                        {
                            Pattern = match.Groups[1].Captures[0].Value.ToUpper(),
                            Target = match.Groups[2].Captures[0].Value.ToUpper()[0]
                        });
                    }
                    else
                    {
                        errorLineIndex = i;
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
