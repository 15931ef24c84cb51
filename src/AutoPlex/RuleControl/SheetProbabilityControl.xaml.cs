using System.Windows;
using AutoPlex.Config.Rule;

namespace AutoPlex.RuleControl
{
    internal partial class SheetProbabilityControl
    {
        public SheetProbabilityControl()
        {
            InitializeComponent();
        }

        public override SheetProbabilityRule Rule
        {
            get => base.Rule;
            set
            {
                base.Rule = value;
                // The spins show the stored rule, and edits reach currentRule only through
                // ValidateData.
                SheetSpin.Value = currentRule.Sheet;
                MinPercentSpin.Value = currentRule.MinPercent;
            }
        }

        /// <summary>Sheet is clamped into 1..9 and MinPercent into 50..100; validation always succeeds.</summary>
        public override bool ValidateData(bool no_warn)
        {
            // Out-of-range entries are corrected without a warning: a Sheet of 0 is stored as 1,
            // and a percentage of 30 as 50 or 120 as 100.
            currentRule.Sheet = Math.Min(SheetProbabilityRule.MaxSheet, Math.Max(1, SheetSpin.Value));
            currentRule.MinPercent = Math.Min(100, Math.Max(50, MinPercentSpin.Value));
            return true;
        }

        /// <summary>Shows the strategy's P and B shares once the road updates; hides them on entering or leaving a table.</summary>
        public override void UpdateState(Strategy strategy, TableEvent state, params object[] args)
        {
            switch (state)
            {
                case TableEvent.UPDATED:
                    // The shares are fractions, so 0.4567 shows as "P 45.7 %", using the current
                    // culture's decimal separator.
                    PlayerPercentLabel.Content = $"P {strategy.GetPlayerProbability() * 100:F1} %";
                    BankerPercentLabel.Content = $"B {strategy.GetBankerProbability() * 100:F1} %";
                    PlayerPercentLabel.Visibility = BankerPercentLabel.Visibility = Visibility.Visible;
                    break;
                case TableEvent.INITED:
                case TableEvent.CLOSED:
                    // Any other event leaves the labels as they are.
                    PlayerPercentLabel.Visibility = BankerPercentLabel.Visibility = Visibility.Collapsed;
                    break;
            }
        }

        public override void LoadLanguageResource()
        {
            SheetLabel.Content = Localization.Translate("Sheet:");
            MinPercentLabel.Content = Localization.Translate("&Minimum Percentage:");
        }
    }
}
