using AutoPlex.Config.Rule;

namespace AutoPlex.RuleControl
{
    internal partial class VerticalSheetControl
    {
        public VerticalSheetControl()
        {
            InitializeComponent();
        }

        public override VerticalSheetRule Rule
        {
            get => base.Rule;
            set
            {
                base.Rule = value;
                // The controls show the stored rule, and edits reach currentRule only through
                // ValidateData.
                SheetSpin.Value = currentRule.Sheet;
                IntervalSpin.Value = currentRule.Interval;
                UseTieCheckBox.IsChecked = currentRule.UseTie;
                KeepBettingCheckBox.IsChecked = currentRule.KeepBetting;
                OneWinShoeStopCheckBox.IsChecked = currentRule.OneWinShoeStop;
            }
        }

        /// <summary>Sheet is clamped into 3..9 and Interval to at least 1; validation always succeeds.</summary>
        public override bool ValidateData(bool no_warn)
        {
            // The bounds come from SheetRule: an entry below MinSheet is stored as MinSheet, and
            // one above MaxSheet is stored as MaxSheet.
            currentRule.Sheet = Math.Min(SheetRule.MaxSheet, Math.Max(SheetRule.MinSheet, SheetSpin.Value));
            // Interval has no upper bound, and an entry of 0 or below is stored as 1.
            currentRule.Interval = Math.Max(1, IntervalSpin.Value);
            // A box in the indeterminate state counts as off.
            currentRule.UseTie = UseTieCheckBox.IsChecked == true;
            currentRule.KeepBetting = KeepBettingCheckBox.IsChecked == true;
            currentRule.OneWinShoeStop = OneWinShoeStopCheckBox.IsChecked == true;
            return true;
        }

        public override void LoadLanguageResource()
        {
            SheetLabel.Content = Localization.Translate("Sheet:");
            IntervalLabel.Content = Localization.Translate("Interval:");
            UseTieCheckBox.Content = Localization.Translate("Use Tie");
            KeepBettingCheckBox.Content = Localization.Translate("Keep Betting");
            OneWinShoeStopCheckBox.Content = Localization.Translate("One Win Shoe Stop");
        }
    }
}
