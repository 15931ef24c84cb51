/*
 * Dialog for choosing a money file by name and editing its 50-row, three-column table of amounts.
 * The caller's file name is selected once the window loads, and every selection change reloads the
 * grid from MoneySet. Cell edits, generated columns and add, delete and save all act on the one
 * MoneySet held in moneySetting. Apply or a double-click ends the dialog with a true result, so
 * EditMoneyFile hands the selected name back.
 */
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using AutoPlex.UI.ViewModel;
using MaterialDesignThemes.Wpf;

namespace AutoPlex.UI;

public partial class MoneyWindow : Window
{
    public ObservableCollection<string> FileNameCollection { get; } = new ObservableCollection<string>();

    public ObservableCollection<MoneyViewItem> MoneySetCollection { get; } = new ObservableCollection<MoneyViewItem>();

    MoneySet? moneySetting;
    string SelectedMoneyFile = "";

    public MoneyWindow()
    {
        this.InitializeComponent();
        this.InitializeView();
        this.LoadMoneyFiles();
    }

    void InitializeView()
    {
        this.Title = $"{Localization.Translate("装备来源")}";

        HintAssist.SetHint(this.FileNameTextBox, $"{Localization.Translate("文件名")}");

        this.FileNameLabel.Content = $"{Localization.Translate("文件名")}";

        this.AddButton.Content = $"{Localization.Translate("添加")}";

        this.DeleteButton.Content = $"{Localization.Translate("删除")}";

        this.GenerateButton.Content = $"{Localization.Translate("生成数列")}";

        this.SaveButton.Content = $"{Localization.Translate("保存")}";

        this.ApplyButton.Content = $"{Localization.Translate("应用")}";

        this.MoneyDataGrid.Columns[0].Header = $"{Localization.Translate("层数")}";

        // The format string takes the one-based column number, so the three amount columns are
        // headed with 1, 2 and 3.
        var f = Localization.Translate("第{0}次金币");
        for (int i = 0; i < 3; ++i)
        {
            this.MoneyDataGrid.Columns[i + 1].Header = string.Format(f, i + 1);
        }
    }

    void LoadMoneyFiles()
    {
        this.FileNameCollection.Clear();
        foreach (var item in MoneySet.Names)
        {
            this.FileNameCollection.Add(item);
        }
    }

    /// <summary>
    /// fileName goes in as the preselection and is overwritten only when the dialog ends with a
    /// true result; on cancel it is left as it was and false is returned.
    /// </summary>
    public static bool EditMoneyFile(ref string fileName, Window owner)
    {
        var window = new MoneyWindow()
        {
            Owner = owner,
        };

        window.SelectedMoneyFile = fileName;

        if (window.ShowDialog() == true)
        {
            fileName = window.SelectedMoneyFile;
            return true;
        }

        return false;
    }

    void LoadMoneySetting()
    {
        this.MoneySetCollection.Clear();
        
        // Cleared first so that an empty file name leaves no earlier table behind; the grid then
        // gets 50 rows with nothing loaded into them.
        this.moneySetting = null;
        if (!string.IsNullOrEmpty(this.SelectedMoneyFile))
        {
            this.moneySetting = MoneySet.Load(this.SelectedMoneyFile);
        }

        for (int i = 0; i < 50; ++i)
        {
            var item = new MoneyViewItem()
            {
                Step = i + 1,
            };

            // Comparing with a null RowCount is false, so with no setting loaded no row is filled.
            // Rows past RowCount keep the item's defaults, and ulong.MaxValue read from the
            // setting is shown as 0.
            if (i < this.moneySetting?.RowCount)
            {
                for (int j = 0; j < 3; ++j)
                {
                    item.MoneyList[j] = this.moneySetting.GetValue(i, j);
                    if (item.MoneyList[j] == ulong.MaxValue)
                    {
                        item.MoneyList[j] = 0;
                    }
                }
            }

            this.MoneySetCollection.Add(item);
        }
    }

    private void GenerateButton_Click(object sender, RoutedEventArgs e)
    {
        if (this.moneySetting == null)
        {
            return;
        }

        var window = new MoneyGenerator()
        {
            Owner = this,
        };

        window.MoneyGenerated += (object sender, int moneyStep, ulong[] moneyArray) =>
        {
            // All 50 slots are written to both the setting and the rows, trailing zeros included,
            // which relies on LoadMoneySetting having built all 50 rows. The explicit MoneyList
            // notification makes the bound cells re-read the changed value.
            for (int i = 0; i < moneyArray.Length; ++i)
            {
                this.moneySetting.SetValue(i, moneyStep, moneyArray[i]);
                this.MoneySetCollection[i].MoneyList[moneyStep] = moneyArray[i];
                this.MoneySetCollection[i].OnPropertyChanged("MoneyList");
            }
            this.moneySetting.RemoveEmptyRows();
        };

        window.ShowDialog();
    }

    private void FileListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // A change with no newly added item, such as a removal, keeps the previous file name; the
        // grid is reloaded either way.
        if (e.AddedItems.Count > 0)
        {
            this.SelectedMoneyFile = e.AddedItems[0]?.ToString() ?? "";
        }

        this.LoadMoneySetting();

        e.Handled = true;
    }

    private void MoneyDataGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
    {
        if (e.EditAction != DataGridEditAction.Commit)
        {
            return;
        }

        if (e.Column is not DataGridBoundColumn boundColumn)
        {
            return;
        }

        // The amount column is found from the column's binding path: "MoneyList[2]" gives index 2,
        // and columns bound to anything else are ignored.
        var bindingPath = (boundColumn.Binding as Binding)?.Path.Path ?? "";

        var m = Regex.Match(bindingPath, @"MoneyList\[(\d+)\]");
        if (!m.Success)
        {
            return;
        }

        var moneyIndex = int.Parse(m.Groups[1].Value);

        // Text that is not a plain unsigned number leaves the setting unchanged; the row's index
        // is used as the setting row.
        if (!ulong.TryParse((e.EditingElement as System.Windows.Controls.TextBox)?.Text, out var moneyValue))
        {
            return;
        }

        this.moneySetting?.SetValue(e.Row.GetIndex(), moneyIndex, moneyValue);
    }

    private void MyWindow_Loaded(object sender, RoutedEventArgs e)
    {
        // Selecting the preselected name raises SelectionChanged, which loads its table.
        this.FileListBox.SelectedItem = this.SelectedMoneyFile;
    }

    private void AddButton_Click(object sender, RoutedEventArgs e)
    {
        if (this.FileNameTextBox.Text == string.Empty)
        {
            return;
        }

        // If creation gives no setting or an empty name, the list is left alone. Otherwise the new
        // name is added and selected, which reloads the grid through SelectionChanged.
        this.moneySetting = MoneySet.Create(this.FileNameTextBox.Text);
        if (this.moneySetting == null || string.IsNullOrEmpty(this.moneySetting.Name))
        {
            return;
        }

        this.FileNameCollection.Add(this.moneySetting.Name);
        this.FileListBox.SelectedItem = this.moneySetting.Name;
    }

    private void DeleteButton_Click(object sender, RoutedEventArgs e)
    {
        if (this.FileListBox.SelectedIndex < 0)
        {
            return;
        }

        var fileName = this.FileNameCollection[this.FileListBox.SelectedIndex];
        if (string.IsNullOrEmpty(fileName))
        {
            return;
        }

        MoneySet.Delete(fileName);
        this.moneySetting = null;
        this.FileNameCollection.RemoveAt(this.FileListBox.SelectedIndex);
    }

    private void SaveButton_Click(object sender, RoutedEventArgs e)
    {
        if (this.moneySetting == null)
        {
            return;
        }

        // Writes the loaded setting, including the grid edits and generated columns already
        // applied to it.
        MoneySet.Save(this.moneySetting, "");
    }

    private void ApplyButton_Click(object sender, RoutedEventArgs e)
    {
        if (this.FileListBox.SelectedIndex < 0)
        {
            return;
        }

        // A true DialogResult is what makes EditMoneyFile return the selected name.
        this.DialogResult = true;
        this.Close();
    }

    private void FileListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (this.FileListBox.SelectedIndex < 0)
        {
            return;
        }

        this.DialogResult = true;
        this.Close();
    }
}
