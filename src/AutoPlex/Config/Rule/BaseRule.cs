/*
 * Defines the common rule contract: each rule reports its RuleType, can reset itself and says
 * whether ties are needed, which is false unless a rule overrides it.
 */
using System.Xml.Serialization;

namespace AutoPlex.Config.Rule
{
    public interface IRule
    {
        public void Default();

        public bool IsTieNeeded();
    }

    public abstract class BaseRule : IRule
    {
        [XmlIgnore]
        public abstract RuleType Type { get; }

        public abstract void Default();

        public virtual bool IsTieNeeded()
        {
            return false;
        }
    }
}
