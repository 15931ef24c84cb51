/*
 * Combo box entry that pairs a translation key with a comparable tag value and shows the key's
 * translation as Text. Text is set at construction and again on every language change, and
 * PropertyChanged is raised only when the text actually changes. The static helpers select an
 * entry by its tag and read back the selected entry's tag.
 */
using System.ComponentModel;
using System.Windows.Controls;

namespace AutoPlex.UI;

public class NameValueComboItem<T> : INotifyPropertyChanged where T : IComparable
{
    public event PropertyChangedEventHandler? PropertyChanged;

    protected void NotifyPropertyChanged(string propName)
    {
        this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
    }

    public string Key { get; set; } = "";
    string text = "";

    public T? Tag { get; set; }

    public string Text
    {
        get
        {
            return this.text;
        }
        set
        {
            if (this.text == value)
            {
                return;
            }

            this.text = value;
            this.NotifyPropertyChanged("Text");
        }
    }

    public NameValueComboItem(string key, T? tag)
    {
        this.Key = key;
        this.Tag = tag;
        this.Text = Localization.Translate(key);

        Localization.AddLanguageChangedHandler(Language_OnLanguageChanged);
        // Captures the constructor's key argument, so assigning Key later does not change what
        // gets translated.
        void Language_OnLanguageChanged(Localization.Language language)
        {
            this.Text = Localization.Translate(key);
        }
    }

    public static void SelectItem(ComboBox comboBox, T? value)
    {
        for (int index = 0; index < comboBox.Items.Count; ++index)
        {
            if (comboBox.Items[index] is NameValueComboItem<T> filterItem)
            {
                if (filterItem.Tag != null)
                {
                    if (filterItem.Tag.CompareTo(value) == 0)
                    {
                        comboBox.SelectedIndex = index;
                        return;
                    }
                }
            }
        }

        // When no entry has a non-null tag that compares equal to the value, the first entry is
        // selected.
        comboBox.SelectedIndex = 0;
    }

    public static T? GetSelectedItemTag(ComboBox comboBox)
    {
        var index = comboBox.SelectedIndex;
        if (index < 0)
        {
            // An empty selection and an item of another type both yield default(T).
            return default(T);
        }

        if (comboBox.Items[index] is not NameValueComboItem<T> item)
        {
            return default(T);
        }

        return item.Tag;
    }
}
