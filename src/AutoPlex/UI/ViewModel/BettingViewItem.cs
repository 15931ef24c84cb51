/*
 * Holds one betting row's table name, target, amount, status and status text for data binding.
 * Each of those five setters stores the value and raises PropertyChanged with the property's name,
 * even when the value is unchanged. Tag is a plain auto-property and raises nothing.
 */
using System.ComponentModel;

namespace AutoPlex.UI.ViewModel
{
    public class BettingViewItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// This method is public, so callers can force a refresh of any property. With no
        /// subscribers, the null-conditional invoke does nothing.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// No notification is raised for Tag, so changing it after binding does not refresh a bound
        /// view.
        /// </summary>
        public uint Tag { get; set; }

        private string _TableName = "";
        public string TableName
        {
            get => _TableName;
            set
            {
                _TableName = value;
                OnPropertyChanged(nameof(TableName));
            }
        }

        private string _Target = "";
        public string Target
        {
            get => _Target;
            set
            {
                _Target = value;
                OnPropertyChanged(nameof(Target));
            }
        }

        private ulong _Amount;
        public ulong Amount
        {
            get => _Amount;
            set
            {
                _Amount = value;
                OnPropertyChanged(nameof(Amount));
            }
        }

        private BettingViewItemStatus _Status;
        public BettingViewItemStatus Status
        {
            get => _Status;
            set
            {
                _Status = value;
                OnPropertyChanged(nameof(Status));
            }
        }

        private string _StatusText = "";
        public string StatusText
        {
            get => _StatusText;
            set
            {
                _StatusText = value;
                OnPropertyChanged(nameof(StatusText));
            }
        }
    }
}
