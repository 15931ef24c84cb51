/*
 * Base view model for a money row: a step number plus a fixed three-element money array.
 * PropertyChanged is raised whenever either setter runs. OnPropertyChanged is virtual so derived
 * rows share the same event.
 */
using System.ComponentModel;

namespace AutoPlex.UI.ViewModel
{
    public class MoneyViewItem : INotifyPropertyChanged
    {
        private int _Step;
        /// <summary>
        /// This array always has exactly three entries, because the setter copies values into it
        /// instead of replacing it.
        /// </summary>
        private ulong[] _MoneyList = new ulong[3];

        public event PropertyChangedEventHandler? PropertyChanged;
        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public int Step
        {
            get => _Step;

            set
            {
                _Step = value;
                OnPropertyChanged(nameof(Step));
            }
        }

        public ulong[] MoneyList
        {
            get
            {
                // Returns the live array, so writing an element through it changes the stored
                // value without raising PropertyChanged.
                return _MoneyList;
            }

            set
            {
                // An array of any other length is ignored: the old values stay and no notification
                // is raised.
                if (value.Length != 3)
                    return;

                for (var i = 0; i < 3; ++i)
                {
                    _MoneyList[i] = value[i];
                }

                OnPropertyChanged(nameof(MoneyList));
            }
        }
    }
}
