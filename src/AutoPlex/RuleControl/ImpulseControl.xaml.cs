/*
 * Edits an ImpulseRule in place. Setting Rule copies the rule's pattern, base index and step flag
 * into the inputs, and ValidateData writes the edited values back into that same rule object. The
 * base number is shown one-based while the rule stores it zero-based. ValidateData stops at the
 * first field that fails and, unless told to stay quiet, selects and focuses that input.
 */
using System.Windows;
using System.Windows.Controls;
namespace AutoPlex.RuleControl
{
    internal partial class ImpulseControl : UserControl
    {
        #region Properties

        /// <summary>
        /// A fresh rule is held from the start, so ValidateData has an object to write into even if
        /// Rule is never assigned.
        /// </summary>
        private Config.Rule.ImpulseRule _rule = new();
        public Config.Rule.ImpulseRule Rule
        {
            get => _rule;
            set
            {
                _rule = value;

                PatternTextBox.Text = _rule.Pattern ?? "";
                // Shown one-based: a stored BaseIndex of 0 appears as "1".
                BaseTextBox.Text = (_rule.BaseIndex + 1).ToString();
                StepModeCheckBox.IsChecked = _rule.IsStepMode;
            }
        }

        #endregion Properties

        #region Constructors

        public ImpulseControl()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Methods

        public void EnableEdit(bool enable = true)
        {
            IsEnabled = enable;
        }

        public bool ValidateData(bool no_warn)
        {
            // When the pattern is rejected, an errIdx of 0 or more selects just the character at
            // that index, and any other value selects the whole text.
            if (!_rule.SetPattern(PatternTextBox.Text, out int errIdx))
            {
                if (!no_warn)
                {
                    if (errIdx >= 0)
                    {
                        PatternTextBox.Select(errIdx, 1);
                    }
                    else
                    {
                        //全選択
                        PatternTextBox.Select(0, PatternTextBox.Text.Length);
                    }
                    PatternTextBox.Focus();
                }
                return false;
            }

            if (!int.TryParse(BaseTextBox.Text, out int idx))
            {
                if (!no_warn)
                {
                    BaseTextBox.SelectAll();
                    BaseTextBox.Focus();
                }
                return false;
            }
            // Converts back to zero-based with a floor: "5" stores 4, while "0" and "-3" both
            // store 0.
            _rule.BaseIndex = Math.Max(1, idx) - 1;

            // An indeterminate check box counts as not stepping.
            _rule.IsStepMode = StepModeCheckBox.IsChecked ?? false;
            return true;
        }

        public void LoadLanguageResource()
        {
            MaterialDesignThemes.Wpf.HintAssist.SetHint(PatternTextBox, Localization.Translate("Pattern"));
            PatternLabel.Content = Localization.Translate("Pattern:");

            MaterialDesignThemes.Wpf.HintAssist.SetHint(BaseTextBox, Localization.Translate("Base Number"));
            BaseLabel.Content = Localization.Translate("Base Number:");

            StepModeCheckBox.Content = Localization.Translate("Stepping");
        }

        #endregion Methods
    }
}
