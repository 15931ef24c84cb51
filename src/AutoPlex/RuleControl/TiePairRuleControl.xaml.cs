using AutoPlex.Config.Rule;

namespace AutoPlex.RuleControl
{
    internal partial class TiePairRuleControl
    {
        public TiePairRuleControl()
        {
            InitializeComponent();
        }

        public override TiePairRule Rule
        {
            get => base.Rule;
            set
            {
                base.Rule = value;
                // The boxes show the stored rule, and edits reach it only through ValidateData.
                TieCheckBox.IsChecked = currentRule.TieEnable;
                PlayerPairCheckBox.IsChecked = currentRule.PlayerPairEnable;
                BankerPairCheckBox.IsChecked = currentRule.BankerPairEnable;
            }
        }

        /// <summary>
        /// Copies the three boxes into the rule and always returns true.
        /// </summary>
        public override bool ValidateData(bool no_warn)
        {
            // IsChecked is a bool?, so a box in the indeterminate (null) state counts as off.
            currentRule.TieEnable = TieCheckBox.IsChecked == true;
            currentRule.PlayerPairEnable = PlayerPairCheckBox.IsChecked == true;
            currentRule.BankerPairEnable = BankerPairCheckBox.IsChecked == true;
            return true;
        }

        public override void LoadLanguageResource()
        {
            TieCheckBox.Content = Localization.Translate("Tie");
            PlayerPairCheckBox.Content = Localization.Translate("Player Pair");
            BankerPairCheckBox.Content = Localization.Translate("Banker Pair");
        }
    }
}
