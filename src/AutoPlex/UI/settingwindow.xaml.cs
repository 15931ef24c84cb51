/*
 * Modal settings dialog that copies the move, betting and other sections of AppSetting.Instance
 * into its controls and writes them back only after validation. The constructor translates the
 * labels, loads the values and then sizes the window. The Save button runs SaveChange, which
 * checks each numeric box only when its feature switch is on and focuses the first bad entry. When
 * every check passes it stores clamped values and calls Save. The N/R pattern is kept with
 * untranslated tokens and shown with translated ones, and OpenDialog reports whether any save
 * succeeded.
 */
using AutoPlex.Config;
using System;
using System.Diagnostics.Metrics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace AutoPlex.UI
{
    /// <summary>
    /// SettingWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SettingWindow : Window
    {
        public SettingWindow()
        {
            InitializeComponent();

            TranslateUi();
            LoadSettings();

            // This is set last so the measured size includes the translated labels and the loaded
            // values.
            SizeToContent = SizeToContent.WidthAndHeight;
        }

        /// <summary>True once a save in this dialog has succeeded.</summary>
        private bool saved;

        /// <summary>
        /// 모달 설정창을 열고 닫힌 뒤 true/false 반환.
        /// </summary>
        public static bool OpenDialog(Window parent)
        {
            var dlg = new SettingWindow { Owner = parent };
            // Closing through the Close button sets no DialogResult, so ShowDialog returns false.
            // The saved flag lets a dialog that saved and was then closed still report true.
            return dlg.ShowDialog() == true || dlg.saved;
        }

        private void TranslateUi()
        {
            // Every header, label and button caption is replaced with Localization.Translate
            // applied to its StringTable key.
            Title = Localization.Translate(StringTable.RoughSetting);
           
            // 그룹 헤더
            MovingSetGroupBox.Header = Localization.Translate(StringTable.MoveSetting);
            RoundLimitLabel.Content = Localization.Translate(StringTable.MakeRoundLimits);
            WinLossMoveSwitchLabel.Content = Localization.Translate(StringTable.WinLossMove);
            WinMoveLabel.Content = Localization.Translate(StringTable.MoveWL);
            LossMoveLabel.Content = Localization.Translate(StringTable.MoveLossWL);
            LossMoveLabel.Content = Localization.Translate(StringTable.MoveLossWL);
            ContWinMoveCheck.Content = Localization.Translate(StringTable.ContWinShoe);
            ContLossMoveCheck.Content = Localization.Translate(StringTable.ContLossShoe);

            BettingSetGroupBox.Header = Localization.Translate(StringTable.BettingSet);
            ContLossMoveCheck.Content = Localization.Translate(StringTable.ContLossShoe);
            WireWalkBetLabel.Content = Localization.Translate(StringTable.WireWalkBetting);
            FlipFlopBetLabel.Content = Localization.Translate(StringTable.FlipFlopBetting);            

            // 패턴 힌트
            NRPatterTextBox.SetValue(MaterialDesignThemes.Wpf.HintAssist.HintProperty, Localization.Translate(StringTable.WirePlatSetting));
            // These buttons show translated captions, but their click handlers append the
            // untranslated tokens to the pattern.
            PatternNButton.Content = Localization.Translate(StringTable.Jeong);
            PatternRButton.Content = Localization.Translate(StringTable.Geok);
            PatternNRResetButton.Content = Localization.Translate(StringTable.Reset);

            MaxStepStopSwitchLabel.Content = Localization.Translate(StringTable.FullStepStop);
            NewShoeResetStepSwitchLabel.Content = Localization.Translate(StringTable.BeginStepChangeOn);
            PDCBettingSwitchLabel.Content = Localization.Translate(StringTable.PowerDCBetting);

            OtherSetGroupBox.Header = Localization.Translate(StringTable.OtherSetting);
            EarningFireCrackLabel.Content = Localization.Translate(StringTable.PowerFirecrakerEarn);
            EarnStopMusicSwitchLabel.Content = Localization.Translate(StringTable.EarnTempStop);
            StepAlarmSwitchLabel.Content = Localization.Translate(StringTable.ChangeStepAlarmOn);

            // 하단 버튼
            SaveButton.Content = Localization.Translate(StringTable.Save);
            CloseButton.Content = Localization.Translate(StringTable.Close);
        }

        private string _pattern = "";
        /// <summary>
        /// The stored pattern always uses the untranslated StringTable tokens, and that is what
        /// SaveChange writes to NrPattern. Only the text box sees translated tokens.
        /// </summary>
        private string _NRPatter
        {
            get => _pattern;

            set
            {
                // An equal value returns before touching the text box, so reassigning the same
                // pattern does not rewrite it.
                if (value == _pattern) { return; }

                _pattern = value;

                // Translated tokens are used only for display. An empty translation falls back to
                // the original token so the pattern never shows blank entries.
                var nToken = Localization.Translate(StringTable.Jeong);
                var rToken = Localization.Translate(StringTable.Geok);
                if (string.IsNullOrEmpty(nToken)) nToken = StringTable.Jeong;   // 번역이 빈값이면
                if (string.IsNullOrEmpty(rToken)) rToken = StringTable.Geok;    // 원본(정/역) 유지

                // Text typed directly into the box is not read back, because SaveChange saves
                // _pattern and not NRPatterTextBox.Text.
                NRPatterTextBox.Text = _NRPatter.Replace(StringTable.Jeong, nToken).Replace(StringTable.Geok, rToken) ?? "";
            }
        }

        private void _NRPatterTextBox_Refersh()
        {
            NRPatterTextBox.Text = _NRPatter.Replace('N', '정').Replace('R', '역') ?? "";
        }

        /// <summary>
        /// 설정을 로드
        /// </summary>
        private void LoadSettings()
        {
            // Each section is read through a null-conditional chain. If the instance or a section
            // is null, its switches load unchecked and its number boxes load empty, except
            // AlarmStepTextBox, which shows 0.
            var ms = AppSetting.Instance?.MoveSet;

            MoveRoundLimitSwitch.IsChecked = ms != null && ms.RoundLimit;
            MoveStartRoundTextBox.Text = ms?.StartRound.ToString() ?? "";
            MoveEndRoundTextBox.Text = ms?.EndRound.ToString() ?? "";
            WinLossMoveSwitch.IsChecked = ms != null && ms.WinLossMove;
            ContWinMoveCheck.IsChecked = ms != null && ms.ContWinMove;
            ContLossMoveCheck.IsChecked = ms != null && ms.ContLossMove;
            WinMoveCountTextBox.Text = ms?.MoveWins.ToString() ?? "";
            LossMoveCountTextBox.Text = ms?.MoveLosses.ToString() ?? "";

            var bs = AppSetting.Instance?.BettingSet;

            WireWalkBetSwitch.IsChecked = bs != null && bs.WireWalkEnable;
            WireWalkCountTextBox.Text = bs?.WireWalkCount.ToString() ?? "";
            FlipFlopBetSwitch.IsChecked = bs != null && bs.PlopBetEnable;
            FlipFlopCountTextBox.Text = bs?.PlopCount.ToString() ?? "";
            // Goes through the _NRPatter setter so the box shows translated tokens while _pattern
            // keeps the stored ones.
            _NRPatter = bs?.NrPattern ?? "";
            MaxStepStopSwitch.IsChecked = bs != null && bs.MaxStepStop;
            NewShoeResetStepSwitch.IsChecked = bs != null && bs.NewShoeResetStep;
            PDCBettingSwitch.IsChecked = bs != null && bs.IsPreventDCBetting;

            var os = AppSetting.Instance?.OtherSet;

            EarnFireCrackSwitch.IsChecked = os != null && os.EarnFirecrackEnable;
            ulong fm = (ulong)(os?.FireEarnMoney ?? 0);
            // Zero is shown as an empty box. Other values are grouped in the current culture, for
            // example 1234567 becomes 1,234,567 under en-US, which SaveChange parses back with
            // AllowThousands.
            FireCrackEarnTextBox.Text = fm == 0 ? ("") : ($"{fm:#,0}");
            EarnStopMusicSwitch.IsChecked = os != null && os.EarnStopMusicEnable;
            StepAlarmSwitch.IsChecked = os != null && os.StepAlarmEnable;
            AlarmStepTextBox.Text = $"{os?.AlarmStep ?? 0}";
        }

        /// <summary>
        /// 변경으로 인한 설정 메모리 저장
        /// </summary>
        /// <returns>성공 여부</returns>
        private bool SaveChange()
        {
            // Each check blocks saving only when its switch is on, and checks run top to bottom so
            // the first bad enabled field gets focus. Nothing is written to the settings until
            // every check has passed.
            if (false == int.TryParse(MoveStartRoundTextBox.Text, out int startRound) || startRound < 0)
            {
                if (MoveRoundLimitSwitch.IsChecked == true)
                {
                    MoveStartRoundTextBox.SelectAll();
                    MoveStartRoundTextBox.Focus();

                    return false;
                }
            }
             
            // A bad entry under a switch that is off is accepted: a failed TryParse leaves the
            // variable at 0, and a negative number is clamped to 0 when it is stored.
            if (false == int.TryParse(MoveEndRoundTextBox.Text, out int endRound) || endRound < 0)
            {
                if (MoveRoundLimitSwitch.IsChecked == true)
                {
                    MoveEndRoundTextBox.SelectAll();
                    MoveEndRoundTextBox.Focus();

                    return false;
                }
            }
            
            if (false == int.TryParse(WinMoveCountTextBox.Text, out int moveWins) || moveWins < 0)
            {
                if (WinLossMoveSwitch.IsChecked == true)
                {
                    WinMoveCountTextBox.SelectAll();
                    WinMoveCountTextBox.Focus();

                    return false;
                }
            }

            if (false == int.TryParse(LossMoveCountTextBox.Text, out int moveLosses) || moveLosses < 0)
            {
                if (WinLossMoveSwitch.IsChecked == true)
                {
                    LossMoveCountTextBox.SelectAll();
                    LossMoveCountTextBox.Focus();

                    return false;
                }
            }

            if (false == int.TryParse(WireWalkCountTextBox.Text, out int wireWalkCount) || wireWalkCount < 0)
            {
                if (WireWalkBetSwitch.IsChecked == true)
                {
                    WireWalkCountTextBox.SelectAll();
                    WireWalkCountTextBox.Focus();

                    return false;
                }
            }

            if (false == int.TryParse(FlipFlopCountTextBox.Text, out int plopCount) || plopCount < 0)
            {
                if (FlipFlopBetSwitch.IsChecked == true)
                {
                    FlipFlopCountTextBox.SelectAll();
                    FlipFlopCountTextBox.Focus();

                    return false;
                }
            }

            ulong fireEarnMoney = 0;
            // Empty text means 0. Otherwise current-culture thousands separators are accepted, so
            // "1,000" gives 1000, but a sign, decimal point or surrounding spaces make parsing
            // fail and leave 0.
            if (FireCrackEarnTextBox.Text != string.Empty && false == ulong.TryParse(FireCrackEarnTextBox.Text, System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.CurrentCulture, out fireEarnMoney))
            {
                // The caret moves to the start even when the switch is off. Only an enabled switch
                // selects the text and stops the save.
                FireCrackEarnTextBox.SelectionStart = 0;
                if (EarnFireCrackSwitch.IsChecked == true)
                {
                    FireCrackEarnTextBox.SelectionLength = FireCrackEarnTextBox.Text.Length;
                    FireCrackEarnTextBox.Focus();

                    return false;
                }
            }

            // Starts at 1 so an empty box saves as 1. A failed parse with the switch off sets it
            // to 0, which the clamp below raises back to 1.
            int alarmStep = 1;
            if (AlarmStepTextBox.Text != string.Empty && false == int.TryParse(AlarmStepTextBox.Text, out alarmStep))
            {
                AlarmStepTextBox.SelectionStart = 0;
                if (StepAlarmSwitch.IsChecked == true)
                {
                    AlarmStepTextBox.SelectionLength = AlarmStepTextBox.Text.Length;
                    AlarmStepTextBox.Focus();

                    return false;
                }
            }

            // With no settings instance the edits are discarded and false is returned, so saved
            // keeps its previous value.
            if (AppSetting.Instance == null)
            {
                return false;
            }

            var ms = AppSetting.Instance.MoveSet;
            ms.RoundLimit = MoveRoundLimitSwitch.IsChecked == true;
            // Math.Max turns a negative value into 0. For example, "-5" entered while RoundLimit
            // is off passes the checks above and is stored as 0.
            ms.StartRound = Math.Max(0, startRound);
            ms.EndRound = Math.Max(0, endRound);
            ms.WinLossMove = WinLossMoveSwitch.IsChecked == true;
            ms.ContWinMove = ContWinMoveCheck.IsChecked == true;
            ms.ContLossMove = ContLossMoveCheck.IsChecked == true;
            ms.MoveWins = Math.Max(0, moveWins);
            ms.MoveLosses = Math.Max(0, moveLosses);

            var bs = AppSetting.Instance.BettingSet;
            bs.WireWalkEnable = WireWalkBetSwitch.IsChecked == true;
            bs.WireWalkCount = Math.Max(0, wireWalkCount);
            bs.PlopBetEnable = FlipFlopBetSwitch.IsChecked == true;
            bs.PlopCount = Math.Max(0, plopCount);
            // The getter returns _pattern, so the untranslated tokens are what gets persisted.
            bs.NrPattern = _NRPatter;
            bs.MaxStepStop = MaxStepStopSwitch.IsChecked == true;
            bs.NewShoeResetStep = NewShoeResetStepSwitch.IsChecked == true;
            bs.IsPreventDCBetting = PDCBettingSwitch.IsChecked == true;

            var os = AppSetting.Instance.OtherSet;
            os.EarnFirecrackEnable = EarnFireCrackSwitch.IsChecked == true;
            os.FireEarnMoney = fireEarnMoney;
            os.EarnStopMusicEnable = EarnStopMusicSwitch.IsChecked == true;
            os.StepAlarmEnable = StepAlarmSwitch.IsChecked == true;
            // The floor here is 1, not 0. For example, "0" or "-3" with the alarm switch on passes
            // validation but is stored as 1.
            os.AlarmStep = Math.Max(1, alarmStep);

            // Save runs only after all three sections have been updated in memory.
            AppSetting.Instance.Save("");
            return true;
        }

        /// <summary>
        /// 에러검사 겸 설정값 저장
        /// </summary>
        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // The |= keeps saved true once any save succeeds, even if a later click fails
            // validation.
            saved |= SaveChange();
        }

        /// <summary>
        /// 창 닫기
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Unsaved edits are dropped, and no DialogResult is set, so OpenDialog relies on
            // saved.
            this.Close();
        }

        private void PatternNButton_Click(object sender, RoutedEventArgs e)
        {
            // Appends one untranslated token, and the setter then redraws the text box with
            // translated tokens.
            _NRPatter += StringTable.Jeong; ;
        }

        private void PatternRButton_Click(object sender, RoutedEventArgs e)
        {
            _NRPatter += StringTable.Geok;
        }

        private void PatternNRResetButton_Click(object sender, RoutedEventArgs e)
        {
            // Clears the pattern. If it was already empty, the setter returns early and the text
            // box is left as it was.
            _NRPatter = "";
        }

    }
}
