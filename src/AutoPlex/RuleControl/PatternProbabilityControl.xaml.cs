/*
 * Shows a probability strategy's Player and Banker percentages and status messages in response to
 * table events, and edits two settings of a PatternProbabilityRule. UpdateState acts only for a
 * ProbabilityStrategy. It sets the labels, resets the tick counter and flags, and starts or stops
 * a 500 ms DispatcherTimer. The timer's Tick handler animates according to that state. After
 * UPDATED it blinks the favoured side's label and then shows both labels. After a MINDATASET win
 * it alternates the status text colour. INITED, NODATA and CLOSED stop the timer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
namespace AutoPlex.RuleControl
{
    internal partial class PatternProbabilityControl : UserControl
    {
        #region Properties

        /// <summary>
        /// Ticks since the last reset; its parity drives the blinking and colour changes.
        /// </summary>
        private int _timerCount = 0;
        /// <summary>
        /// Chooses the tick branch: true flashes the status text, false blinks a percentage label.
        /// </summary>
        private bool _showMinDataFlag = false;
        /// <summary>
        /// True makes the Banker label blink; false makes the Player label blink.
        /// </summary>
        private bool _showBetPlayerFlag = false;

        /// <summary>
        /// Starts disabled; only UpdateState turns it on, with each tick every half second.
        /// </summary>
        private readonly DispatcherTimer _DispatcherTimer = new()
        {
            Interval = new TimeSpan(0, 0, 0, 0, 500),
            IsEnabled = false
        };

        private Config.Rule.PatternProbabilityRule _rule = new();
        public Config.Rule.PatternProbabilityRule Rule
        {
            get => _rule;
            set
            {
                _rule = value;

                RandomCheckBox.IsChecked = _rule.RandomTarget;
                MinPercentSpin.Value = _rule.MinPercent;
            }
        }

        /// <summary>
        /// Only the two inputs are disabled here, so the status and percentage labels keep
        /// updating.
        /// </summary>
        public void EnableEdit(bool bEnable = true)
        {
            RandomCheckBox.IsEnabled = bEnable;
            MinPercentSpin.IsEnabled = bEnable;
        }

        #endregion Properties

        #region Constructors

        public PatternProbabilityControl()
        {
            InitializeComponent();

            _DispatcherTimer.Tick += new EventHandler((_, _) =>
            {
                _timerCount++;
                if (!_showMinDataFlag)
                {
                    if (_showBetPlayerFlag)
                    {
                        // Odd ticks show the label and even ticks hide it: visible on 1, 3, 5, 7,
                        // 9 and hidden on 2, 4, 6, 8.
                        BankerPercentLabel.Visibility = _timerCount % 2 != 0 ? Visibility.Visible : Visibility.Collapsed;
                    }
                    else
                    {
                        PlayerPercentLabel.Visibility = _timerCount % 2 != 0 ? Visibility.Visible : Visibility.Collapsed;
                    }

                    // Tick 10, about 5 seconds in, restores both labels and stops the timer, so
                    // the blinking label never ends hidden.
                    if (_timerCount >= 10)
                    {
                        PlayerPercentLabel.Visibility = Visibility.Visible;
                        BankerPercentLabel.Visibility = Visibility.Visible;
                        _timerCount = 0;
                        _DispatcherTimer.IsEnabled = false;
                    }
                }
                else
                {
                    // From tick 16, about 8 seconds in, the text is cleared. The timer is not
                    // stopped in this branch, so later ticks repeat this until another event
                    // changes the mode or disables the timer.
                    if (_timerCount >= 16)
                    {
                        StatusLabel.Text = "";
                        StatusLabel.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // Ticks 1 to 15 alternate the colour: orange on odd ticks and blue on even
                        // ticks.
                        StatusLabel.Foreground = _timerCount % 2 == 0 ? Brushes.Blue : Brushes.Orange;
                    }
                }
            });
        }

        #endregion Constructors

        #region Methods

        public bool ValidateData(bool no_warn)
        {
            // An indeterminate check box counts as false.
            _rule.RandomTarget = RandomCheckBox.IsChecked ?? false;
            // Clamps the value to the range 50 to 100: 30 stores 50 and 120 stores 100.
            _rule.MinPercent = Math.Min(100, Math.Max(50, MinPercentSpin.Value)); //50%より下を設定できないようにしている
            return true;
        }

        public void UpdateState(Strategy strategy, TableEvent state, params object[] args)
        {
            // Any other kind of strategy is ignored.
            if (strategy is not ProbabilityStrategy results)
            {
                return;
            }

            switch (state)
            {
                case TableEvent.INITED:
                    StatusLabel.Visibility = Visibility.Collapsed;
                    PlayerPercentLabel.Visibility = Visibility.Collapsed;
                    BankerPercentLabel.Visibility = Visibility.Collapsed;
                    _DispatcherTimer.IsEnabled = false;
                    break;

                case TableEvent.NODATA:
                    StatusLabel.Text = Localization.Translate("No Target Data Text");
                    StatusLabel.Visibility = Visibility.Visible;
                    PlayerPercentLabel.Visibility = Visibility.Collapsed;
                    BankerPercentLabel.Visibility = Visibility.Collapsed;
                    _DispatcherTimer.IsEnabled = false;
                    break;

                case TableEvent.UPDATED:
                    // The probabilities are fractions, so 0.4567 shows as "P 45.7 %".
                    PlayerPercentLabel.Content = $"P {results.GetPlayerProbability() * 100:F1} %";
                    BankerPercentLabel.Content = $"B {results.GetBankerProbability() * 100:F1} %";
                    PlayerPercentLabel.Visibility = Visibility.Visible;
                    BankerPercentLabel.Visibility = Visibility.Visible;
                    StatusLabel.Visibility = Visibility.Collapsed;

                    // Resetting the count restarts the blink cycle from tick 1 even if a cycle was
                    // already running.
                    _timerCount = 0;
                    // The side with the higher chance blinks: Banker when Player's is lower,
                    // otherwise Player, including ties.
                    _showBetPlayerFlag = results.GetPlayerProbability() < results.GetBankerProbability();
                    // Clearing this sends the ticks to the blinking branch, even if a status flash
                    // was in progress.
                    _showMinDataFlag = false;
                    _DispatcherTimer.IsEnabled = true;
                    break;

                case TableEvent.MINDATASET:
                    // Both percentages are hidden whatever the outcome; only a win shows the hint
                    // and starts the flash, from tick 0.
                    PlayerPercentLabel.Visibility = Visibility.Collapsed;
                    BankerPercentLabel.Visibility = Visibility.Collapsed;

                    // Only a win shows the hint and starts the flash, from tick 0.
                    if ((int)args[0] == 'W')
                    {
                        _timerCount = 0;
                        // args[1] fills the placeholder in the translated text, and args[0] must
                        // be a boxed int for the cast above to succeed.
                        StatusLabel.Text = string.Format(Localization.Translate("Min Reached & Bet Text"), args[1]);
                        StatusLabel.Visibility = Visibility.Visible;
                        _showMinDataFlag = true;
                        _DispatcherTimer.IsEnabled = true;
                    }
                    else
                    {
                        StatusLabel.Visibility = Visibility.Collapsed;
                    }
                    break;

                case TableEvent.CLOSED:
                    // Hides everything and stops the timer, so no tick changes the labels
                    // afterwards.
                    PlayerPercentLabel.Visibility = Visibility.Collapsed;
                    BankerPercentLabel.Visibility = Visibility.Collapsed;
                    StatusLabel.Visibility = Visibility.Collapsed;
                    _DispatcherTimer.IsEnabled = false;
                    break;

                default:
                    break;
            }
        }

        public void LoadLanguageResource()
        {
            RandomCheckBox.Content = Localization.Translate("&Random Target");
            MinPercentLabel.Content = Localization.Translate("&Minimum Percentage:");
        }

        #endregion Methods
    }
}
