using AutoPlex.Config.Rule;

namespace AutoPlex.RuleControl
{
    /// <summary>
    /// Edits a StepPatternRule as text: one step per line, conditions such as "PB-P" separated by
    /// ','.
    /// </summary>
    internal partial class StepPatternControl
    {
        public StepPatternControl()
        {
            InitializeComponent();
        }

        public override StepPatternRule Rule
        {
            get => base.Rule;
            set
            {
                base.Rule = value;
                StepsTextBox.Text = string.Join("\n", currentRule.Elements.Select(step =>
                    string.Join(",", step.Elements.Select(condition => condition.Pattern + "-" + condition.Target))));
            }
        }

        /// <summary>no_warn only suppresses selecting the offending character.</summary>
        public override bool ValidateData(bool no_warn)
        {
            if (currentRule.SetElements(StepsTextBox.Text, out int errIdx))
                return true;
            if (!no_warn)
            {
                StepsTextBox.Select(Math.Min(errIdx, StepsTextBox.Text.Length), 1);
                StepsTextBox.Focus();
            }
            return false;
        }

        public override void LoadLanguageResource()
        {
            StepsLabel.Content = Localization.Translate("Steps:");
        }
    }
}
