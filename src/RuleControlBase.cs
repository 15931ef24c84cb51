/*
 * Base WPF control for editing a rule of type T. It holds a rule instance that is never null and
 * offers virtual hooks for language, validation, state updates and edit enabling.
 */
using AutoPlex;
using AutoPlex.Config.Rule;
using System.ComponentModel;
using System.Windows.Controls;

internal abstract class RuleControlBase<T> : UserControl where T : IRule, new()
{
    protected T currentRule = new T();

    [Browsable(false)]
    public virtual T Rule
    {
        get
        {
            return currentRule;
        }
        // Assigning null resets the current rule to its defaults instead of replacing it. This
        // keeps the property non-null.
        set
        {
            if (value == null)
            {
                currentRule.Default();
                return;
            }

            currentRule = value;
        }
    }

    public virtual void LoadLanguageResource()
    {
    }

    public virtual bool ValidateData(bool no_warn)
    {
        return true;
    }

    public virtual void UpdateState(Strategy strategy, TableEvent state, params object[] args)
    {
    }

    public virtual void EnableEdit(bool enable = true)
    {
        IsEnabled = enable;
    }
}
