/*
 * Parses a step pattern text into an ordered list of steps. Each step is a StepElement holding
 * PatternElement conditions, each made of a B/P pattern and a B or P target. SetElements drives
 * two local parsers: GetStepPattern gathers the conditions of one step, and GetPattern reads a
 * single condition. Each parser returns the index where it stopped, and the caller resumes from
 * there. GetStepElement then reads a step by its position.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace AutoPlex.Config.Rule
{
    /// <summary>
    /// One step: the conditions read from a single line, kept in input order.
    /// </summary>
    [XmlType("StepElement")]
    [XmlInclude(typeof(StepElement))]
    [Serializable]
    public class StepElement
    {
        public List<PatternElement> Elements;
    }

    [XmlType("StepPatternRule")]
    [XmlInclude(typeof(StepPatternRule))]
    [Serializable]
    public class StepPatternRule : BaseRule
    {
        /// <summary>
        /// Parsed steps in input order, indexed from 0 by GetStepElement.
        /// </summary>
        public List<StepElement> Elements;

        public StepPatternRule()
        {
            Default();
        }

        public override void Default()
        {
            Elements = new List<StepElement>();
        }

        [XmlIgnore]
        public override RuleType Type
        {
            get { return RuleType.StepPattern; }
        }

        /// <summary>
        /// Line breaks split the steps. Inside a step, conditions are split by ',', ';', spaces or
        /// nothing at all, so "PB-P,BB=B", then a line break, then "P-B" gives two steps: {PB to P,
        /// BB to B} and {P to B}. Empty input returns true with no steps. On failure, errorIndex is
        /// a character position, not a line.
        /// </summary>
        public bool SetElements(string patternStr1, out int errorIndex)
        {
            // B or P letters build the pattern until '-' or '='. After that, the next B or P
            // becomes the target, and the index moves past it. Separators may repeat or come
            // first, so "=B" gives an empty pattern with target B. A space, a lowercase letter or
            // any other character stops with null at that character, and so does reaching the end
            // without a target.
            static (int index, PatternElement cond) GetPattern(string patternStr2, int index)
            {
                bool gotoMode = false;
                PatternElement element = null;
                for (; index < patternStr2.Length; index++)
                {
                    switch (patternStr2[index])
                    {
                        case '-':
                        case '=':
                            gotoMode = true;
                            break;
                        case 'B':
                        case 'P':
                            if (element == null)
                            {
                                element = new PatternElement() { Pattern = "", Target = 'T' };
                            }
                            if (gotoMode == false)
                            {
                                element.Pattern += patternStr2[index];
                            }
                            else
                            {
                                element.Target = patternStr2[index];
                                return (index + 1, element);
                            }
                            break;
                        default:
                            return (index, null);
                    }
                }
                return (index, null);
            }

            // Collects conditions until a character that is neither a condition nor a separator.
            // Returns null if no condition was read, or at the start of an unfinished one.
            static (int index, StepElement) GetStepPattern(string patternStr3, int index)
            {
                StepElement element = null;
                while (index < patternStr3.Length)
                {
                    int start = index;
                    (int nextIndex, PatternElement condition) = GetPattern(patternStr3, index);
                    index = nextIndex;
                    if (condition == null)
                    {
                        // Letters or a separator with no target, before a break or the end: the
                        // unfinished condition fails at its start.
                        if (index > start && (index >= patternStr3.Length || ",; \r\n".Contains(patternStr3[index])))
                        {
                            return (start, null);
                        }
                        if (index >= patternStr3.Length)
                        {
                            return (index, element);
                        }
                        // A separator where a condition would start is skipped. A line break or
                        // any other character ends the step and is left for the caller.
                        switch (patternStr3[index])
                        {
                            case ';':
                            case ',':
                            case ' ':
                                index++;
                                continue;
                            default:
                                return (index, element);
                        }
                    }
                    if (element == null)
                    {
                        element = new StepElement()
                        {
                            Elements = new List<PatternElement>(),
                        };
                    }
                    element.Elements?.Add(condition);
                }
                return (index, element);
            }

            errorIndex = -1;
            // Clearing first means a failed parse leaves only the steps stored before the error.
            Elements?.Clear();
            int pos = 0;
            while (pos < patternStr1.Length)
            {
                (int index, StepElement element) = GetStepPattern(patternStr1, pos);
                pos = index;
                if (element == null)
                {
                    // This happens when the last run holds only ',', ';' or spaces, as after the
                    // line break in "PB-P", line break, space. That text fails with errorIndex 6,
                    // its length.
                    if (pos >= patternStr1.Length)
                    {
                        errorIndex = pos;
                        return false;
                    }
                    // Line breaks between steps are skipped. Anything else is an error at pos,
                    // such as an unfinished "PB" (errorIndex 0) or a stray 'X'.
                    switch (patternStr1[pos])
                    {
                        case '\r':
                        case '\n':
                        case ';':
                            pos++;
                            continue;
                        default:
                            errorIndex = pos;
                            return false;
                    }
                }
                Elements?.Add(element);
            }
            return true;
        }

        /// <summary>
        /// Returns null when there are no steps or the index is outside 0 to Count-1, so callers
        /// must check the result.
        /// </summary>
        public StepElement GetStepElement(int stepIndex)
        {
            if (Elements == null)
            {
                return null;
            }
            if (stepIndex < 0 || stepIndex >= Elements.Count)
            {
                return null;
            }
            return Elements[stepIndex];
        }
    }
}
