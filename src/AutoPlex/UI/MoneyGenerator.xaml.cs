/*
 * Checks the settings for one column of amounts and builds a rising sequence from them. A click
 * validates the column number, start amount, row count and unit in that order. A bad field other
 * than the row count gets its text selected and focused, and the click stops there. Each amount is
 * then computed from the one before and handed out through MoneyGenerated; the window keeps
 * nothing.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace AutoPlex.UI;

public partial class MoneyGenerator : Window
{
    /// <summary>
    /// The arguments are the sender, the column index (column number minus one) and a 50-slot array
    /// whose leading slots hold the sequence and whose other slots stay zero.
    /// </summary>
    public event Action<object, int, ulong[]>? MoneyGenerated;

    public MoneyGenerator()
    {
        this.InitializeComponent();
        this.InitializeView();
    }

    void InitializeView()
    {
        this.Title = $"{Localization.Translate("生成金币数列")}";

        this.MoneyNoLabel.Content = $"{Localization.Translate("档位数量:")}";

        this.StartMoneyLabel.Content = $"{Localization.Translate("起始金币:")}";

        this.MoneyRateLabel.Content = $"{Localization.Translate("递增倍率:")}";

        this.MaxStepLabel.Content = $"{Localization.Translate("最大层数:")}";

        this.MoneyUnitLabel.Content = $"{Localization.Translate("金币单位:")}";

        this.GenerateButton.Content = $"{Localization.Translate("生成")}";
    }

    private void GenerateButton_Click(object sender, RoutedEventArgs e)
    {
        if (this.MoneyNoUpDown.Value > 3)
        {
            var textBox = (System.Windows.Controls.TextBox)this.MoneyNoUpDown.Template.FindName("PART_TextBox", this.MoneyNoUpDown);
            textBox.SelectionStart = 0;
            textBox.SelectionLength = textBox.Text.Length;
            textBox.Focus();
            return;
        }

        // ulong.MaxValue marks a missing start amount. It stays when the text is empty, has no
        // digit run or fails to parse, so a typed maximum value is refused too.
        var startMoney = ulong.MaxValue;
        if (StartMoneyComboBox.Text != string.Empty)
        {
            // Only the first run of digits and separators is used, so text like "1,000 gold"
            // yields 1,000 when comma is the current culture's group separator.
            var m = Regex.Match(StartMoneyComboBox.Text, @"([\d|,]+)");
            if (m.Success)
            {
                if (!ulong.TryParse(m.Groups[1].Value, NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out startMoney))
                {
                    startMoney = ulong.MaxValue;
                }
            }
        }
        if (startMoney == ulong.MaxValue)
        {
            var textBox = (System.Windows.Controls.TextBox)this.StartMoneyComboBox.Template.FindName("PART_EditableTextBox", this.StartMoneyComboBox);
            textBox.SelectionStart = 0;
            textBox.SelectionLength = this.StartMoneyComboBox.Text.Length;
            textBox.Focus();
            return;
        }
        

        // More than 50 rows would overrun the 50-slot array, so the click ends without any
        // message.
        if (this.MaxStepUpDown.Value > 50)
        {
            return;
        }

        ulong moneyUnit = ulong.MaxValue;
        if (MoneyUnitComboBox.Text != string.Empty)
        {
            // TryParse yields 0 on failure, and empty text keeps ulong.MaxValue. Both are refused
            // below. Zero must also be refused because the rounding takes a remainder by the unit.
            ulong.TryParse(MoneyUnitComboBox.Text, NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out moneyUnit);
        }
        if (moneyUnit == ulong.MaxValue || moneyUnit == 0)
        {
            var textBox = (System.Windows.Controls.TextBox)this.MoneyUnitComboBox.Template.FindName("PART_EditableTextBox", this.MoneyUnitComboBox);
            textBox.SelectionStart = 0;
            textBox.SelectionLength = textBox.Text.Length;
            textBox.Focus();
            return;
        }

        var moneyArray = new ulong[50];
        moneyArray[0] = startMoney;

        var lastMoney = startMoney;
        // N rows fill slots 0 to N−1; a row count of 1 gives only the start amount.
        for (int i = 0; i < (int)this.MaxStepUpDown.Value - 1; ++i)
        {
            // This rounds to the nearest multiple of the unit, with halves going up. Example: 1000
            // × 1.234 = 1234, plus 50 gives 1284, minus 84 gives 1200 for unit 100. The decimal
            // cast drops any fraction. An amount past what a ulong holds ends the column there.
            decimal nextAmount = (decimal)lastMoney * this.MoneyRateUpDown.Value + moneyUnit / 2;
            if (nextAmount > ulong.MaxValue)
            {
                break;
            }
            ulong nextStep = (ulong)nextAmount;
            lastMoney = nextStep - (nextStep % moneyUnit);
            moneyArray[i + 1] = lastMoney;
        }

        this.MoneyGenerated?.Invoke(this, (int)this.MoneyNoUpDown.Value - 1, moneyArray);
    }
}
