/*
 * Extends the money row with a win and loss tally and a current index. It raises changes through
 * the base class's virtual OnPropertyChanged, so every notification goes out on the same
 * PropertyChanged event. WinLossText is computed from the tally rather than stored, so the Wins
 * and Losses setters also raise a change for it.
 */
namespace AutoPlex.UI.ViewModel
{
    public class MainMoneyViewItem : MoneyViewItem
    {
        /// <summary>
        /// Starts at -1 until a value is assigned.
        /// </summary>
        private int _CurrentMoneyIndex = -1;

        private int _Wins = 0;
        public int Wins
        {
            get => _Wins;

            set
            {
                _Wins = value;
                OnPropertyChanged(nameof(Wins));
                // WinLossText has no setter, so without this second notification bound views would
                // keep showing the old tally.
                OnPropertyChanged(nameof(WinLossText));
            }
        }

        private int _Losses = 0;
        public int Losses
        {
            get => _Losses;

            set
            {
                _Losses = value;
                OnPropertyChanged(nameof(Losses));
                OnPropertyChanged(nameof(WinLossText));
            }
        }

        public int CurrentMoneyIndex
        {
            get => _CurrentMoneyIndex;

            set
            {
                _CurrentMoneyIndex = value;
                OnPropertyChanged(nameof(CurrentMoneyIndex));
            }
        }

        public string WinLossText
        {
            get
            {
                // When both counts are zero the text is empty. Otherwise, for example, Wins=3 and
                // Losses=1 gives "3승1패".
                if (_Wins == 0 && _Losses == 0)
                {
                    return "";
                }

                return $"{Wins}승{Losses}패";
            }
        }

        public MainMoneyViewItem() : base()
        {

        }
    }
}
